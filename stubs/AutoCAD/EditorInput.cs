// Stands in for AutoCAD's Autodesk.AutoCAD.EditorInput: the command line, the view and selection by layer filter.
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { Error = -5001, Cancel = -5002, None = 5000, OK = 5100 }

    public partial class Editor
    {
        readonly Document document;
        ViewTableRecord view = new ViewTableRecord { Width = 1000, Height = 1000 };
        internal Editor(Document document) { this.document = document; }

        public ViewTableRecord GetCurrentView() => view.Copy();
        public void SetCurrentView(ViewTableRecord value) => view = value.Copy();

        public void WriteMessage(string message, params object[] parameter) => Console.Write(parameter.Length == 0 ? message : string.Format(message, parameter));

        /// <summary>Asks on the console; end of input cancels.</summary>
        public PromptResult GetString(string message)
        {
            // The whole line is read, spaces included; AutoCAD's GetString(string) ends the input
            // at the first space unless PromptStringOptions allows spaces.
            WriteMessage(message);
            var s = Console.ReadLine();
            return new PromptResult(s == null ? PromptStatus.Cancel : PromptStatus.OK, s);
        }

        public void Regen() { }

        /// <summary>Nothing is picked before a command here, so the prompt is answered as a user typing ALL: all that the filter passes.</summary>
        public PromptSelectionResult GetSelection(SelectionFilter filter) => SelectAll(filter);
        public PromptSelectionResult GetSelection() => GetSelection(null);

        public PromptSelectionResult SelectAll(SelectionFilter filter) => Select(filter, e => true);

        /// <summary>Entities whose extents cross or lie inside the polygon.</summary>
        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection polygon, SelectionFilter filter) =>
            Select(filter, e => e.Bounds is Extents3d b && Crosses(polygon.Select(p => (p.X, p.Y)).ToArray(), b));

        PromptSelectionResult Select(SelectionFilter filter, Func<Entity, bool> where)
        {
            var db = document.Database;
            var ids = db.ModelSpace.Cast<ObjectId>().Where(id => id.GetObject() is Entity e && (filter?.Matches(e) ?? true) && where(e)).ToArray();
            return new PromptSelectionResult(ids.Length == 0 ? PromptStatus.Error : PromptStatus.OK, ids.Length == 0 ? null : new SelectionSet(ids));
        }

        static bool Crosses((double X, double Y)[] poly, Extents3d b)
        {
            double x0 = b.MinPoint.X, y0 = b.MinPoint.Y, x1 = b.MaxPoint.X, y1 = b.MaxPoint.Y;
            var box = new[] { (x0, y0), (x1, y0), (x1, y1), (x0, y1) };
            if (box.Any(c => Inside(poly, c)) || poly.Any(p => p.X >= x0 && p.X <= x1 && p.Y >= y0 && p.Y <= y1)) return true;
            for (int i = 0; i < poly.Length; i++)
                for (int j = 0; j < 4; j++)
                    if (Intersect(poly[i], poly[(i + 1) % poly.Length], box[j], box[(j + 1) % 4])) return true;
            return false;
        }

        static bool Inside((double X, double Y)[] poly, (double X, double Y) p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y) && p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                    inside = !inside;
            return inside;
        }

        static bool Intersect((double X, double Y) a, (double X, double Y) b, (double X, double Y) c, (double X, double Y) d)
        {
            double Cross((double X, double Y) o, (double X, double Y) p, (double X, double Y) q) => (p.X - o.X) * (q.Y - o.Y) - (p.Y - o.Y) * (q.X - o.X);
            // Collinear segments cross only where they overlap.
            if (Cross(a, b, c) == 0 && Cross(a, b, d) == 0)
                return Math.Max(Math.Min(a.X, b.X), Math.Min(c.X, d.X)) <= Math.Min(Math.Max(a.X, b.X), Math.Max(c.X, d.X))
                    && Math.Max(Math.Min(a.Y, b.Y), Math.Min(c.Y, d.Y)) <= Math.Min(Math.Max(a.Y, b.Y), Math.Max(c.Y, d.Y));
            return Cross(a, b, c) * Cross(a, b, d) <= 0 && Cross(c, d, a) * Cross(c, d, b) <= 0;
        }
    }

    /// <summary>Selects by the layer names it lists (one LayerName, or an &lt;or … or&gt; group of them; comma lists allowed); no name selects all.</summary>
    public partial class SelectionFilter
    {
        readonly TypedValue[] values;
        public SelectionFilter(TypedValue[] value) { values = value; }

        internal bool Matches(Entity e)
        {
            // Only LayerName values are read: names are matched whole, with no wildcards, and
            // Start (entity type) and operator codes are ignored, while AutoCAD applies all of
            // them.
            var names = values.Where(v => v.TypeCode == (int)DxfCode.LayerName).SelectMany(v => ((string)v.Value).Split(',')).ToList();
            return names.Count == 0 || names.Any(n => string.Equals(n.Trim(), e.Layer, StringComparison.OrdinalIgnoreCase));
        }
    }

    public partial class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult) { Status = status; StringResult = stringResult; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public partial class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public partial class SelectionSet : IEnumerable<SelectedObject>
    {
        readonly ObjectId[] ids;
        internal SelectionSet(ObjectId[] ids) { this.ids = ids; }
        public int Count => ids.Length;
        public ObjectId[] GetObjectIds() => ids;
        public IEnumerator<SelectedObject> GetEnumerator() => ids.Select(id => new SelectedObject(id)).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class SelectedObject
    {
        internal SelectedObject(ObjectId id) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }
}
