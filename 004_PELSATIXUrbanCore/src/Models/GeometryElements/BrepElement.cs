/*
 * Holds a Brep with a settable Guid and computes its area and volume.
 */
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.Models.GeometryElements;

public class BrepElement(Brep geometry, Guid id) : IGeometryElement<Brep>
{
    public Brep Geometry { get; } = geometry;
    public Guid Id { get; set; } = id;
    internal double Area()
    {
        // Area comes from Rhino's area mass properties of the whole Brep.
        var amp = AreaMassProperties.Compute(Geometry);
        return amp.Area;
    }

    internal double Volume() =>
        Geometry.GetVolume();
}
