/*
 * Replaces one parcel boundary with a new one built from the first ParcelBoundaryUpdateData in the
 * edit list. It reports the new boundary's ID as added and the old one's as removed.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models.UrbanElements;

namespace PELSATIX.Urban.Core.ModelActions;

public class UpdateParcelBoundaryStep : IUrbanModelStep
{
    private readonly ILogger _logger;

    public UpdateParcelBoundaryStep(ILoggerFactory? _loggerFactory = null)
    {
        _logger = (_loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<UpdateParcelBoundaryStep>();
    }

    public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
    {
        // Later update items are ignored; with none, or with no matching old ID, the model is
        // untouched and both lists are empty.
        var data = creationData.OfType<ParcelBoundaryUpdateData>().FirstOrDefault();
        if (data == null)
            return new StepResult(new List<Guid>(), new List<Guid>());

        var old = model.ParcelBoundaries.FirstOrDefault(x => x.Id == data.OldBoundaryId);
        if (old == null)
            return new StepResult(new List<Guid>(), new List<Guid>());

        model.ParcelBoundaries.Remove(old);
        var newBoundary = new ParcelBoundary(data.NewBoundary);
        // The replacement is appended, so it does not take the old boundary's list position.
        model.ParcelBoundaries.Add(newBoundary);

        _logger.LogInformation("Updated parcel boundary {Id}", data.OldBoundaryId);
        return new StepResult(new List<Guid> { newBoundary.Id }, new List<Guid> { old.Id });
    }
}
