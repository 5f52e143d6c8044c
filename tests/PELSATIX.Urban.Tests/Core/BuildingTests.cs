/*
 * Tests the building jobs on an UrbanModel. A rectangle or a brep mass becomes an envelope with
 * floor plates, plates are moved with ReplaceFloorPlateStep, and an envelope is replaced through
 * UpdateBuildingStep. Apart from the self-intersection check, each test drives Jobs on a new model
 * and asserts volumes, plate heights, areas and use names. StackedUses gives the editing tests a
 * building with mixed uses.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.ModelActions;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.Models.UrbanElements;
using Rhino.Geometry;

namespace PELSATIX.Urban.Tests.Core;

public class BuildingTests
{
    /// <summary>
    /// 20 x 30 footprint, 4 floors of 3.5 at Z 0, 3.5, 7, 10.5 with uses Retail, Office, Residential, Residential.
    /// </summary>
    private static Building StackedUses(UrbanModel model)
    {
        // The expected footprint area of 600 is (60 - 40) × (70 - 40), and the height of 14 is 4
        // floors × 3.5.
        var building = Jobs.AddBuilding(model, 40, 40, 60, 70, 3.5, 4, "Residential");
        Jobs.SetUse(model, building.FloorPlates[0].Id, "Retail", new ChangeBuildingUseStep());
        Jobs.SetUse(model, building.FloorPlates[1].Id, "Office", new ChangeBuildingUseStep());
        return building;
    }

    [Fact]
    public void FootprintBuildingHasEnvelopeOfAreaTimesHeightAndOnePlatePerStorey()
    {
        var model = new UrbanModel();

        var building = Jobs.AddBuilding(model, 40, 40, 60, 70, 3.5, 4, "Residential");

        Assert.Equal(600 * 14, building.Envelope.Volume(), 1e-6);
        Assert.Equal([0, 3.5, 7, 10.5], building.FloorPlates.Select(p => p.Z()));
        Assert.All(building.FloorPlates, p => Assert.Equal(600, p.Area(), 1e-6));
        // Assert.Same requires GetUse to return the one shared use object, not an equal copy.
        Assert.All(building.FloorPlates, p => Assert.Same(model.GetUse("Residential"), p.Use));
    }

    [Fact]
    public void SelfIntersectingFootprintIsRefused() =>
        Assert.Throws<ArgumentException>(() => new BuildingFootprintData(
            Polygon2D.Create([(0, 0), (10, 10), (10, 0), (0, 10)])!, 3, 2, new UrbanModel().GetUse("Office")));

    [Fact]
    public void MassGivesFloorPlatesFromItsSections()
    {
        var model = new UrbanModel();
        // L-shaped section 30x10 + 10x10 = 400, 12 high, cut every 3 from the base.
        var section = Polygon2D.Create([(0, 0), (30, 0), (30, 10), (10, 10), (10, 20), (0, 20)])!.Geometry;
        // Because it is capped, the mass is closed, and its expected volume is 400 × 12 = 4800.
        var mass = Extrusion.Create(section, 12, true).ToBrep();

        Jobs.Run(model, [new BuildingMassData(new BrepElement(mass, Guid.NewGuid()), 3, model.GetUse("Office"))],
            new AddBuildingStep(), new UpdateBuildingStep());

        var building = Assert.Single(model.Buildings);
        Assert.Equal(4800, building.Envelope.Volume(), 1e-6);
        // Cuts every 3 from the base give 0, 3, 6 and 9, with no plate at the top, 12. Rounding to
        // 3 decimals absorbs floating-point error in the sliced heights.
        Assert.Equal([0, 3, 6, 9], building.FloorPlates.Select(p => Math.Round(p.Z(), 3)));
        Assert.All(building.FloorPlates, p => Assert.Equal(400, p.Area(), 1e-6));
    }

    [Fact]
    public void MovedFloorPlateIsReslicedAndUsesStayInHeightOrder()
    {
        var model = new UrbanModel();
        var building = StackedUses(model);
        var office = building.FloorPlates[1];

        var result = Jobs.Run(model, [new FloorPlateReplaceData(office, 12)], new ReplaceFloorPlateStep())[0];

        // Moving the plate replaces its geometry, so the old plate's geometry ids are reported as
        // deleted.
        Assert.Equal(office.GetGeometryIds(), result.DeletedIds);
        Assert.Equal([0, 7, 10.5, 12], building.FloorPlates.Select(p => Math.Round(p.Z(), 6)));
        // The Office use travels with the moved plate to the top instead of staying at its old
        // floor index.
        Assert.Equal(["Retail", "Residential", "Residential", "Office"], building.FloorPlates.Select(p => p.Use.Name));
        // The plate at 12 is cut from the envelope again, still under its top of 14, so it keeps
        // the full 600.
        Assert.Equal(600, building.FloorPlates[3].Area(), 1e-6);
    }

    [Fact]
    public void FloorPlateMovedOutOfTheEnvelopeStaysAndOneMovedOntoAnotherFloorLeaves()
    {
        var model = new UrbanModel();
        var building = StackedUses(model);
        var plates = building.FloorPlates.ToList();

        // 20 is above the envelope top of 14, so this move is expected to change nothing.
        var missed = Jobs.Run(model, [new FloorPlateReplaceData(plates[1], 20)], new ReplaceFloorPlateStep())[0];
        Assert.Empty(missed.DeletedIds);
        Assert.Equal(plates, building.FloorPlates);

        // Onto the floor at 7: the plate is reported deleted (its geometry leaves the document), so it must leave the building.
        var merged = Jobs.Run(model, [new FloorPlateReplaceData(plates[1], 7)], new ReplaceFloorPlateStep())[0];
        Assert.Equal(plates[1].GetGeometryIds(), merged.DeletedIds);
        Assert.DoesNotContain(plates[1], building.FloorPlates);
    }

    [Fact]
    public void UpdatedEnvelopeSpreadsOldFloorUsesInOrder()
    {
        var model = new UrbanModel();
        var old = StackedUses(model);
        // The same footprint raised to 28: 8 floors of 3.5 share the 4 old uses in proportion.
        var taller = Extrusion.Create(old.Footprint.Geometry, 28, true).ToBrep();

        Jobs.Run(model, [new BuildingUpdateData(old.Envelope.Id, taller, 3.5, old.FloorPlates.Select(p => p.Use).ToList())],
            new AddBuildingStep(), new UpdateBuildingStep());

        var building = Assert.Single(model.Buildings);
        // The update builds a new Building object in place of the old one, which is no longer in
        // the model.
        Assert.NotSame(old, building);
        // Spreading 4 old uses over 8 floors gives 2 floors each in order: Retail, Office,
        // Residential, Residential.
        Assert.Equal(["Retail", "Retail", "Office", "Office", "Residential", "Residential", "Residential", "Residential"],
            building.FloorPlates.Select(p => p.Use.Name));
    }
}
