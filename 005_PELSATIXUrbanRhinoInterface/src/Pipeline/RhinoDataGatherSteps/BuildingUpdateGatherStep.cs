using System;
using System.Collections.Generic;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.RhinoInterface.Pipeline.EditData;
using Rhino;
using Rhino.Geometry;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;

/// <summary>
/// Gathers the data needed to replace a building mass (identified by its old mass element id)
/// with a new envelope: the core building update plus deletion of the stand-in Rhino object
/// the staged envelope was drawn from.
/// </summary>
public class BuildingUpdateGatherStep : IRhinoDataGatherStep
{
    private Guid _oldEnvelopeId;
    private Guid _replacementRhinoObjectId;
    private Brep _newEnvelope;
    private double _typicalFloorHeight;
    private List<Use> _oldPlateUses;

    public BuildingUpdateGatherStep(Guid oldEnvelopeId, Guid replacementRhinoObjectId, Brep newEnvelope,
        double typicalFloorHeight, List<Use> oldPlateUses)
    {
        _oldEnvelopeId = oldEnvelopeId;
        _replacementRhinoObjectId = replacementRhinoObjectId;
        _newEnvelope = newEnvelope;
        _typicalFloorHeight = typicalFloorHeight;
        _oldPlateUses = oldPlateUses;
    }

    /// <summary>
    /// Returns the list of edit data needed to replace a building with a new envelope.
    /// </summary>
    public List<IModelEditData> Run(RhinoDoc doc)
    {
        // The update comes before the deletion of the replacement object, which is consumed once
        // its geometry has been handed to the model.
        return
        [
            new BuildingUpdateData(_oldEnvelopeId, _newEnvelope, _typicalFloorHeight, _oldPlateUses),
            new RhinoObjectDeletionData(_replacementRhinoObjectId)
        ];
    }
}
