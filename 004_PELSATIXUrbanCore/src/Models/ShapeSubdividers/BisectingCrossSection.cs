using PELSATIX.Urban.Core.Extensions;
using PELSATIX.Urban.Core.Models.GeometryElements;

namespace PELSATIX.Urban.Core.Models.ShapeSubdividers
{
    /// <summary>
    /// Divides the parcel into exactly two parts using an orthogonal cross-section
    /// cut across the longest axis of its minimal bounding rectangle.
    /// </summary>
    public class BisectingCrossSection : IShapeSubdivider
    {
        private readonly double tolerance;

        /// <summary>
        /// The tolerance is used for the boolean cuts, polyline closing and the planar Brep check.
        /// </summary>
        public BisectingCrossSection(double _tolerance = 1e-6)
        {
            tolerance = _tolerance;
        }

        public DivisionResult Run(Profile2D profile)
        {
            var boundary = profile.Outline.Geometry;

            // ── 1. Outer boundary polyline ───────────────────────────────
            if (!boundary.TryGetPolyline(out var boundaryPL))
                return new DivisionResult([profile], []); // can't subdivide a non-polygon

            // ── 2. Minimal bounding rectangle ───────────────────────────
            if (boundaryPL.Count < 3)
                return new DivisionResult([profile], []);

            var boxPline = boundaryPL.CreateMinimalBox();
            if (boxPline == null)
                return new DivisionResult([profile], []);

            // Only indices 0–3 are read below, so the closing duplicate point is ignored.
            var boxPts = boxPline.ToArray(); // 4 corners (+ duplicate close = 5)

            // ── 3. Find longest side of the box to orient the cross-section ──
            var longestEdgeIndex = FindLongestEdge(boxPts);

            // Midpoints of the two longest sides define the cut line
            var cutStart = (boxPts[longestEdgeIndex] + boxPts[(longestEdgeIndex + 1) % 4]) / 2;
            var cutEnd = (boxPts[(longestEdgeIndex + 2) % 4] + boxPts[(longestEdgeIndex + 3) % 4]) / 2;

            // ── 4. Build two half-space rectangles as PolyCurve tools ────
            // Each half is one side of the bounding rectangle, split along
            // the cut line.
            var tool1 = CurveExtensions.ToPolyCurve(new PolylineCurve(new[] { cutStart, boxPts[(longestEdgeIndex + 1) % 4], boxPts[(longestEdgeIndex + 2) % 4], cutEnd, cutStart }));
            var tool2 = CurveExtensions.ToPolyCurve(new PolylineCurve(new[] { cutEnd, boxPts[(longestEdgeIndex + 3) % 4], boxPts[longestEdgeIndex % 4], cutStart, cutEnd }));

            // ── 5. Boolean intersection: parcel boundary ∩ each tool ─────
            var fragments = new List<Profile2D>();

            foreach (var tool in new[] { tool1, tool2 })
            {
                // One tool can give several regions when a concave parcel crosses the cut more
                // than once, so fragments can exceed two.
                var intersection = Curve.CreateBooleanIntersection(boundary, tool, this.tolerance);
                if (intersection == null || intersection.Length == 0) continue;

                foreach (var region in intersection)
                {
                    // Each hole is clipped to this region, so a hole that crosses the cut is split
                    // between the fragments and no region gets another region's hole pieces.
                    var profile2d = BuildProfile(region, profile.Holes, region);
                    if (profile2d != null)
                        fragments.Add(profile2d);
                }
            }

            // ── 6. Represent the cut as a generated Curve2D asset ──────────
            var dividerAsset = new Curve2D(new LineCurve(cutStart, cutEnd), Guid.NewGuid());
            // A divider is returned even when the fragments list is empty.
            return new DivisionResult(fragments, [dividerAsset]);
        }

        // ── Helpers ───────────────────────────────────────────────────────

        /// <summary>
        /// Constructs a Profile2D from a boolean-intersection region curve.
        /// Holes are intersected against the region, discarding empty ones.
        /// Returns null if the region is degenerate.
        /// </summary>
        private Profile2D? BuildProfile(Curve outlineFrag, List<PolyCurve2D> originalHoles, Curve region)
        {
            var outlineClean = CurveToPolyline(outlineFrag, this.tolerance);
            if (outlineClean.Count < 3) return null;

            PolylineCurve outlinePl = new PolylineCurve(outlineClean);
            var polyCurveOutline = new PolyCurve2D(outlinePl);

            // Intersect each hole against this region and collect non-empty fragments
            List<PolylineCurve> fragHolesPl = new();
            foreach (var h in originalHoles)
            {
                var holePl = CurveToPolyline(h.Geometry, this.tolerance);
                if (holePl.Count < 3) continue;

                // Ensure counter-clockwise orientation for holes and run a BooleanIntersection
                var curveFrags = Curve.CreateBooleanIntersection(new PolylineCurve(EnsureWinding(holePl, false)), region, this.tolerance);

                foreach (var cf in curveFrags)
                {
                    var cfPl = CurveToPolyline(cf, this.tolerance);
                    if (cfPl.Count < 3)
                        continue;

                    var outCfPl = EnsureWinding(cfPl, true);
                    fragHolesPl.Add(new PolylineCurve(outCfPl));
                }
            }

            // Sanity-check by Brep planarity build
            var curves = new Curve[1 + fragHolesPl.Count];
            curves[0] = outlinePl;
            for (var i = 0; i < fragHolesPl.Count; i++) curves[1 + i] = fragHolesPl[i];

            // The fragment is dropped unless its outline and holes form exactly one planar Brep,
            // which filters out holes outside the outline or degenerate regions.
            if (Brep.CreatePlanarBreps(curves, this.tolerance).Length != 1) return null;

            // Wrap as PolyCurve2D types
            var fragHolesCfx = new List<PolyCurve2D>();
            foreach (var fp in fragHolesPl) fragHolesCfx.Add(new PolyCurve2D(fp));

            return new Profile2D(polyCurveOutline, fragHolesCfx);
        }

        // ── Static geometry utilities ─────────────────────────────────────

        /// <summary>Ensures 2D polyline has the specified winding direction.</summary>
        private static Polyline EnsureWinding(Polyline pline, bool clockwise)
        {
            if (pline.Count < 3) return pline;

            double sum = 0;
            // This is the shoelace sum; it assumes a closed polyline whose last point repeats the
            // first.
            for (int i = 0; i < pline.Count - 1; i++)
                sum += pline[i].X * pline[i + 1].Y - pline[i + 1].X * pline[i].Y;

            // A positive sum means isCW is true, and when it already matches the requested
            // direction the polyline is reversed. The naming is inverted relative to the usual
            // sign convention, so the flag and the call sites depend on each other and must change
            // together.
            bool isCW = sum > 0;
            if ((clockwise && isCW) || (!clockwise && !isCW))
            {
                var reversed = new Polyline();
                for (int i = pline.Count - 1; i >= 0; i--)
                    reversed.Add(pline[i]);
                return reversed;
            }
            return pline;
        }

        /// <summary>
        /// Converts a curve to a clean closed planar polyline within tolerance.
        /// </summary>
        private static Polyline CurveToPolyline(Curve curve, double tolerance)
        {
            Polyline? pl;

            if (curve.TryGetPolyline(out var plOut))
            {
                if (plOut.Count < 2) return plOut;
                // Ensure closing
                if (plOut[0].DistanceTo(plOut[^1]) > tolerance)
                    plOut.Add(plOut[0]);
                return plOut;
            }

            // Rebuild from segments
            var segments = curve.DuplicateSegments();
            // With no segments only the two end points are kept, so callers reject the result by
            // its count below three.
            if (segments == null || segments.Length == 0)
            {
                pl = new Polyline();
                pl.Add(curve.PointAtStart);
                pl.Add(curve.PointAtEnd);
                return pl;
            }

            pl = new Polyline();
            pl.Add(curve.PointAtStart);
            foreach (var seg in segments)
                pl.Add(seg.PointAtEnd);

            // Close
            if (pl.Count >= 3 && pl[0].DistanceTo(pl[^1]) > tolerance)
                pl.Add(pl[0]);

            return pl;
        }

        private static int FindLongestEdge(Point3d[] boxPts)
        {
            var longestEdgeIndex = 0;
            var maxLength = 0.0;

            for (var i = 0; i < 4; i++)
            {
                var length = boxPts[i].DistanceTo(boxPts[(i + 1) % 4]);
                // The strict comparison means that on ties, such as a square, the earliest edge
                // index wins.
                if (length > maxLength)
                {
                    maxLength = length;
                    longestEdgeIndex = i;
                }
            }

            return longestEdgeIndex;
        }
    }
}
