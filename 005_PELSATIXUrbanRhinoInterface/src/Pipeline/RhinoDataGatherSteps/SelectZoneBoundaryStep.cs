/*
 * Builds one named zone from the selected boundary curve. Run takes the first curve object in
 * selection order, validates it as closed and planar, and reorients it when its plane's normal
 * points downward. It returns zone data with the given name, followed by deletion of the source
 * Rhino object. Validation messages go to the Rhino command line, and any failure, or a selection
 * without curves, throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.RhinoInterface.Pipeline.EditData;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps
{
    public class SelectZoneBoundaryStep : IRhinoDataGatherStep
    {
        private readonly IEnumerable<RhinoObject> selectedObjects;
        private readonly string name;
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectZoneBoundaryStep"/> class.
        /// </summary>
        /// <param name="selectedObjects"></param>
        /// <param name="name"></param>
        /// <param name="_loggerFactory"></param>
        public SelectZoneBoundaryStep(IEnumerable<RhinoObject> selectedObjects, string name, ILoggerFactory _loggerFactory = null)
        {
            this.selectedObjects = selectedObjects;
            this.name = name;
            _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<SelectZoneBoundaryStep>();
        }

        /// <summary>
        /// Gathers zone boundary data.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        /// <returns>List of gathered data</returns>
        public List<IModelEditData> Run(RhinoDoc doc)
        {
            List<RhinoObject> candidateObjects = selectedObjects
                .Where(static obj => obj.ObjectType == ObjectType.Curve)
                .ToList();

            if (candidateObjects.Count == 0)
            {
                throw new Exception("Select a zone boundary curve first.");
            }

            // Only the first selected curve creates zone data; additional selected curves are ignored.
            RhinoObject firstObject = candidateObjects.First();
            // The cast gives null for non-Curve geometry, which the validator reports and rejects.
            Curve normalizedCurve = TryValidateBoundaryCurve(firstObject.Geometry as Curve);
            if (normalizedCurve == null)
            {
                throw new Exception("Selected curve is not a valid closed planar boundary.");
            }
            // No id is set on the polygon here; only the deletion entry carries the selected
            // object's id.
            Polygon2D boundary = new Polygon2D(normalizedCurve);
            _logger.LogInformation(
                "SelectZoneBoundaryStep gathered 1 zone boundary");
            ZoneData zoneData = new ZoneData(boundary, name);
            RhinoObjectDeletionData deletionData = new RhinoObjectDeletionData(firstObject.Id);
            // The zone entry precedes the deletion entry, and exactly these two are returned.
            return new List<IModelEditData> { zoneData, deletionData };
        }

        /// <summary>
        /// Returns the usable boundary or null, checking in order for null, closed and planar; each
        /// failure writes a message to the Rhino command line before returning null.
        /// </summary>
        private static Curve TryValidateBoundaryCurve(Curve curve)
        {
            if (curve == null)
            {
                RhinoApp.WriteLine("Selected object is not a curve.");
                return null;
            }

            //check IsClosed
            if (!curve.IsClosed)
            {
                RhinoApp.WriteLine("Zone boundary must be a closed curve.");
                return null;
            }

            //check isPlanar
            if (!curve.IsPlanar())
            {
                RhinoApp.WriteLine("Non planar curves not allowed.");
                return null;
            }

            //check isClockwise
            curve.TryGetPlane(out Plane plane);
            if (plane.Normal.Z < 0)
            {
                // Reversal happens on a duplicate, so the geometry of the selected Rhino object is
                // left unchanged.
                curve = curve.DuplicateCurve();
                curve.Reverse();
            }
            return curve;

        }
    }

}
