// Stands in for AutoCAD's entities (Autodesk.AutoCAD.DatabaseServices): geometry only, for extents and selection; nothing is rendered.
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Poly2dType { SimplePoly = 0 }
    public enum HatchPatternType { UserDefined = 0, PreDefined = 1, CustomDefined = 2 }
    public enum HatchLoopTypes { Default = 0 }
    public enum AttachmentPoint { BottomLeft = 7, BottomCenter = 8, MiddleRight = 6, BottomMid = 14 }
    public enum CellAlignment { MiddleCenter = 5 }

    public abstract partial class Entity : DBObject
    {
        string layer = "0";
        Matrix3d transform = Matrix3d.Identity;

        /// <summary>A database-resident entity only takes an existing layer; others are checked when appended.</summary>
        public string Layer
        {
            get => layer;
            set { if (Database != null) _ = Database.Get<LayerTable>(Database.LayerTableId)[value]; layer = value; }
        }

        public ObjectId LayerId
        {
            get => Database.Get<LayerTable>(Database.LayerTableId)[layer];
            set => Layer = Database.Get<SymbolTableRecord>(value).Name;
        }

        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        /// <summary>
        /// Any value is stored as an ACI colour, so 256 does not become ByLayer nor 0 ByBlock as in
        /// AutoCAD.
        /// </summary>
        public int ColorIndex { get => Color.ColorIndex; set => Color = Color.FromColorIndex(ColorMethod.ByAci, (short)value); }

        /// <summary>The entity's defining points in world coordinates.</summary>
        internal IEnumerable<Point3d> Points => RawPoints.Select(p => p.TransformBy(transform));
        internal virtual IEnumerable<Point3d> RawPoints => Enumerable.Empty<Point3d>();
        internal Matrix3d Transform => transform;

        public Extents3d? Bounds => Extents3d.Of(Points);
        public Extents3d GeometricExtents => Bounds ?? throw new Runtime.Exception("eNullExtents");

        public void GetStretchPoints(Point3dCollection stretchPoints) => stretchPoints.AddRange(Points);

        public Entity GetTransformedCopy(Matrix3d transform)
        {
            var copy = Clone();
            copy.transform = transform * this.transform;
            return copy;
        }

        /// <summary>Layer 0 and colour ByLayer are already the defaults.</summary>
        public void SetDatabaseDefaults() { }
        public void RecordGraphicsModified(bool setModified) { }

        internal Entity Clone()
        {
            var copy = (Entity)MemberwiseClone();
            copy.ObjectId = ObjectId.Null;
            return copy;
        }
    }

    public abstract partial class Curve : Entity
    {
        public bool Closed { get; set; }
    }

    /// <summary>GetStretchPoints lists each vertex once, also when the polyline is closed, as AutoCAD does.</summary>
    public partial class Polyline2d : Curve
    {
        readonly Point3d[] vertices;

        /// <summary>
        /// Elevation, widths and bulges are dropped, so an arc segment counts only by its end
        /// vertices in extents and selection; AutoCAD keeps them.
        /// </summary>
        public Polyline2d(Poly2dType type, Point3dCollection vertices, double elevation, bool closed, double startWidth, double endWidth, DoubleCollection bulges)
        {
            this.vertices = vertices.ToArray();
            Closed = closed;
        }

        public double ConstantWidth { get; set; }
        internal override IEnumerable<Point3d> RawPoints => vertices;
    }

    public partial class Hatch : Entity
    {
        readonly List<ObjectId> loops = new List<ObjectId>();
        readonly List<Point3d> boundary = new List<Point3d>();
        public Vector3d Normal { get; set; } = new Vector3d(0, 0, 1);
        public double Elevation { get; set; }
        public double PatternAngle { get; set; }
        public double PatternScale { get; set; } = 1;
        public bool Associative { get; set; }

        /// <summary>Nothing is rendered, so the pattern is not kept.</summary>
        public void SetHatchPattern(HatchPatternType patType, string patName) { }
        /// <summary>The hatch keeps the geometry its loops have now, also when they are erased later.</summary>
        public void AppendLoop(HatchLoopTypes loopType, ObjectIdCollection dbObjIds)
        {
            loops.AddRange(dbObjIds);
            boundary.AddRange(dbObjIds.SelectMany(id => Database.Get<Entity>(id).Points));
        }
        public void EvaluateHatch(bool underEstimateNumLines) { }
        public ObjectIdCollection GetAssociatedObjectIds() => new ObjectIdCollection(Associative ? loops.ToArray() : new ObjectId[0]);
        internal override IEnumerable<Point3d> RawPoints => boundary;
    }

    /// <summary>Its extents are its alignment point: text is not laid out.</summary>
    public partial class DBText : Entity
    {
        public ObjectId TextStyleId { get; set; }
        public AttachmentPoint Justify { get; set; } = AttachmentPoint.BottomLeft;
        public Point3d AlignmentPoint { get; set; }
        public double Rotation { get; set; }
        public double Height { get; set; } = 2.5;
        public string TextString { get; set; } = "";
        internal override IEnumerable<Point3d> RawPoints => new[] { AlignmentPoint };
    }

    public partial class AttributeDefinition : DBText
    {
        public string Tag { get; set; }
        public bool Constant { get; set; }
    }

    public partial class AttributeReference : DBText
    {
        public string Tag { get; set; }

        /// <summary>
        /// Only tag, text, height, justification and alignment point are copied; AutoCAD also takes
        /// the rotation and text style from the definition.
        /// </summary>
        public void SetAttributeFromBlock(AttributeDefinition attDef, Matrix3d blkXform)
        {
            Tag = attDef.Tag;
            TextString = attDef.TextString;
            Height = attDef.Height;
            Justify = attDef.Justify;
            AlignmentPoint = attDef.AlignmentPoint.TransformBy(blkXform);
        }
    }

    public partial class BlockReference : Entity
    {
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
            AttributeCollection = new AttributeCollection(this);
        }

        public Point3d Position { get; set; }
        public double Rotation { get; set; }
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);
        public Vector3d Normal { get; set; } = new Vector3d(0, 0, 1);
        public ObjectId BlockTableRecord { get; }
        public string Name => Database.Get<BlockTableRecord>(BlockTableRecord).Name;
        public AttributeCollection AttributeCollection { get; }
        public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection { get; } = new DynamicBlockReferencePropertyCollection();

        Matrix3d Placement
        {
            get
            {
                // Normal is ignored here, so a block reference whose normal is not along Z is
                // still placed in the XY plane; AutoCAD places it in the plane of its normal.
                double c = Math.Cos(Rotation), s = Math.Sin(Rotation);
                var sc = ScaleFactors;
                return new Matrix3d(new[] { sc.X * c, -sc.Y * s, 0, Position.X, sc.X * s, sc.Y * c, 0, Position.Y, 0, 0, sc.Z, Position.Z, 0, 0, 0, 1 });
            }
        }

        public Matrix3d BlockTransform => Transform * Placement;
        internal override IEnumerable<Point3d> RawPoints => Database.Get<BlockTableRecord>(BlockTableRecord).Points.Select(p => p.TransformBy(Placement));
    }

    public partial class AttributeCollection : IEnumerable<ObjectId>
    {
        readonly BlockReference owner;
        readonly List<ObjectId> ids = new List<ObjectId>();
        internal AttributeCollection(BlockReference owner) { this.owner = owner; }

        public ObjectId AppendAttribute(AttributeReference attributeReference)
        {
            ids.Add(owner.Database.Add(attributeReference));
            return attributeReference.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() => ids.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The placeholder blocks are not dynamic, so it stays empty.</summary>
    public partial class DynamicBlockReferencePropertyCollection : List<DynamicBlockReferenceProperty> { }

    public partial class DynamicBlockReferenceProperty
    {
        public string PropertyName { get; set; }
        public object Value { get; set; }
    }

    /// <summary>A grid of cells below and right of Position.</summary>
    public partial class Table : Entity
    {
        internal readonly List<List<Cell>> rows = new List<List<Cell>>();
        readonly List<double> heights = new List<double>(), widths = new List<double>();
        public ObjectId TableStyle { get; set; }
        public Point3d Position { get; set; }
        public CellRange Cells => new CellRange(this, 0, 0, rows.Count - 1, widths.Count - 1);

        public void InsertRows(int row, double height, int rows)
        {
            for (int i = 0; i < rows; i++) { heights.Insert(row, height); this.rows.Insert(row, widths.Select(_ => new Cell()).ToList()); }
        }

        public void InsertColumns(int col, double width, int columns)
        {
            for (int i = 0; i < columns; i++) { widths.Insert(col, width); rows.ForEach(r => r.Insert(col, new Cell())); }
        }

        /// <summary>Nothing is rendered, so merging changes nothing.</summary>
        public void MergeCells(CellRange range) { }
        internal override IEnumerable<Point3d> RawPoints => new[] { Position, Position + new Vector3d(widths.Sum(), -heights.Sum(), 0) };
    }

    public partial class CellRange
    {
        readonly Table table;
        internal CellRange(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn)
        {
            this.table = table; TopRow = topRow; LeftColumn = leftColumn; BottomRow = bottomRow; RightColumn = rightColumn;
        }
        public int TopRow { get; }
        public int LeftColumn { get; }
        public int BottomRow { get; }
        public int RightColumn { get; }
        public Cell this[int row, int column] => table.rows[row][column];
        public static CellRange Create(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn) => new CellRange(table, topRow, leftColumn, bottomRow, rightColumn);
    }

    public partial class Cell
    {
        public string TextString { get; set; } = "";
        public double? TextHeight { get; set; }
        public CellAlignment? Alignment { get; set; }
    }
}
