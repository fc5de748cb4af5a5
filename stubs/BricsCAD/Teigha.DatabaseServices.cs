// Stand-in for BricsCAD's Teigha.DatabaseServices (TD_Mgd): an in-memory drawing database with transactions, blocks, references, attributes and XData.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Teigha.Geometry;
using Teigha.Runtime;
using Exception = Teigha.Runtime.Exception;

namespace Teigha.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }

    public enum AttachmentPoint { BaseLeft = 0, BaseCenter, BaseRight, BaseAlign, MiddleCenter, BaseMid, BaseFit, TopLeft, MiddleLeft, BottomLeft }

    public enum DxfCode : short { ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001, ExtendedDataReal = 1040, ExtendedDataInteger32 = 1071 }

    public enum DwgVersion { Current = 0 }

    public struct ObjectId : IEquatable<ObjectId>
    {
        private readonly Database _db;
        private readonly long _handle;

        internal ObjectId(Database db, long handle) { _db = db; _handle = handle; }

        public static ObjectId Null => default(ObjectId);
        public bool IsNull => _db == null;
        public Database Database => _db;
        internal long Handle => _handle;

        public DBObject GetObject(OpenMode mode)
        {
            if (IsNull) throw new Exception(ErrorStatus.InvalidInput, "null ObjectId");
            var tr = _db.TransactionManager.TopTransaction;
            return tr != null ? tr.GetObject(this, mode) : _db.Open(this, mode);
        }

        public bool Equals(ObjectId other) => _db == other._db && _handle == other._handle;
        public override bool Equals(object obj) => obj is ObjectId id && Equals(id);
        public override int GetHashCode() => _handle.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public override string ToString() => "(" + _handle + ")";
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer : IEnumerable<TypedValue>, IDisposable
    {
        private readonly List<TypedValue> _values = new List<TypedValue>();
        public ResultBuffer(params TypedValue[] values) { _values.AddRange(values); }
        public void Add(TypedValue value) => _values.Add(value);
        public TypedValue[] AsArray() => _values.ToArray();
        public IEnumerator<TypedValue> GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(DBObject dbObject) { DBObject = dbObject; }
        public DBObject DBObject { get; }
    }

    public abstract class DBObject : IDisposable
    {
        // XData per registered application, in the order they were first set.
        internal readonly List<KeyValuePair<string, List<TypedValue>>> _xdata = new List<KeyValuePair<string, List<TypedValue>>>();
        internal bool _open = true;
        internal bool _write = true;

        public ObjectId ObjectId { get; internal set; }
        public ObjectId OwnerId { get; internal set; }
        public Database Database => ObjectId.Database;
        public bool IsErased { get; internal set; }
        public bool IsReadEnabled => _open && !IsErased;
        public bool IsWriteEnabled => _open && _write && !IsErased;

        public void UpgradeOpen()
        {
            if (!_open) throw new Exception(ErrorStatus.NotOpenForWrite, "object is not open");
            _write = true;
        }

        public ResultBuffer XData
        {
            get
            {
                if (_xdata.Count == 0) return null;
                var rb = new ResultBuffer();
                foreach (var app in _xdata)
                {
                    rb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, app.Key));
                    foreach (var v in app.Value) rb.Add(v);
                }
                return rb;
            }
            set
            {
                if (value == null) return;
                List<TypedValue> current = null;
                foreach (var tv in value)
                {
                    if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
                    {
                        string app = (string)tv.Value;
                        if (Database != null && !((RegAppTable)Database.Open(Database.RegAppTableId, OpenMode.ForRead)).Has(app))
                            throw new Exception(ErrorStatus.RegAppIdNotFound, app);
                        _xdata.RemoveAll(x => string.Equals(x.Key, app, StringComparison.OrdinalIgnoreCase));
                        current = new List<TypedValue>();
                        _xdata.Add(new KeyValuePair<string, List<TypedValue>>(app, current));
                    }
                    else if (current == null)
                        throw new Exception(ErrorStatus.InvalidInput, "XData must start with a registered application name (1001)");
                    else
                        current.Add(tv);
                }
            }
        }

        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            var app = _xdata.FirstOrDefault(x => string.Equals(x.Key, applicationName, StringComparison.OrdinalIgnoreCase));
            if (app.Key == null) return null;
            var rb = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, app.Key));
            foreach (var v in app.Value) rb.Add(v);
            return rb;
        }

        /// <summary>Ids of the objects this one owns (erased with it).</summary>
        internal virtual IEnumerable<ObjectId> OwnedIds => Enumerable.Empty<ObjectId>();
        internal virtual void RemoveOwned(ObjectId id) { }

        public void Dispose() { }
    }

    public class TransactionManager
    {
        private readonly Database _db;
        internal readonly Stack<Transaction> _stack = new Stack<Transaction>();
        internal TransactionManager(Database db) { _db = db; }

        public Transaction TopTransaction => _stack.Count > 0 ? _stack.Peek() : null;

        public Transaction StartTransaction()
        {
            var tr = new Transaction(_db);
            _stack.Push(tr);
            return tr;
        }
    }

    /// <summary>Objects added while it is the top transaction are erased again unless it is committed.</summary>
    public class Transaction : IDisposable
    {
        private readonly Database _db;
        internal readonly List<DBObject> _created = new List<DBObject>();
        private readonly List<DBObject> _opened = new List<DBObject>();
        private bool _ended;

        internal Transaction(Database db) { _db = db; }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            var obj = _db.Open(id, mode);
            _opened.Add(obj);
            return obj;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (!add) _db.EraseObject(obj);
        }

        public void Commit()
        {
            if (_ended) return;
            End();
            var outer = _db.TransactionManager.TopTransaction;
            if (outer != null) outer._created.AddRange(_created);
        }

        public void Abort()
        {
            if (_ended) return;
            End();
            for (int i = _created.Count - 1; i >= 0; i--)
                _db.EraseObject(_created[i]);
        }

        private void End()
        {
            _ended = true;
            if (_db.TransactionManager._stack.Count > 0 && _db.TransactionManager._stack.Peek() == this)
                _db.TransactionManager._stack.Pop();
            foreach (var o in _opened.Concat(_created)) { o._open = false; o._write = false; }
        }

        public void Dispose() => Abort();
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class RegAppTableRecord : SymbolTableRecord { }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        internal readonly Dictionary<string, ObjectId> _records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public ObjectId this[string name]
        {
            get
            {
                if (!_records.TryGetValue(name, out var id)) throw new Exception(ErrorStatus.KeyNotFound, name);
                return id;
            }
        }

        public bool Has(string name) => _records.ContainsKey(name);

        public ObjectId Add(SymbolTableRecord record)
        {
            // A duplicate name throws with InvalidInput in this stub, whereas the real symbol
            // table reports a duplicate record name with its own error status.
            if (string.IsNullOrEmpty(record.Name) || Has(record.Name)) throw new Exception(ErrorStatus.InvalidInput, "duplicate or empty name: " + record.Name);
            var id = Database.AddObject(record, ObjectId);
            _records.Add(record.Name, id);
            return id;
        }

        internal override IEnumerable<ObjectId> OwnedIds => _records.Values.ToList();
        internal override void RemoveOwned(ObjectId id)
        {
            foreach (var kv in _records.Where(kv => kv.Value == id).ToList()) _records.Remove(kv.Key);
        }

        public IEnumerator<ObjectId> GetEnumerator() => _records.Values.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockTable : SymbolTable { }
    public class RegAppTable : SymbolTable { }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";
        internal readonly List<ObjectId> _entities = new List<ObjectId>();

        public Point3d Origin { get; set; } = Point3d.Origin;

        /// <summary>The stand-in's form of a dynamic block: its parameters by name, with their default values.</summary>
        public Dictionary<string, object> DynamicParameters { get; } = new Dictionary<string, object>();

        public bool IsDynamicBlock => DynamicParameters.Count > 0;

        public bool HasAttributeDefinitions =>
            _entities.Any(id => Database.TryGet(id) is AttributeDefinition);

        public ObjectId AppendEntity(Entity entity)
        {
            var id = Database.AddObject(entity, ObjectId);
            _entities.Add(id);
            return id;
        }

        internal override IEnumerable<ObjectId> OwnedIds => _entities.ToList();
        internal override void RemoveOwned(ObjectId id) => _entities.Remove(id);

        public IEnumerator<ObjectId> GetEnumerator() => _entities.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Entity : DBObject
    {
        public string Layer { get; set; } = "0";
        public virtual void TransformBy(Matrix3d transform) { }
    }

    public class Line : Entity
    {
        public Line() { }
        public Line(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
        public override void TransformBy(Matrix3d m) { StartPoint = StartPoint.TransformBy(m); EndPoint = EndPoint.TransformBy(m); }
    }

    public class Circle : Entity
    {
        public Circle() { }
        /// <summary>
        /// The normal argument is ignored in this stub and no Normal is kept, unlike the real
        /// Circle, which stores the normal it is given.
        /// </summary>
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; Radius = radius; }
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        /// <summary>
        /// Only the centre moves here, so a scaling transform leaves Radius unchanged, unlike the
        /// real Circle, whose radius scales with the matrix.
        /// </summary>
        public override void TransformBy(Matrix3d m) { Center = Center.TransformBy(m); }
    }

    public class Arc : Circle
    {
        public Arc() { }
        public Arc(Point3d center, double radius, double startAngle, double endAngle) : base(center, Vector3d.ZAxis, radius) { StartAngle = startAngle; EndAngle = endAngle; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public override void TransformBy(Matrix3d m) { base.TransformBy(m); StartAngle += m.RotationAngle; EndAngle += m.RotationAngle; }
    }

    /// <summary>Lightweight polyline (vertices only).</summary>
    public class Polyline : Entity
    {
        internal readonly List<Point3d> _vertices = new List<Point3d>();
        public int NumberOfVertices => _vertices.Count;
        public bool Closed { get; set; }
        public Point3d GetPoint3dAt(int index) => _vertices[index];
        public override void TransformBy(Matrix3d m) { for (int i = 0; i < _vertices.Count; i++) _vertices[i] = _vertices[i].TransformBy(m); }
    }

    public class DBText : Entity
    {
        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public AttachmentPoint Justify { get; set; } = AttachmentPoint.BaseLeft;
        public string TextString { get; set; } = "";
        public double Height { get; set; } = 2.5;
        public double Rotation { get; set; }
        public override void TransformBy(Matrix3d m) { Position = Position.TransformBy(m); AlignmentPoint = AlignmentPoint.TransformBy(m); Rotation += m.RotationAngle; }
    }

    public class AttributeDefinition : DBText
    {
        public string Tag { get; set; } = "";
        public string Prompt { get; set; } = "";
        public bool Constant { get; set; }
        public bool IsMTextAttributeDefinition { get; set; }
    }

    public class AttributeReference : DBText
    {
        public string Tag { get; set; } = "";
        public bool IsMTextAttribute { get; set; }

        /// <summary>Takes the definition's tag, style and placement under the block's transform; the text stays as set.</summary>
        public void SetAttributeFromBlock(AttributeDefinition definition, Matrix3d blockTransform)
        {
            Tag = definition.Tag;
            Height = definition.Height;
            Justify = definition.Justify;
            IsMTextAttribute = definition.IsMTextAttributeDefinition;
            Position = definition.Position.TransformBy(blockTransform);
            AlignmentPoint = definition.AlignmentPoint.TransformBy(blockTransform);
            Rotation = definition.Rotation + blockTransform.RotationAngle;
        }

        /// <summary>
        /// Empty in this stub, so the multiline text contents are never rebuilt; the real method
        /// regenerates the attribute's MText from its current properties.
        /// </summary>
        public void UpdateMTextAttribute() { }

        /// <summary>Places a justified attribute at its alignment point.</summary>
        public void AdjustAlignment(Database database)
        {
            // The stub just copies AlignmentPoint into Position for any justification other than
            // BaseLeft, while the real method works out the insertion point from the text's
            // measured extents and its justification.
            if (Justify != AttachmentPoint.BaseLeft) Position = AlignmentPoint;
        }
    }

    public class AttributeCollection : IEnumerable<ObjectId>
    {
        private readonly BlockReference _owner;
        internal readonly List<ObjectId> _ids = new List<ObjectId>();
        internal AttributeCollection(BlockReference owner) { _owner = owner; }

        public int Count => _ids.Count;

        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            if (_owner.Database == null) throw new Exception(ErrorStatus.InvalidInput, "the block reference is not in a database");
            var id = _owner.Database.AddObject(attribute, _owner.ObjectId);
            _ids.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => _ids.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DynamicBlockReferenceProperty
    {
        private readonly BlockReference _owner;
        internal DynamicBlockReferenceProperty(BlockReference owner, string name) { _owner = owner; PropertyName = name; }
        public string PropertyName { get; }
        public object Value
        {
            get => _owner._dynamicValues.TryGetValue(PropertyName, out var v) ? v : _owner.Definition?.DynamicParameters[PropertyName];
            // Any value is stored here without a check, unlike the real dynamic property, which
            // rejects values that are read-only, out of range or outside the allowed set.
            set => _owner._dynamicValues[PropertyName] = value;
        }
    }

    public class DynamicBlockReferencePropertyCollection : IEnumerable<DynamicBlockReferenceProperty>
    {
        private readonly List<DynamicBlockReferenceProperty> _props;
        internal DynamicBlockReferencePropertyCollection(List<DynamicBlockReferenceProperty> props) { _props = props; }
        public int Count => _props.Count;
        public DynamicBlockReferenceProperty this[int index] => _props[index];
        public IEnumerator<DynamicBlockReferenceProperty> GetEnumerator() => _props.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockReference : Entity
    {
        internal readonly Dictionary<string, object> _dynamicValues = new Dictionary<string, object>();

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
            AttributeCollection = new AttributeCollection(this);
        }

        public ObjectId BlockTableRecord { get; internal set; }
        public Point3d Position { get; set; }
        public double Rotation { get; set; }
        public AttributeCollection AttributeCollection { get; }

        internal BlockTableRecord Definition => BlockTableRecord.IsNull ? null : BlockTableRecord.Database.TryGet(BlockTableRecord) as BlockTableRecord;

        public string BlockName => Definition?.Name;

        public Matrix3d BlockTransform
        {
            get
            {
                var origin = Definition?.Origin ?? Point3d.Origin;
                // The transform here is only displacement times rotation times the shift from the
                // definition origin, with no scale factors or normal, unlike the real
                // BlockTransform, which also applies the reference's scale and normal.
                return Matrix3d.Displacement(new Vector3d(Position.X, Position.Y, Position.Z))
                    * Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Point3d.Origin)
                    * Matrix3d.Displacement(new Vector3d(-origin.X, -origin.Y, -origin.Z));
            }
        }

        public bool IsDynamicBlock => Definition != null && Definition.IsDynamicBlock;

        public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection =>
            new DynamicBlockReferencePropertyCollection(Definition == null ? new List<DynamicBlockReferenceProperty>()
                : Definition.DynamicParameters.Keys.Select(k => new DynamicBlockReferenceProperty(this, k)).ToList());

        public override void TransformBy(Matrix3d m)
        {
            // Only Position and Rotation are updated in this stub, so any scaling in the matrix is
            // dropped, whereas the real BlockReference also changes its scale factors.
            Position = Position.TransformBy(m);
            Rotation += m.RotationAngle;
        }

        internal override IEnumerable<ObjectId> OwnedIds => AttributeCollection._ids.ToList();
        internal override void RemoveOwned(ObjectId id) => AttributeCollection._ids.Remove(id);
    }
}
