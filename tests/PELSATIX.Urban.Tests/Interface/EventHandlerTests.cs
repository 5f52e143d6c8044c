/*
 * Tests RhinoUrbanEventHandler: deleting, moving or replacing managed Rhino objects is queued and
 * applied to the model when Rhino's idle event is raised. The tests then check the model and the
 * document's layers. A move is either rebuilt into the model (buildings, floor plates, zones) or
 * undone by restoring the stored geometry (parcels, off-ground centerlines). HostUtils.RaiseIdle
 * stands in for Rhino going idle, so nothing is applied until it is called.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.RhinoInterface.EventHandler;
using PELSATIX.Urban.RhinoInterface.Utils;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using static PELSATIX.Urban.Tests.Interface.Scene;

namespace PELSATIX.Urban.Tests.Interface;

/// <summary>
/// The handler works on UrbanModel.Instance, so each test resets it and builds the scene through
/// pipelines that carry the handler, as the plug-in's commands do.
/// </summary>
[Collection("Rhino document")]
public sealed class EventHandlerTests : IDisposable
{
    private readonly RhinoDoc _doc = NewDoc();
    /// <summary>
    /// This is the shared singleton. Resetting it in the constructor clears whatever an earlier
    /// test left behind.
    /// </summary>
    private readonly UrbanModel _model = UrbanModel.Instance;
    private readonly RhinoUrbanEventHandler _handler;

    public EventHandlerTests()
    {
        _model.Reset();
        _handler = new RhinoUrbanEventHandler(_doc);
        Build(_doc, _model, _handler);
    }

    public void Dispose() => _handler.Dispose();

    [Fact]
    public void DeletedCenterlineRemovesItsTransitAndParcelAndModelChangedFiresOncePerBatch()
    {
        var changed = 0;
        _handler.ModelChanged += (_, _) => changed++;

        _doc.Objects.Delete(_model.Transits[0].Centerline.Id, true);
        _doc.Objects.Delete(_model.Zones[0].Boundary.Id, true);
        // Idle is raised twice. The second raise has nothing queued, so ModelChanged should still
        // fire only once for the batch.
        HostUtils.RaiseIdle();
        HostUtils.RaiseIdle();

        Assert.Empty(_model.Transits);
        Assert.Empty(_model.Parcels);
        Assert.Empty(_model.Zones);
        Assert.Equal(1, changed);
        // After the transit and zone are gone, the test expects four objects left in the document.
        Assert.Equal(4, _doc.Objects.Count());
    }

    [Fact]
    public void ReplacedObjectWhoseReplacementIsDeletedBeforeIdleIsStillDeleted()
    {
        // The queue is driven directly with made-up ids, so no document is involved.
        var queue = new EventQueue();
        Guid old = Guid.NewGuid(), placeholder = Guid.NewGuid();

        queue.EnqueueAdd(placeholder);
        queue.EnqueueDelete(old);
        queue.EnqueueReplace(old, placeholder);
        queue.EnqueueDelete(placeholder);
        // The replacement target was deleted before draining. The test expects the replacement to
        // be dropped while the old object's delete is kept.
        var batch = queue.Drain();

        Assert.Empty(batch.Replacements);
        Assert.Contains(old, batch.Deletes);
    }

    [Fact]
    public void MovedEnvelopeRebuildsTheBuilding()
    {
        var old = _model.Buildings[0];

        // The copy is moved 30 along x, which shifts the building's 20..40 footprint center from
        // 30 to 60.
        _doc.Objects.Replace(old.Id, Moved<Brep>(_doc.Objects.FindId(old.Id)!.Geometry, 30, 0, 0));
        HostUtils.RaiseIdle();

        var rebuilt = Assert.Single(_model.Buildings);
        Assert.NotSame(old, rebuilt);
        Assert.All(rebuilt.FloorPlates, p => Assert.Equal(60, p.GetRepresentativeCenter().X, 6));
        Assert.All(rebuilt.FloorPlates, p => Assert.Equal("Residential", p.Use.Name));
        Assert.Equal(rebuilt.Id, Assert.Single(OnLayer(_doc, LayerConstants.BuildingEnvelope)).Id);
        // The three floors are rebuilt on the Residential floor-plate layer.
        Assert.Equal(3, OnLayer(_doc, "PELSATIX Urban::Building::FloorPlates::Residential").Count);
    }

    [Fact]
    public void FloorPlateMovedUpTakesTheNewHeightAndMovedOntoAnotherMerges()
    {
        const string plates = "PELSATIX Urban::Building::FloorPlates::Residential";
        void MoveTop(double dz)
        {
            var top = _model.Buildings.Single().FloorPlates[^1];
            // Moved returns a translated copy, and Replace puts it in place of the plate's
            // document object.
            _doc.Objects.Replace(top.Id, Moved<Curve>(_doc.Objects.FindId(top.Id)!.Geometry, 0, 0, dz));
            HostUtils.RaiseIdle();
        }

        MoveTop(1.5);
        // The plates sat at 0, 3 and 6. Raising the top by 1.5 gives 7.5.
        Assert.Equal([0, 3, 7.5], _model.Buildings.Single().FloorPlates.Select(p => p.Z()));
        Assert.Equal(3, OnLayer(_doc, plates).Count);
        Assert.Single(OnLayer(_doc, LayerConstants.BuildingEnvelope));

        MoveTop(-4.5);
        // Moving 7.5 down by 4.5 lands on the plate at 3. The two merge, leaving two plates.
        Assert.Equal([0, 3], _model.Buildings.Single().FloorPlates.Select(p => p.Z()));
        Assert.Equal(2, OnLayer(_doc, plates).Count);
    }

    [Fact]
    public void MovedZoneBoundaryUpdatesTheZone()
    {
        _doc.Objects.Replace(_model.Zones[0].Id, Square(-40, 140));
        HostUtils.RaiseIdle();

        var zone = Assert.Single(_model.Zones);
        Assert.Equal("North", zone.Name);
        // The new boundary is -40..140, so 180 × 180 = 32400.
        Assert.Equal(180.0 * 180, zone.Boundary.Area(), 6);
        Assert.Equal(zone.Id, Assert.Single(OnLayer(_doc, LayerConstants.ZoneLayer("North"))).Id);
    }

    [Fact]
    public void EditedParcelGetsItsStoredOutlineBack()
    {
        var parcel = _model.Parcels[0];

        // The parcel is moved 7 along x. The assertions below expect the stored outline back, with
        // its centroid at the middle of 5..95, which is 50.
        _doc.Objects.Replace(parcel.Id, Moved<Brep>(_doc.Objects.FindId(parcel.Id)!.Geometry, 7, 0, 0));
        HostUtils.RaiseIdle();

        Assert.Same(parcel, Assert.Single(_model.Parcels));
        var back = Assert.Single(OnLayer(_doc, "PELSATIX Urban::Parcel::Public"));
        Assert.Equal(parcel.Id, back.Id);
        Assert.Equal(50, AreaMassProperties.Compute((Brep)back.Geometry)!.Centroid.X, 6);
    }

    [Fact]
    public void CenterlineMovedOffTheGroundIsRefusedAndRestored()
    {
        var transit = _model.Transits[0];

        // The centerline is lifted 5 off the ground.
        _doc.Objects.Replace(transit.Id, Moved<Curve>(_doc.Objects.FindId(transit.Id)!.Geometry, 0, 0, 5));
        HostUtils.RaiseIdle();

        Assert.Same(transit, Assert.Single(_model.Transits));
        var restored = Assert.Single(OnLayer(_doc, LayerConstants.TransitCenterline(TransitType.Car, 10)));
        Assert.Equal(transit.Centerline.Id, restored.Id);
        Assert.Equal(0, restored.Geometry.GetBoundingBox(true).Max.Z);
        // The closed loop's outline stays as two curves, one inside and one outside.
        Assert.Equal(2, OnLayer(_doc, LayerConstants.TransitOutline(TransitType.Car, 10)).Count);
    }
}
