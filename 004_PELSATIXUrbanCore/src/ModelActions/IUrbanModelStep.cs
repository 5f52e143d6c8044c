/*
 * Steps edit an UrbanModel from batch data and report added and deleted geometry ids.
 */
using PELSATIX.Urban.Core.ModelActions.EditData;

namespace PELSATIX.Urban.Core.ModelActions
{
    public record StepResult(List<Guid> AddedIds, List<Guid> DeletedIds);

    public interface IUrbanModelStep
    {
        StepResult Run(UrbanModel model, List<IModelEditData> creationData);
    }
}
