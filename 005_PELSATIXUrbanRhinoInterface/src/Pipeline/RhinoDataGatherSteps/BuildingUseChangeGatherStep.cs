using System;
using System.Collections.Generic;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models;
using Rhino;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;

/// <summary>
/// Gathers the data needed to change the use of the buildings with the given geometry ids
/// to the specified use.
/// </summary>
public class BuildingUseChangeGatherStep : IRhinoDataGatherStep
{
    private List<Guid> _geometryIds;
    private Use _newUse;

    public BuildingUseChangeGatherStep(List<Guid> geometryIds, Use newUse)
    {
        _geometryIds = geometryIds;
        _newUse = newUse;
    }

    /// <summary>
    /// Returns the list of edit data needed to change the use of selected buildings.
    /// </summary>
    public List<IModelEditData> Run(RhinoDoc doc)
    {
        // All ids go into one edit that applies the same use to every building.
        return
        [
            new BuildingUseChangeData(_geometryIds, _newUse)
        ];
    }
}
