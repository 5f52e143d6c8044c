using System.Collections.Generic;
using System.Linq;
using PELSATIX.Urban.Core.ModelActions.EditData;
using Rhino;

namespace PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;

/// <summary>
/// Pipeline step to gather building footprint data as edit data
/// </summary>
public class BuildingFootprintDataGatherStep: IRhinoDataGatherStep
{
    private List<BuildingFootprintData> _buildingData;

    public BuildingFootprintDataGatherStep(List<BuildingFootprintData> buildingData)
    {
        _buildingData = buildingData;
    }

    /// <summary>
    /// Runs the step to gather building footprint data as edit data
    /// </summary>
    /// <returns>A list of processed building edit data</returns>
    public List<IModelEditData> Run(RhinoDoc doc)
    {
        // The footprint data already implements IModelEditData, so it is only upcast into a new
        // list.
        return _buildingData.Cast<IModelEditData>().ToList();
    }
}
