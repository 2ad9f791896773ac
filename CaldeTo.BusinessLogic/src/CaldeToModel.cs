using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Windows.Media.Media3D;

using MagiQPD;
using Welvidor.ACADUtils;
using Welvidor.Utils;
using static Welvidor.ACADUtils.MagiDefines;

using ApplicationException = Welvidor.Utils.ApplicationException;

namespace CaldeTo.BusinessLogic
{
    /// <summary>
    /// A manifold product chosen on the selection server for one command: the user's choices for
    /// it, its import from the server and its install into the MagiCAD project.
    /// </summary>
    public abstract class CaldeToModel
    {
        /// <summary>
        /// The user's last choices of a section, kept in a settings file.
        /// </summary>
        [DataContract]
        private class ModelSettings
        {
            [DataMember]
            public string MCSystemID;
            [DataMember]
            public string MCPipeSerieID;
            [DataMember]
            public double InstallationHeight_mm;
            [DataMember]
            public string UserCode;
            [DataMember]
            public string Description;
        }

        protected readonly string ACAD_CommandName;

        public CAD_Data CadData { get; protected set; } = null;

        public string MCSystemID { get; set; } = String.Empty;
        public string MCPipeSerieID { get; set; } = String.Empty;
        public double InstallationHeight_mm = 0;
        public string UserCode { get; set; } = String.Empty;
        public string Description { get; set; } = String.Empty;

        public List<MagiProjSystem> MCSystems { get; protected set; } = new List<MagiProjSystem>();
        public List<MagiProjPipeSerie> MCPipeSeries { get; protected set; } = new List<MagiProjPipeSerie>();

        /// <summary>
        /// Tells the server whose choice it records.
        /// </summary>
        public string SessionID { get; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// The product data as JSON, written to the installed package's XData.
        /// </summary>
        protected string XData { get; set; } = String.Empty;

        /// <summary>
        /// Handles of every part installed, joined into one package at the end.
        /// </summary>
        protected AcadHandlesList MCProductPackage { get; } = new AcadHandlesList();

        protected MagiComUtils MagiComUtils
        { get { return MagiComUtils.GetMagiComUtilsInstance(); } }

        protected CaldeToModel(string _ACAD_CommandName)
        {
            ACAD_CommandName = _ACAD_CommandName;
        }

        public abstract void LoadSettings();

        public abstract void SaveSettings();

        public abstract string GetServerURL();

        /// <summary>
        /// Reads the project's systems of the kind and its pipe series, then the user's last
        /// choices for the section; without them the user code is the prefix.
        /// </summary>
        protected void LoadSettings(string section, string systemKind, string userCodePrefix)
        {
            MCSystems = MagiComUtils.GetProjectSystems(systemKind);
            MCPipeSeries = MagiComUtils.GetPipeSeries();

            ModelSettings settings = new ModelSettings { UserCode = userCodePrefix, InstallationHeight_mm = GetMinInstallationHeight_mm() };
            string settingsFile = AppConstants.GetApplicationLocalDataFilePath(section + ".json");
            if (File.Exists(settingsFile))
                settings = JSonSerializer.Deserialize<ModelSettings>(File.ReadAllText(settingsFile));

            MCSystemID = settings.MCSystemID;
            MCPipeSerieID = settings.MCPipeSerieID;
            InstallationHeight_mm = settings.InstallationHeight_mm;
            UserCode = settings.UserCode;
            Description = settings.Description;
        }

        protected void SaveSettings(string section)
        {
            ModelSettings settings = new ModelSettings { MCSystemID = MCSystemID, MCPipeSerieID = MCPipeSerieID,
                InstallationHeight_mm = InstallationHeight_mm, UserCode = UserCode, Description = Description };
            File.WriteAllText(AppConstants.GetApplicationLocalDataFilePath(section + ".json"), JSonSerializer.Serialize(settings));
        }

        protected string GetServerURL(string section)
        {
            return AppConstants.GetServerURL() + "/" + section + "?session=" + SessionID;
        }

        /// <summary>
        /// Downloads the product chosen in this session: its CAD_Data JSON, then the QPD file and a
        /// cabinet's DDQ file that it names, which CadData then points at.
        /// </summary>
        public void ImportProduct()
        {
            AppConstants.ApplicationTempFilesClear();

            Uri downloadPath = new Uri(new Uri(AppConstants.GetServerURL()), AppConstants.GetServerDownloadPath());
            using (WebClient client = new WebClient())
            {
                string json;
                try
                {
                    json = client.DownloadString(new Uri(downloadPath, SessionID + ".json"));
                }
                catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new ApplicationException("No product has been selected.");
                }

                CadData = JSonSerializer.Deserialize<CAD_Data>(json);
                CadData.QPDFileName = DownloadFile(client, downloadPath, CadData.QPDFileName);
                if (HasCabinet())
                    CadData.DDQFileName = DownloadFile(client, downloadPath, CadData.DDQFileName);
            }
        }

        private static string DownloadFile(WebClient client, Uri downloadPath, string fileName)
        {
            string localFile = AppConstants.GetApplicationTempFilePath(fileName);
            client.DownloadFile(new Uri(downloadPath, fileName), localFile);
            return localFile;
        }

        public virtual bool HasSupply()
        {
            return CadData != null && !String.IsNullOrEmpty(CadData.ManifoldSupply.QPDID);
        }

        public virtual bool HasReturn()
        {
            return CadData != null && !String.IsNullOrEmpty(CadData.ManifoldReturn.QPDID);
        }

        public bool HasCabinet()
        {
            return CadData != null && !String.IsNullOrEmpty(CadData.Cabinet.QModelFileName);
        }

        public bool HasPipe()
        {
            return CadData != null && (CadData.ManifoldSupply.FeedPipeDiameter > 0 || CadData.ManifoldReturn.FeedPipeDiameter > 0);
        }

        public bool IsUserCodeInUse(string userCode)
        {
            return MagiComUtils.IsUserCodeInUse(userCode);
        }

        public double GetMinInstallationHeight_mm()
        {
            return double.Parse(AppConstants.MinInstallationHeight_mm, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reports the installed product to the server; a failed report does not fail the install.
        /// </summary>
        public void AddPluginStatistics()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.UploadValues(AppConstants.GetServerURL() + "/Statistics", new NameValueCollection
                    {
                        { "session", SessionID },
                        { "command", ACAD_CommandName },
                        { "version", AppConstants.GetApplicationVersion() },
                        { "supply", CadData.ManifoldSupply.QPDID },
                        { "return", CadData.ManifoldReturn.QPDID },
                        { "description", CadData.Description }
                    });
                }
            }
            catch (WebException)
            {
            }
        }

        public virtual string GetPostInstallationMessage()
        {
            return string.Empty;
        }

        /// <summary>
        /// Installs the supply and return manifolds with their valves and the cabinet at the
        /// installation height, joins them into one package carrying the product data and moves it
        /// to the point the user gives.
        /// </summary>
        public virtual bool InstallProduct()
        {
            if (CadData == null)
                return false;

            CadData.Description = Description;
            CadData.InstallationHeight_mm = InstallationHeight_mm;
            CadData.ManifoldSupply.Position.Z += InstallationHeight_mm;
            CadData.ManifoldReturn.Position.Z += InstallationHeight_mm;
            CadData.Cabinet.Position.Z += InstallationHeight_mm;

            XData = JSonSerializer.Serialize(CadData);

            if (!CreateManifold(CadData.ManifoldSupply, UserCode, EWA_SystemType.EWA_HydraulicSystem))
                return false;

            if (!CreateManifold(CadData.ManifoldReturn, UserCode + "R", EWA_SystemType.EWA_HydraulicReturn))
                return false;

            if (!CreateCabinet(UserCode + "C", MCSystemID, CadData.Description))
                return false;

            string mcProductPackage = CreateProductPackage();
            if (string.IsNullOrEmpty(mcProductPackage))
                return false;

            return SetXData(mcProductPackage, AppConstants.XDataVariableName) && MoveModel(mcProductPackage);
        }

        private bool CreateManifold(CAD_Data.Manifold_CAD manifold, string manifoldUserCode, EWA_SystemType systemType)
        {
            // A side with no product chosen is left out.
            if (string.IsNullOrEmpty(manifold.QPDID))
                return true;

            manifold.MC_UserCode = manifoldUserCode;
            manifold.MC_SystemID = MCSystemID;
            string classType = ((ClassID)manifold.QPDClassID).ToString();

            if (MagiComUtils.AddDeviceToMagiCADProject(CadData.QPDFileName, classType, manifoldUserCode, manifold.QPDID, manifold.QPDID) < 0)
                return false;

            manifold.MC_Handle = MagiComUtils.CreateManifold(classType, manifoldUserCode, manifold.QPDID, manifold.QPDID, "EWAPART_MANIFOLD",
                MCSystemID, systemType, ACADUtils.TransformByUCS(manifold.Position), ACADUtils.TransformByUCS(manifold.Direction),
                ACADUtils.TransformByUCS(manifold.Normal), systemType, null);
            if (!AcadHandlesList.IsRealAcadHandle(manifold.MC_Handle))
                return false;

            MagiComUtils.SetPartAttribute<string>(manifold.MC_Handle, "/part/description", CadData.Description);
            MCProductPackage.Add(manifold.MC_Handle);
            MCProductPackage.Add(MagiComUtils.GetPackagePartList(manifold.MC_Handle));

            return CreateValve(manifold, systemType == EWA_SystemType.EWA_HydraulicReturn ? "RV" : "SV", MCSystemID, systemType,
                GetPipeSeriesFitOnLengthValue(manifold.FeedPipeDiameter), CadData.Description);
        }

        /// <summary>
        /// Adds the manifold's valve, when its product names one, to the project and connects it to
        /// the manifold's part; its user code is the manifold's with the suffix.
        /// </summary>
        protected bool CreateValve(CAD_Data.Manifold_CAD manifold, string userCodeSuffix, string systemId, EWA_SystemType systemType,
            double pipeSeriesFitOnLength, string description)
        {
            if (string.IsNullOrEmpty(manifold.ValveQBID))
                return true;

            string valveUserCode = manifold.MC_UserCode + userCodeSuffix;
            string classType = ((ClassID)manifold.ValveQBClassID).ToString();
            if (MagiComUtils.AddDeviceToMagiCADProject(CadData.QPDFileName, classType, valveUserCode, manifold.ValveQBID, manifold.ValveQBID) < 0)
                return false;

            string valveHandle = MagiComUtils.CreateValve(classType, valveUserCode, systemId, systemType, manifold.MC_Handle,
                manifold.ValveIsStraight, manifold.ValveLength + pipeSeriesFitOnLength);
            if (!AcadHandlesList.IsRealAcadHandle(valveHandle))
                return false;

            if (description != null)
                MagiComUtils.SetPartAttribute<string>(valveHandle, "/part/description", description);
            MCProductPackage.Add(valveHandle);
            return true;
        }

        /// <summary>
        /// Adds the cabinet, when the product has one, from its DDQ file.
        /// </summary>
        protected bool CreateCabinet(string cabinetUserCode, string systemId, string description)
        {
            if (!HasCabinet())
                return true;

            CadData.Cabinet.MC_UserCode = cabinetUserCode;
            CadData.Cabinet.MC_SystemID = systemId;
            CadData.Cabinet.MC_Handle = MagiComUtils.CreateCabinet(CadData.DDQFileName, CadData.Cabinet.QModelFileName, CadData.Cabinet.QModelParams,
                cabinetUserCode, systemId, ACADUtils.TransformByUCS(CadData.Cabinet.Position), ACADUtils.TransformByUCS(CadData.Cabinet.Direction),
                ACADUtils.TransformByUCS(CadData.Cabinet.Normal));
            if (!AcadHandlesList.IsRealAcadHandle(CadData.Cabinet.MC_Handle))
                return false;

            MagiComUtils.SetPartAttribute<string>(CadData.Cabinet.MC_Handle, "/part/description", description);
            MCProductPackage.Add(CadData.Cabinet.MC_Handle);
            return true;
        }

        /// <summary>
        /// Joins every installed part into one package; returns its main part, or an empty text.
        /// </summary>
        protected string CreateProductPackage()
        {
            if (!MCProductPackage.Any())
                return string.Empty;
            return MagiComUtils.CreateProductPackage(MCProductPackage);
        }

        protected bool SetXData(string handle, string variableName)
        {
            return XDataUtils.SetXData(handle, AppConstants.XDataApplicationName, variableName, XData);
        }

        /// <summary>
        /// Asks for the insertion point and moves the package, placed from the origin, there.
        /// </summary>
        protected bool MoveModel(string handle)
        {
            Point3D insertionPoint = ACADUtils.AcquirePoint("Insertion point of the manifold: ");
            Vector3D moveBy = ACADUtils.TransformByUCS(new Vector3D(insertionPoint.X, insertionPoint.Y, insertionPoint.Z));
            return MagiComUtils.MovePart(handle, moveBy) >= 0;
        }

        /// <summary>
        /// How far a feed pipe of the diameter goes into its fitting, in the chosen pipe series.
        /// </summary>
        protected double GetPipeSeriesFitOnLengthValue(double diameter)
        {
            return MagiComUtils.GetPipeSeriesFitOnLength(MCPipeSerieID, diameter);
        }
    }
}
