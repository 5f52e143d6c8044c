using System;
using System.Collections.Generic;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.RhinoInterface.Pipeline.EditData;
using Rhino;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;

/// <summary>
/// Gathers the data needed to replace an existing floor plate with a new z-level: the core
/// floor plate replacement plus deletion of the stand-in Rhino object the plate was drawn
/// from.
/// </summary>
public class FloorPlateReplaceGatherStep : IRhinoDataGatherStep
{
    private FloorPlate _oldPlate;
    private Guid _replacementRhinoObjectId;
    private double _newZ;

    public FloorPlateReplaceGatherStep(FloorPlate oldPlate, Guid replacementRhinoObjectId, double newZ)
    {
        _oldPlate = oldPlate;
        _replacementRhinoObjectId = replacementRhinoObjectId;
        _newZ = newZ;
    }

    /// <summary>
    /// Returns the list of edit data needed to replace a floor plate.
    /// </summary>
    public List<IModelEditData> Run(RhinoDoc doc)
    {
        // The replacement object is deleted after the plate edit that takes its z-level.
        return
        [
            new FloorPlateReplaceData(_oldPlate, _newZ),
            new RhinoObjectDeletionData(_replacementRhinoObjectId)
        ];
    }
}
