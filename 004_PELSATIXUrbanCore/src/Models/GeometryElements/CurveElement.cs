/*
 * Pairs a Rhino curve with a settable Guid, storing the curve reference without copying it.
 */
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.Models.GeometryElements;

public class CurveElement(Curve geometry, Guid id) : IGeometryElement<Curve>
{
    public Curve Geometry { get; } = geometry;
    public Guid Id { get; set; } = id;

}
