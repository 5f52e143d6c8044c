/*
 * Converts selected Rhino solids into building mass data and hands it to the envelope gathering
 * step. Run keeps only Brep and Extrusion objects and turns each into a Brep. Each Brep is wrapped
 * in a BrepElement that keeps the source object id and is paired with the shared floor height and
 * use. The resulting masses, the urban model and their envelope ids go to
 * BuildingEnvelopeDataGatherStep, whose output is returned unchanged after a count is logged. An
 * empty filter result or an empty conversion result ends the run with an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.Core.Models.GeometryElements;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps
{
    public class SelectBuildingEnvelopeStep : IRhinoDataGatherStep
    {
        private readonly IEnumerable<RhinoObject> selectedObjects;
        private readonly double floorHeight;
        private readonly Use use;
        private readonly UrbanModel urbanModel;
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectBuildingEnvelopeStep"/> class.
        /// </summary>
        /// <param name="selectedObjects"></param>
        /// <param name="floorHeight"></param>
        /// <param name="use"></param>
        /// <param name="urbanModel"></param>
        /// <param name="_loggerFactory"></param>
        public SelectBuildingEnvelopeStep(IEnumerable<RhinoObject> selectedObjects, double floorHeight, Use use, UrbanModel urbanModel, ILoggerFactory _loggerFactory = null)
        {
            this.selectedObjects = selectedObjects;
            this.floorHeight = floorHeight;
            this.use = use;
            this.urbanModel = urbanModel;
            // Without a factory the null logger factory is used, so the logging calls need no null
            // checks.
            _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<SelectBuildingEnvelopeStep>();
        }

        /// <summary>
        /// Gathers building envelope from selected Rhino geometry.
        /// </summary>
        public List<IModelEditData> Run(RhinoDoc doc)
        {
            // The selection sequence is enumerated here, when Run is called, not in the
            // constructor.
            List<RhinoObject> candidateObjects = selectedObjects
                .Where(static obj => obj.ObjectType == ObjectType.Brep ||
                                     obj.ObjectType == ObjectType.Extrusion)
                .ToList();

            if (candidateObjects.Count == 0)
            {
                throw new Exception("Select one or more building envelope Breps or Extrusions first.");
            }

            List<BuildingMassData> candidateMasses = new List<BuildingMassData>();
            foreach (RhinoObject candidateObject in candidateObjects)
            {
                // Brep geometry is used as is and extrusions are converted; any null result is
                // skipped below without counting, and only an all-null outcome throws.
                Brep candidateBrep = candidateObject.Geometry switch
                {
                    Brep brep => brep,
                    Extrusion extrusion => extrusion.ToBrep(),
                    _ => null
                };

                if (candidateBrep is null)
                {
                    continue;
                }

                BrepElement buildingEnvelope = new BrepElement(candidateBrep, candidateObject.Id);
                candidateMasses.Add(new BuildingMassData(buildingEnvelope, floorHeight, use));
            }

            if (candidateMasses.Count == 0)
            {
                throw new Exception("Selected objects could not be converted to Brep envelopes.");
            }

            // The envelope ids passed alongside are taken from the masses in the same order. For
            // example, two selected Breps give two masses and a two-id list.
            List<IModelEditData> result = new BuildingEnvelopeDataGatherStep(
                candidateMasses,
                urbanModel,
                candidateMasses.Select(static data => data.Envelope.Id).ToList()).Run(doc);
            _logger.LogInformation(
                "SelectBuildingEnvelopeStep gathered {Count} building envelopes",
                candidateMasses.Count);
            return result;
        }
    }
}
