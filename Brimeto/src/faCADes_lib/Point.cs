/*
 * Holds an immutable 3D coordinate, with helpers for squared distance, equality and linear
 * interpolation along a segment.
 */
namespace Brimeto.faCADes_lib
{
    public class Point
    {
        public Point(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
        }

        public Point(double x, double y) : this(x, y, 0.0) { }

        public Point(Point o) : this(o.X, o.Y, o.Z) { }

        public Point() : this(0.0, 0.0, 0.0) { }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        public double SquareDistanceTo(Point po)
        {
            return ((po.X - X) * (po.X - X) + (po.Y - Y) * (po.Y - Y) + (po.Z - Z) * (po.Z - Z));
        }

        /// <summary>
        /// Interpolates Y at this point's X along the line through p1 and p2. For example, with p1
        /// at (0,0), p2 at (10,20) and X at 5, xFrac is 0.5 and the result is 10. If both X values
        /// are equal, the double division yields infinity or NaN rather than throwing.
        /// </summary>
        public double ProjectXOnSegment(Point p1, Point p2)
        {
            Point Pt1 = p1;
            Point Pt2 = p2;
            if (p2.X < p1.X)
            {
                Pt1 = p2;
                Pt2 = p1;
            }
            double xFrac = 1.0 * (X - Pt1.X) / (Pt2.X - Pt1.X);
            return Pt1.Y + xFrac * (Pt2.Y - Pt1.Y);
        }
        public bool IsEqual(Point po)
        {
            // Points count as equal unless Utils.IsLT rates their squared distance above zero.
            return false == Utils.IsLT(0,SquareDistanceTo(po));
        }
    }
}
