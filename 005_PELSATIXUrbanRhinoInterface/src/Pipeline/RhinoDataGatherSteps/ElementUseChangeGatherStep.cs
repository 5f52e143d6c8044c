using System;
using System.Collections.Generic;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models;
using Rhino;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;

/// <summary>
/// Gathers the data needed to change the use of the parcels and buildings with the given
/// geometry ids.
/// </summary>
public class ElementUseChangeGatherStep : IRhinoDataGatherStep
{
    private List<Guid> _geometryIds;
    private Use _newUse;

    public ElementUseChangeGatherStep(List<Guid> geometryIds, Use newUse)
    {
        _geometryIds = geometryIds;
        _newUse = newUse;
    }

    /// <summary>
    /// Returns the list of edit data needed to change the use of selected ids.
    /// </summary>
    public List<IModelEditData> Run(RhinoDoc doc)
    {
        // The same ids go to both a parcel edit and a building edit, so the step works whichever
        // kind of element each id refers to.
        return
        [
            new ParcelUseChangeData(_geometryIds, _newUse),
            new BuildingUseChangeData(_geometryIds, _newUse)
        ];
    }
}
