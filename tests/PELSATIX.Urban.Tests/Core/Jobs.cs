/*
 * Drives Core model edits for the tests by pairing each kind of edit data with the steps that
 * apply it. Run hands one list of edits to each step in turn on the same model and collects each
 * step's StepResult. Later steps see what earlier ones changed, so the order of steps decides the
 * outcome. Grid builds the two-block road layout that the other Core tests measure against.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.ModelActions;
using PELSATIX.Urban.Core.ModelActions.EditData;
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.Models.UrbanElements;

namespace PELSATIX.Urban.Tests.Core;

/// <summary>
/// Runs Core's steps on one batch of edits in the order the plug-in's pipeline configurations join them.
/// </summary>
internal static class Jobs
{
    /// <summary>
    /// Select is materialized by ToList, so the steps run eagerly in array order before Run
    /// returns, and result i belongs to step i.
    /// </summary>
    public static List<StepResult> Run(UrbanModel model, IModelEditData[] edits, params IUrbanModelStep[] steps)
    {
        // The array is copied into a single list once, and that same list instance goes to every
        // step.
        var list = edits.ToList();
        return steps.Select(s => s.Run(model, list)).ToList();
    }

    /// <summary>
    /// Transit edits are removed, added and merged into surfaces before RecalculateParcelsStep runs
    /// last on the result.
    /// </summary>
    public static void AddTransits(UrbanModel model, params TransitData[] transits) =>
        Run(model, transits, new RemoveTransitStep(), new AddTransitStep(), new TransitSurfaceUnioner(), new RecalculateParcelsStep());

    public static void AddParcelBoundary(UrbanModel model, params (double X, double Y)[] points) =>
        Run(model, [new ParcelBoundaryData(Curve2D.Create([.. points]))], new AddParcelBoundaryStep(), new RecalculateParcelsStep());

    public static Building AddBuilding(UrbanModel model, double x0, double y0, double x1, double y1, double floorHeight, int floors, string use)
    {
        Run(model, [new BuildingFootprintData(Rectangle(x0, y0, x1, y1), floorHeight, floors, model.GetUse(use))], new AddBuildingStep(), new UpdateBuildingStep());
        // This relies on the new building being appended, so the last entry in Buildings is the
        // one just added.
        return model.Buildings[^1];
    }

    /// <summary>
    /// The id is wrapped in both a parcel and a building use change, so one helper serves any use
    /// step. Only the given step runs.
    /// </summary>
    public static void SetUse(UrbanModel model, Guid elementId, string use, IUrbanModelStep step) =>
        Run(model, [new ParcelUseChangeData([elementId], model.GetUse(use)), new BuildingUseChangeData([elementId], model.GetUse(use))], step);

    /// <summary>
    /// The corners run (x0,y0), (x1,y0), (x1,y1), (x0,y1). The ! only silences the nullable result
    /// of Create.
    /// </summary>
    public static Polygon2D Rectangle(double x0, double y0, double x1, double y1) =>
        Polygon2D.Create([(x0, y0), (x1, y0), (x1, y1), (x0, y1)])!;

    /// <summary>
    /// Roads 10 wide on centerlines x = 0, 110, 260 and y = 0, 110 (verticals 150 long, horizontals 300):
    /// blocks A = (5..105) x (5..105) = 10000 and B = (115..255) x (5..105) = 14000.
    /// </summary>
    public static UrbanModel Grid()
    {
        var model = new UrbanModel();
        static TransitData Road(double x0, double y0, double x1, double y1) =>
            new(Curve2D.Create([(x0, y0), (x1, y1)]), 10, TransitType.LocalStreet);
        // The roads overhang the outer centerlines by 20. That gives 3 × 150 + 2 × 300 = 1050 of
        // centerline, or 10500 of area at width 10.
        AddTransits(model, Road(0, -20, 0, 130), Road(110, -20, 110, 130), Road(260, -20, 260, 130), Road(-20, 0, 280, 0), Road(-20, 110, 280, 110));
        return model;
    }

    /// <summary>
    /// Sorting by representative center X puts block A before block B, so tests can index the
    /// parcels by position.
    /// </summary>
    public static List<Parcel> ParcelsWestToEast(UrbanModel model) =>
        model.Parcels.OrderBy(p => p.GetRepresentativeCenter().X).ToList();
}
