using System.Collections.Generic;
using System.Linq;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.RhinoInterface.Pipeline.EditData;
using Rhino;
using Rhino.DocObjects;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;

/// <summary>
/// Queues deletion of every document object whose layer index is in the given list; child layers
/// are included only if their indices are listed.
/// </summary>
public class ManagedRhinoObjectsDeletionGatherStep : IRhinoDataGatherStep
{
    private List<int> _layerIndices;
    
    public ManagedRhinoObjectsDeletionGatherStep(List<int> layerIndices)
    {
        _layerIndices = layerIndices;
    }

    /// <summary>
    /// Runs the step, creating deletion edit data for all objects on managed layers
    /// </summary>
    /// <param name="doc">The Rhino document</param>
    /// <returns>List of edit data for deleting managed objects</returns>
    public List<IModelEditData> Run(RhinoDoc doc)
    {
        // The match is on the exact layer index, not on the layer path.
        return doc.Objects
            .Where(x => _layerIndices.Contains(x.Attributes.LayerIndex))
            .Select(x => new RhinoObjectDeletionData(x.Id))
            .Cast<IModelEditData>()
            .ToList();
    }
}
