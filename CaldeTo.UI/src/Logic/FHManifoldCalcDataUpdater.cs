using System.Linq;
using CaldeTo.BusinessLogic;
using Welvidor.ACADUtils;
using Welvidor.ACADUtils.Data;

using ApplicationException = Welvidor.Utils.ApplicationException;

namespace CaldeTo.UI.Logic
{
    /// <summary>
    /// Command LKSYFHD: edits the predefined calculation data of a floor-heating manifold in the
    /// drawing.
    /// </summary>
    public static class FHManifoldCalcDataUpdater
    {
        /// <summary>
        /// The user selects the manifold or any part of its package; its data is shown with its
        /// heating system in the calculation-data dialog, and written back on Finish.
        /// </summary>
        public static void UpdateFHManifoldCalcData()
        {
            MagiComUtils magiComUtils = MagiComUtils.GetMagiComUtilsInstance();

            SelectObjectsRetVal retVal = SelectObjectsRetVal.OK;
            AcadHandlesList selected = ACADUtils.SelectObjects(
                AppConstants.ApplicationName + " Select an LK Systems floor-heating manifold", ref retVal, true);
            if (retVal != SelectObjectsRetVal.OK)
                return;

            string manifold = FindFloorHeatingManifold(magiComUtils, selected);
            if (manifold == null)
                throw new ApplicationException("No LK Systems floor-heating manifold is selected.");

            string systemId = magiComUtils.GetPartAttribute(manifold, "/part/system");
            MagiProjHeatingSystem system = magiComUtils.GetProjectSystems("Heating").FirstOrDefault(s => s.ID == systemId) as MagiProjHeatingSystem;
            if (system == null)
                throw new ApplicationException("Heating system data is missing.");

            ManifoldPredefinedCalcData calcData = new CalcDataDialog(system, magiComUtils.GetManifoldCalcData(manifold)).GetCalcData();
            if (calcData != null)
                magiComUtils.SetManifoldCalcData(manifold, calcData);
        }

        /// <summary>
        /// The manifold with predefined calculation data in the package of a selected part, or null.
        /// Entities that are no MagiCAD parts are passed over without an error.
        /// </summary>
        private static string FindFloorHeatingManifold(MagiComUtils magiComUtils, AcadHandlesList selected)
        {
            bool logErrors = magiComUtils.LogErrors;
            magiComUtils.LogErrors = false;
            try
            {
                return selected.SelectMany(handle => magiComUtils.GetPackagePartList(handle.ToUpper()))
                    .FirstOrDefault(part => magiComUtils.IsPartOfType(part, "EWAPART_MANIFOLD") && magiComUtils.GetManifoldCalcData(part) != null);
            }
            finally
            {
                magiComUtils.LogErrors = logErrors;
            }
        }
    }
}
