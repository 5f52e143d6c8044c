/*
 * Holds a curve's 2D points and turns them into (x, y) tuples in point order.
 */
using System.Collections.Generic;
using System.Linq;
using PELSATIX.Urban.RhinoInterface.Geometry;

namespace PELSATIX.Urban.RhinoPlugin.MCP_Bridge;

public record CurveCoordinates(List<Point2d> Points)
{
    public List<(double x, double y)> ToCoreTupleList()
        => Points.Select(p => (p.X, p.Y)).ToList();
}
