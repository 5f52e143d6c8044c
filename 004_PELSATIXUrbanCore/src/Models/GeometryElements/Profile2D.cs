/*
 * Stores a planar region as an outer PolyCurve2D plus hole curves, builds a Rhino Brep from them
 * on demand, and reads one back from a Brep's first face.
 */
using Rhino.Geometry;
using System.Runtime.InteropServices;
using static PELSATIX.Urban.Core.Extensions.Point3dExtensions;

namespace PELSATIX.Urban.Core.Models.GeometryElements
{
    /// <summary>
    /// a closed 2d area with an exterior boundary and optional interior holes.
    /// </summary>
    public class Profile2D : IGeometryElement<Brep>
    {
        /// <summary>
        /// Shares the outline's id: setting it changes the outline's id.
        /// </summary>
        public Guid Id
        {
            get => Outline.Id;
            set => Outline.Id = value;
        }

        /// <summary>
        /// Builds a fresh Brep with the default tolerance on every read and can be null when no
        /// planar Brep is formed.
        /// </summary>
        public Brep Geometry => GetBrep();

        public PolyCurve2D Outline { get; }
        public List<PolyCurve2D> Holes { get; }

        public Profile2D(Polygon2D outline, List<Polygon2D> holes)
        {
            Outline = new PolyCurve2D(outline.Geometry);
            Holes = holes.Select(x => new PolyCurve2D(x.Geometry)).ToList();
        }

        public Profile2D(PolyCurve2D outline, List<PolyCurve2D> holes)
        {
            Outline = outline;
            Holes = holes;
        }

        public double Area()
        {
            var outlineArea = Outline.Area();
            var holesArea = Holes.Sum(x => x.Area());
            // Every hole is subtracted, including ones GetBrep leaves out: an outline of 100 with
            // holes of 10 and 5 gives 85.
            return outlineArea - holesArea;
        }

        public Brep? GetBrep(double tolerance = 1e-5)
        {
            // Outline + all valid, non-intersecting holes go into a single planar Brep.
            var curves = new List<Curve>(1) { Outline.Geometry };

            if (Holes.Count > 0)
            {
                // Holes that cross the outline or are not closed are dropped from the Brep.
                var validHoles = Holes
                    .Where(h => !HasIntersection(Outline, h) && h.Geometry.IsClosed)
                    .Select(x => x.Geometry)
                    .ToList();

                curves.AddRange(validHoles);
            }

            // Duplicates keep the Brep from using the stored curve objects; only the first
            // resulting Brep is returned, or null if none.
            var breps = Brep.CreatePlanarBreps(curves.Select(x => x.DuplicateCurve()), tolerance);
            return breps?.First();
        }

        private static bool HasIntersection(PolyCurve2D outline, PolyCurve2D h, double tolerance = 1e-5)
        {
            return Rhino.Geometry.Intersect.Intersection.CurveCurve(outline.Geometry, h.Geometry, tolerance, tolerance).Count > 0;
        }

        public static Profile2D? Create(Brep profileBrep)
        {
            PolyCurve2D outline = null;
            List<PolyCurve2D> holes = [];

            // Only the first face is read; its 2D loop curves are mapped from WorldXY onto that
            // face's plane.
            profileBrep.Faces[0].TryGetPlane(out var plane);
            var transform = Transform.PlaneToPlane(Plane.WorldXY, plane);

            foreach (var loop in profileBrep.Faces[0].Loops)
            {
                var polyCurve = PolyCurve2D.Create(loop.To2dCurve());
                if (polyCurve != null)
                {
                    if (loop.LoopType == BrepLoopType.Outer)
                    {
                        polyCurve.Geometry.Transform(transform);
                        outline = polyCurve;
                    }

                    if (loop.LoopType == BrepLoopType.Inner)
                    {
                        polyCurve.Geometry.Transform(transform);
                        holes.Add(polyCurve);
                    }
                }
            }

            // A face with no outer loop that converts to a PolyCurve2D gives null.
            if (outline == null)
                return null;

            return new Profile2D(outline, holes);
        }

        public Point2d Centroid()
        {
            return AreaMassProperties.Compute(Geometry).Centroid.ToPoint2d();
        }
    }
}
