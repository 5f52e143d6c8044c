/*
 * Applies one add, edit or remove request to the model's list of uses, chosen by the first
 * UseModificationData in the batch. Edits and removals find the use by Id and refuse the one
 * matching the model's "Undefined" use, returning an empty result. Removal first moves every
 * parcel and floor plate holding the use onto "Undefined", then drops it from the list.
 */
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.Models;
using Microsoft.Extensions.Logging;
using PELSATIX.Urban.Core.ModelActions.EditData;

namespace PELSATIX.Urban.Core.ModelActions
{
    public class ModifyModelUsesStep : IUrbanModelStep
    {
        readonly ILogger _logger;
        public ModifyModelUsesStep(ILoggerFactory? _loggerFactory = null)
        {
            _logger = (_loggerFactory ?? Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance).CreateLogger<ModifyModelUsesStep>();
        }

        public StepResult Run(UrbanModel model, List<IModelEditData> creationData)
        {
            // First throws InvalidOperationException when the batch has no UseModificationData;
            // any other data in the batch is ignored.
            var dataEntity = creationData.OfType<UseModificationData>().First();
            // Logged before the change is applied, so the message also appears for requests that
            // later throw or are skipped as the system use.
            _logger.LogInformation("Modified model uses: {EditType} '{Name}'", dataEntity.EditType, dataEntity.Name);

            switch (dataEntity.EditType)
            {
                case UseEditType.Add:
                    return Add(model, dataEntity);
                case UseEditType.Edit:
                    return Edit(model, dataEntity);
                case UseEditType.Remove:
                    return Remove(model, dataEntity);
                default:
                    throw new ArgumentOutOfRangeException(nameof(dataEntity.EditType), dataEntity.EditType, null);
            }
        }

        private StepResult Add(UrbanModel model, UseModificationData data)
        {
            var newUse = new Use(data.Id, data.Name, data.Color);
            model.Uses.Add(newUse);
            // No geometry changes, so no ids are reported.
            return new StepResult([], []);
        }

        private StepResult Edit(UrbanModel model, UseModificationData data)
        {
            var use = model.Uses.FirstOrDefault(u => u.Id == data.Id);
            if (use == null)
                throw new ArgumentException($"Use with Id '{data.Id}' not found.");

            // Asking to rename or recolour "Undefined" is a silent no-op.
            if (IsSystemUse(model, use))
                return new StepResult([], []);

            use.Name = data.Name;
            use.Color = data.Color;

            // Renaming touches no geometry, but the parcels and floor plates using it are reported
            // as both added and deleted so their ids reach the caller.
            var affectedGeometryIds = GatherIdsByUse(model, use);

            return new StepResult(affectedGeometryIds, affectedGeometryIds);
        }

        private StepResult Remove(UrbanModel model, UseModificationData data)
        {
            var useToRemove = model.Uses.FirstOrDefault(u => u.Id == data.Id);
            if (useToRemove == null)
                throw new ArgumentException($"Use with Id '{data.Id}' not found.");

            if (IsSystemUse(model, useToRemove))
                return new StepResult([], []);

            // Reassigning before removal leaves no parcel or floor plate pointing at a use that is
            // gone from model.Uses.
            var undefinedUse = model.GetUse("Undefined");
            var updatedIds = new List<Guid>();

            foreach (var parcel in model.Parcels)
            {
                // Matches by instance, not Id, so an element holding a separate Use object with
                // the same Id is left alone.
                if (ReferenceEquals(parcel.Use, useToRemove))
                {
                    parcel.SetUse(undefinedUse);
                    updatedIds.Add(parcel.Id);
                }
            }

            foreach (var building in model.Buildings)
            {
                foreach (var floor in building.FloorPlates)
                {
                    if (ReferenceEquals(floor.Use, useToRemove))
                    {
                        floor.SetUse(undefinedUse);
                        updatedIds.Add(floor.Id);
                    }
                }
            }

            model.Uses.Remove(useToRemove);
            return new StepResult(updatedIds, updatedIds);
        }

        private static List<Guid> GatherIdsByUse(UrbanModel model, Use targetUse)
        {
            var usedIds = new List<Guid>();

            foreach (var parcel in model.Parcels)
            {
                if (ReferenceEquals(parcel.Use, targetUse))
                    usedIds.Add(parcel.Id);
            }

            foreach (var building in model.Buildings)
            {
                foreach (var floorPlate in building.FloorPlates)
                {
                    if (ReferenceEquals(floorPlate.Use, targetUse))
                        usedIds.Add(floorPlate.Id);
                }
            }

            return usedIds;
        }

        private static bool IsSystemUse(UrbanModel model, Use use)
        {
            var undefined = model.GetUse("Undefined");
            // Compared by Id, unlike the instance checks used when reassigning elements.
            return use.Id == undefined.Id;
        }
    }
}
