/*
 * Keeps a polygon as an ordered, observable list of unscaled vertices and does its 2D geometry
 * with the ClipperLib library. ToScaledClipper is the way in: it multiplies X and Y by
 * ClipperScalingFactor into integer points and forces one winding. LoadClipperPoints and the list
 * constructor are the way back, dividing by the same factor, so Z is not carried through Clipper.
 * IntersectsWith and Subtract run a cheap 2D bounding-box test before any Clipper work, and the
 * offset helpers work only on scaled point lists. ReadFromAutoCADList builds polygons from a text
 * log, and the setters raise PropertyChanged, including for values derived from the vertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using System.IO;

namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// Clipper coordinates are scaled by 1000 (mm -> um),
    /// but <see cref="Points"/> property holds unscaled Point objects
    /// </summary>
    public partial class Polygon : INotifyPropertyChanged
    {

        #region Constructors

        public Polygon()
        {
        }

        /// <summary>
        /// Builds the vertex list from scaled Clipper points, such as those Subtract and the offset
        /// helpers produce.
        /// </summary>
        public Polygon(List<ClipperLib.IntPoint> poly)
        {
            LoadClipperPoints(poly);
        }

        private void LoadClipperPoints(List<ClipperLib.IntPoint> poly)
        {
            // Clears first so a reload replaces the vertices. Multiplying by 1.0 makes the
            // division floating point, so 1500 becomes 1.5 rather than 1. Adding to the existing
            // collection means the Points setter and its derived-property notifications don't run.
            Points.Clear();
            foreach (Point point in poly.Select((point) => new Point(1.0*point.X / ClipperScalingFactor,
                                                    1.0*point.Y /ClipperScalingFactor)))
                Points.Add(point);
        }
        #endregion

        #region Properties

        /// <summary>
        /// X and Y are multiplied by this on the way into Clipper, and areas are divided by its
        /// square on the way out, so one scaled unit is 1/1000 of an unscaled one.
        /// </summary>
        internal static readonly long ClipperScalingFactor = 1000;

        public ObservableCollection<Point> Points
        {
            get { return points; }
            // All derived properties are computed from the vertices, so replacing the collection
            // announces each of them. Adding or removing items in the existing collection raises
            // only the collection's own events, not these.
            set
            {
                // object.Equals compares the collections by reference here, so assigning the same
                // instance raises nothing.
                if (Equals(points, value))
                    return;
                points = value;
                OnPropertyChanged(new PropertyChangedEventArgs("BoundingBox"));
                OnPropertyChanged(new PropertyChangedEventArgs("Height"));
                OnPropertyChanged(new PropertyChangedEventArgs("Width"));
                OnPropertyChanged(new PropertyChangedEventArgs("IsOrthogonal"));
                OnPropertyChanged(new PropertyChangedEventArgs("Points"));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ObservableCollection<Point> points = new ObservableCollection<Point>();

        public bool IsClosed
        {
            get { return isClosed; }
            set
            {
                if (isClosed == value)
                    return;
                isClosed = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsClosed"));
            }
        }
        /// <summary>
        /// New polygons start closed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isClosed = true;

        public string LayerName
        {
            get { return layerName; }
            set
            {
                // Ordinal comparison; two nulls count as equal, so setting null again raises
                // nothing.
                if (string.Equals(layerName, value, StringComparison.Ordinal))
                    return;
                layerName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("LayerName"));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string layerName;

        /// <summary>
        /// Trims, keeps the text before the first '.', and parses it, so the fraction is dropped
        /// rather than rounded: " 12.75 " gives 12 and "-3.9" gives -3. Throws FormatException if
        /// that text isn't an integer.
        /// </summary>
        static internal int ParseIntegerPart(string x)
        {
            return int.Parse(x.Trim().Split('.')[0]);
        }

        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion

        #region ReadPolygons

        /// <summary>
        /// Read text log as produced by AutoCAD command "list"
        /// </summary>
        public static List<Polygon> ReadFromAutoCADList(TextReader sr)
        {
            // Works as a small state machine: a line containing LWPOLYLINE starts a new polygon,
            // and each later "at point" line adds a vertex to the most recent one. "at point"
            // lines before the first LWPOLYLINE are ignored.
            List<Polygon> polies = new List<Polygon>();
            Polygon current = null;
            string line;
            do
            {
                // In a do-while, continue jumps to the condition, so the null that ReadLine
                // returns at end of input passes the blank-line check and then ends the loop.
                line = sr.ReadLine();
                if (string.IsNullOrWhiteSpace(line)) continue;
                if (line.Contains("LWPOLYLINE"))
                {
                    // Everything after the first "Layer: " is taken and surrounding double quotes
                    // are trimmed. Without that marker the split yields one element and indexing
                    // [1] throws IndexOutOfRangeException.
                    string lay = line.Split(new string[] { "Layer: " }, 2, StringSplitOptions.RemoveEmptyEntries)[1].Trim('\"');
                    current = new Polygon { LayerName = lay };
                    polies.Add(current);
                }
                if (current != null && line.Contains("at point"))
                {
                    // Pieces 1 to 3 after splitting on '=' become X, Y and Z; fewer than three '='
                    // throws. ParseIntegerPart drops everything from the first '.', so a piece
                    // such as " 10.5 Y" yields 10 and a trailing label goes away with the
                    // fraction.
                    string[] xyz = line.Split('=');
                    Point p = new Point(ParseIntegerPart(xyz[1]), ParseIntegerPart(xyz[2]), ParseIntegerPart(xyz[3]));
                    current.Points.Add(p);
                }
            } while (line != null);
            return polies;
        }


        #endregion

        #region Calculations

        /// <summary>
        /// Recomputed on every access by scanning all vertices, Z included, so Height and Width
        /// each cost a full pass.
        /// </summary>
        public BoundingBox BoundingBox
        {
            get
            {
                // With no points the box is empty at the origin. Otherwise it starts at the first
                // vertex and is widened by each point.
                if (Points.Count == 0) return new BoundingBox();
                BoundingBox retval = new BoundingBox
                {
                    Min = new Point(Points.FirstOrDefault()),
                    Max = new Point(Points.FirstOrDefault())
                };

                foreach (Point point in Points)
                {
                    retval.Min = new Point(Math.Min(retval.Min.X, point.X),
                                          Math.Min(retval.Min.Y, point.Y),
                                          Math.Min(retval.Min.Z, point.Z));
                    retval.Max = new Point(Math.Max(retval.Max.X, point.X),
                                          Math.Max(retval.Max.Y, point.Y),
                                          Math.Max(retval.Max.Z, point.Z));
                }

                return retval;
            }
        }

        /// <summary>
        /// Counts only a real overlap: a positive-area intersection, or, when other has zero area,
        /// one of its vertices inside or on the border of this polygon. Outlines that only touch
        /// along an edge or at a corner give a zero-area result and return false. The result is
        /// also false when this polygon has zero area and other does not.
        /// </summary>
        public bool IntersectsWith(Polygon other)
        {
            if (BoundingBox.IntersectsWith2D(other.BoundingBox))
            {
                var thisCL = ToScaledClipper();
                var otherCL = other.ToScaledClipper();

                ClipperLib.Clipper c = new ClipperLib.Clipper();

                // After ToScaledClipper both areas are non-negative, so the product is positive
                // only when neither is zero; degenerate paths skip the Clipper run.
                if (ClipperLib.Clipper.Area(thisCL) * ClipperLib.Clipper.Area(otherCL) > 0)
                {
                    c.AddPath(thisCL, ClipperLib.PolyType.ptSubject, true);
                    c.AddPath(otherCL, ClipperLib.PolyType.ptClip, true);

                    var solution = new List<List<ClipperLib.IntPoint>>();
                    c.Execute(ClipperLib.ClipType.ctIntersection, solution, ClipperLib.PolyFillType.pftNonZero);

                    // intersection might be zero, which is not what we want
                    if (solution.Any((p) => ClipperLib.Clipper.Area(p) > 0)) return true; // overlap
                }
                // A zero-area other, such as collinear points, is tested vertex by vertex;
                // PointInPolygon gives 1 for inside and -1 for on the border, and both count.
                if (Utils.AreEqual(ClipperLib.Clipper.Area(otherCL), 0, 0))
                {
                    // if other has no area, just check one of the points
                    if (otherCL.Any(pt => ClipperLib.Clipper.PointInPolygon(pt, thisCL) != 0)) {
                        return true; // overlap / containment
                    }
                }
                
            }

            return false;
        }

        /// <summary>
        /// Returns a new Polygon holding only the first positive-area piece of this minus other;
        /// further pieces and zero- or negative-area paths are dropped, and if other covers this
        /// completely the result is empty. On every path LayerName is not carried over and IsClosed
        /// is at its default.
        /// </summary>
        public Polygon Subtract(Polygon other)
        {
            if (BoundingBox.IntersectsWith2D(other.BoundingBox))
            {
                var thisCL = ToScaledClipper();
                var otherCL = other.ToScaledClipper();
                ClipperLib.Clipper c = new ClipperLib.Clipper();

                // With either area zero Clipper is skipped and the method falls through to the
                // copy below.
                if (ClipperLib.Clipper.Area(thisCL) * ClipperLib.Clipper.Area(otherCL) > 0)
                {
                    c.AddPath(thisCL, ClipperLib.PolyType.ptSubject, true);
                    c.AddPath(otherCL, ClipperLib.PolyType.ptClip, true);

                    var solution = new List<List<ClipperLib.IntPoint>>();
                    c.Execute(ClipperLib.ClipType.ctDifference, solution, ClipperLib.PolyFillType.pftNonZero);
                    var bestSolution = solution.FirstOrDefault((p) => ClipperLib.Clipper.Area(p) > 0);
                    if (bestSolution == null) {
                        return new Polygon();
                    } else { 
                        return new Polygon(bestSolution);
                    }
                }
            }
            // The copy is a new collection, so adding or removing vertices on the result leaves
            // this polygon's list alone.
            return new Polygon { Points = new ObservableCollection<Point>(Points) }; // disjunct, just copy
        }

        /// <summary>
        /// True when each consecutive pair of vertices shares X or Y. The closing edge from last
        /// back to first is not checked: (0,0), (0,5), (5,5) passes, (0,0), (3,4) fails, and fewer
        /// than two vertices give false.
        /// </summary>
        public bool IsOrthogonal
        {
            get
            {
                if (Points.Count < 2) return false;
                Point lastOne = Points.FirstOrDefault();
                foreach (var point in Points.Skip(1))
                {
                    if (!(Utils.AreEqual(lastOne.X, point.X, 0) || Utils.AreEqual(lastOne.Y, point.Y, 0)))
                    {
                        return false; // skew
                    }
                    lastOne = point;
                }
                return true;
            }
        }

        public double Height
        {
            get { return this.BoundingBox.Height; }
        }

        public double Width
        {
            get { return this.BoundingBox.Width; }
        }

        /// <summary>
        /// An empty polygon gives 0. Otherwise the scaled area is divided by the factor squared: a
        /// 2 x 3 rectangle becomes 2000 x 3000 = 6,000,000 scaled units and returns 6. Because
        /// ToScaledClipper normalises winding, the result is never negative.
        /// </summary>
        public double GetArea()
        {
            if (!Points.Any()) return 0;

            var poly = ToScaledClipper();

            double area = ClipperLib.Clipper.Area(poly);

            return UnscaleClipperArea(area);
        }

        /// <summary>
        /// Converts one scaled coordinate back, for example 2500 to 2.5.
        /// </summary>
        internal static double UnscaleClipperDistance(long d)
        {
            return (1.0 * d) / ClipperScalingFactor;
        }
        internal static double UnscaleClipperArea(double a)
        {
            return a / (ClipperScalingFactor * ClipperScalingFactor);
        }

        /// <summary>
        /// Walks every edge, the closing one included, by starting with the last vertex as
        /// predecessor, so the first pair is (last, first). A HashSet collapses equal
        /// DefinitionLine values into one, and no vertices give an empty set.
        /// </summary>
        public HashSet<DefinitionLine> CandidateDefinitionLines()
        {
            HashSet<DefinitionLine> retval = new HashSet<DefinitionLine>();
            Point last = Points.LastOrDefault();
            foreach (var current in Points)
            {
                retval.UnionWith(DefinitionLine.FromPoints(last, current));
                last = current;
            }
            return retval;
        }

        /// <summary>
        /// Collects the X of both endpoints of each non-horizontal edge, the closing edge included,
        /// whose Y range overlaps the stripe from first.Y to second.Y, bounds inclusive. These are
        /// endpoint values, not crossing points: for a stripe from y=2 to y=4, edge (0,0)-(6,3)
        /// adds 0 and 6, while edge (0,5)-(3,9) adds nothing.
        /// </summary>
        public SortedSet<double> HorizontalStripeIntersections(Point first, Point second)
        {
            SortedSet<double> retval = new SortedSet<double>(new DoubleComparer());
            Point last = Points.LastOrDefault();
            double yMin = Math.Min(first.Y, second.Y);
            double yMax = Math.Max(first.Y, second.Y);
            foreach (var current in Points)
            {
                if (!Utils.AreEqual(last.Y, current.Y, 0))
                {
                    double vpMin = Math.Min(last.Y, current.Y);
                    double vpMax = Math.Max(last.Y, current.Y);
                    if (vpMin <= yMax && vpMax >= yMin)
                    {
                        retval.Add(last.X);
                        retval.Add(current.X);
                    }
                }

                last = current;
            }

            return retval;
        }

        /// <summary>
        /// Same as HorizontalStripeIntersections with the axes swapped: non-vertical edges whose X
        /// range overlaps the stripe contribute the Y of both endpoints.
        /// </summary>
        public SortedSet<double> VerticalStripeIntersections(Point first, Point second)
        {
            SortedSet<double> retval = new SortedSet<double>(new DoubleComparer());
            Point last = Points.LastOrDefault();
            double xMin = Math.Min(first.X, second.X);
            double xMax = Math.Max(first.X, second.X);
            foreach (var current in Points)
            {
                if (!Utils.AreEqual(last.X, current.X, 0))
                {
                    double vpMin = Math.Min(last.X, current.X);
                    double vpMax = Math.Max(last.X, current.X);
                    if (vpMin <= xMax && vpMax >= xMin)
                    {
                        retval.Add(last.Y);
                        retval.Add(current.Y);
                    }
                }

                last = current;
            }

            return retval;
        }

        public List<ClipperLib.IntPoint> ToScaledClipper()
        {
            // Only X and Y are scaled, and detail finer than 1/1000 can't be held in integer
            // points. A new list is built on each call, so reversing it affects nothing else.
            var retval = Points.Select(point => new ClipperLib.IntPoint(point.X * ClipperScalingFactor,
                                                    point.Y * ClipperScalingFactor)).ToList();
            // Forces the same winding for every polygon. The area sign comparisons in
            // IntersectsWith and Subtract rely on this.
            if (!ClipperLib.Clipper.Orientation(retval)) retval.Reverse();
            return retval;
        }

        /// <summary>
        /// Replaces the vertices with the first polygon from SimplifyPolygon, which resolves
        /// self-intersections; if the outline splits into several polygons, only the first is kept,
        /// and if none comes back the vertices stay as they were. The round trip also applies
        /// ToScaledClipper's winding and 1/1000 precision.
        /// </summary>
        public void Simplify()
        {
            if (Points.Count < 1) return;

            var poly = ToScaledClipper();
            var polies = ClipperLib.Clipper.SimplifyPolygon(poly, ClipperLib.PolyFillType.pftNonZero);
            if (polies.Count > 0) LoadClipperPoints(polies.First());
        }

        /// <summary>
        /// Shrinks the outline by 50 scaled units (0.05 unscaled) on each axis and returns the
        /// lowest of the leftmost vertices. If the offset gives nothing or throws, this polygon's
        /// own vertices are used, and with no vertices the result is new Point(). For vertices
        /// (0,4), (0,0), (10,0), (10,4): leftmost X is 0, candidates (0,4) and (0,0), result (0,0).
        /// </summary>
        public Point GetInternalPoint()
        {
            Polygon inside;
            try
            {
                List<List<ClipperLib.IntPoint>> shrunk = OffsetClipper(ToScaledClipper(), -50, -50);
                inside = shrunk.Count > 0 ? new Polygon(shrunk.First()) : this;
            }
            catch
            {
                inside = this;
            }
            
            if (inside?.Points == null || inside.Points.Count == 0) return new Point();
            double leftX = inside.BoundingBox.Min.X;
            return inside.Points
                      .Where(p => Utils.AreEqual(p.X, leftX, 0))
                      .OrderBy(p => p.Y)
                      .First();
        }

        /// <summary>Only offset points that have an asymmetric degree of neighbours outside</summary>
        internal static List<List<ClipperLib.IntPoint>> AsymOffsetClipper(List<ClipperLib.IntPoint> points, long offsetX, long offsetY)
        {
            // Zero offsets return the input list itself, wrapped, without simplification.
            if (offsetX == 0 && offsetY == 0) return new List<List<ClipperLib.IntPoint>> { points };
            List<ClipperLib.IntPoint> outline = new();
            foreach (var point in points) {
                // Probes one unit either side of the vertex along each axis. A result of 0 means
                // outside, 1 inside and -1 on the boundary.
                int xIn = ClipperLib.Clipper.PointInPolygon(new(point.X - 1, point.Y), points);
                int xOut = ClipperLib.Clipper.PointInPolygon(new(point.X + 1, point.Y), points);
                int yIn = ClipperLib.Clipper.PointInPolygon(new(point.X, point.Y - 1), points);
                int yOut = ClipperLib.Clipper.PointInPolygon(new(point.X, point.Y + 1), points);
                // Left and right probes agree and neither is inside, so the vertex lies on a
                // horizontal run and only Y moves, in the direction OffsetCoordinate derives from
                // the probes below and above; the next branch does the same with X for vertical
                // runs.
                if (xIn == xOut && xIn <= 0)
                {
                    // horizontal line
                    outline.Add(new(point.X, OffsetCoordinate(point.Y, yIn, yOut, offsetY)));
                }
                else if (yIn == yOut && yIn <= 0)
                {
                    // vertical line
                    outline.Add(new(OffsetCoordinate(point.X, xIn, xOut, offsetX), point.Y));
                }
                else
                {
                    // else: check corners
                    int xInYOut = ClipperLib.Clipper.PointInPolygon(new(point.X - 1, point.Y + 1), points);
                    int xOutYOut = ClipperLib.Clipper.PointInPolygon(new(point.X + 1, point.Y + 1), points);
                    int xInYIn = ClipperLib.Clipper.PointInPolygon(new(point.X - 1, point.Y - 1), points);
                    int xOutYIn = ClipperLib.Clipper.PointInPolygon(new(point.X + 1, point.Y - 1), points);

                    // move towards lowest outside
                    long moveX = 1, moveY = 1;
                    // The first diagonal found inside, in the order (-X,+Y), (+X,+Y), (-X,-Y),
                    // (+X,-Y), selects a branch. Each branch tests the opposite diagonal first,
                    // then the other two, and moves toward the first one not inside; if all are
                    // inside it still moves toward the opposite one. Example: (-X,+Y) inside and
                    // (+X,-Y) outside gives moveX 1, moveY -1. With no diagonal inside, the
                    // initial (1, 1) stays.
                    if (xInYOut > 0)
                    {
                        if (xOutYIn <= 0)
                        {
                            moveX = 1;
                            moveY = -1;
                        }
                        else if (xInYIn <= 0)
                        {
                            moveX = -1;
                            moveY = -1;
                        }
                        else if (xOutYOut <= 0)
                        {
                            moveX = 1;
                            moveY = 1;
                        }
                        else 
                        {
                            moveX = 1;
                            moveY = -1;
                        }
                    }
                    else if (xOutYOut > 0)
                    {
                        if (xInYIn <= 0)
                        {
                            moveX = -1;
                            moveY = -1;
                        }
                        else if (xOutYIn <= 0)
                        {
                            moveX = 1;
                            moveY = -1;
                        }
                        else if (xInYOut <= 0)
                        {
                            moveX = -1;
                            moveY = 1;
                        }
                        else
                        {
                            moveX = -1;
                            moveY = -1;
                        }
                    }
                    else if (xInYIn > 0)
                    {
                        if (xOutYOut <= 0)
                        {
                            moveX = 1;
                            moveY = 1;
                        }
                        else if (xInYOut <= 0)
                        {
                            moveX = -1;
                            moveY = 1;
                        }
                        else if (xOutYIn <= 0)
                        {
                            moveX = 1;
                            moveY = -1;
                        }
                        else
                        {
                            moveX = 1;
                            moveY = 1;
                        }
                    }
                    else if (xOutYIn > 0)
                    {
                        if (xInYOut <= 0)
                        {
                            moveX = -1;
                            moveY = 1;
                        }
                        else if (xOutYOut <= 0)
                        {
                            moveX = 1;
                            moveY = 1;
                        }
                        else if (xInYIn <= 0)
                        {
                            moveX = -1;
                            moveY = -1;
                        }
                        else
                        {
                            moveX = -1;
                            moveY = 1;
                        }
                    }
                    // The vertex moves by the full offset on both axes, with the signs chosen
                    // above.
                    outline.Add(new(point.X + moveX * offsetX, point.Y + moveY * offsetY));
                }
            }
            // Moved vertices can make the outline cross itself; SimplifyPolygon resolves that and
            // may return several polygons.
            return ClipperLib.Clipper.SimplifyPolygon(outline, 
                                        ClipperLib.PolyFillType.pftNonZero);
        }

        /// <summary>
        /// start and end are PointInPolygon results one unit below and above center, and the
        /// coordinate moves away from the inside side. With center 100, start 0 (outside), end 1
        /// (inside) and offset 20 the result is 80; swapped probes give 120; any other combination
        /// leaves center unchanged.
        /// </summary>
        internal static long OffsetCoordinate(long center, long start, long end, long offset)
        {
            if (offset == 0) return center;

            if (end > 0 && start <= 0)
            {
                return center - offset;
            }
            else if (start > 0 && end <= 0)
            {
                return center + offset;
            }
            return center;
        }

        /// <summary>
        /// Offsets the points with positive offset first, then back to original shape with negative offset,
        /// and finally performs a union and yields all resulting polies
        /// </summary>
        internal static List<List<ClipperLib.IntPoint>> OffsetInOutClipper(List<ClipperLib.IntPoint> points, double offsetX, double offsetY)
        {
            return OffsetClipper(points, offsetX, offsetY).SelectMany(p => OffsetClipper(p, -offsetX, -offsetY))
                                                          .SelectMany(p => ClipperLib.Clipper.SimplifyPolygon(p,
                                                                ClipperLib.PolyFillType.pftNonZero))
                                                          .ToList();
        }

        /// <summary>
        /// Builds an AutoCAD polyline command, "pl " followed by unscaled "x,y " pairs.
        /// string.Format follows the current culture, so a decimal comma is turned into a point
        /// before ';' becomes the separator: (1500, 2250) formatted as "1,5;2,25 " ends as
        /// "1.5,2.25 ". One extra space is added after the last pair.
        /// </summary>
        internal static string ScaledClipperToAcad(List<ClipperLib.IntPoint> points)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("pl ");
            foreach (var point in points)
            {
                sb.Append(string.Format("{0};{1} ",
                                        (1.0 * point.X) / ClipperScalingFactor,
                                        (1.0 * point.Y) / ClipperScalingFactor).Replace(",", ".").Replace(";", ","));
            }
            sb.Append(" ");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the first polygon, in enumeration order, that intersects any later one, or null
        /// with fewer than two polygons or no intersecting pair. The sequence is enumerated
        /// repeatedly (Count, then Skip per element), so it must yield the same items in the same
        /// order each time, and up to n(n-1)/2 IntersectsWith calls are made.
        /// </summary>
        internal static Polygon FirstPairwiseIntersection(IEnumerable<Polygon> polygons)
        {
            if (polygons.Count() < 2) return null;
            return polygons.Select((p, i) => new { poly = p, index = i })
                           .Where(kv => polygons.Skip(kv.index + 1).Any(p => kv.poly.IntersectsWith(p)))
                           .Select(kv => kv.poly)
                           .FirstOrDefault();
        }

        #endregion
    }
}
