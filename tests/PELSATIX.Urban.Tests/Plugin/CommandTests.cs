/*
 * Drives the plug-in's Rhino commands the way a user at the command line would. Each test queues
 * typed answers, runs one command against a shared document, then checks both the UrbanModel
 * singleton and the document layers the command writes. PlugInDocument resets the model and loads
 * the plug-in for each test. It also routes the command line to its answer queue, which yields
 * null once drained so a prompt sees the end of input. Run fails the test if any queued answer is
 * left unread. Curves are drawn into the document first and passed by their id as text answers.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.RhinoInterface.Utils;
using PELSATIX.Urban.RhinoPlugin;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Runtime;
using static PELSATIX.Urban.Tests.Interface.Scene;

namespace PELSATIX.Urban.Tests.Plugin;

/// <summary>
/// A document with the plug-in loaded as Rhino loads it; commands read their answers from a queue
/// and see the end of input once it is empty.
/// </summary>
public abstract class PlugInDocument : IDisposable
{
    protected readonly RhinoDoc Doc = NewDoc("cmdtests.3dm");
    protected readonly UrbanModel Model = UrbanModel.Instance;
    protected readonly Urban_RhinoPlugin PlugIn = new();
    private readonly Queue<string> _answers = new();

    protected PlugInDocument()
    {
        // The model is one process-wide instance, so it is cleared before the plug-in loads to
        // keep elements from an earlier test out of this one.
        Model.Reset();
        HostUtils.LoadPlugIn(PlugIn, out _);
        HostUtils.CommandLineSource = () => _answers.TryDequeue(out var answer) ? answer : null;
    }

    public virtual void Dispose()
    {
        HostUtils.ShutdownPlugIn(PlugIn);
        // Cleared so a later test never reads answers from this instance's queue.
        HostUtils.CommandLineSource = null;
    }

    protected Result Run(Command command, params string[] answers)
    {
        _answers.Clear();
        foreach (var answer in answers)
            _answers.Enqueue(answer);
        var result = HostUtils.RunCommand(command, Doc);
        // Fails if the command asked for fewer answers than were given.
        Assert.Empty(_answers);
        return result;
    }

    /// <summary>
    /// Draws the curve into the document and returns its id as the text a user would type to pick
    /// it.
    /// </summary>
    protected string Id(Curve curve) => Draw(Doc, curve).Id.ToString();

    /// <summary>
    /// Option answers come first and the footprint pick last.
    /// </summary>
    protected Result AddBuilding(params string[] options) =>
        Run(new AddBuilding_PELSATIXUrban(), [.. options, Id(Square(20, 40))]);

    protected Result AddZone(string name) => Run(new AddZone_PELSATIXUrban(), Id(Square(-20, 120)), name);
}

[Collection("Rhino document")]
public sealed class CommandTests : PlugInDocument
{
    [Fact]
    public void AddTransitMakesOneCorridorPerCenterlineWithTheChosenWidthAndType()
    {
        // The metrics file is deleted first so its existence at the end shows that this command
        // wrote it.
        var metrics = PathConstants.ProjectMetricsFilePath(Doc);
        File.Delete(metrics);
        // Two centerlines crossing at (50,50), given in one answer separated by a space; the empty
        // answer after them ends the pick.
        var lines = $"{Id(new PolylineCurve([new(0, 50, 0), new(100, 50, 0)]))} {Id(new PolylineCurve([new(50, 0, 0), new(50, 100, 0)]))}";

        Assert.Equal(Result.Success, Run(new AddTransit_PELSATIXUrban(), "Width=12", "Type=Car", lines, ""));

        Assert.Equal(2, Model.Transits.Count);
        Assert.All(Model.Transits, t => Assert.Equal((12, TransitType.Car), (t.Width, t.TransitType)));
        Assert.Equal(Model.Transits.Select(t => t.Id).Order(), OnLayer(Doc, LayerConstants.TransitCenterline(TransitType.Car, 12)).Select(o => o.Id).Order());
        // The two crossing centerlines give one surface on the car surface layer, not one per
        // corridor.
        Assert.Single(OnLayer(Doc, LayerConstants.TransitSurface(TransitType.Car)));
        Assert.True(File.Exists(metrics));
    }

    [Fact]
    public void AddTransitCancelledAddsNothing()
    {
        Id(new PolylineCurve([new(0, 50, 0), new(100, 50, 0)]));

        Assert.Equal(Result.Cancel, Run(new AddTransit_PELSATIXUrban(), "Width=12", "Cancel"));

        Assert.Empty(Model.Transits);
        // Only the curve drawn as input is left in the document.
        Assert.Single(Doc.Objects);
    }

    [Fact]
    public void AddBuildingStacksTheChosenStoreysOfTheChosenUse()
    {
        Assert.Equal(Result.Success, AddBuilding("Use=Office", "Height=3.5", "Count=4"));

        var building = Assert.Single(Model.Buildings);
        // Storey height 3.5 and count 4 give plates at 0, 3.5, 7 and 10.5.
        Assert.Equal([0, 3.5, 7, 10.5], building.FloorPlates.Select(p => p.Z()));
        Assert.All(building.FloorPlates, p => Assert.Equal("Office", p.Use.Name));
        Assert.Equal(building.Id, Assert.Single(OnLayer(Doc, LayerConstants.BuildingEnvelope)).Id);
        Assert.Equal(4, OnLayer(Doc, LayerConstants.BuildingFloorPlate(building.FloorPlates[0].Use)).Count);
        // One envelope plus four floor plates makes five objects.
        Assert.Equal(5, Doc.Objects.Count());
    }

    [Fact]
    public void AddBuildingRefusesAStoreyHeightOutOfRange()
    {
        // The height 100.5 is not applied: the plates end up 3 apart, while the count of 2 is
        // still taken and the command succeeds.
        Assert.Equal(Result.Success, AddBuilding("Height=100.5", "Count=2"));

        Assert.Equal([0, 3], Model.Buildings.Single().FloorPlates.Select(p => p.Z()));
    }

    [Fact]
    public void ChangeBuildingUseSetsTheUseOfThePickedEnvelopes()
    {
        AddBuilding("Count=2");
        // A second two-storey building on another footprint, so that two envelopes are picked
        // together below.
        Run(new AddBuilding_PELSATIXUrban(), "Count=2", Id(Square(60, 80)));
        var envelopes = Model.Buildings.Select(b => b.Id).ToList();
        // Pre-selection is off: a selected envelope must not answer the prompt before the use is chosen.
        Doc.Objects.Select(envelopes[0], true);

        Assert.Equal(Result.Success, Run(new ChangeBuildingUse_PELSATIXUrban(), "Use=Retail", string.Join(" ", envelopes), ""));

        Assert.All(Model.Buildings.SelectMany(b => b.FloorPlates), p => Assert.Equal("Retail", p.Use.Name));
        // Two buildings of two storeys each give four plates, all now on the Retail layer.
        Assert.Equal(4, OnLayer(Doc, "PELSATIX Urban::Building::FloorPlates::Retail").Count);
        Assert.Empty(OnLayer(Doc, "PELSATIX Urban::Building::FloorPlates::Undefined"));
    }

    [Fact]
    public void AddZoneAddsANamedZone()
    {
        Assert.Equal(Result.Success, AddZone("North"));

        var zone = Assert.Single(Model.Zones);
        Assert.Equal("North", zone.Name);
        Assert.Equal(zone.Id, Assert.Single(OnLayer(Doc, LayerConstants.ZoneLayer("North"))).Id);
    }

    [Theory]
    [InlineData("", Result.Cancel)]
    [InlineData("a::b", Result.Failure)]
    [InlineData("North", Result.Failure)]
    public void AddZoneRefusesEmptyNestedOrDuplicateNames(string name, Result expected)
    {
        // A first zone named North exists, so the third case is a duplicate.
        AddZone("North");
        var objects = Doc.Objects.Count();

        Assert.Equal(expected, AddZone(name));

        Assert.Equal("North", Model.Zones.Single().Name);
        // Only the boundary curve drawn for the refused zone is added; no zone object appears.
        Assert.Equal(objects + 1, Doc.Objects.Count());
    }

    [Theory]
    [InlineData("yes", Result.Success)]
    [InlineData("no", Result.Cancel)]
    public void ResetUrbanClearsModelAndDocumentOnlyWhenConfirmed(string answer, Result expected)
    {
        AddBuilding();
        AddZone("North");
        var objects = Doc.Objects.Count();

        Assert.Equal(expected, Run(new ResetUrban_PELSATIXUrban(), answer));

        var confirmed = expected == Result.Success;
        // The building and the zone are the two elements kept when the reset is not confirmed;
        // floor plates are left out of the count.
        Assert.Equal(confirmed ? 0 : 2, Model.GetUrbanElements().Count(e => e is not FloorPlate));
        Assert.Equal(confirmed ? 0 : objects, Doc.Objects.Count());
    }
}
