using System.Collections.Generic;
using System.Linq;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.ModelActions.EditData;
using Rhino;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;

/// <summary>
/// Class to help with the post processing of the selected envelopes to get the supporting data
/// </summary>
public class BuildingEnvelopeCreationDataResolver
{
    private UrbanModel _urbanModel;

    public BuildingEnvelopeCreationDataResolver(UrbanModel _urbanModel)
    {
        this._urbanModel = _urbanModel;
    }

    public List<IModelEditData> Resolve(IEnumerable<BuildingMassData> selectedEnvelopes)
    {
        return selectedEnvelopes.Select(Resolve).ToList();
    }

    // Determines if a selected envelope updates an existing building or creates a new one
    private IModelEditData Resolve(BuildingMassData selectedEnvelope)
    {
        // The match is made on envelope id; with no match the envelope counts as new and is passed
        // through unchanged as creation data.
        var correspondingBuildingModel = _urbanModel.Buildings.FirstOrDefault(building => building.Envelope.Id == selectedEnvelope.Envelope.Id);
        if(correspondingBuildingModel is null)
        {
            return selectedEnvelope;
        }

        // Existing uses are ordered from the lowest plate to the highest, so the update can map
        // them onto the new floors by level.
        var existingUses = correspondingBuildingModel.FloorPlates
            .OrderBy(plate => plate.Z())
            .Select(plate => plate.Use)
            .ToList();

        // The new geometry and floor height come from the selection, while the id and uses come
        // from the existing building.
        return new BuildingUpdateData(correspondingBuildingModel.Envelope.Id, selectedEnvelope.Envelope.Geometry, selectedEnvelope.FloorHeight, existingUses);
    }



}
