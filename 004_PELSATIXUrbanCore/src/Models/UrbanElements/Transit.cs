/*
 * Builds a transit corridor from a centerline by normalizing it, rejecting it if it
 * self-intersects, and offsetting it both ways into a band profile, with the longest resulting
 * loop as the outline and any others as holes. The Id comes from the centerline, and the geometry
 * Ids cover the centerline, outline and holes.
 */
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.Extensions;
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.Models.UrbanGraph;
using PELSATIX.Urban.Core.Serialization;

namespace PELSATIX.Urban.Core.Models.UrbanElements
{
    using System.Drawing;

    [UrbanTypeId("Transit")]
    public class Transit : IUrbanElement, IGraphableAsEdge
    {
        public Curve2D Centerline { get; }
        public Curve GraphableGeometry => Centerline.Geometry;
        /// <summary>
        /// Outline has a public setter, so it can later differ from what Centerline and Width
        /// produced here.
        /// </summary>
        public Profile2D Outline { get; set; }
        public double Width { get; }
        public TransitType TransitType { get; }
        public Color? Color { get; set; }
        public Guid Id => Centerline.Id;

        public Transit(Curve2D centerline, double width, TransitType transitType, double tolerance = 1e-3)
        {
            // Normalization and the self-intersection check use a fixed 1e-5 tolerance; the
            // tolerance parameter only governs the offset.
            Centerline = centerline.NormalizeTransitCenterline(1e-5);

            // Checking the centerline has no weird cornering happening
            if (Centerline.Geometry.IsSelfIntersecting(1e-5))
                throw new ArgumentException("Transit centerline must not self-intersect.", nameof(centerline));

            Width = width;
            TransitType = transitType;
            Outline = CalculateOutline(Centerline.Geometry, width, tolerance);
        }

        private static Profile2D CalculateOutline(Curve centerline, double width, double tolerance)
        {
            // The plane is needed for the offset, so a non-planar centerline throws before any
            // offset is attempted.
            if (!centerline.TryGetPlane(out var plane))
                throw new InvalidOperationException("Centerline must be planar.");

            // OffsetBothWays offsets each side by half the width, so the band is width wide.
            var outlines = centerline.OffsetBothWays(width, plane, tolerance);

            return ToProfile2d(outlines);
        }

        private static Profile2D ToProfile2d(List<Curve> outlines)
        {
            // Order by length, descending, so the outline is the longest loop
            outlines = outlines.OrderByDescending(x => x.GetLength()).ToList();

            // Convert Curves to PolyCurves and validate they are closed and planar
            var outlinePolycurve = new PolyCurve2D(outlines[0]);
            // Every loop other than the longest becomes a hole; if the offset returned no curves,
            // indexing outlines[0] above throws instead.
            var holes = outlines.Except([outlines[0]])
                .Select(x => new PolyCurve2D(x))
                .ToList();

            return new Profile2D(outlinePolycurve, holes);
        }

        public Point3d GetRepresentativeCenter()
            => Centerline.Geometry.PointAtNormalizedLength(0.5);

        public List<Guid> GetGeometryIds()
        {
            // Ids are listed as the centerline, then the outer outline, then each hole.
            var ids = new List<Guid> { Centerline.Id, Outline.Outline.Id };
            ids.AddRange(Outline.Holes.Select(x => x.Id));

            return ids;
        }
    }
}
