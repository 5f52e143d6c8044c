using System;
using System.Collections.Generic;
using Rhino;
using PELSATIX.Urban.Core.ModelActions.EditData;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;

/// <summary>
/// Gathers the data needed to delete building masses by their geometry ids.
/// </summary>
public class BuildingDeletionGatherStep : IRhinoDataGatherStep
{
    /// <summary>
    /// The id list is held by reference, so changes the caller makes before Run are reflected in
    /// the edit data.
    /// </summary>
    private List<Guid> _geometryIds;

    public BuildingDeletionGatherStep(List<Guid> geometryIds)
    {
        _geometryIds = geometryIds;
    }

    /// <summary>
    /// Returns the list of edit data needed to delete a building mass.
    /// </summary>
    public List<IModelEditData> Run(RhinoDoc doc)
    {
        return
        [
            new BuildingDeletionData(_geometryIds)
        ];
    }
}
