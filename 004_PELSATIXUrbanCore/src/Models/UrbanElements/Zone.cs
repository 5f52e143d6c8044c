/*
 * A named polygonal zone whose Id is its boundary's Id. It finds contained elements by testing
 * each non-zone element's representative center against the boundary in the boundary's plane, with
 * a 1e-3 tolerance. Membership therefore depends only on that single point, not on the element's
 * full geometry.
 */
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.Serialization;

namespace PELSATIX.Urban.Core.Models.UrbanElements
{
    [UrbanTypeId("Zone")]
    public class Zone : IUrbanElement
    {
        public Polygon2D Boundary { get; }
        public string Name { get; }

        public Guid Id => Boundary.Id;

        public Zone(Polygon2D boundary, string name)
        {
            Boundary = boundary;
            Name = name;
        }

        public Point3d GetRepresentativeCenter()
        {
            var massProperties = AreaMassProperties.Compute(Boundary.Geometry);
            return massProperties!.Centroid;
        }

        public List<Guid> GetGeometryIds()
        {
            return [Boundary.Id];
        }

        /// <summary>
        /// Returns all IUrbanElements whose GetRepresentativeCenter() falls inside this Zone's boundary.
        /// </summary>
        public List<IUrbanElement> GetContainedElements(UrbanModel model)
        {
            var contained = new List<IUrbanElement>();
            Curve boundary = Boundary.Geometry;

            boundary.TryGetPlane(out Plane plane);

            // Zones are skipped, so a zone never lists itself or any other zone.
            foreach (var element in model.GetUrbanElements())
            {
                // Don't find zones in zones, this is arbitrary
                if (element is Zone) continue;

                Point3d point = element.GetRepresentativeCenter();

                if (IsInside(boundary, point, plane, 1e-3))
                    contained.Add(element);
            }

            return contained;
        }

        private static bool IsInside(Curve boundary, Point3d point, Plane plane, double tolerance)
        {
            var result = boundary.Contains(point, plane, tolerance);
            // Coincident counts as inside, so an element whose center lies within 1e-3 of the
            // boundary curve is included; only Outside and Unset are rejected.
            return result is PointContainment.Inside or PointContainment.Coincident;
        }
    }
}
