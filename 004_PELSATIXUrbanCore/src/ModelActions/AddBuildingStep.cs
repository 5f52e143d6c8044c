/*
 * Turns building edit data into Building objects and adds them to the model. Footprint data builds
 * from a footprint, floor height, floor count and use; mass data builds from an envelope, floor
 * height, use and the step's tolerance; mass-and-floors data builds from an envelope and its
 * plates. Any other data kind is skipped without error.
 */
using PELSATIX.Urban.Core.Models.UrbanElements;
using Microsoft.Extensions.Logging;
using PELSATIX.Urban.Core.ModelActions.EditData;

namespace PELSATIX.Urban.Core.ModelActions
{
    public class AddBuildingStep : IUrbanModelStep
    {
        /// <summary>
        /// Passed only to the envelope-and-floor-height constructor; the other two building kinds
        /// don't take it.
        /// </summary>
        readonly double tolerance;
        readonly ILogger _logger;
        public AddBuildingStep(double _tolerance = 1e-5, ILoggerFactory? _loggerFactory = null)
        {
            tolerance = _tolerance;
            _logger = (_loggerFactory ?? Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance).CreateLogger<AddBuildingStep>();
        }

        public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
        {
            // All buildings are constructed before any is added, so a constructor that throws
            // leaves the model unchanged by this step.
            List<Building> buildings = [];

            foreach (var data in creationData)
            {
                if (data is BuildingFootprintData concreteBuildingFootprintData)
                {
                    buildings.Add(new Building(
                        concreteBuildingFootprintData.Footprint,
                        concreteBuildingFootprintData.TypicalFloorHeight,
                        concreteBuildingFootprintData.FloorCount,
                        concreteBuildingFootprintData.Use
                    ));
                }

                else if (data is BuildingMassData concreteBuildingMassData)
                {
                    buildings.Add(new Building(
                        concreteBuildingMassData.Envelope.Geometry,
                        concreteBuildingMassData.FloorHeight,
                        concreteBuildingMassData.Use,
                        tolerance
                    ));
                }

                else if (data is BuildingMassAndFloorsData concreteBuildingMassAndFloorsData)
                {
                    buildings.Add(new Building(
                        concreteBuildingMassAndFloorsData.Envelope.Geometry,
                        concreteBuildingMassAndFloorsData.AssociatedPlates
                    ));
                }
            }

            foreach (var building in buildings)
                model.AddBuilding(building);

            _logger.LogInformation("Added {Count} buildings", buildings.Count);
            // Added ids are every geometry id of every new building; nothing is reported deleted.
            return new StepResult(buildings.SelectMany(x => x.GetGeometryIds()).ToList(), new());
        }
    }
}
