/*
 * Exercises ModifyModelUsesStep: adding a use with a caller's id, renaming and recoloring in
 * place, and removing a use, which sends its elements to Undefined. The result's AddedIds is
 * expected to list the elements that carry the touched use. Undefined cannot be edited or removed,
 * and ids not in the model are refused.
 */
using System.Drawing;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.ModelActions;
using PELSATIX.Urban.Core.ModelActions.EditData;

namespace PELSATIX.Urban.Tests.Core;

public class UseTests
{
    /// <summary>
    /// Only one step runs, so [0] is its result. Every change uses Color.Teal, which lets the color
    /// check detect an edit.
    /// </summary>
    private static StepResult Modify(UrbanModel model, UseEditType type, string name, Guid id) =>
        Jobs.Run(model, [new UseModificationData(type, name, Color.Teal, id)], new ModifyModelUsesStep())[0];

    [Fact]
    public void UsesAreAddedEditedAndRemovedWithTheirElements()
    {
        var model = Jobs.Grid();
        var building = Jobs.AddBuilding(model, 40, 40, 60, 70, 3.5, 2, "Residential");

        var id = Guid.NewGuid();
        Modify(model, UseEditType.Add, "Hotel", id);
        // The added use keeps the id passed in, not a newly made one.
        Assert.Equal(id, model.GetUse("Hotel").Id);

        var publicUse = model.GetUse("Public");
        var edited = Modify(model, UseEditType.Edit, "Civic", publicUse.Id);
        // publicUse was fetched before the edit, so this checks that the same object was changed
        // rather than replaced.
        Assert.Equal(("Civic", Color.Teal), (publicUse.Name, publicUse.Color));
        // Every grid parcel is Public, so AddedIds is expected to list all parcel ids in model
        // order.
        Assert.Equal(model.Parcels.Select(p => p.Id), edited.AddedIds);

        var residential = model.GetUse("Residential");
        var removed = Modify(model, UseEditType.Remove, "", residential.Id);
        Assert.DoesNotContain(residential, model.Uses);
        // The building's floor plates fall back to the model's Undefined use.
        Assert.All(building.FloorPlates, p => Assert.Same(model.GetUse("Undefined"), p.Use));
        Assert.Equal(building.FloorPlates.Select(p => p.Id), removed.AddedIds);
    }

    [Fact]
    public void UndefinedUseIsProtectedAndUnknownIdsAreRefused()
    {
        var model = new UrbanModel();
        var undefined = model.GetUse("Undefined");

        // Neither call throws on Undefined. The asserts below show they leave it unchanged.
        Modify(model, UseEditType.Remove, "", undefined.Id);
        Modify(model, UseEditType.Edit, "Other", undefined.Id);

        // Undefined stays first in Uses.
        Assert.Same(undefined, model.Uses[0]);
        Assert.Equal("Undefined", undefined.Name);
        Assert.Throws<ArgumentException>(() => Modify(model, UseEditType.Remove, "", Guid.NewGuid()));
        Assert.Throws<ArgumentException>(() => Modify(model, UseEditType.Edit, "X", Guid.NewGuid()));
    }
}
