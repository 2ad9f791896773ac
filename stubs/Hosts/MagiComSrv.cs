// Stand-in for MagiCAD's COM server (MagiComSrv), not MagiCAD: the two interfaces with the methods
// that the plug-in's MagiCOM wrapper calls, and the server class behind the "MagiComSrv.MagiCAD"
// ProgId. Its parts are entities of the AutoCAD stand-in's drawing, so handles agree. It keeps part
// attributes and packages, answers the XML that Welvidor's MagiComUtils sends, and reads the
// project's systems and pipe series from MagiComSrvProject.xml beside it. A failed call returns a
// negative code and getLastError answers <Error><ErrorMsg>why</ErrorMsg></Error>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace MagiComSrv
{
    /// <summary>
    /// Answers the COM calls through the MagiCAD class, which keeps its parts both in a list and in
    /// the active AutoCAD drawing, and loads the project XML once from the assembly's folder and
    /// then edits it only in memory. Every public call goes through Run, which clears lastError,
    /// returns the call's code and turns any exception into -1 with its message saved for
    /// getLastError. Parts are looked up by hexadecimal handle. Their attributes are stored under
    /// "/part/" plus the lower-cased request attribute name, and selectPart matches parts on that
    /// same form. A package is every unerased part that shares one MainPart, so merging and moving
    /// act on that whole set. The ten calls routed through NotProvided always fail with -9.
    /// </summary>
    public interface IMagiCAD201104
    {
        string getLastError();
        int getVersion();
        int getPartAtt(string PartHandle, string AttName, out string AttrValue);
        int setPartAtt(string PartHandle, string AttName, string AttrValue);
        int getPartAttPoint(string PartHandle, string AttName, out double x, out double y, out double z);
        int setPartAttPoint(string PartHandle, string AttName, double x, double y, double z);
        int getPartAttDouble(string PartHandle, string AttName, out double AttrValue);
        int setPartAttDouble(string PartHandle, string AttName, double AttrValue);
        int createPart(string XmlParams, out string PartHandle);
        int selectPart(string XmlParams, out string HandleList);
        int createConnectionStub(string XmlParams, out string PartHandle);
        int setBinVariableSize(int IVar, int SizeInBytes);
        int setBinVariableData(int IVar, int OffsetInBytes, string HexData);
        int freeBinVariable(int IVar);
        int manageProductData(string XmlParams);
        int erasePart(string XmlParams);
        int movePart(string XmlParams);
        int manageCalculationDatabase(string XmlParams, out string XMLResults);
        int selectProduct(string XmlParams);
        int calculate(string XmlParams);
    }

    public interface IMagiCAD202107
    {
        int getProductQpdStreamAsBase64(out string datasetQpdStreamBase64);
    }

    /// <summary>
    /// A MagiCAD part: an entity with attributes, a position and the main part of its package.
    /// </summary>
    public class MagiPart : Entity
    {
        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();
        public Point3d Position { get; set; }
        public MagiPart MainPart { get; set; }
    }

    /// <summary>
    /// The running MagiCAD's COM server. Requests are XML elements whose attributes carry the
    /// values: createPart takes Type (EWAPART_PACKAGE with Parts merges parts into one package),
    /// the part's attributes and Position; manageProductData AddProduct puts a product into the
    /// project under its UserCode; manageCalculationDatabase Query reads a table (Systems,
    /// PipeSeries, Products), filtered by the other attributes; selectPart finds parts by their
    /// attributes; movePart moves a part's whole package by X, Y, Z.
    /// </summary>
    public class MagiCAD : IMagiCAD201104, IMagiCAD202107
    {
        private readonly XElement project = XElement.Load(Path.Combine(Path.GetDirectoryName(typeof(MagiCAD).Assembly.Location), "MagiComSrvProject.xml"));
        private readonly List<MagiPart> parts = new List<MagiPart>();
        private string lastError = string.Empty;

        private static Document Drawing => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        private int Run(Func<int> call)
        {
            lastError = string.Empty;
            try { return call(); }
            catch (Exception ex) { return Fail(-1, ex.Message); }
        }

        private int Fail(int code, string message)
        {
            lastError = new XElement("Error", new XElement("ErrorMsg", message)).ToString();
            return code;
        }

        private MagiPart Part(string handle)
        {
            using (Transaction trans = Drawing.TransactionManager.StartTransaction())
                return trans.GetObject(Drawing.Database.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0), OpenMode.ForRead) as MagiPart
                    ?? throw new Exception(handle + " is not a MagiCAD part");
        }

        private IEnumerable<MagiPart> Package(MagiPart part) => parts.Where(p => p.MainPart == part.MainPart && !p.IsErased);

        private int Attribute(string handle, string name, out string value)
        {
            MagiPart part = Part(handle);
            if (name == "/part/package/mainpart")
                value = part.MainPart.Handle.ToString();
            else if (name == "/part/package/parts")
                value = string.Join(",", Package(part).Select(p => p.Handle.ToString()));
            else if (!part.Attributes.TryGetValue(name, out value))
                return Fail(-2, "Part " + handle + " has no attribute " + name);
            return 0;
        }

        public string getLastError() => lastError;

        public int getVersion() => Run(() => (int)project.Attribute("Version"));

        public int getPartAtt(string PartHandle, string AttName, out string AttrValue)
        {
            string value = string.Empty;
            int err = Run(() => Attribute(PartHandle, AttName, out value));
            AttrValue = value ?? string.Empty;
            return err;
        }

        public int setPartAtt(string PartHandle, string AttName, string AttrValue) => Run(() => { Part(PartHandle).Attributes[AttName] = AttrValue; return 0; });

        public int getPartAttDouble(string PartHandle, string AttName, out double AttrValue)
        {
            string value = null;
            int err = Run(() => Attribute(PartHandle, AttName, out value));
            AttrValue = err < 0 ? 0 : double.Parse(value, CultureInfo.InvariantCulture);
            return err;
        }

        public int setPartAttDouble(string PartHandle, string AttName, double AttrValue) =>
            setPartAtt(PartHandle, AttName, AttrValue.ToString("R", CultureInfo.InvariantCulture));

        /// <summary>
        /// A part placed at Position (or at the part named by ConnectTo) in a package of its own;
        /// a manifold's package also holds its branch part. Devices must be in the project first.
        /// </summary>
        public int createPart(string XmlParams, out string PartHandle)
        {
            string handle = string.Empty;
            int err = Run(() =>
            {
                XElement request = XElement.Parse(XmlParams);
                string type = (string)request.Attribute("Type");
                if (type == "EWAPART_PACKAGE")
                {
                    List<MagiPart> members = ((string)request.Attribute("Parts")).Split(',').Select(Part).ToList();
                    foreach (MagiPart member in members.SelectMany(Package).ToList())
                        member.MainPart = members[0];
                    handle = members[0].Handle.ToString();
                    return 0;
                }
                string userCode = (string)request.Attribute("UserCode");
                string file = (string)request.Attribute("File");
                if (file == null && !project.Element("Products").Elements().Any(p => (string)p.Attribute("UserCode") == userCode))
                    return Fail(-3, "No product with user code " + userCode + " in the project");
                if (file != null && !File.Exists(file))
                    return Fail(-4, "File not found: " + file);
                XElement at = request.Element("Position");
                string connectTo = (string)request.Attribute("ConnectTo");
                Point3d position = connectTo != null ? Part(connectTo).Position
                    : at == null ? Point3d.Origin : new Point3d((double)at.Attribute("X"), (double)at.Attribute("Y"), (double)at.Attribute("Z"));
                MagiPart part = AddPart(request, position, null);
                if (type == "EWAPART_MANIFOLD")
                    AddPart(new XElement("Part", new XAttribute("Type", "EWAPART_EXTPART_NBRANCH"), request.Attribute("System")), position, part);
                handle = part.Handle.ToString();
                return 0;
            });
            PartHandle = handle;
            return err;
        }

        private MagiPart AddPart(XElement request, Point3d position, MagiPart mainPart)
        {
            MagiPart part = new MagiPart { Position = position };
            foreach (XAttribute attribute in request.Attributes())
                part.Attributes["/part/" + attribute.Name.LocalName.ToLowerInvariant()] = attribute.Value;
            Drawing.Database.Append(part);
            part.MainPart = mainPart ?? part;
            parts.Add(part);
            return part;
        }

        public int selectPart(string XmlParams, out string HandleList)
        {
            string handles = string.Empty;
            int err = Run(() =>
            {
                XElement request = XElement.Parse(XmlParams);
                handles = string.Join(",", parts.Where(p => !p.IsErased && request.Attributes().All(a =>
                    p.Attributes.TryGetValue("/part/" + a.Name.LocalName.ToLowerInvariant(), out string v) && v == a.Value)).Select(p => p.Handle.ToString()));
                return 0;
            });
            HandleList = handles;
            return err;
        }

        public int manageProductData(string XmlParams) => Run(() =>
        {
            XElement request = XElement.Parse(XmlParams);
            string file = (string)request.Attribute("File");
            if (!File.Exists(file))
                return Fail(-4, "Product data file not found: " + file);
            XElement products = project.Element("Products");
            products.Elements().Where(p => (string)p.Attribute("UserCode") == (string)request.Attribute("UserCode")).Remove();
            products.Add(new XElement("Product", request.Attributes()));
            return 0;
        });

        public int movePart(string XmlParams) => Run(() =>
        {
            XElement request = XElement.Parse(XmlParams);
            Vector3d by = new Vector3d((double)request.Attribute("X"), (double)request.Attribute("Y"), (double)request.Attribute("Z"));
            foreach (MagiPart part in Package(Part((string)request.Attribute("Handle"))))
                part.Position = part.Position + by;
            return 0;
        });

        public int manageCalculationDatabase(string XmlParams, out string XMLResults)
        {
            string results = string.Empty;
            int err = Run(() =>
            {
                XElement request = XElement.Parse(XmlParams);
                XElement table = project.Element((string)request.Attribute("Table"));
                if (table == null)
                    return Fail(-5, "No table " + (string)request.Attribute("Table"));
                IEnumerable<XAttribute> filter = request.Attributes().Where(a => a.Name != "Table");
                results = new XElement(table.Name, table.Elements().Where(e => filter.All(f => (string)e.Attribute(f.Name) == f.Value))).ToString();
                return 0;
            });
            XMLResults = results;
            return err;
        }

        private int NotProvided(string call) => Run(() => Fail(-9, call + " is not provided by the stand-in"));

        public int getPartAttPoint(string PartHandle, string AttName, out double x, out double y, out double z) { x = y = z = 0; return NotProvided("getPartAttPoint"); }
        public int setPartAttPoint(string PartHandle, string AttName, double x, double y, double z) => NotProvided("setPartAttPoint");
        public int erasePart(string XmlParams) => NotProvided("erasePart");
        public int createConnectionStub(string XmlParams, out string PartHandle) { PartHandle = string.Empty; return NotProvided("createConnectionStub"); }
        public int setBinVariableSize(int IVar, int SizeInBytes) => NotProvided("setBinVariableSize");
        public int setBinVariableData(int IVar, int OffsetInBytes, string HexData) => NotProvided("setBinVariableData");
        public int freeBinVariable(int IVar) => NotProvided("freeBinVariable");
        public int selectProduct(string XmlParams) => NotProvided("selectProduct");
        public int calculate(string XmlParams) => NotProvided("calculate");
        public int getProductQpdStreamAsBase64(out string datasetQpdStreamBase64) { datasetQpdStreamBase64 = string.Empty; return NotProvided("getProductQpdStreamAsBase64"); }
    }
}
