using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;

namespace Brimeto.faCADes_lib
{
    public partial class Polygon
    {
        /// <summary>
        /// Grows (&gt;0) or shrinks (&lt;0) a path by offsetX across its vertical edges and offsetY
        /// across its horizontal ones. Returns every resulting path, none when it vanishes.
        /// </summary>
        internal static List<List<IntPoint>> OffsetClipper(List<IntPoint> path, double offsetX, double offsetY) =>
            OffsetAlong(OffsetAlong(new List<List<IntPoint>> { path }, offsetX, true), offsetY, false);

        /// <summary>
        /// Offsets along one axis only: the other axis is stretched by more than twice the offset,
        /// so a square-mitered offset moves its edges by less than half a unit, lost on unstretching.
        /// </summary>
        private static List<List<IntPoint>> OffsetAlong(List<List<IntPoint>> paths, double offset, bool alongX)
        {
            long d = (long)Math.Round(offset), k = 2 * Math.Abs(d) + 1;
            if (d == 0) return paths;
            Func<IntPoint, long, long, IntPoint> scale = (p, mul, div) => alongX
                ? new IntPoint(p.X, (long)Math.Round(1.0 * p.Y * mul / div))
                : new IntPoint((long)Math.Round(1.0 * p.X * mul / div), p.Y);
            ClipperOffset co = new ClipperOffset();
            co.AddPaths(paths.Select(p => p.Select(pt => scale(pt, k, 1)).ToList()).ToList(), JoinType.jtMiter, EndType.etClosedPolygon);
            List<List<IntPoint>> solution = new List<List<IntPoint>>();
            co.Execute(ref solution, d);
            return solution.Select(p => p.Select(pt => scale(pt, 1, k)).ToList()).ToList();
        }
    }
}
