// Stand-in for BricsCAD's Teigha.DatabaseServices.Database (TD_Mgd): drawing files are read and written here (DXF for real, DWG only in this stand-in's own binary form).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Teigha.Geometry;
using Teigha.Runtime;
using Exception = Teigha.Runtime.Exception;

namespace Teigha.DatabaseServices
{
    public class Database : IDisposable
    {
        private const string DwgMagic = "AC1032";
        private const string DwgStandIn = "stand-in drawing 1";
        private readonly Dictionary<long, DBObject> _objects = new Dictionary<long, DBObject>();
        private long _nextHandle = 0x20;

        /// <summary>
        /// Both flags are ignored, so every database gets model space, paper space and the ACAD
        /// application. A real database built with buildDefaultDrawing false starts empty, ready
        /// for ReadDwgFile or DxfIn.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            BlockTableId = AddObject(new BlockTable(), ObjectId.Null);
            RegAppTableId = AddObject(new RegAppTable(), ObjectId.Null);
            var bt = (BlockTable)Open(BlockTableId, OpenMode.ForWrite);
            CurrentSpaceId = bt.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            bt.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
            ((RegAppTable)Open(RegAppTableId, OpenMode.ForWrite)).Add(new RegAppTableRecord { Name = "ACAD" });
        }

        public ObjectId BlockTableId { get; }
        public ObjectId RegAppTableId { get; }
        public ObjectId CurrentSpaceId { get; }
        public TransactionManager TransactionManager { get; }
        public string Filename { get; private set; } = "";

        public event ObjectEventHandler ObjectAppended;

        internal ObjectId AddObject(DBObject obj, ObjectId owner)
        {
            var id = new ObjectId(this, _nextHandle++);
            obj.ObjectId = id;
            obj.OwnerId = owner;
            _objects.Add(id.Handle, obj);
            TransactionManager.TopTransaction?._created.Add(obj);
            ObjectAppended?.Invoke(this, new ObjectEventArgs(obj));
            return id;
        }

        internal DBObject TryGet(ObjectId id) =>
            id.Database == this && _objects.TryGetValue(id.Handle, out var o) && !o.IsErased ? o : null;

        internal DBObject Open(ObjectId id, OpenMode mode)
        {
            var obj = TryGet(id);
            if (obj == null) throw new Exception(ErrorStatus.WasErased, "object " + id + " is not in this database");
            obj._open = true;
            obj._write = obj._write || mode == OpenMode.ForWrite;
            return obj;
        }

        internal void EraseObject(DBObject obj)
        {
            if (obj.IsErased || obj.Database != this) return;
            foreach (var child in obj.OwnedIds)
            {
                var c = TryGet(child);
                if (c != null) EraseObject(c);
            }
            obj.IsErased = true;
            // The erased object leaves the table, so its id no longer resolves. The real database
            // keeps erased objects, which can still be opened as erased and unerased.
            _objects.Remove(obj.ObjectId.Handle);
            (TryGet(obj.OwnerId))?.RemoveOwned(obj.ObjectId);
        }

        private BlockTable Blocks => (BlockTable)Open(BlockTableId, OpenMode.ForRead);
        private BlockTableRecord Block(string name) => (BlockTableRecord)Open(Blocks[name], OpenMode.ForRead);

        /// <summary>Defines (or redefines) block blockName from the model space of source, with the blocks that it references.</summary>
        public ObjectId Insert(string blockName, Database source, bool preserveSourceDatabase)
        {
            // preserveSourceDatabase is ignored. Each entity is copied by writing it out and
            // reading it back, so the source stays unchanged either way.
            foreach (ObjectId id in source.Blocks)
            {
                var sbtr = (BlockTableRecord)source.Open(id, OpenMode.ForRead);
                if (!sbtr.Name.StartsWith("*") && !Blocks.Has(sbtr.Name) && sbtr.Name != blockName)
                    CopyBlock(sbtr, sbtr.Name);
            }
            return CopyBlock(source.Block(BlockTableRecord.ModelSpace), blockName);
        }

        private ObjectId CopyBlock(BlockTableRecord from, string name)
        {
            BlockTableRecord btr;
            if (Blocks.Has(name))
            {
                btr = Block(name);
                foreach (var id in btr.ToList()) EraseObject(TryGet(id));
                btr.DynamicParameters.Clear();
            }
            else
            {
                btr = new BlockTableRecord { Name = name };
                Blocks.Add(btr);
            }
            btr.Origin = from.Origin;
            foreach (var p in from.DynamicParameters) btr.DynamicParameters[p.Key] = p.Value;
            foreach (ObjectId id in from)
            {
                var ms = new MemoryStream();
                var w = new BinaryWriter(ms);
                WriteEntity(w, (Entity)from.Database.TryGet(id));
                ms.Position = 0;
                ReadEntityInto(new BinaryReader(ms), btr);
            }
            return btr.ObjectId;
        }

        #region DWG (the stand-in's own binary form)

        /// <summary>
        /// The version argument is ignored, and every file gets the same layout.
        /// </summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            using (var w = new BinaryWriter(File.Create(fileName)))
            {
                w.Write(System.Text.Encoding.ASCII.GetBytes(DwgMagic));
                w.Write(DwgStandIn);
                var apps = ((RegAppTable)Open(RegAppTableId, OpenMode.ForRead))._records.Keys.ToList();
                w.Write(apps.Count);
                apps.ForEach(w.Write);
                var blocks = Blocks.Select(id => (BlockTableRecord)TryGet(id)).ToList();
                w.Write(blocks.Count);
                foreach (var b in blocks)
                {
                    w.Write(b.Name);
                    WritePoint(w, b.Origin);
                    w.Write(b.DynamicParameters.Count);
                    foreach (var p in b.DynamicParameters) { w.Write(p.Key); WriteValue(w, p.Value); }
                }
                foreach (var b in blocks)
                {
                    var ents = b.ToList();
                    w.Write(ents.Count);
                    foreach (var id in ents) WriteEntity(w, (Entity)TryGet(id));
                }
            }
            Filename = fileName;
        }

        /// <summary>
        /// allowCPConversion and password are ignored. The file is merged into what the database
        /// already holds, reusing blocks and applications with the same name, whereas the real call
        /// replaces the database's contents with the drawing.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            if (!File.Exists(fileName)) throw new Exception(ErrorStatus.FileNotFound, fileName);
            using (var r = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, fileSharing)))
            {
                var magic = System.Text.Encoding.ASCII.GetString(r.ReadBytes(DwgMagic.Length));
                string standIn = null;
                try { standIn = r.ReadString(); } catch (EndOfStreamException) { }
                if (magic != DwgMagic || standIn != DwgStandIn)
                    throw new Exception(ErrorStatus.BadDwgHeader, "the BricsCAD stand-in reads only drawings that it wrote itself: " + fileName);
                var apps = (RegAppTable)Open(RegAppTableId, OpenMode.ForWrite);
                for (int n = r.ReadInt32(); n > 0; n--)
                {
                    var app = r.ReadString();
                    if (!apps.Has(app)) apps.Add(new RegAppTableRecord { Name = app });
                }
                var blocks = new List<BlockTableRecord>();
                for (int n = r.ReadInt32(); n > 0; n--)
                {
                    var name = r.ReadString();
                    BlockTableRecord b = Blocks.Has(name) ? Block(name) : null;
                    if (b == null) { b = new BlockTableRecord { Name = name }; Blocks.Add(b); }
                    b.Origin = ReadPoint(r);
                    for (int p = r.ReadInt32(); p > 0; p--) b.DynamicParameters[r.ReadString()] = ReadValue(r);
                    blocks.Add(b);
                }
                foreach (var b in blocks)
                    for (int n = r.ReadInt32(); n > 0; n--) ReadEntityInto(r, b);
            }
            Filename = fileName;
        }

        private static void WritePoint(BinaryWriter w, Point3d p) { w.Write(p.X); w.Write(p.Y); w.Write(p.Z); }
        private static Point3d ReadPoint(BinaryReader r) => new Point3d(r.ReadDouble(), r.ReadDouble(), r.ReadDouble());

        private static void WriteValue(BinaryWriter w, object v)
        {
            switch (v)
            {
                case double d: w.Write('d'); w.Write(d); break;
                case int i: w.Write('i'); w.Write(i); break;
                case short h: w.Write('h'); w.Write(h); break;
                case long l: w.Write('l'); w.Write(l); break;
                case bool b: w.Write('b'); w.Write(b); break;
                default: w.Write('s'); w.Write(Convert.ToString(v, CultureInfo.InvariantCulture) ?? ""); break;
            }
        }

        private static object ReadValue(BinaryReader r)
        {
            switch (r.ReadChar())
            {
                case 'd': return r.ReadDouble();
                case 'i': return r.ReadInt32();
                case 'h': return r.ReadInt16();
                case 'l': return r.ReadInt64();
                case 'b': return r.ReadBoolean();
                default: return r.ReadString();
            }
        }

        private void WriteEntity(BinaryWriter w, Entity e)
        {
            w.Write(e.GetType().Name);
            w.Write(e.Layer);
            w.Write(e._xdata.Count);
            foreach (var app in e._xdata)
            {
                w.Write(app.Key);
                w.Write(app.Value.Count);
                foreach (var tv in app.Value) { w.Write(tv.TypeCode); WriteValue(w, tv.Value); }
            }
            switch (e)
            {
                case Line l: WritePoint(w, l.StartPoint); WritePoint(w, l.EndPoint); break;
                case Arc a: WritePoint(w, a.Center); w.Write(a.Radius); w.Write(a.StartAngle); w.Write(a.EndAngle); break;
                case Circle c: WritePoint(w, c.Center); w.Write(c.Radius); break;
                case Polyline p: w.Write(p.Closed); w.Write(p._vertices.Count); p._vertices.ForEach(v => WritePoint(w, v)); break;
                case DBText t:
                    WritePoint(w, t.Position); WritePoint(w, t.AlignmentPoint); w.Write((int)t.Justify);
                    w.Write(t.TextString); w.Write(t.Height); w.Write(t.Rotation);
                    if (t is AttributeDefinition ad) { w.Write(ad.Tag); w.Write(ad.Prompt); w.Write(ad.Constant); w.Write(ad.IsMTextAttributeDefinition); }
                    if (t is AttributeReference ar) { w.Write(ar.Tag); w.Write(ar.IsMTextAttribute); }
                    break;
                case BlockReference br:
                    w.Write(br.BlockName ?? ""); WritePoint(w, br.Position); w.Write(br.Rotation);
                    w.Write(br._dynamicValues.Count);
                    foreach (var p in br._dynamicValues) { w.Write(p.Key); WriteValue(w, p.Value); }
                    var atts = br.AttributeCollection.ToList();
                    w.Write(atts.Count);
                    foreach (var id in atts) WriteEntity(w, (Entity)e.Database.TryGet(id));
                    break;
            }
        }

        private void ReadEntityInto(BinaryReader r, BlockTableRecord owner)
        {
            var e = ReadEntity(r, out var attributes);
            owner.AppendEntity(e);
            foreach (var a in attributes) ((BlockReference)e).AttributeCollection.AppendAttribute(a);
        }

        private Entity ReadEntity(BinaryReader r, out List<AttributeReference> attributes)
        {
            attributes = new List<AttributeReference>();
            string type = r.ReadString();
            string layer = r.ReadString();
            var xdata = new List<KeyValuePair<string, List<TypedValue>>>();
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                var app = r.ReadString();
                var values = new List<TypedValue>();
                for (int m = r.ReadInt32(); m > 0; m--) { short code = r.ReadInt16(); values.Add(new TypedValue(code, ReadValue(r))); }
                xdata.Add(new KeyValuePair<string, List<TypedValue>>(app, values));
            }
            Entity e;
            switch (type)
            {
                case nameof(Line): e = new Line(ReadPoint(r), ReadPoint(r)); break;
                case nameof(Arc): e = new Arc(ReadPoint(r), r.ReadDouble(), r.ReadDouble(), r.ReadDouble()); break;
                case nameof(Circle): e = new Circle(ReadPoint(r), Vector3d.ZAxis, r.ReadDouble()); break;
                case nameof(Polyline):
                    var pl = new Polyline { Closed = r.ReadBoolean() };
                    for (int n = r.ReadInt32(); n > 0; n--) pl._vertices.Add(ReadPoint(r));
                    e = pl; break;
                case nameof(DBText):
                case nameof(AttributeDefinition):
                case nameof(AttributeReference):
                    DBText t = type == nameof(DBText) ? new DBText() : type == nameof(AttributeDefinition) ? new AttributeDefinition() : (DBText)new AttributeReference();
                    t.Position = ReadPoint(r); t.AlignmentPoint = ReadPoint(r); t.Justify = (AttachmentPoint)r.ReadInt32();
                    t.TextString = r.ReadString(); t.Height = r.ReadDouble(); t.Rotation = r.ReadDouble();
                    if (t is AttributeDefinition ad) { ad.Tag = r.ReadString(); ad.Prompt = r.ReadString(); ad.Constant = r.ReadBoolean(); ad.IsMTextAttributeDefinition = r.ReadBoolean(); }
                    if (t is AttributeReference ar) { ar.Tag = r.ReadString(); ar.IsMTextAttribute = r.ReadBoolean(); }
                    e = t; break;
                case nameof(BlockReference):
                    var name = r.ReadString();
                    var br = new BlockReference(ReadPoint(r), Blocks.Has(name) ? Blocks[name] : ObjectId.Null) { Rotation = r.ReadDouble() };
                    for (int n = r.ReadInt32(); n > 0; n--) br._dynamicValues[r.ReadString()] = ReadValue(r);
                    for (int n = r.ReadInt32(); n > 0; n--) attributes.Add((AttributeReference)ReadEntity(r, out _));
                    e = br; break;
                default: throw new Exception(ErrorStatus.BadDwgHeader, "unknown entity " + type);
            }
            e.Layer = layer;
            e._xdata.AddRange(xdata);
            return e;
        }

        #endregion

        #region DXF (ASCII; entities section: LINE, CIRCLE, ARC, LWPOLYLINE, TEXT, ATTDEF)

        /// <summary>
        /// Only the ENTITIES section is read, and its entities are added to the model space that is
        /// already there. The real DxfIn loads the whole file, including header, tables and blocks,
        /// into the database.
        /// </summary>
        public void DxfIn(string fileName, string logFilename)
        {
            var log = new List<string> { "DXF in: " + fileName };
            try
            {
                var lines = File.ReadAllLines(fileName);
                var pairs = new List<KeyValuePair<int, string>>();
                for (int i = 0; i + 1 < lines.Length; i += 2)
                    pairs.Add(new KeyValuePair<int, string>(int.Parse(lines[i].Trim(), CultureInfo.InvariantCulture), lines[i + 1].Trim()));

                int start = pairs.FindIndex(p => p.Key == 2 && p.Value == "ENTITIES");
                if (start < 0 || !pairs.Take(start).Any(p => p.Key == 0 && p.Value == "SECTION"))
                    throw new Exception(ErrorStatus.DxfReadError, "no ENTITIES section");
                var ms = Block(BlockTableRecord.ModelSpace);
                int count = 0, skipped = 0;
                int k = start + 1;
                while (k < pairs.Count && !(pairs[k].Key == 0 && pairs[k].Value == "ENDSEC"))
                {
                    string type = pairs[k].Value;
                    var codes = new List<KeyValuePair<int, string>>();
                    for (k++; k < pairs.Count && pairs[k].Key != 0; k++) codes.Add(pairs[k]);
                    var e = DxfEntity(type, codes);
                    if (e == null) { skipped++; log.Add("skipped " + type); continue; }
                    ms.AppendEntity(e);
                    count++;
                }
                log.Add($"{count} entities read, {skipped} skipped");
                Filename = fileName;
            }
            catch (FormatException ex)
            {
                log.Add("error: " + ex.Message);
                throw new Exception(ErrorStatus.DxfReadError, ex.Message);
            }
            finally
            {
                try { if (!string.IsNullOrEmpty(logFilename) && Directory.Exists(Path.GetDirectoryName(logFilename))) File.WriteAllLines(logFilename, log); } catch (IOException) { }
            }
        }

        private static Entity DxfEntity(string type, List<KeyValuePair<int, string>> codes)
        {
            double D(int code, double def = 0) { var c = codes.FirstOrDefault(p => p.Key == code); return c.Value == null ? def : double.Parse(c.Value, CultureInfo.InvariantCulture); }
            string S(int code) => codes.FirstOrDefault(p => p.Key == code).Value ?? "";
            Point3d P(int code) => new Point3d(D(code), D(code + 10), D(code + 20));
            double Rad(double deg) => deg * Math.PI / 180.0;
            // Justification has only four results here. Both codes 0 give BaseLeft, vertical 2
            // gives MiddleCenter, otherwise horizontal 2 gives BaseRight and everything else gives
            // BaseCenter. So top center (h=1, v=3) comes in as BaseCenter, while the real reader
            // keeps each DXF alignment.
            AttachmentPoint J()
            {
                int h = (int)D(72), v = (int)D(type == "TEXT" ? 73 : 74);
                if (h == 0 && v == 0) return AttachmentPoint.BaseLeft;
                if (v == 2) return AttachmentPoint.MiddleCenter;
                return h == 2 ? AttachmentPoint.BaseRight : AttachmentPoint.BaseCenter;
            }
            Entity e;
            switch (type)
            {
                // Extrusion directions are not read, so every entity lies in the world XY plane.
                case "LINE": e = new Line(P(10), P(11)); break;
                case "CIRCLE": e = new Circle(P(10), Vector3d.ZAxis, D(40)); break;
                case "ARC": e = new Arc(P(10), D(40), Rad(D(50)), Rad(D(51))); break;
                // Only the closed flag and the 10/20 vertex pairs are read. Bulges, widths and
                // elevation are dropped, so arc segments come in as straight segments.
                case "LWPOLYLINE":
                    var pl = new Polyline { Closed = ((int)D(70) & 1) != 0 };
                    double? x = null;
                    foreach (var c in codes)
                    {
                        if (c.Key == 10) x = double.Parse(c.Value, CultureInfo.InvariantCulture);
                        else if (c.Key == 20 && x.HasValue) { pl._vertices.Add(new Point3d(x.Value, double.Parse(c.Value, CultureInfo.InvariantCulture), 0)); x = null; }
                    }
                    e = pl; break;
                case "TEXT":
                case "ATTDEF":
                    DBText t = type == "TEXT" ? new DBText() : new AttributeDefinition { Tag = S(2), Prompt = S(3), Constant = ((int)D(70) & 2) != 0 };
                    t.Position = P(10); t.AlignmentPoint = codes.Any(p => p.Key == 11) ? P(11) : P(10);
                    t.Height = D(40, 2.5); t.TextString = S(1); t.Rotation = Rad(D(50)); t.Justify = J();
                    e = t; break;
                default: return null;
            }
            var layer = codes.FirstOrDefault(p => p.Key == 8).Value;
            if (!string.IsNullOrEmpty(layer)) e.Layer = layer;
            return e;
        }

        #endregion

        /// <summary>
        /// Dispose does nothing here, so the database stays usable afterwards. The real Database
        /// releases its native drawing and cannot be used after Dispose.
        /// </summary>
        public void Dispose() { }
    }
}
