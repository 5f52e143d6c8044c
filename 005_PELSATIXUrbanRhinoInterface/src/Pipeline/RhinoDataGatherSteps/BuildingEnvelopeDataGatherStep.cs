using System;
using System.Collections.Generic;
using System.Linq;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.RhinoInterface.Pipeline.EditData;
using PELSATIX.Urban.RhinoInterface.Utils;
using Rhino;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;

/// <summary>
/// Pipeline Step to gather the data needed to create a building envelope.
/// Transforms the data into a format that the urban model can understand
/// </summary>
public class BuildingEnvelopeDataGatherStep : IRhinoDataGatherStep
{
    private List<BuildingMassData> _envelopeData;
    private UrbanModel _urbanModel;
    private List<Guid> _sourceRhinoObjectIds;

    public BuildingEnvelopeDataGatherStep(List<BuildingMassData> envelopeData, UrbanModel urbanModel, List<Guid> sourceRhinoObjectIds)
    {
        _envelopeData = envelopeData;
        _urbanModel = urbanModel;
        _sourceRhinoObjectIds = sourceRhinoObjectIds;
    }

    /// <summary>
    /// Returns the list of supporting building edit data
    /// </summary>
    public List<IModelEditData> Run(RhinoDoc doc)
    {
        var resolver = new BuildingEnvelopeCreationDataResolver(_urbanModel);
        // The resolved edits come first and the source object deletions are appended after them,
        // so every model edit precedes the cleanup of the Rhino objects it was drawn from.
        var editData = resolver.Resolve(_envelopeData);

        // Every source id is queued for deletion, whether or not its envelope matched an existing
        // building.
        editData.AddRange(_sourceRhinoObjectIds.Select(id => new RhinoObjectDeletionData(id)));
        return editData;

    }

    

}
