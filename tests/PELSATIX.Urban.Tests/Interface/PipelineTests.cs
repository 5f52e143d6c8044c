/*
 * Runs RhinoUrbanModelPipeline configurations against fresh Rhino documents. It checks which
 * objects land on which layers, that refused curves stay in the document, and how WithDocModelLoad
 * rebuilds a model and replaces managed objects. It also checks that widths survive reload under a
 * comma decimal culture, where metrics JSON is saved, and what the Excel export writes. Scene
 * supplies the documents, drawn curves and pipeline chains.
 */
using System.Globalization;
using System.Text.Json;
using ClosedXML.Excel;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.ModelActions;
using PELSATIX.Urban.RhinoInterface;
using PELSATIX.Urban.RhinoInterface.Exports;
using PELSATIX.Urban.RhinoInterface.Pipeline.Outputters;
using PELSATIX.Urban.RhinoInterface.Pipeline.RhinoDataGatherSteps;
using PELSATIX.Urban.RhinoInterface.Utils;
using Rhino.DocObjects;
using Rhino.Geometry;
using static PELSATIX.Urban.Tests.Interface.Scene;

namespace PELSATIX.Urban.Tests.Interface;

[Collection("Rhino document")]
public class PipelineTests
{
    /// <summary>
    /// These are the layer paths for Car transits of width 10, the width Scene uses by default.
    /// </summary>
    private static readonly string Centerline10 = LayerConstants.TransitCenterline(TransitType.Car, 10);
    private static readonly string Outline10 = LayerConstants.TransitOutline(TransitType.Car, 10);

    [Fact]
    public void AddedTransitPutsCenterlineOutlineSurfaceAndParcelOnTheirLayers()
    {
        var doc = NewDoc();
        var model = new UrbanModel();
        var drawn = Draw(doc, Square(0, 100));

        AddTransit(doc, model, drawn);

        var transit = Assert.Single(model.Transits);
        // The selected curve is removed. A managed centerline with its own id takes its place.
        Assert.Null(doc.Objects.FindId(drawn.Id));
        Assert.Equal(transit.Centerline.Id, Assert.Single(OnLayer(doc, Centerline10)).Id);
        Assert.Equal(2, OnLayer(doc, Outline10).Count);
        Assert.IsType<Brep>(Assert.Single(OnLayer(doc, LayerConstants.TransitSurface(TransitType.Car))).Geometry);
        var parcel = Assert.Single(OnLayer(doc, "PELSATIX Urban::Parcel::Public"));
        Assert.Equal(Assert.Single(model.Parcels).Id, parcel.Id);
        // The 0..100 loop at width 10 leaves an inner parcel of 5..95, so 90 × 90 = 8100.
        Assert.Equal(8100, Area(parcel.Geometry), 6);
        // Five objects: the centerline, two outline curves, the surface and the parcel.
        Assert.Equal(5, doc.Objects.Count());
    }

    [Fact]
    public void ReselectedCenterlineReplacesItsTransitAndRefusedCurvesStay()
    {
        var doc = NewDoc();
        var model = new UrbanModel();
        AddTransit(doc, model, Draw(doc, Square(0, 100)));

        // Reselecting the managed centerline at width 20 replaces its transit instead of adding a
        // second one.
        AddTransit(doc, model, Assert.Single(OnLayer(doc, Centerline10)), width: 20);

        Assert.Equal(20, Assert.Single(model.Transits).Width);
        // FindByFullPath returns -1 here, so the width-10 outline layer is expected to be gone
        // altogether.
        Assert.Equal(-1, doc.Layers.FindByFullPath(Outline10, -1));
        // At width 20 the parcel shrinks to 10..90, so 80 × 80 = 6400.
        Assert.Equal(6400, Area(Assert.Single(OnLayer(doc, "PELSATIX Urban::Parcel::Public")).Geometry), 6);

        var lifted = Draw(doc, Square(200, 300, 5));
        // The first and third segments of this curve cross.
        var crossed = Draw(doc, new PolylineCurve([new(200, 0, 0), new(300, 100, 0), new(300, 0, 0), new(200, 100, 0)]));
        AddTransit(doc, model, lifted);
        AddTransit(doc, model, crossed);

        Assert.Single(model.Transits);
        Assert.NotNull(doc.Objects.FindId(lifted.Id));
        Assert.NotNull(doc.Objects.FindId(crossed.Id));
    }

    [Fact]
    public void DocModelLoadRebuildsTheModelAndReplacesManagedObjects()
    {
        var doc = NewDoc();
        var built = new UrbanModel();
        Build(doc, built);
        Pipeline(doc, built)
            .WithDataGatherStep(new ElementUseChangeGatherStep([built.Parcels[0].Id], built.GetUse("Retail")))
            .WithUrbanElementStep(new ChangeParcelUseStep())
            .WithUrbanElementStep(new ChangeBuildingUseStep())
            .WithRhinoOutputter<ParcelOutputter>()
            .WithRhinoOutputter<BuildingOutputter>()
            .Run();
        // The off-ground square is put on the centerline layer so the reload meets a curve it has
        // to skip.
        var offGround = Draw(doc, Square(200, 300, 5), doc.Layers.FindByFullPath(Centerline10, -1)).Id;
        var before = doc.Objects.Select(o => o.Id).ToList();

        var loaded = new UrbanModel();
        Pipeline(doc, loaded).WithDocModelLoad(doc).Run();

        Assert.Equal(10, Assert.Single(loaded.Transits).Width);
        Assert.Equal(8100, loaded.Parcels.Single().Outline.Area(), 6);
        Assert.Equal("Retail", loaded.Parcels[0].Use.Name);
        Assert.Equal(built.Buildings[0].Envelope.Volume(), loaded.Buildings.Single().Envelope.Volume(), 6);
        Assert.Equal(built.Buildings[0].FloorPlates.Count, loaded.Buildings[0].FloorPlates.Count);
        Assert.Equal(built.ProjectMetrics!.TotalBuiltUpArea, loaded.ProjectMetrics!.TotalBuiltUpArea, 6);
        Assert.Equal(("North", 140.0 * 140), (loaded.Zones.Single().Name, loaded.Zones[0].Boundary.Area()));
        Assert.Equal(built.ProjectMetrics!.TotalLandArea, loaded.ProjectMetrics!.TotalLandArea, 6);
        // Only the skipped curve keeps its id. Every managed object is expected to come back as a
        // new document object.
        Assert.Equal([offGround], doc.Objects.Select(o => o.Id).Intersect(before));
    }

    [Fact]
    public void FractionalTransitWidthSurvivesReloadUnderACommaDecimalCulture()
    {
        var previous = CultureInfo.CurrentCulture;
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        // Only the decimal separator is changed to a comma. The finally block restores the
        // caller's culture even if an assert fails.
        CultureInfo.CurrentCulture = comma;
        try
        {
            var doc = NewDoc();
            AddTransit(doc, new UrbanModel(), Draw(doc, Square(0, 100)), width: 12.5);
            var loaded = new UrbanModel();
            Pipeline(doc, loaded).WithDocModelLoad(doc).Run();
            Assert.Equal(12.5, Assert.Single(loaded.Transits).Width);
        }
        finally { CultureInfo.CurrentCulture = previous; }
    }

    [Fact]
    public void SavedMetricsGoToTheDocumentedPathForNamedAndUnnamedDocuments()
    {
        var name = $"ifacetests-{Guid.NewGuid():N}";
        // A named document drops its .3dm extension from the file name. An unnamed one (null) is
        // expected to use "Untitled".
        foreach (var (docName, file) in new[] { (name + ".3dm", name), (null, "Untitled") })
        {
            var doc = NewDoc(docName);
            var path = PathConstants.ProjectMetricsFilePath(doc);
            Assert.Equal(Path.Combine(PathConstants.RootOutputFolder, file + "-project-metrics.json"), path);
            // Any leftover file is deleted first, so the read below can only see output written by
            // this test.
            if (File.Exists(path)) File.Delete(path);
            try
            {
                AddTransit(doc, new UrbanModel(), Draw(doc, Square(0, 100)), saveMetrics: true);

                using var json = JsonDocument.Parse(File.ReadAllText(path));
                Assert.Equal(8100, json.RootElement.GetProperty("totalLandArea").GetDouble(), 6);
                Assert.Equal(8100, json.RootElement.GetProperty("landAreaByUse")[0].GetProperty("Item2").GetDouble(), 6);
            }
            finally { if (File.Exists(path)) File.Delete(path); }
        }
    }

    [Fact]
    public void ExcelExportWritesTheModelsTotals()
    {
        var doc = NewDoc();
        var model = new UrbanModel();
        Build(doc, model);
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "metrics.xlsx");

        new UrbanMetricsExcelExporter().Export(model, path, "Site", new DateTime(2026, 1, 2));

        using var workbook = new XLWorkbook(path);
        Assert.Equal(["Project Overview", "Zone - North"], workbook.Worksheets.Select(w => w.Name));
        var sheet = workbook.Worksheet("Project Overview");
        double Value(string label) => sheet.Cell(sheet.Column(1).CellsUsed().First(c => c.GetString() == label).Address.RowNumber, 2).GetDouble();
        Assert.Equal(8100, Value("Parcel Area"), 6);
        // The footprint 20..40 covers 400, and 3 floors give 1200.
        Assert.Equal(1200, Value("Built Area"), 6);
        Assert.Equal(1, Value("Building Count"));
        var totalRow = sheet.Column(1).CellsUsed().First(c => c.GetString() == "Total").Address.RowNumber;
        // Column 4 of the Total row holds all 8100 of parcel area.
        Assert.Equal(8100, sheet.Cell(totalRow, 4).GetDouble(), 6);

        // An empty new model is expected to be refused.
        Assert.Throws<InvalidOperationException>(() => new UrbanMetricsExcelExporter().Export(new UrbanModel(), path, "Site", DateTime.Now));
    }
}
