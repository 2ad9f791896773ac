/*
 * Specializes a CaldeTo model for floor-heating manifolds, with settings and the server address
 * read under the "FloorHeating" section. InstallProduct lifts the supply manifold, return manifold
 * and cabinet by a computed height offset and serializes the adjusted CadData into XData. It then
 * creates the manifold with its valves and the cabinet, builds a product package, writes the XData
 * onto that package and moves it. Each step returns false on failure and ends the chain, so a
 * later step runs only after the earlier ones succeed.
 */
using System.Linq;
using Welvidor.ACADUtils;
using Welvidor.ACADUtils.Data;
using Welvidor.Utils;
using static Welvidor.ACADUtils.MagiDefines;

namespace CaldeTo.BusinessLogic
{
    public class FloorHeating : CaldeToModel
    {
        /// <summary>
        /// Passed unchanged to CreateManifold and on to MagiComUtils.CreateManifold; it stays null
        /// unless a caller sets it before installation.
        /// </summary>
        public ManifoldPredefinedCalcData PredefinedCalcData { get; set; } = null;


        public FloorHeating(string _ACAD_CommandName) : base(_ACAD_CommandName)
        {
        }

        ~FloorHeating()
        {
        }

        public override void LoadSettings()
        {
            base.LoadSettings("FloorHeating", "Heating", "LKFH");
        }

        public override void SaveSettings()
        {
            base.SaveSettings("FloorHeating");
        }

        public override string GetServerURL()
        {
            return base.GetServerURL("FloorHeating");
        }

        public override bool HasSupply()
        {
            return true;
        }

        public override bool HasReturn()
        {
            return true;
        }

        public override bool InstallProduct()
        {
            if (CadData == null)
                return false;

            CadData.Description = Description;
            CadData.InstallationHeight_mm = InstallationHeight_mm;

            #region REPOSITIONING THE MANIFOLD AND THE CABINET ACCORDING THE INSTALLATION HEIGHT AND THE CABINET HEIGHT
            // With a cabinet, the offset is half the cabinet's "HBX" height plus the installation
            // height, e.g. HBX 700 and height 500 give 850. Without one, the offset moves the
            // return manifold to exactly the installation height, e.g. return Z 120 and height 500
            // give 380.
            double heightOffset;
            if (HasCabinet())
            {
                QModelParameters qModelParameters = new QModelParameters(CadData.Cabinet.QModelParams);
                // double.Parse throws if the "HBX" parameter is not a number.
                double cabinetHeight = double.Parse(qModelParameters.GetQModelParam("HBX"));
                heightOffset = cabinetHeight / 2 + CadData.InstallationHeight_mm;
            }
            else
            {
                heightOffset = CadData.InstallationHeight_mm - CadData.ManifoldReturn.Position.Z;
            }

            CadData.ManifoldSupply.Position.Z += heightOffset;
            CadData.ManifoldReturn.Position.Z += heightOffset;

            // The cabinet is shifted even when HasCabinet is false, so CadData.Cabinet must be
            // non-null in both branches.
            CadData.Cabinet.Position.Z += heightOffset;

            #endregion

            // Serialized after repositioning, so the XData carries the raised positions. Handles
            // and user codes assigned later in CreateManifold are set after this snapshot is
            // taken.
            XData = JSonSerializer.Serialize(CadData);

            if (!CreateManifold(UserCode, PredefinedCalcData))
                return false;

            // The cabinet's user code is the manifold's user code with "C" appended.
            if (!CreateCabinet(UserCode + "C", MCSystemID, CadData.Description))
                return false;

            string mcProductPackage = CreateProductPackage();
            if (string.IsNullOrEmpty(mcProductPackage))
                return false;

            if (!SetXData(mcProductPackage, AppConstants.XDataVariableName))
                return false;

            if (!MoveModel(mcProductPackage))
                return false;

            return true;
        }

        public override string GetPostInstallationMessage()
        {
            string message = string.Empty;

            // A message is produced only for MagiCAD versions below the manifold calc-data
            // minimum, and only when the supply QPDID contains "shunt" in any letter case.
            // Otherwise the result is an empty string.
            if (AppConstants.GetMagiCADVersion() < AppConstants.MagiCADMinVersionForManifoldCalcData)
            {
                if (CadData.ManifoldSupply.QPDID.ToLower().Contains("shunt"))
                    message = "Please, fill the pressure drop and the power of the shunt to connection node of the primary circuit.";
            }

            return message;
        }

        public MagiProjSystem GetSelectedMagiCADSystem()
        {
            // Returns null when no system has the selected MCSystemID.
            return MCSystems.FirstOrDefault(s => s.ID == MCSystemID);
        }

        private bool CreateManifold(string manifoldUserCode, ManifoldPredefinedCalcData predefinedCalcData)
        {
            // With no supply QPDID there is nothing to create, and returning true lets
            // installation continue to the cabinet.
            if (string.IsNullOrEmpty(CadData.ManifoldSupply.QPDID))
                return true;

            CadData.ManifoldSupply.MC_UserCode = manifoldUserCode;

            // The device type is registered in the project before the manifold is placed; a
            // negative result means registration failed.
            int res = MagiComUtils.AddDeviceToMagiCADProject(CadData.QPDFileName,
                                                             "hManifoldType",
                                                             CadData.ManifoldSupply.MC_UserCode,
                                                             CadData.ManifoldSupply.QPDID,
                                                             CadData.ManifoldSupply.QPDID);
            if (res < 0)
                return false;

            CadData.ManifoldSupply.MC_Handle = MagiComUtils.CreateManifold("hManifoldType",
                                                                         CadData.ManifoldSupply.MC_UserCode,
                                                                         CadData.ManifoldSupply.QPDID,
                                                                         CadData.ManifoldSupply.QPDID,
                                                                         "EWAPART_MANIFOLD",
                                                                         MCSystemID,
                                                                         EWA_SystemType.EWA_HydraulicSystem,
                                                                         ACADUtils.TransformByUCS(CadData.ManifoldSupply.Position),
                                                                         ACADUtils.TransformByUCS(CadData.ManifoldSupply.Direction),
                                                                         ACADUtils.TransformByUCS(CadData.ManifoldSupply.Normal),
                                                                         EWA_SystemType.EWA_HydraulicReturn,
                                                                         predefinedCalcData);
            if (!AcadHandlesList.IsRealAcadHandle(CadData.ManifoldSupply.MC_Handle))
                return false;

            MagiComUtils.SetPartAttribute<string>(CadData.ManifoldSupply.MC_Handle, "/part/description", CadData.Description);

            // The manifold handle and then every part handle of its package are collected in
            // MCProductPackage.
            MCProductPackage.Add(CadData.ManifoldSupply.MC_Handle);

            AcadHandlesList packageParts = MagiComUtils.GetPackagePartList(CadData.ManifoldSupply.MC_Handle);

            MCProductPackage.Add(packageParts);

            double pipeSeriesFitOnLength = GetPipeSeriesFitOnLengthValue(CadData.ManifoldSupply.FeedPipeDiameter);

            // The supply valve "SV" uses a fit-on length derived from the supply feed pipe
            // diameter.
            if (!CreateValve(CadData.ManifoldSupply, "SV", MCSystemID, EWA_SystemType.EWA_HydraulicSystem, pipeSeriesFitOnLength, null))
                return false;

            // The return valve is created only when a return valve ID is set. It attaches to the
            // first package part that is either an N-branch or a plug, and fails if neither
            // exists.
            if (!string.IsNullOrEmpty(CadData.ManifoldReturn.ValveQBID))
            {
                string nBranchHandle = string.Empty;
                foreach (string s in packageParts)
                {
                    if (MagiComUtils.IsPartOfType(s, "EWAPART_EXTPART_NBRANCH") ||
                       MagiComUtils.IsPartOfType(s, "EWAPART_PLUG"))
                    {
                        nBranchHandle = s;
                        break;
                    }
                }

                if (string.IsNullOrEmpty(nBranchHandle))
                    return false;

                CadData.ManifoldReturn.MC_UserCode = manifoldUserCode;

                // The return's handle points at the branch part while CreateValve runs for "RV".
                CadData.ManifoldReturn.MC_Handle = nBranchHandle;

                pipeSeriesFitOnLength = GetPipeSeriesFitOnLengthValue(CadData.ManifoldReturn.FeedPipeDiameter);

                if (!CreateValve(CadData.ManifoldReturn, "RV", MCSystemID, EWA_SystemType.EWA_HydraulicReturn, pipeSeriesFitOnLength, null))
                    return false;

                // Afterwards the handle is set back to the manifold handle, so supply and return
                // end up sharing it.
                CadData.ManifoldReturn.MC_Handle = CadData.ManifoldSupply.MC_Handle;
            }

            return true;
        }
    }
}
