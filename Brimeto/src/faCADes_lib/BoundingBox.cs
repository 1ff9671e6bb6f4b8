namespace Brimeto.faCADes_lib;

public class BoundingBox
{
    /// <summary>
    /// Gets or sets the minimum corner of the bounding box.
    /// </summary>
    public Point Min { get; set; } = new Point();

    /// <summary>
    /// Gets or sets the maximum corner of the bounding box.
    /// </summary>
    public Point Max { get; set; } = new Point();


    /// <summary>
    /// Flips the bounding box around the Y-Axis.
    /// </summary>
    /// <returns></returns>
    public BoundingBox FlippedY()
    {
        // Mirroring negates Y, so the old Max.Y becomes the new minimum and the old Min.Y the new
        // maximum; this keeps Min <= Max. Example: Y from 2 to 5 becomes -5 to -2.
        return new BoundingBox { Min = new Point(Min.X, -Max.Y, Min.Z), Max = new Point(Max.X, -Min.Y, Max.Z) };
    }

    /// <summary>
    /// Offsets the bounding box by relating to the center.
    /// </summary>
    /// <param name="d"></param>
    /// <returns></returns>
    public BoundingBox OffsetBy(double d)
    {
        // Grows the box by d on every side and in Z as well, so width and height each grow by 2*d;
        // a negative d shrinks it and can leave Min above Max.
        return new BoundingBox { Min = new Point(Min.X - d, Min.Y - d, Min.Z - d), Max = new Point(Max.X + d, Max.Y + d, Max.Z + d) };
    }

    /// <summary>
    /// Gets the height of the bounding box.
    /// </summary>
    public double Height
    {
        get => Max.Y - Min.Y;
    }

    /// <summary>
    /// Gets the width of the bounding box.
    /// </summary>
    public double Width
    {
        get => Max.X - Min.X;
    }

    /// <summary>
    /// Gets a point corresponding to the center of the bounding box.
    /// </summary>
    public Point Center
    {
        get
        {
            return
                new Point((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);
        }
    }

    /// <summary>
    /// Gets the intersection with another bounding box.
    /// </summary>
    /// <param name="other"></param>
    /// <param name="intersect_z"></param>
    /// <returns></returns>
    public bool IntersectsWith3D(BoundingBox other, bool intersect_z = true)
    {
        // Edges count as touching, so boxes that only share a border still intersect; the Z test
        // is skipped when intersect_z is false.
        return Min.X <= other.Max.X && Max.X >= other.Min.X && Min.Y <= other.Max.Y && Max.Y >= other.Min.Y && (!intersect_z || Min.Z <= other.Max.Z && Max.Z >= other.Min.Z);
    }

    /// <summary>
    /// Gets the intersection with another bounding box in the xy plane, treating it as 2D.
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public bool IntersectsWith2D(BoundingBox other)
    {
        return IntersectsWith3D(other, false);
    }

    /// <summary>
    /// Gets the area of the bounding box in the xy plane.
    /// </summary>
    public double Area
    {
        // Only X and Y are used; Z extent does not affect the area.
        get => Height * Width;
    }

    /// <summary>
    /// Gets a polygon corresponding to the xy bounding box.
    /// </summary>
    public Polygon Polygon
    {
        get
        {
            var poly = new Polygon();
            // Corners run counter-clockwise in a Y-up system, all placed at Min.Z.
            poly.Points.Add(new Point(Min.X, Min.Y, Min.Z));
            poly.Points.Add(new Point(Max.X, Min.Y, Min.Z));
            poly.Points.Add(new Point(Max.X, Max.Y, Min.Z));
            poly.Points.Add(new Point(Min.X, Max.Y, Min.Z));
            return poly;
        }
    }

    /// <summary>
    /// Checks if a point is contained within the bounding box.
    /// </summary>
    /// <param name="point"></param>
    /// <param name="intersect_z"></param>
    /// <returns></returns>
    public bool Contains3D(Point point, bool intersect_z = true)
    {
        // Uses the tolerant comparisons from Utils, so a point lying within tolerance just outside
        // an edge still counts as contained.
        return (Utils.IsGTE(point.X, Min.X) && Utils.IsLTE(point.X, Max.X) && Utils.IsGTE(point.Y, Min.Y) &&
                Utils.IsLTE(point.Y, Max.Y) && (!intersect_z || Utils.IsGTE(point.Z, Min.Z) && Utils.IsLTE(point.Z, Max.Z)));
    }

    /// <summary>
    /// Checks if a point is contained within the xy bounding box, treating it as 2D.
    /// </summary>
    /// <param name="point"></param>
    /// <returns></returns>
    public bool Contains(Point point)
    {
        return Contains3D(point, false);
    }
}
