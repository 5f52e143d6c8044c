/*
 * Exercises the dashboard's websocket requests end to end. Each test opens a client through
 * UiSession, selects curves in the document, sends one JSON request shaped like the page's, and
 * reads the first reply of the named type or an Error. Ask pumps queued UI calls and Idle while it
 * waits, so any document change a request makes has reached the model by the time the reply is
 * checked. Most tests first build one closed transit loop, whose parcel gives the study area its
 * 8100 total. They then check the model and the first, whole-model entry of the returned state.
 */
using System.Net;
using System.Text.Json;
using Rhino.DocObjects;
using Rhino.Geometry;
using static PELSATIX.Urban.Tests.Interface.Scene;

namespace PELSATIX.Urban.Tests.Web;

/// <summary>The dashboard page's requests, sent over ws://127.0.0.1:6400/ as the page sends them.</summary>
[Collection("Rhino document")]
public sealed class DashboardTests : UiSession
{
    private static string Json(object message) => JsonSerializer.Serialize(message);

    /// <summary>
    /// The first study area entry is the whole model, named "All"; zones follow it.
    /// </summary>
    private static JsonElement All(JsonElement state) => state.GetProperty("studyAreaDataForUI")[0];

    private JsonElement AddTransitLoop(System.Net.WebSockets.ClientWebSocket ws)
    {
        // A closed centerline loop; with road width 10 it encloses one parcel.
        Select(Square(0, 100));
        var state = Ask(ws, Json(new { type = "Transit", roadWidth = 10 }), "ModelStateMessage");
        // Unselected so that the loop is not still picked for the next request.
        Doc.Objects.UnselectAll();
        return state;
    }

    [Fact]
    public void PageIsServedAndANewClientGetsTheModelStateThenTheSelection()
    {
        using var http = new HttpClient();
        var page = http.GetAsync("http://localhost:6300/").Result;
        Assert.Equal("text/html", page.Content.Headers.ContentType!.MediaType);
        Assert.Contains("ws://127.0.0.1:6400/", page.Content.ReadAsStringAsync().Result);
        Assert.Equal(HttpStatusCode.NotFound, http.GetAsync("http://localhost:6300/missing.js").Result.StatusCode);
        // A path that climbs out of the served folder through an encoded "../" is also answered
        // with 404.
        Assert.Equal(HttpStatusCode.NotFound, http.GetAsync("http://localhost:6300/..%2FPELSATIX.Urban.RhinoPlugin.dll").Result.StatusCode);

        // No greetings are skipped here, so the two sent on connect can be checked in order: the
        // model state, then the selection metrics.
        var ws = Connect(greetings: 0);
        var state = Receive(ws);
        Assert.Equal("ModelStateMessage", state.GetProperty("type").GetString());
        Assert.Equal(Model.Uses.Select(u => u.Name), state.GetProperty("landuses").EnumerateArray().Select(u => u.GetProperty("name").GetString()));
        Assert.Equal("SelectionMetricsMessage", Receive(ws).GetProperty("type").GetString());
    }

    [Fact]
    public void TransitAddsTheSelectedCenterlinesOrRefusesAnEmptySelection()
    {
        var ws = Connect();
        // With nothing selected, the request comes back with a message instead of changing the
        // model.
        var refusal = Ask(ws, Json(new { type = "Transit", roadWidth = 10 }), "ModelStateMessage");
        Assert.Equal("Select one or more transit centerline curves first.", refusal.GetProperty("message").GetString());

        var all = All(AddTransitLoop(ws));

        Assert.Equal(10, Assert.Single(Model.Transits).Width);
        Assert.Single(Model.Parcels);
        Assert.Equal("All", all.GetProperty("studyName").GetString());
        // A loop of side 100 and road width 10 leaves a 90 by 90 parcel, 8100; the road length is
        // its 400 perimeter.
        Assert.Equal(8100, all.GetProperty("totalArea").GetDouble(), 6);
        Assert.Equal(400, all.GetProperty("roadLengthData")[0].GetProperty("data").GetDouble(), 6);
    }

    [Fact]
    public void BuildingAddsFootprintsAndMasses()
    {
        var ws = Connect();
        AddTransitLoop(ws);
        Select(Square(20, 40));
        // A footprint picked with three storeys of height 3.
        Ask(ws, Json(new { type = "Building", floorCount = 3, floorHeight = 3 }), "ModelStateMessage");
        Doc.Objects.UnselectAll();
        // A solid of height 6, sent below as a mass rather than a footprint.
        var mass = Doc.Objects.AddExtrusion(Extrusion.Create(Square(60, 80), 6, true), new ObjectAttributes());
        Doc.Objects.Select(mass, true);

        var all = All(Ask(ws, Json(new { type = "Building", floorHeight = 3, manual_generationType = "Mass" }), "ModelStateMessage"));

        // Mass height 6 over floor height 3 gives two plates.
        Assert.Equal([3, 2], Model.Buildings.Select(b => b.FloorPlates.Count));
        Assert.All(Model.Buildings, b => Assert.Equal("Undefined", b.FloorPlates[0].Use.Name));
        // Both footprints have area 400, so three plus two storeys give 400 × 5 built area.
        Assert.Equal(400 * 5, all.GetProperty("totalBuiltArea").GetDouble(), 6);
    }

    [Fact]
    public void ZoneNeedsExactlyOneBoundaryAndShowsAsAStudyArea()
    {
        var ws = Connect();
        AddTransitLoop(ws);
        Select(Square(-20, 120));
        Select(Square(-10, 110));
        // Two curves are selected, so the zone is refused.
        Assert.Equal("Select exactly one zone boundary curve first.", Ask(ws, Json(new { type = "Zone", name = "North" }), "ModelStateMessage").GetProperty("message").GetString());
        Doc.Objects.UnselectAll();
        Select(Square(-20, 120));

        // Entry 1 is the new zone, after the whole-model entry at 0.
        var study = Ask(ws, Json(new { type = "Zone", name = "North" }), "ModelStateMessage").GetProperty("studyAreaDataForUI")[1];

        Assert.Equal("North", Assert.Single(Model.Zones).Name);
        Assert.Equal("North", study.GetProperty("studyName").GetString());
        // The zone boundary encloses the whole 8100 parcel.
        Assert.Equal(8100, study.GetProperty("totalArea").GetDouble(), 6);
    }

    [Fact]
    public void DividerSplitsTheBlock()
    {
        var ws = Connect();
        AddTransitLoop(ws);
        // A line across the middle of the block is picked as the divider.
        Select(new PolylineCurve([new(0, 50, 0), new(100, 50, 0)]));

        var all = All(Ask(ws, Json(new { type = "Divider" }), "ModelStateMessage"));

        Assert.Single(Model.ParcelBoundaries);
        Assert.Equal(2, Model.Parcels.Count);
        // Splitting leaves the total area unchanged, checked to one decimal.
        Assert.Equal(8100, all.GetProperty("totalArea").GetDouble(), 1);
    }

    [Fact]
    public void LanduseGivesTheSelectedParcelTheNamedUse()
    {
        var ws = Connect();
        AddTransitLoop(ws);
        Doc.Objects.Select(Model.Parcels[0].Id, true);

        var land = All(Ask(ws, Json(new { type = "Landuse", use = "Retail" }), "ModelStateMessage")).GetProperty("urbanLandAreaData");

        Assert.Equal("Retail", Model.Parcels[0].Use.Name);
        // The whole 8100 parcel now counts as Retail in the land area data.
        Assert.Equal(("Retail", 8100.0), (land[0].GetProperty("label").GetString(), land[0].GetProperty("data").GetDouble()));
    }

    [Fact]
    public void LanduseListEditAddsEditsAndRemovesAUse()
    {
        var ws = Connect();
        string[] Uses(JsonElement state) => state.GetProperty("landuses").EnumerateArray().Select(u => $"{u.GetProperty("name")} {u.GetProperty("color")}").ToArray();
        JsonElement Edit(string kind, string name, string color, string id) =>
            Ask(ws, Json(new { type = "LanduseListEdit", useEditType = kind, name, color, id }), "ModelStateMessage");

        // A hex colour comes back as comma-separated RGB.
        Assert.Contains("Park 0,255,0", Uses(Edit("add", "Park", "#00FF00", "")));
        var id = Model.GetUse("Park").Id.ToString();
        // Edits by the use's id, so both the name and the colour change.
        var edited = Uses(Edit("edit", "Green", "0,128,0", id));
        Assert.Contains("Green 0,128,0", edited);
        Assert.DoesNotContain(edited, u => u.StartsWith("Park "));
        Assert.DoesNotContain(Uses(Edit("remove", "Green", "", id)), u => u.StartsWith("Green "));
        // An unknown edit kind comes back with a message that names it.
        Assert.Equal("Unknown useEditType: rename", Edit("rename", "X", "", "").GetProperty("message").GetString());
    }

    [Fact]
    public void ToolSelectionIsAcknowledgedAndTheInstallationIdIsStable()
    {
        var ws = Connect();
        Assert.Equal("EmptyMessage", Ask(ws, """{"type":"ToolSelection"}""", "EmptyMessage").GetProperty("type").GetString());

        string Id() => Ask(ws, """{"type":"GetInstallationId"}""", "InstallationIdMessage").GetProperty("installationId").GetString()!;
        var id = Id();

        Assert.True(Guid.TryParse(id, out _));
        // The id stays the same across requests.
        Assert.Equal(id, Id());
    }

    [Fact]
    public void ExportExcelRefusesBeforeMetricsThenWritesTheChosenFileOrIsCancelled()
    {
        var ws = Connect();
        JsonElement Export() => Ask(ws, """{"type":"ExportExcel"}""", "ExcelExportResultMessage");
        // With no parcels yet, the export is refused.
        Assert.Equal("Calculate urban metrics before exporting.", Export().GetProperty("errorMessage").GetString());
        AddTransitLoop(ws);
        var path = Path.Combine(Path.GetTempPath(), $"webtests-{Guid.NewGuid():N}.xlsx");
        // The session's command line source is saved and put back, because the export's file
        // prompt reads its answer from it.
        var source = Rhino.Runtime.HostUtils.CommandLineSource;
        try
        {
            Rhino.Runtime.HostUtils.CommandLineSource = () => path;
            var result = Export();
            Assert.Equal(("Succeeded", path), (result.GetProperty("status").GetString(), result.GetProperty("filePath").GetString()));
            Assert.True(File.Exists(path));

            // Answering Cancel at the file prompt gives the Cancelled status.
            Rhino.Runtime.HostUtils.CommandLineSource = () => "Cancel";
            Assert.Equal("Cancelled", Export().GetProperty("status").GetString());
        }
        finally
        {
            Rhino.Runtime.HostUtils.CommandLineSource = source;
            File.Delete(path);
        }
    }

    [Fact]
    public void UnknownTypesAndMalformedJsonComeBackAsErrors()
    {
        var ws = Connect();
        string Error(string json) => Ask(ws, json, "Error").GetProperty("message").GetString()!;

        Assert.Equal("Unknown message type: Paint", Error("""{"type":"Paint"}"""));
        Assert.Equal("The message has no type.", Error("{}"));
        // Truncated JSON still gets an Error reply with some message.
        Assert.NotEmpty(Error("{\"type\":"));
    }
}
