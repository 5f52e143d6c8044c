/*
 * Checks transit outline areas, the refusal of bad centerlines, and how transit grids and parcel
 * boundaries turn into parcels. Also checks that parcel uses carry over when parcels are
 * recalculated. Each test builds its own model through Jobs, so no state is shared.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.ModelActions;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models.GeometryElements;
using Rhino.Geometry;

namespace PELSATIX.Urban.Tests.Core;

public class TransitAndParcelTests
{
    [Fact]
    public void AddedTransitOutlineIsCenterlineLengthTimesWidth()
    {
        var model = new UrbanModel();
        // Straight 100 x 8 = 800; L-shaped 100 + 50 long, 10 wide, sharp corner: (0..105)x(-5..5) + (95..105)x(5..50) = 1500.
        Jobs.AddTransits(model,
            new TransitData(Curve2D.Create([(0, 200), (100, 200)]), 8, TransitType.Car),
            new TransitData(Curve2D.Create([(0, 0), (100, 0), (100, 50)]), 10, TransitType.Bike));

        // 100 × 8 = 800.
        Assert.Equal(800, model.Transits.Single(t => t.Width == 8).Outline.Area(), 1e-6);
        Assert.Equal(1500, model.Transits.Single(t => t.Width == 10).Outline.Area(), 1e-6);
        // The two transits do not touch, so each gives its own surface with the same area as its
        // outline.
        Assert.Equal([800, 1500], model.TransitSurfaces.Select(s => Math.Round(s.Surface.Area(), 6)).Order());
        // Neither transit encloses a block, so no parcel appears.
        Assert.Empty(model.Parcels);
    }

    [Fact]
    public void SelfIntersectingOrOffGroundCenterlinesAreRefused()
    {
        // The last segment (10,10)→(5,-5) crosses the first segment at about x = 6.67, y = 0. The
        // TransitData constructor throws.
        Assert.Throws<ArgumentException>(() => new TransitData(Curve2D.Create([(0, 0), (10, 0), (10, 10), (5, -5)]), 5, TransitType.Car));
        // The centerline lies at z = 2, beyond the ground tolerance.
        Assert.Throws<ArgumentException>(() => new TransitData(new Curve2D(new PolylineCurve([new Point3d(0, 0, 2), new Point3d(10, 0, 2)]), Guid.NewGuid()), 5, TransitType.Car));
        // Within the 1e-5 ground tolerance the centerline is accepted and laid flat.
        var nearGround = new TransitData(new Curve2D(new PolylineCurve([new Point3d(0, 0, 1e-7), new Point3d(10, 0, 1e-7)]), Guid.NewGuid()), 5, TransitType.Car);
        Assert.Equal(0, nearGround.Centerline.Geometry.PointAtEnd.Z);
    }

    [Fact]
    public void TransitGridGivesOnePublicParcelPerEnclosedBlock()
    {
        var model = Jobs.Grid();

        var parcels = Jobs.ParcelsWestToEast(model);
        // The blocks are (5..105) × (5..105) = 10000 and (115..255) × (5..105) = 14000.
        Assert.Equal([10000, 14000], parcels.Select(p => Math.Round(p.Outline.Area(), 6)));
        // Assert.Same checks that both parcels hold the model's own Public use object, not an
        // equal copy.
        Assert.All(parcels, p => Assert.Same(model.GetUse("Public"), p.Use));
    }

    [Fact]
    public void OpenBoundaryAcrossABlockSplitsItIntoTwoParcels()
    {
        var model = Jobs.Grid();

        // The boundary runs between road centerlines, so it crosses block A from edge to edge.
        Jobs.AddParcelBoundary(model, (50, 0), (50, 110));

        // Block A splits at x = 50 into 45 × 100 = 4500 and 55 × 100 = 5500. Block B is untouched.
        Assert.Equal([4500, 5500, 14000], Jobs.ParcelsWestToEast(model).Select(p => Math.Round(p.Outline.Area(), 2)));
    }

    [Fact]
    public void ParcelUsesSurviveRecalculationByNearestCentroid()
    {
        var model = Jobs.Grid();
        Jobs.SetUse(model, Jobs.ParcelsWestToEast(model)[0].Id, "Residential", new ChangeParcelUseStep());

        // Both pieces of the split block A keep its use.
        Jobs.AddParcelBoundary(model, (50, 0), (50, 110));
        var parcels = Jobs.ParcelsWestToEast(model);
        Assert.Equal(["Residential", "Residential", "Public"], parcels.Select(p => p.Use.Name));

        // A's pieces now differ; recalculating for a split of B resolves each piece by its own centroid.
        Jobs.SetUse(model, parcels[0].Id, "Retail", new ChangeParcelUseStep());
        // Splitting B at x = 185 gives two pieces of 70 × 100 = 7000 each. A's two pieces keep
        // their different uses.
        Jobs.AddParcelBoundary(model, (185, 0), (185, 110));
        Assert.Equal(["Retail", "Residential", "Public", "Public"], Jobs.ParcelsWestToEast(model).Select(p => p.Use.Name));
    }
}
