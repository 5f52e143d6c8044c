/*
 * Wraps one curve as an urban element whose Id is the curve's Id; its representative center is the
 * point halfway along the curve by arc length, not by curve parameter.
 */
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.Serialization;

namespace PELSATIX.Urban.Core.Models.UrbanElements;

[UrbanTypeId("ParcelBoundary")]
public class ParcelBoundary : IUrbanElement
{
    public Curve2D Curve { get; }
    public Guid Id => Curve.Id;

    public ParcelBoundary(Curve2D curve) => Curve = curve;

    public Point3d GetRepresentativeCenter() => Curve.Geometry.PointAtNormalizedLength(0.5);

    public List<Guid> GetGeometryIds()
    {
        return
        [
            Curve.Id
        ];
    }
}
