// Stand-in for the AutoCAD .NET API (not AutoCAD): only the members that the plug-in calls. One
// active document whose drawing keeps its entities by handle in memory; the editor's prompts read
// the answer typed on standard input, as at AutoCAD's command line (a point "x,y,z", a number,
// entity handles; an empty line cancels). Geometry computes for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public Point3d TransformBy(Matrix3d m) { double[] r = m.Apply(X, Y, Z, 1); return new Point3d(r[0], r[1], r[2]); }
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d a, Vector3d v) => new Point3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z);
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public Vector3d TransformBy(Matrix3d m) { double[] r = m.Apply(X, Y, Z, 0); return new Vector3d(r[0], r[1], r[2]); }
        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public double GetAngleTo(Vector3d v) => Math.Acos(Math.Max(-1, Math.Min(1, (X * v.X + Y * v.Y + Z * v.Z) / (Length * v.Length))));
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public double Length => Math.Sqrt(X * X + Y * Y);
        public double Angle { get { double angle = Math.Atan2(Y, X); return angle < 0 ? angle + 2 * Math.PI : angle; } }
        public Vector2d RotateBy(double angle) => new Vector2d(X * Math.Cos(angle) - Y * Math.Sin(angle), X * Math.Sin(angle) + Y * Math.Cos(angle));
    }

    public struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis) { Origin = origin; Xaxis = xAxis; Yaxis = yAxis; Zaxis = zAxis; }
        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
        public Vector3d Zaxis { get; }
    }

    /// <summary>
    /// A 4 x 4 matrix taken from a row-major array, translation in the last column; the default
    /// value is the identity.
    /// </summary>
    public struct Matrix3d
    {
        private readonly Matrix<double> m;

        public Matrix3d(double[] data) { m = Matrix<double>.Build.DenseOfRowMajor(4, 4, data); }
        private Matrix3d(Matrix<double> matrix) { m = matrix; }
        private Matrix<double> M => m ?? DenseMatrix.CreateIdentity(4);

        public static Matrix3d Identity => new Matrix3d(DenseMatrix.CreateIdentity(4));
        public double this[int row, int column] => M[row, column];
        public Matrix3d Inverse() => new Matrix3d(M.Inverse());
        public static Matrix3d operator *(Matrix3d a, Matrix3d b) => new Matrix3d(a.M * b.M);

        public CoordinateSystem3d CoordinateSystem3d =>
            new CoordinateSystem3d(Point3d.Origin.TransformBy(this), Vector3d.XAxis.TransformBy(this), Vector3d.YAxis.TransformBy(this), Vector3d.ZAxis.TransformBy(this));

        internal double[] Apply(double x, double y, double z, double w) => (M * Vector<double>.Build.Dense(new[] { x, y, z, w })).ToArray();

        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
            Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis)
        {
            return Frame(toOrigin, toXAxis, toYAxis, toZAxis) * Frame(fromOrigin, fromXAxis, fromYAxis, fromZAxis).Inverse();
        }

        private static Matrix3d Frame(Point3d o, Vector3d x, Vector3d y, Vector3d z) =>
            new Matrix3d(new[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }

    public enum DxfCode { ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001, ExtendedDataInteger32 = 1071 }

    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() => Value.ToString("X");
    }

    public struct ObjectId
    {
        public ObjectId(Handle handle) { Handle = handle; }
        public Handle Handle { get; }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer : IEnumerable<TypedValue>
    {
        private readonly List<TypedValue> values;
        public ResultBuffer(params TypedValue[] values) { this.values = values.ToList(); }
        public TypedValue[] AsArray() => values.ToArray();
        public IEnumerator<TypedValue> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DBObject
    {
        // XData groups by application name, each starting with its 1001 item.
        private readonly Dictionary<string, List<TypedValue>> xdata = new Dictionary<string, List<TypedValue>>();

        public Database Database { get; internal set; }
        public ObjectId ObjectId { get; internal set; }
        public Handle Handle => ObjectId.Handle;
        public bool IsErased { get; private set; }
        public void Erase() { IsErased = true; }

        /// <summary>
        /// Setting XData replaces the groups of the applications it names (a group with no data
        /// removes them); each application must be registered and a string holds 255 characters
        /// at most.
        /// </summary>
        public ResultBuffer XData
        {
            get => xdata.Count == 0 ? null : new ResultBuffer(xdata.Values.SelectMany(v => v).ToArray());
            set
            {
                string app = null;
                foreach (TypedValue tv in value)
                {
                    if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
                    {
                        app = (string)tv.Value;
                        // The checks below throw System.Exception with a text code, where AutoCAD
                        // throws Autodesk.AutoCAD.Runtime.Exception with an ErrorStatus. This stub
                        // also allows setting XData on an object opened for read and has no limit
                        // on the total XData size of an object, unlike AutoCAD.
                        if (Database != null && !Database.RegApps.Has(app))
                            throw new System.Exception("eRegappIdNotFound: " + app);
                        xdata[app] = new List<TypedValue>();
                    }
                    else if (app == null)
                        throw new System.Exception("eBadDxfSequence");
                    else if (tv.Value is string s && s.Length > 255)
                        throw new System.Exception("eXdataSizeExceeded: a string holds 255 characters at most");
                    xdata[app].Add(tv);
                }
                foreach (string empty in xdata.Where(kv => kv.Value.Count == 1).Select(kv => kv.Key).ToList())
                    xdata.Remove(empty);
            }
        }

        public ResultBuffer GetXDataForApplication(string appName) =>
            xdata.TryGetValue(appName, out List<TypedValue> group) ? new ResultBuffer(group.ToArray()) : null;
    }

    public class Entity : DBObject
    {
        /// <summary>
        /// The base does nothing in this stub, so only Line is moved; in AutoCAD every entity
        /// transforms its own geometry.
        /// </summary>
        public virtual void TransformBy(Matrix3d transform) { }
    }

    public class Line : Entity
    {
        public Line(Point3d startPoint, Point3d endPoint) { StartPoint = startPoint; EndPoint = endPoint; }
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
        public override void TransformBy(Matrix3d transform) { StartPoint = StartPoint.TransformBy(transform); EndPoint = EndPoint.TransformBy(transform); }
    }

    public class DBDictionary : DBObject { }

    public class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class SymbolTable : DBObject
    {
        private readonly Dictionary<string, ObjectId> records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        public bool Has(string name) => records.ContainsKey(name);
        public ObjectId this[string name] => records[name];
        public ObjectId Add(SymbolTableRecord record) => records[record.Name] = Database.Append(record);
    }

    public class BlockTable : SymbolTable { }
    public class RegAppTable : SymbolTable { }
    public class RegAppTableRecord : SymbolTableRecord { }

    public class BlockTableRecord : SymbolTableRecord
    {
        public const string ModelSpace = "*Model_Space";
        public ObjectId AppendEntity(Entity entity) => Database.Append(entity);
    }

    /// <summary>
    /// The drawing: every object by its handle, handed out by transactions.
    /// </summary>
    public class Database
    {
        private readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        private long nextHandle = 0x100;

        public Database()
        {
            BlockTable blocks = new BlockTable();
            BlockTableId = Append(blocks);
            blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            RegApps = new RegAppTable();
            RegAppTableId = Append(RegApps);
        }

        public ObjectId BlockTableId { get; }
        public ObjectId RegAppTableId { get; }
        internal RegAppTable RegApps { get; }

        /// <summary>
        /// Adds an object to the drawing under a new handle.
        /// </summary>
        public ObjectId Append(DBObject obj)
        {
            obj.Database = this;
            obj.ObjectId = new ObjectId(new Handle(nextHandle++));
            objects[obj.Handle.Value] = obj;
            return obj.ObjectId;
        }

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            if (!objects.TryGetValue(objHandle.Value, out DBObject obj) || obj.IsErased)
                throw new System.Exception("eUnknownHandle: " + objHandle);
            return obj.ObjectId;
        }

        internal DBObject Get(ObjectId id) =>
            objects.TryGetValue(id.Handle.Value, out DBObject obj) && !obj.IsErased ? obj : throw new System.Exception("eWasErased: " + id.Handle);
    }

    public class TransactionManager
    {
        private readonly Database database;
        internal TransactionManager(Database database) { this.database = database; }
        public Transaction StartTransaction() => new Transaction(database);
    }

    public class Transaction : IDisposable
    {
        private readonly Database database;
        internal Transaction(Database database) { this.database = database; }
        /// <summary>
        /// This stub ignores the open mode and returns the live object, so writes to an object
        /// opened ForRead succeed; AutoCAD throws eNotOpenForWrite when an object opened for read
        /// is modified.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode) => database.Get(id);
        /// <summary>
        /// Does nothing in this stub, unlike AutoCAD, where the call is needed before a new object
        /// takes part in the transaction.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        /// <summary>
        /// Commit, Abort and Dispose do nothing in this stub, so each change is already in the
        /// drawing and cannot be rolled back. In AutoCAD, disposing a transaction that was not
        /// committed undoes its changes.
        /// </summary>
        public void Commit() { }
        public void Abort() { }
        public void Dispose() { }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { OK, Cancel, Error, Keyword, None }

    public class KeywordCollection : List<string>
    {
        /// <summary>
        /// The local and display names and the visible and enabled flags are ignored in this stub,
        /// which keeps only the global name; AutoCAD keeps all of them.
        /// </summary>
        public void Add(string globalName, string localName, string displayName, bool visible, bool enabled) { Add(globalName); }
    }

    public class PromptOptions
    {
        public PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
    }

    public class PromptDistanceOptions : PromptOptions
    {
        public PromptDistanceOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public class PromptSelectionOptions
    {
        public bool SingleOnly { get; set; }
        public bool SinglePickInSpace { get; set; }
        public string MessageForAdding { get; set; }
    }

    public class PromptResult
    {
        public PromptStatus Status { get; internal set; }
    }

    public class PromptPointResult : PromptResult
    {
        public Point3d Value { get; internal set; }
    }

    public class PromptDoubleResult : PromptResult
    {
        public double Value { get; internal set; }
    }

    public class PromptSelectionResult : PromptResult
    {
        public SelectionSet Value { get; internal set; }
    }

    public class SelectedObject
    {
        public SelectedObject(ObjectId id) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public class SelectionSet : List<SelectedObject> { }

    public class PromptDoubleResultEventArgs : EventArgs { }

    public class InputPointContext
    {
        public Point3d RawPoint { get; internal set; }
    }

    public class PointMonitorEventArgs : EventArgs
    {
        public InputPointContext Context { get; } = new InputPointContext();
    }

    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    /// <summary>
    /// The command line: each prompt is printed, and its answer is the next line of standard
    /// input. A typed point is also reported to PointMonitor, in world coordinates.
    /// </summary>
    public class Editor
    {
        private readonly Database database;
        internal Editor(Database database) { this.database = database; }

        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;
        public event PointMonitorEventHandler PointMonitor;

        private string Ask(string message)
        {
            Console.Write(message);
            string answer = Console.In.ReadLine();
            return answer?.Trim();
        }

        private bool TryPoint(string answer, out Point3d point)
        {
            double[] xyz = answer.Split(',').Select(s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : double.NaN).ToArray();
            point = Point3d.Origin;
            if (xyz.Length != 3 || xyz.Any(double.IsNaN))
                return false;
            point = new Point3d(xyz[0], xyz[1], xyz[2]);
            PointMonitorEventArgs e = new PointMonitorEventArgs();
            e.Context.RawPoint = point.TransformBy(CurrentUserCoordinateSystem);
            PointMonitor?.Invoke(this, e);
            return true;
        }

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            string answer = Ask(options.Message);
            PromptPointResult result = new PromptPointResult { Status = PromptStatus.Cancel };
            if (!string.IsNullOrEmpty(answer))
            {
                result.Status = TryPoint(answer, out Point3d point) ? PromptStatus.OK : PromptStatus.Error;
                result.Value = point;
            }
            return result;
        }

        /// <summary>
        /// A number, or a point whose distance from the base point is taken; an empty line ends
        /// with Keyword status where a keyword is offered.
        /// </summary>
        public PromptDoubleResult GetDistance(PromptDistanceOptions options)
        {
            string answer = Ask(options.Message);
            PromptDoubleResult result = new PromptDoubleResult { Status = PromptStatus.Cancel };
            if (answer == null)
                return result;
            if (answer.Length == 0)
                result.Status = options.Keywords.Count > 0 ? PromptStatus.Keyword : PromptStatus.Cancel;
            else if (double.TryParse(answer, NumberStyles.Float, CultureInfo.InvariantCulture, out double distance))
            {
                result.Value = distance;
                result.Status = PromptStatus.OK;
            }
            else if (TryPoint(answer, out Point3d point))
            {
                result.Value = (point - (options.UseBasePoint ? options.BasePoint : Point3d.Origin)).Length;
                result.Status = PromptStatus.OK;
            }
            else
                result.Status = PromptStatus.Error;
            return result;
        }

        /// <summary>
        /// Entity handles separated by spaces or commas; none of the drawing's is an error.
        /// </summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            string answer = Ask(options.MessageForAdding + ": ");
            PromptSelectionResult result = new PromptSelectionResult { Status = PromptStatus.Cancel };
            if (string.IsNullOrEmpty(answer))
                return result;
            SelectionSet set = new SelectionSet();
            foreach (string token in answer.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Handles that are unknown or erased are skipped without a message, and selection
                // stops at the first valid one when SingleOnly is set. AutoCAD has the user pick
                // objects on screen.
                try { set.Add(new SelectedObject(database.GetObjectId(false, new Handle(Convert.ToInt64(token, 16)), 0))); }
                catch (System.Exception) { }
                if (options.SingleOnly && set.Count > 0)
                    break;
            }
            result.Value = set;
            result.Status = set.Count > 0 ? PromptStatus.OK : PromptStatus.Error;
            return result;
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }

    public class Document
    {
        public Document()
        {
            Database = new Database();
            Editor = new Editor(Database);
            TransactionManager = new TransactionManager(Database);
        }

        public Database Database { get; }
        public Editor Editor { get; }
        public TransactionManager TransactionManager { get; }

        /// <summary>
        /// The stand-in runs no command, so there is nothing for the queued escapes to cancel.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) { }
        /// <summary>
        /// The lock does nothing in this stub, unlike AutoCAD, where it locks the document until it
        /// is disposed.
        /// </summary>
        public DocumentLock LockDocument() => new DocumentLock();
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; } = new Document();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        private static readonly Dictionary<string, object> systemVariables =
            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "ORTHOMODE", 0 } };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        /// <summary>
        /// This stub knows only ORTHOMODE, fixed at 0, and any other name throws
        /// KeyNotFoundException, while AutoCAD answers for all of its system variables.
        /// </summary>
        public static object GetSystemVariable(string name) => systemVariables[name];
    }
}
