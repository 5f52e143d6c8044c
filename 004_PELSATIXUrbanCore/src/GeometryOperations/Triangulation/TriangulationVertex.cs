/*
 * Holds a 2D point for the trapezoid triangulation. Points are ordered by Y and then by X. Two
 * points are equal only when both coordinates match exactly. It also offers small geometric
 * helpers: a midpoint, a distance, an orientation test, a segment crossing test and the angle at a
 * vertex.
 */
namespace PELSATIX.Urban.Core.GeometryOperations.Triangulation;

/// <summary>
/// A two dimensional vertex with total order for the triangulation.
/// </summary>
internal readonly struct TriangulationVertex : IComparable<TriangulationVertex>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TriangulationVertex"/> struct.
    /// </summary>
    public TriangulationVertex(double x, double y)
    {
        this.X = x;
        this.Y = y;
    }

    internal double X { get; }

    internal double Y { get; }

    public int CompareTo(TriangulationVertex other)
    {
        // Y decides first and X only breaks ties, so (5,1) sorts before (0,2), and (0,2) sorts
        // before (3,2).
        var yCompare = this.Y.CompareTo(other.Y);
        if (yCompare == 0)
        {
            return this.X.CompareTo(other.X);
        }

        return yCompare;
    }

    internal TriangulationVertex MidPoint(TriangulationVertex other)
    {
        return new TriangulationVertex((this.X + other.X) / 2, (this.Y + other.Y) / 2);
    }

    internal double DistanceTo(TriangulationVertex other)
    {
        var dx = this.X - other.X;
        var dy = this.Y - other.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    internal static bool CounterClockwise(
        TriangulationVertex a,
        TriangulationVertex b,
        TriangulationVertex c)
    {
        // This is the sign of a cross product, and it is true only for a strict counter-clockwise
        // turn; collinear points give false. For a=(0,0), b=(1,0), c=(0,1): 1*1 > 0*0, so true.
        return (c.Y - a.Y) * (b.X - a.X) > (b.Y - a.Y) * (c.X - a.X);
    }

    /// <summary>
    /// Returns true when the two segments properly cross each other.
    /// </summary>
    internal static bool SegmentIntersect(
        TriangulationVertex a,
        TriangulationVertex b,
        TriangulationVertex c,
        TriangulationVertex d)
    {
        // Each segment's endpoints must fall on opposite sides of the other segment's line,
        // checked with the orientation test in both directions.
        return CounterClockwise(a, b, c) !=
            CounterClockwise(a, b, d)
            && CounterClockwise(c, d, a) !=
                CounterClockwise(c, d, b);
    }

    /// <summary>
    /// Returns the angle in degrees at vertex v2 formed by v1 v2 and v3.
    /// </summary>
    internal static double Angle(
        TriangulationVertex v1,
        TriangulationVertex v2,
        TriangulationVertex v3)
    {
        var x1 = v1.X - v2.X;
        var y1 = v1.Y - v2.Y;
        var x2 = v3.X - v2.X;
        var y2 = v3.Y - v2.Y;
        var dot = (x1 * x2) + (y1 * y2);
        var length1 = Math.Sqrt((x1 * x1) + (y1 * y1));
        var length2 = Math.Sqrt((x2 * x2) + (y2 * y2));
        // The clamp keeps rounding from pushing the cosine outside [-1, 1], where Acos would
        // return NaN. For v1=(1,0), v2=(0,0), v3=(0,1), dot is 0, giving 90.
        return Math.Acos(Math.Clamp(dot / (length1 * length2), -1, 1)) * 180 / Math.PI;
    }

    public override bool Equals(object? obj)
    {
        if (obj is TriangulationVertex other)
        {
            // The exact floating-point comparison matches the == operator and the hash code built
            // from the same two coordinates.
            return this.X == other.X && this.Y == other.Y;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(this.X, this.Y);
    }

    public static bool operator ==(TriangulationVertex left, TriangulationVertex right)
    {
        return left.X == right.X && left.Y == right.Y;
    }

    public static bool operator !=(TriangulationVertex left, TriangulationVertex right)
    {
        return !(left == right);
    }

    public static bool operator >(TriangulationVertex left, TriangulationVertex right)
    {
        return left.CompareTo(right) > 0;
    }

    public static bool operator <(TriangulationVertex left, TriangulationVertex right)
    {
        return left.CompareTo(right) < 0;
    }
}
