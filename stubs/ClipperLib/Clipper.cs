// Stand-in for ClipperLib (Clipper 6, not served by any registry): the members faCADes calls, doing the work with Clipper2.
using Clipper2Lib;
using C2 = Clipper2Lib.Clipper;

namespace ClipperLib
{
    public record struct IntPoint(long X, long Y)
    {
        public IntPoint(double x, double y) : this((long)x, (long)y) { }
    }

    public struct IntRect
    {
        public long left, top, right, bottom;
    }

    public enum PolyType { ptSubject, ptClip }
    public enum ClipType { ctIntersection = Clipper2Lib.ClipType.Intersection, ctUnion = Clipper2Lib.ClipType.Union, ctDifference = Clipper2Lib.ClipType.Difference, ctXor = Clipper2Lib.ClipType.Xor }
    public enum PolyFillType { pftEvenOdd = FillRule.EvenOdd, pftNonZero = FillRule.NonZero, pftPositive = FillRule.Positive, pftNegative = FillRule.Negative }
    public enum JoinType { jtSquare = Clipper2Lib.JoinType.Square, jtRound = Clipper2Lib.JoinType.Round, jtMiter = Clipper2Lib.JoinType.Miter }
    public enum EndType { etClosedPolygon = Clipper2Lib.EndType.Polygon, etClosedLine = Clipper2Lib.EndType.Joined, etOpenButt = Clipper2Lib.EndType.Butt, etOpenSquare = Clipper2Lib.EndType.Square, etOpenRound = Clipper2Lib.EndType.Round }

    public class PolyNode
    {
        public List<PolyNode> Childs { get; } = new();
        public List<IntPoint> Contour { get; internal set; } = new();
        public bool IsOpen { get; internal set; }
    }

    public class PolyTree : PolyNode { }

    public class Clipper
    {
        private readonly Paths64 _subjects = new(), _openSubjects = new(), _clips = new();

        internal static Path64 ToPath64(List<IntPoint> path) => new(path.Select(p => new Point64(p.X, p.Y)));
        internal static Paths64 ToPaths64(IEnumerable<List<IntPoint>> paths) => new(paths.Select(ToPath64));
        internal static List<IntPoint> ToPath(Path64 path) => path.Select(p => new IntPoint(p.X, p.Y)).ToList();

        public void AddPath(List<IntPoint> path, PolyType polyType, bool closed) => AddPaths(new List<List<IntPoint>> { path }, polyType, closed);

        /// <summary>
        /// An open path added as clip is stored with the closed clip paths here, where Clipper 6
        /// throws a ClipperException for it.
        /// </summary>
        public void AddPaths(List<List<IntPoint>> paths, PolyType polyType, bool closed) =>
            (polyType == PolyType.ptClip ? _clips : closed ? _subjects : _openSubjects).AddRange(ToPaths64(paths));

        public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType fillType = PolyFillType.pftEvenOdd) =>
            Execute(clipType, solution, fillType, fillType);

        public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType subjFillType, PolyFillType clipFillType)
        {
            var closed = new Paths64();
            // Results from open subject paths are dropped here, where Clipper 6 throws when open
            // paths are clipped into a list of paths instead of a PolyTree.
            bool done = Run(subjFillType, clipFillType, (c, fill) => c.Execute((Clipper2Lib.ClipType)clipType, fill, closed, new Paths64()));
            solution.Clear();
            solution.AddRange(closed.Select(ToPath));
            return done;
        }

        public bool Execute(ClipType clipType, PolyTree polytree, PolyFillType subjFillType, PolyFillType clipFillType)
        {
            var tree = new PolyTree64();
            var open = new Paths64();
            bool done = Run(subjFillType, clipFillType, (c, fill) => c.Execute((Clipper2Lib.ClipType)clipType, fill, tree, open));
            polytree.Childs.Clear();
            polytree.Childs.AddRange(ToNode(tree).Childs);
            polytree.Childs.AddRange(open.Select(p => new PolyNode { Contour = ToPath(p), IsOpen = true }));
            return done;
        }

        private bool Run(PolyFillType subjFillType, PolyFillType clipFillType, Func<Clipper64, FillRule, bool> execute)
        {
            // Clipper2 has one fill rule for both sides: with two, each side is first resolved by its own.
            var c = new Clipper64();
            bool same = subjFillType == clipFillType;
            c.AddSubject(same ? _subjects : C2.Union(_subjects, (FillRule)subjFillType));
            c.AddClip(same ? _clips : C2.Union(_clips, (FillRule)clipFillType));
            c.AddOpenSubject(_openSubjects);
            return execute(c, same ? (FillRule)subjFillType : FillRule.NonZero);
        }

        private static PolyNode ToNode(PolyPath64 path)
        {
            var node = new PolyNode { Contour = path.Polygon == null ? new() : ToPath(path.Polygon) };
            foreach (PolyPath64 child in path) node.Childs.Add(ToNode(child));
            return node;
        }

        public static bool Orientation(List<IntPoint> poly) => C2.IsPositive(ToPath64(poly));

        public static double Area(List<IntPoint> poly) => C2.Area(ToPath64(poly));

        // 0: outside, 1: inside, -1: on the edge.
        public static int PointInPolygon(IntPoint pt, List<IntPoint> path) =>
            C2.PointInPolygon(new Point64(pt.X, pt.Y), ToPath64(path)) switch
            {
                PointInPolygonResult.IsInside => 1,
                PointInPolygonResult.IsOn => -1,
                _ => 0
            };

        public static List<List<IntPoint>> SimplifyPolygon(List<IntPoint> poly, PolyFillType fillType = PolyFillType.pftEvenOdd) =>
            C2.Union(new Paths64 { ToPath64(poly) }, (FillRule)fillType).Select(ToPath).ToList();

        public static IntRect GetBounds(List<List<IntPoint>> paths)
        {
            var r = C2.GetBounds(ToPaths64(paths));
            return new IntRect { left = r.left, top = r.top, right = r.right, bottom = r.bottom };
        }
    }

    public class ClipperOffset
    {
        private readonly Clipper2Lib.ClipperOffset _offset;

        public ClipperOffset(double miterLimit = 2.0, double arcTolerance = 0.25) => _offset = new Clipper2Lib.ClipperOffset(miterLimit, arcTolerance);

        public void AddPath(List<IntPoint> path, JoinType joinType, EndType endType) =>
            _offset.AddPath(Clipper.ToPath64(path), (Clipper2Lib.JoinType)joinType, (Clipper2Lib.EndType)endType);

        public void AddPaths(List<List<IntPoint>> paths, JoinType joinType, EndType endType) =>
            _offset.AddPaths(Clipper.ToPaths64(paths), (Clipper2Lib.JoinType)joinType, (Clipper2Lib.EndType)endType);

        public void Execute(ref List<List<IntPoint>> solution, double delta)
        {
            var result = new Paths64();
            _offset.Execute(delta, result);
            solution = result.Select(Clipper.ToPath).ToList();
        }
    }
}
