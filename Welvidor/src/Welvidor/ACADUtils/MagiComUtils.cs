using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using Welvidor.ACADUtils.Data;

namespace Welvidor.ACADUtils
{
    /// <summary>
    /// Process-wide MagiCAD operations over one MagiCOM wrapper. Requests go to MagiCAD as XML
    /// elements whose attributes carry the values; part data is read and written as part
    /// attributes.
    /// </summary>
    public class MagiComUtils
    {
        private static readonly object lockobject = new object();

        private static MagiComUtils INSTANCE = null;

        private readonly MagiCOM mMagiCOM = new MagiCOM();

        public static MagiComUtils GetMagiComUtilsInstance()
        {
            if (INSTANCE == null)
            {
                lock (lockobject)
                {
                    if (INSTANCE == null)
                        INSTANCE = new MagiComUtils();
                }
            }

            return INSTANCE;
        }

        public bool TrackCalls
        {
            get { return mMagiCOM.TrackCalls; }
            set { mMagiCOM.TrackCalls = value; }
        }

        public bool LogErrors
        {
            get { return mMagiCOM.LogErrors; }
            set { mMagiCOM.LogErrors = value; }
        }

        public bool LogEverything
        {
            get { return mMagiCOM.LogEverything; }
            set { mMagiCOM.LogEverything = value; }
        }

        public bool IsMagiCADLoaded()
        {
            return mMagiCOM.IsLoaded();
        }

        public int GetVersion()
        {
            return mMagiCOM.GetVersion();
        }

        /// <summary>
        /// The attribute's text, or an empty text when MagiCAD has none (with LogErrors off).
        /// </summary>
        public string GetPartAttribute(string partHandle, string attributeName)
        {
            string value;
            mMagiCOM.GetPartAtt(partHandle, attributeName, out value);
            return value;
        }

        public int SetPartAttribute<T>(string partHandle, string attributeName, T value)
        {
            if (value is double)
                return mMagiCOM.SetPartAttDouble(partHandle, attributeName, Convert.ToDouble(value));
            return mMagiCOM.SetPartAtt(partHandle, attributeName, Convert.ToString(value));
        }

        public bool IsPartOfType(string partHandle, string partType)
        {
            return GetPartAttribute(partHandle, "/part/type") == partType;
        }

        public string GetPackageMainPart(string partHandle)
        {
            return GetPartAttribute(partHandle, "/part/package/mainpart");
        }

        public AcadHandlesList GetPackagePartList(string partHandle)
        {
            AcadHandlesList handles = new AcadHandlesList();
            foreach (string handle in GetPartAttribute(partHandle, "/part/package/parts").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                handles.Add(handle);
            return handles;
        }

        /// <summary>
        /// Puts the product of a QPD file into the project under the user code, replacing the
        /// product that had it.
        /// </summary>
        public int AddDeviceToMagiCADProject(string qpdFileName, string classType, string userCode, string qpdId, string productId)
        {
            return mMagiCOM.ManageProductData(new XElement("AddProduct", new XAttribute("File", qpdFileName), new XAttribute("ClassType", classType),
                new XAttribute("UserCode", userCode), new XAttribute("QPDID", qpdId), new XAttribute("ProductID", productId)).ToString());
        }

        public bool IsUserCodeInUse(string userCode)
        {
            return Query("Products", new XAttribute("UserCode", userCode)).Any();
        }

        /// <summary>
        /// Creates a manifold of a product already in the project; its predefined calculation
        /// data is written to it when given. Returns the manifold's handle.
        /// </summary>
        public string CreateManifold(string classType, string userCode, string qpdId, string productId, string partType, string systemId,
            MagiDefines.EWA_SystemType systemType, Point3D position, Vector3D direction, Vector3D normal,
            MagiDefines.EWA_SystemType returnSystemType, ManifoldPredefinedCalcData predefinedCalcData)
        {
            string handle = CreatePart(new XElement("CreatePart", new XAttribute("Type", partType), new XAttribute("ClassType", classType),
                new XAttribute("UserCode", userCode), new XAttribute("QPDID", qpdId), new XAttribute("ProductID", productId),
                new XAttribute("System", systemId), new XAttribute("SystemType", (int)systemType), new XAttribute("ReturnSystemType", (int)returnSystemType),
                Place(position, direction, normal)));
            if (predefinedCalcData != null && AcadHandlesList.IsRealAcadHandle(handle))
                SetManifoldCalcData(handle, predefinedCalcData);
            return handle;
        }

        /// <summary>
        /// Creates a valve of a product already in the project, connected to a part.
        /// </summary>
        public string CreateValve(string classType, string userCode, string systemId, MagiDefines.EWA_SystemType systemType, string connectToHandle,
            bool isStraight, double fitOnLength)
        {
            return CreatePart(new XElement("CreatePart", new XAttribute("Type", "EWAPART_VALVE"), new XAttribute("ClassType", classType),
                new XAttribute("UserCode", userCode), new XAttribute("System", systemId), new XAttribute("SystemType", (int)systemType),
                new XAttribute("ConnectTo", connectToHandle), new XAttribute("Straight", isStraight), new XAttribute("FitOnLength", fitOnLength)));
        }

        /// <summary>
        /// Creates a cabinet from a model of a DDQ file with its parameters.
        /// </summary>
        public string CreateCabinet(string ddqFileName, string qModelName, string qModelParams, string userCode, string systemId,
            Point3D position, Vector3D direction, Vector3D normal)
        {
            return CreatePart(new XElement("CreatePart", new XAttribute("Type", "EWAPART_QMODEL"), new XAttribute("File", ddqFileName),
                new XAttribute("Model", qModelName), new XAttribute("Params", qModelParams), new XAttribute("UserCode", userCode),
                new XAttribute("System", systemId), Place(position, direction, normal)));
        }

        /// <summary>
        /// Joins the parts into one package whose main part is the first; returns its handle.
        /// </summary>
        public string CreateProductPackage(AcadHandlesList parts)
        {
            return CreatePart(new XElement("CreatePart", new XAttribute("Type", "EWAPART_PACKAGE"), new XAttribute("Parts", string.Join(",", parts))));
        }

        /// <summary>
        /// Moves the whole package of the part by the vector, in world coordinates.
        /// </summary>
        public int MovePart(string partHandle, Vector3D moveBy)
        {
            return mMagiCOM.MovePart(new XElement("MovePart", new XAttribute("Handle", partHandle),
                new XAttribute("X", moveBy.X), new XAttribute("Y", moveBy.Y), new XAttribute("Z", moveBy.Z)).ToString());
        }

        /// <summary>
        /// The project's systems of a kind: "Heating" gives the heating systems, as
        /// MagiProjHeatingSystem with their liquid; any other kind the water systems.
        /// </summary>
        public List<MagiProjSystem> GetProjectSystems(string systemKind)
        {
            MagiDefines.EWA_SystemType[] types = systemKind == "Heating"
                ? new[] { MagiDefines.EWA_SystemType.EWA_SYSTEMTYPE_HEAT, MagiDefines.EWA_SystemType.EWA_SYSTEMTYPE_HEAT_RETURN }
                : new[] { MagiDefines.EWA_SystemType.EWA_SYSTEMTYPE_WATER, MagiDefines.EWA_SystemType.EWA_SYSTEMTYPE_WATER_WARM, MagiDefines.EWA_SystemType.EWA_SYSTEMTYPE_WATER_RETURN };

            List<MagiProjSystem> systems = new List<MagiProjSystem>();
            foreach (XElement s in Query("Systems"))
            {
                MagiDefines.EWA_SystemType type = (MagiDefines.EWA_SystemType)(int)s.Attribute("Type");
                if (!types.Contains(type))
                    continue;
                string id = (string)s.Attribute("ID"), name = (string)s.Attribute("Name"), userCode = (string)s.Attribute("UserCode");
                XElement liquid = s.Element("Liquid");
                systems.Add(systemKind != "Heating" ? new MagiProjSystem(id, name, type, userCode) : new MagiProjHeatingSystem(id, name, type, userCode,
                    liquid == null ? null : new MagiProjLiquid((double)liquid.Attribute("HeatCapacity"), (double)liquid.Attribute("Density")),
                    (double?)s.Attribute("TemperatureDifference") ?? 0));
            }
            return systems;
        }

        public List<MagiProjPipeSerie> GetPipeSeries()
        {
            return Query("PipeSeries").Select(p => new MagiProjPipeSerie((string)p.Attribute("ID"), (string)p.Attribute("UserCode"), (string)p.Attribute("Name"))).ToList();
        }

        /// <summary>
        /// How far a pipe of the series and diameter goes into its fitting; 0 when the series has
        /// no such size.
        /// </summary>
        public double GetPipeSeriesFitOnLength(string pipeSerieId, double diameter)
        {
            return Query("PipeSeries", new XAttribute("ID", pipeSerieId ?? string.Empty)).Elements("Size")
                .Where(s => (double)s.Attribute("Diameter") == diameter).Select(s => (double)s.Attribute("FitOnLength")).FirstOrDefault();
        }

        /// <summary>
        /// The predefined calculation data of a manifold, or null when it has none.
        /// </summary>
        public ManifoldPredefinedCalcData GetManifoldCalcData(string manifoldHandle)
        {
            bool logErrors = LogErrors;
            LogErrors = false;
            try
            {
                double deltaTMode, deltaT, heatingPower, pressureDrop;
                if (mMagiCOM.GetPartAttDouble(manifoldHandle, "/part/calcdata/deltatmode", out deltaTMode) < 0)
                    return null;
                mMagiCOM.GetPartAttDouble(manifoldHandle, "/part/calcdata/deltat", out deltaT);
                mMagiCOM.GetPartAttDouble(manifoldHandle, "/part/calcdata/heatingpower", out heatingPower);
                mMagiCOM.GetPartAttDouble(manifoldHandle, "/part/calcdata/pressuredrop", out pressureDrop);
                return new ManifoldPredefinedCalcData { DeltaT = deltaT, HeatingPower = heatingPower, PressureDrop = pressureDrop, DeltaTMode = (int)deltaTMode };
            }
            finally
            {
                LogErrors = logErrors;
            }
        }

        public void SetManifoldCalcData(string manifoldHandle, ManifoldPredefinedCalcData calcData)
        {
            mMagiCOM.SetPartAttDouble(manifoldHandle, "/part/calcdata/deltat", calcData.DeltaT);
            mMagiCOM.SetPartAttDouble(manifoldHandle, "/part/calcdata/heatingpower", calcData.HeatingPower);
            mMagiCOM.SetPartAttDouble(manifoldHandle, "/part/calcdata/pressuredrop", calcData.PressureDrop);
            mMagiCOM.SetPartAttDouble(manifoldHandle, "/part/calcdata/deltatmode", calcData.DeltaTMode);
        }

        private string CreatePart(XElement request)
        {
            string handle;
            mMagiCOM.CreatePart(request.ToString(), out handle);
            return handle;
        }

        private static XElement[] Place(Point3D position, Vector3D direction, Vector3D normal)
        {
            return new[]
            {
                new XElement("Position", new XAttribute("X", position.X), new XAttribute("Y", position.Y), new XAttribute("Z", position.Z)),
                new XElement("Direction", new XAttribute("X", direction.X), new XAttribute("Y", direction.Y), new XAttribute("Z", direction.Z)),
                new XElement("Normal", new XAttribute("X", normal.X), new XAttribute("Y", normal.Y), new XAttribute("Z", normal.Z))
            };
        }

        /// <summary>
        /// The rows of a table of the project's calculation database whose attributes match.
        /// </summary>
        private IEnumerable<XElement> Query(string table, params XAttribute[] filter)
        {
            string results;
            mMagiCOM.ManageCalculationDatabase(new XElement("Query", new XAttribute("Table", table), filter).ToString(), out results);
            return String.IsNullOrEmpty(results) ? Enumerable.Empty<XElement>() : XElement.Parse(results).Elements();
        }
    }
}
