// Stands in for AutoCAD's Autodesk.AutoCAD.DatabaseServices: an in-memory drawing database with its symbol tables,
// block records and objects by ObjectId, and transactions. There is no undo: an uncommitted transaction keeps its changes.
//
// Drawing and block files (Database.ReadDwgFile) are placeholders: an empty file is empty; otherwise each line is
//   POLY x,y x,y ... [CLOSED] [LAYER name]   a 2D polyline on that layer (made if missing), else on layer 0
//   ATTDEF TAG x,y height [default]          an attribute definition
// and lines starting with # are comments.
using System.Globalization;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }
    public enum FileOpenMode { OpenForReadAndWriteNoShare = 1, OpenForReadAndReadShare = 2, OpenForReadAndAllShare = 3, OpenTryForReadShare = 4 }
    public enum DxfCode { Operator = -4, Start = 0, LayerName = 8 }

    public readonly partial record struct Handle(long Value);

    public readonly partial record struct ObjectId
    {
        readonly long handle;
        internal ObjectId(Database database, long handle) { Database = database; this.handle = handle; }
        public static ObjectId Null => default;
        public Database Database { get; }
        public Handle Handle => new Handle(handle);
        public bool IsNull => Database == null;
        public bool IsValid => Database?.Find(handle) != null;
        public bool IsErased => IsValid && GetObject().IsErased;
        /// <summary>
        /// Only the object's own flag counts here; AutoCAD also reports an object as effectively
        /// erased when one of its owners is erased.
        /// </summary>
        public bool IsEffectivelyErased => IsErased;
        internal DBObject GetObject() => Database?.Find(handle) ?? throw new Runtime.Exception("eNullObjectId");
    }

    public partial class ObjectIdCollection : List<ObjectId>
    {
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) : base(ids) { }
    }

    public readonly partial record struct TypedValue(int TypeCode, object Value);

    public partial class DBObject : DisposableWrapper
    {
        public ObjectId ObjectId { get; internal set; }
        public ObjectId Id => ObjectId;
        public Database Database => ObjectId.Database;
        public Handle Handle => ObjectId.Handle;
        public bool IsErased { get; private set; }
        public bool IsWriteEnabled { get; internal set; } = true;
        public void UpgradeOpen() => IsWriteEnabled = true;
        /// <summary>
        /// No open-mode check is made, so an object opened ForRead can be erased here; AutoCAD
        /// throws eNotOpenForWrite.
        /// </summary>
        public void Erase() => IsErased = true;
    }

    public partial class Database : IDisposable
    {
        readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        long nextHandle = 1;

        /// <summary>Always builds the tables, layer "0", text style "Standard", *Model_Space and its layout "Model".</summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            LayerTableId = Add(new LayerTable());
            BlockTableId = Add(new BlockTable());
            TextStyleTableId = Add(new TextStyleTable());
            LayoutDictionaryId = Add(new DBDictionary());
            Tablestyle = Add(new DBObject());
            Get<LayerTable>(LayerTableId).Add(new LayerTableRecord { Name = "0" });
            Textstyle = Get<TextStyleTable>(TextStyleTableId).Add(new TextStyleTableRecord { Name = "Standard" });
            var modelSpace = Get<BlockTable>(BlockTableId).Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            Get<DBDictionary>(LayoutDictionaryId).SetAt("Model", new Layout { LayoutName = "Model", ModelType = true, BlockTableRecordId = modelSpace });
        }

        public TransactionManager TransactionManager => new TransactionManager(this);
        public ObjectId LayerTableId { get; }
        public ObjectId BlockTableId { get; }
        public ObjectId TextStyleTableId { get; }
        public ObjectId LayoutDictionaryId { get; }
        public ObjectId Textstyle { get; set; }
        public ObjectId Tablestyle { get; set; }
        public Point3d Extmin { get; private set; } = new Point3d(1e20, 1e20, 1e20);
        public Point3d Extmax { get; private set; } = new Point3d(-1e20, -1e20, -1e20);
        public Point3d Pextmin { get; private set; } = new Point3d(1e20, 1e20, 1e20);
        public Point3d Pextmax { get; private set; } = new Point3d(-1e20, -1e20, -1e20);

        internal BlockTableRecord ModelSpace => Get<BlockTableRecord>(Get<BlockTable>(BlockTableId)[BlockTableRecord.ModelSpace]);
        internal static T Get<T>(ObjectId id) where T : DBObject => (T)id.GetObject();
        internal DBObject Find(long handle) => objects.TryGetValue(handle, out var o) ? o : null;

        internal ObjectId Add(DBObject o)
        {
            o.ObjectId = new ObjectId(this, nextHandle++);
            objects.Add(o.ObjectId.Handle.Value, o);
            return o.ObjectId;
        }

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier) =>
            Find(objHandle.Value) == null ? ObjectId.Null : new ObjectId(this, objHandle.Value);

        public void UpdateExt(bool bestFit)
        {
            var ext = ModelSpace.Bounds();
            if (ext.HasValue) { Extmin = ext.Value.MinPoint; Extmax = ext.Value.MaxPoint; }
        }

        /// <summary>Reads a placeholder drawing or block file (format at the top of this file) into model space.</summary>
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            Point3d P(string s) { var v = s.Split(',').Select(d => double.Parse(d, CultureInfo.InvariantCulture)).ToArray(); return new Point3d(v[0], v[1], 0); }
            foreach (var line in File.ReadAllLines(fileName).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (w[0] == "POLY")
                {
                    var at = Array.IndexOf(w, "LAYER");
                    var (layer, layers) = (at > 0 ? w[at + 1] : "0", Get<LayerTable>(LayerTableId));
                    if (!layers.Has(layer)) layers.Add(new LayerTableRecord { Name = layer });
                    var points = w.Take(at > 0 ? at : w.Length).Skip(1).Where(s => s != "CLOSED").Select(P).ToArray();
                    ModelSpace.AppendEntity(new Polyline2d(Poly2dType.SimplePoly, new Point3dCollection(points), 0, w.Contains("CLOSED"), 0, 0, null) { Layer = layer });
                }
                else if (w[0] == "ATTDEF")
                    ModelSpace.AppendEntity(new AttributeDefinition { Tag = w[1], AlignmentPoint = P(w[2]), Height = double.Parse(w[3], CultureInfo.InvariantCulture), TextString = string.Join(" ", w.Skip(4)) });
                else throw new Runtime.Exception("eBadDwgHeader: " + fileName);
            }
        }

        /// <summary>
        /// Empty: ReadDwgFile has already read the whole file with File.ReadAllLines, whereas
        /// AutoCAD here loads any objects not yet read and then closes the file.
        /// </summary>
        public void CloseInput(bool closeFile) { }

        /// <summary>Defines (or redefines) block blockName from the model space of dataBase.</summary>
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            var bt = Get<BlockTable>(BlockTableId);
            var btr = bt.Has(blockName) ? Get<BlockTableRecord>(bt[blockName]) : null;
            if (btr == null) bt.Add(btr = new BlockTableRecord { Name = blockName });
            foreach (ObjectId id in btr) id.GetObject().Erase();
            // Only the entities are cloned, not the layers they use, so an entity on a layer
            // missing from this database makes AppendEntity throw eKeyNotFound; AutoCAD brings the
            // referenced layers across with the block.
            foreach (ObjectId id in dataBase.ModelSpace) btr.AppendEntity(((Entity)id.GetObject()).Clone());
            return btr.ObjectId;
        }

        public void Dispose() { }
    }

    public partial class TransactionManager
    {
        readonly Database database;
        internal TransactionManager(Database database) { this.database = database; }
        public Transaction StartTransaction() => new Transaction(database);
    }

    public partial class Transaction : DisposableWrapper
    {
        readonly Database database;
        internal Transaction(Database database) { this.database = database; }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            var o = id.GetObject();
            if (o.IsErased && !openErased) throw new Runtime.Exception("eWasErased");
            // Locked layers are not checked, so an entity on a locked layer still opens ForWrite
            // here; AutoCAD throws eOnLockedLayer.
            o.IsWriteEnabled = mode == OpenMode.ForWrite;
            return o;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add && obj.ObjectId.IsNull) database.Add(obj);
        }

        public void Commit() { }
    }

    public abstract partial class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        readonly Dictionary<string, ObjectId> records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        public bool Has(string key) => records.ContainsKey(key);
        public ObjectId this[string key] => records.TryGetValue(key, out var id) ? id : throw new Runtime.Exception("eKeyNotFound: " + key);

        public ObjectId Add(SymbolTableRecord value)
        {
            // A name already in the table makes Dictionary.Add throw ArgumentException here, where
            // AutoCAD throws eDuplicateRecordName.
            records.Add(value.Name, Database.Add(value));
            return value.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() => records.Values.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class LayerTable : SymbolTable { }
    public partial class BlockTable : SymbolTable { }
    public partial class TextStyleTable : SymbolTable { }

    public partial class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public partial class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public bool IsOff { get; set; }
        public bool IsPlottable { get; set; } = true;
        public Transparency Transparency { get; set; }
        public bool IsFrozen { get; set; }
        public bool IsLocked { get; set; }
    }

    public partial class TextStyleTableRecord : SymbolTableRecord
    {
        public FontDescriptor Font { get; set; }
    }

    public partial class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        readonly List<ObjectId> entities = new List<ObjectId>();
        ObjectId drawOrder;
        public static string ModelSpace => "*Model_Space";

        public ObjectId AppendEntity(Entity entity)
        {
            _ = Database.Get<LayerTable>(Database.LayerTableId)[entity.Layer];
            entities.Add(Database.Add(entity));
            return entity.ObjectId;
        }

        public ObjectId DrawOrderTableId => drawOrder.IsNull ? drawOrder = Database.Add(new DrawOrderTable()) : drawOrder;

        internal IEnumerable<Point3d> Points => this.SelectMany(id => ((Entity)id.GetObject()).Points);

        internal Extents3d? Bounds() => Extents3d.Of(Points);

        /// <summary>Erased entities are left out, as in AutoCAD.</summary>
        public IEnumerator<ObjectId> GetEnumerator() => entities.Where(id => !id.IsErased).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Nothing is rendered, so the drawing order is not kept.</summary>
    public partial class DrawOrderTable : DBObject
    {
        public void SetRelativeDrawOrder(ObjectIdCollection ids) { }
    }

    public partial class ViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Point3d Target { get; set; }
        public Vector3d ViewDirection { get; set; } = new Vector3d(0, 0, 1);
        public double ViewTwist { get; set; }
        internal ViewTableRecord Copy() => (ViewTableRecord)MemberwiseClone();
    }

    public partial struct DBDictionaryEntry
    {
        internal DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    public partial class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        readonly List<DBDictionaryEntry> entries = new List<DBDictionaryEntry>();

        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            entries.RemoveAll(e => e.Key == searchKey);
            entries.Add(new DBDictionaryEntry(searchKey, newValue.ObjectId.IsNull ? Database.Add(newValue) : newValue.ObjectId));
            return newValue.ObjectId;
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator() => entries.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Layout : DBObject
    {
        public string LayoutName { get; set; }
        public bool ModelType { get; internal set; }
        public ObjectId BlockTableRecordId { get; internal set; }
    }

    public partial class LayoutManager
    {
        public static LayoutManager Current { get; } = new LayoutManager();
        /// <summary>
        /// Setting it only stores the name; AutoCAD switches the drawing to that layout.
        /// </summary>
        public string CurrentLayout { get; set; } = "Model";
    }

    public partial struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        public void AddPoint(Point3d p)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z));
        }

        public void AddExtents(Extents3d src) { AddPoint(src.MinPoint); AddPoint(src.MaxPoint); }
        public void AddBlockExtents(BlockTableRecord btr) { foreach (var p in btr.Points) AddPoint(p); }

        public void TransformBy(Matrix3d transform)
        {
            var e = Of(new[] { MinPoint.TransformBy(transform), MaxPoint.TransformBy(transform) }).Value;
            MinPoint = e.MinPoint; MaxPoint = e.MaxPoint;
        }

        internal static Extents3d? Of(IEnumerable<Point3d> points)
        {
            Extents3d? e = null;
            foreach (var p in points)
            {
                var x = e ?? new Extents3d(p, p);
                x.AddPoint(p);
                e = x;
            }
            return e;
        }
    }

    public partial struct Extents2d
    {
        public Extents2d(double minX, double minY, double maxX, double maxY) { MinPoint = new Point2d(minX, minY); MaxPoint = new Point2d(maxX, maxY); }
        public Point2d MinPoint { get; }
        public Point2d MaxPoint { get; }
        public override string ToString() => $"({MinPoint},{MaxPoint})";
    }
}
