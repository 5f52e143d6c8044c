/*
 * Exercises the tool bridge that an MCP client reaches at the mcp-bridge path: it lists the four
 * tools with their input schemas and calls each one. A call is a ToolCall with request id r1. It
 * is answered either by a ToolResult, whose first content item holds metrics as JSON text, or by
 * an Error that echoes the request id. Geometry goes in as point lists. The tests check that calls
 * change the model and document, and that a bridge call also pushes a new state to a connected
 * dashboard client.
 */
using System.Net.WebSockets;
using System.Text.Json;
using PELSATIX.Urban.Core.Enums;

namespace PELSATIX.Urban.Tests.Web;

/// <summary>Requests an MCP client sends over ws://127.0.0.1:6400/mcp-bridge.</summary>
[Collection("Rhino document")]
public sealed class McpBridgeTests : UiSession
{
    private readonly ClientWebSocket _bridge;

    /// <summary>
    /// The bridge sends no greeting, so none are skipped.
    /// </summary>
    public McpBridgeTests() => _bridge = Connect("mcp-bridge", greetings: 0);

    /// <summary>
    /// Pairs the flat coordinates into x,y points, so Points(0, 0, 100, 0) gives two points.
    /// </summary>
    private static object Points(params double[] xy) => new { points = xy.Chunk(2).Select(p => new { x = p[0], y = p[1] }) };

    /// <summary>
    /// A closed square of side 100; the last point repeats the first.
    /// </summary>
    private static readonly object Block = Points(0, 0, 100, 0, 100, 100, 0, 100, 0, 0);

    private JsonElement Call(string tool, object arguments) =>
        Ask(_bridge, JsonSerializer.Serialize(new { type = "ToolCall", requestId = "r1", tool, arguments }), "ToolResult");

    private static JsonElement Metrics(JsonElement result)
    {
        // Checking the type first makes an Error reply fail here instead of at the content lookup.
        Assert.Equal("ToolResult", result.GetProperty("type").GetString());
        return JsonDocument.Parse(result.GetProperty("content")[0].GetProperty("text").GetString()!).RootElement;
    }

    [Fact]
    public void ListToolsGivesTheFourToolsWithTheirSchemas()
    {
        var reply = Ask(_bridge, """{"type":"ListTools","requestId":"r0"}""", "ToolsList");

        Assert.Equal("r0", reply.GetProperty("requestId").GetString());
        var tools = reply.GetProperty("tools").EnumerateArray().ToDictionary(t => t.GetProperty("name").GetString()!, t => t.GetProperty("inputSchema"));
        // The names are sorted before comparing, so the order in which the bridge lists them does
        // not matter.
        Assert.Equal(["add_building", "add_parcel_boundary", "add_transit", "add_zone"], tools.Keys.Order());
        var building = tools["add_building"];
        // The required list is compared in order.
        Assert.Equal(["footprint", "floorHeight", "floorCount", "useName"], building.GetProperty("required").EnumerateArray().Select(r => r.GetString()));
        // The use choices follow the model's current uses.
        Assert.Equal(Model.Uses.Select(u => u.Name), building.GetProperty("properties").GetProperty("useName").GetProperty("enum").EnumerateArray().Select(e => e.GetString()));
        Assert.Equal("integer", building.GetProperty("properties").GetProperty("floorCount").GetProperty("type").GetString());
        var transit = tools["add_transit"].GetProperty("properties");
        Assert.Equal(Enum.GetNames<TransitType>(), transit.GetProperty("transitType").GetProperty("enum").EnumerateArray().Select(e => e.GetString()));
        Assert.Equal("number", transit.GetProperty("centerline").GetProperty("properties").GetProperty("points").GetProperty("items").GetProperty("properties").GetProperty("x").GetProperty("type").GetString());
    }

    [Fact]
    public void AddTransitAroundABlockMakesItsParcelAndUpdatesTheDashboard()
    {
        // A dashboard client is connected before the call so it can see the state the bridge call
        // pushes.
        var dashboard = Connect();

        var metrics = Metrics(Call("add_transit", new { centerline = Block, width = 10, transitType = "Car" }));

        // Width 10 around the side-100 block leaves one 90 by 90 parcel, 8100.
        Assert.Equal((1, 8100.0), (metrics.GetProperty("parcelCount").GetInt32(), metrics.GetProperty("totalLandArea").GetDouble()));
        Assert.Equal(TransitType.Car, Assert.Single(Model.Transits).TransitType);
        Assert.Contains(Doc.Objects, o => o.Id == Model.Parcels.Single().Id);
        var state = Next(dashboard, "ModelStateMessage");
        Assert.Equal(8100, state.GetProperty("studyAreaDataForUI")[0].GetProperty("totalArea").GetDouble(), 6);
    }

    [Fact]
    public void AddBuildingAddsItsFloorsWithTheNamedUse()
    {
        var metrics = Metrics(Call("add_building", new { footprint = Points(20, 20, 40, 20, 40, 40, 20, 40), floorHeight = 3, floorCount = 3, useName = "Residential" }));

        // A 20 by 20 footprint with three floors gives 400 × 3 = 1200.
        Assert.Equal((1, 1200.0), (metrics.GetProperty("buildingCount").GetInt32(), metrics.GetProperty("totalBuiltUpArea").GetDouble()));
        Assert.All(Assert.Single(Model.Buildings).FloorPlates, p => Assert.Equal("Residential", p.Use.Name));
        Assert.Contains(Doc.Objects, o => o.Id == Model.Buildings[0].Id);
    }

    [Fact]
    public void AddZoneAddsANamedZoneAndRefusesTakenNestedOrBlankNames()
    {
        Metrics(Call("add_transit", new { centerline = Block, width = 10, transitType = "Car" }));

        var zone = Metrics(Call("add_zone", new { boundary = Points(-20, -20, 120, -20, 120, 120, -20, 120), name = "North" })).GetProperty("zoneMetrics")[0];

        // A boundary from -20 to 120 encloses the whole 8100 parcel.
        Assert.Equal(("North", 8100.0), (zone.GetProperty("ZoneName").GetString(), zone.GetProperty("TotalLandArea").GetDouble()));
        // A taken name, a nested layer name and a blank one are each refused.
        foreach (var name in new[] { "North", "a::b", " " })
        {
            var refusal = Call("add_zone", new { boundary = Points(0, 0, 10, 0, 10, 10), name });
            Assert.Equal(("Error", "r1"), (refusal.GetProperty("type").GetString(), refusal.GetProperty("requestId").GetString()));
        }
        // None of the refused calls added a zone.
        Assert.Single(Model.Zones);
    }

    [Fact]
    public void AddParcelBoundarySplitsTheBlock()
    {
        Metrics(Call("add_transit", new { centerline = Block, width = 10, transitType = "Car" }));

        // A line across the middle splits the one parcel in two.
        var metrics = Metrics(Call("add_parcel_boundary", new { boundary = Points(0, 50, 100, 50) }));

        Assert.Equal(2, metrics.GetProperty("parcelCount").GetInt32());
        Assert.Single(Model.ParcelBoundaries);
    }

    [Fact]
    public void UnknownToolsMissingParametersAndInvalidJsonAreErrors()
    {
        // Bridge errors carry their text in "error", not in "message" as the dashboard's do.
        string Error(string json) => Ask(_bridge, json, "Error").GetProperty("error").GetString()!;

        Assert.Equal("Unknown tool: add_tree", Error("""{"type":"ToolCall","requestId":"r1","tool":"add_tree"}"""));
        Assert.Equal("Missing required parameter: width", Error("""{"type":"ToolCall","requestId":"r1","tool":"add_transit","arguments":{"centerline":{"points":[]}}}"""));
        Assert.Equal("Tool execution error: Zone name must not be empty.", Error("""{"type":"ToolCall","requestId":"r1","tool":"add_zone","arguments":{"boundary":{"points":[{"x":0,"y":0},{"x":5,"y":0},{"x":5,"y":5}]},"name":""}}"""));
        Assert.StartsWith("Bridge error:", Error("{\"type\":"));
        // The failed add_transit call added nothing to the model.
        Assert.Empty(Model.Transits);
    }
}
