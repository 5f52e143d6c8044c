/*
 * Adds two Profile2D operations. WithoutPeripheralVoids subtracts every hole with more than one
 * vertex on the outline from the outline by boolean difference, and keeps the other holes as
 * holes. Contains accepts a line lying inside or on the outline that does not run inside any hole.
 * The line must also meet each hole's boundary at most once, either as an overlap or at one of the
 * line's ends.
 */
using PELSATIX.Urban.Core.Models.GeometryElements;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using PELSATIX.Primitives;
using PELSATIX.Primitives.Extensions;

namespace PELSATIX.Urban.Core.Extensions;

public static class Profile2DExtensions
{
    public static Profile2D WithoutPeripheralVoids(this Profile2D profile, double tolerance = 1e-5)
    {
        var innerVoids = new List<PolyCurve2D>();
        var peripheralVoids = new List<PolyCurve2D>();

        var polygon = profile.Outline.Geometry;
        foreach (var x in profile.Holes)
        {
            var verticesOnOutline = x
                .Points()
                .Count(p => polygon.ClosestPoint(p, out var _, tolerance));

            if (verticesOnOutline > 1)
                peripheralVoids.Add(x);
            else
                innerVoids.Add(x);
        }

        Curve[] outlineCurves;
        if (peripheralVoids.Count == 0)
        {
            outlineCurves = [polygon];
        }
        else
        {
            outlineCurves = Curve.CreateBooleanDifference(polygon, peripheralVoids.Select(x => x.Geometry), tolerance);

            // If the difference yields zero outlines or several, the profile is returned unchanged
            // instead of choosing one.
            if (outlineCurves.Length != 1)
                return profile;
        }

        return new Profile2D(new PolyCurve2D(outlineCurves[0]), innerVoids);
    }

    public static bool Contains(this Profile2D profile, Line line, double tolerance = 1e-5)
    {
        if(!profile.Outline.ContainsOrCoincides(line, tolerance))
            return false;

        var nurbs = line.ToNurbsCurve();

        foreach (var x in profile.Holes)
        {
            // A line running within a hole is rejected. The midpoint test lets a line lying along
            // a hole's edge through, since its endpoints alone would count as inside.
            if (x.ContainsOrCoincides(line, tolerance)
                && x.Geometry.Contains(line.PointAt(0.5), Plane.WorldXY, tolerance) == PointContainment.Inside)
                return false;

            var intersections = Intersection.CurveCurve(x.Geometry, nurbs, tolerance, tolerance);

            if (intersections.Count == 0)
                continue;

            // A single touch at parameter 0 or 1 means the line ends on the hole. Two hits, such
            // as entering and leaving the hole, reject the line.
            if (intersections.Count == 1 && (intersections[0].IsOverlap || intersections[0].ParameterB.AlmostEquals(0, NumericTolerance.Default) || intersections[0].ParameterB.AlmostEquals(1, NumericTolerance.Default)))
                continue;
            else
                return false;
        }

        return true;
    }
}
