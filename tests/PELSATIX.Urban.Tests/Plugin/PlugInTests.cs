/*
 * Checks the plug-in's behaviour outside its commands: document events reaching the model on Idle,
 * selection metrics published for the web UI, and the life cycle of the web server started by
 * StartUI. Each test uses PlugInDocument's fresh model and answer queue, and the Eto host is
 * initialized per test so StartUI can open its window.
 */
using System.Net.Sockets;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.RhinoInterface.Utils;
using PELSATIX.Urban.RhinoPlugin;
using PELSATIX.Urban.RhinoPlugin.HTML_UI;
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Runtime;
using static PELSATIX.Urban.Tests.Interface.Scene;

namespace PELSATIX.Urban.Tests.Plugin;

[Collection("Rhino document")]
public sealed class PlugInTests : PlugInDocument
{
    /// <summary>
    /// One client with a 10 s timeout is shared by the tests, so a server that never answers fails
    /// the test instead of hanging it.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    public PlugInTests() => EtoHost.Initialize();

    [Fact]
    public void DeleteInTheDocumentReachesTheModelOnIdleAndPublishesIt()
    {
        Run(new AddTransit_PELSATIXUrban(), Id(new PolylineCurve([new(0, 50, 0), new(100, 50, 0)])), "");
        var changed = 0;
        PlugIn.EventHandler!.ModelChanged += (_, _) => changed++;
        // A cached state from a model with no uses, so finding "Residential" later proves that a
        // new state was published.
        var empty = new UrbanModel();
        empty.Uses.Clear();
        WebSocketUiServer.CacheModelState(new ModelStateMessage(empty));

        // The deletion only reaches the model when Idle is raised.
        Doc.Objects.Delete(Model.Transits[0].Id, true);
        HostUtils.RaiseIdle();

        Assert.Empty(Model.Transits);
        // ModelChanged is raised exactly once for the one deletion.
        Assert.Equal(1, changed);
        Assert.Contains("Residential", WebSocketUiServer.LatestModelStateMessageJson());
    }

    [Fact]
    public void SelectingACenterlinePublishesItsSelectionMetrics()
    {
        Run(new AddTransit_PELSATIXUrban(), "Width=8", Id(new PolylineCurve([new(0, 50, 0), new(100, 50, 0)])), "");

        Doc.Objects.Select(Model.Transits[0].Id, true);

        // Re-parses the latest selection message on each call, so the check after UnselectAll sees
        // the newer message.
        static System.Text.Json.JsonElement Transits() =>
            System.Text.Json.JsonDocument.Parse(WebSocketUiServer.LatestSelectionMessageJson()).RootElement.GetProperty("transits");
        // A centerline 100 long with width 8 gives running length 100 and area 100 × 8 = 800.
        Assert.Equal((1, 100.0, 800.0), (Transits().GetProperty("count").GetInt32(), Transits().GetProperty("runningLength").GetDouble(), Transits().GetProperty("area").GetDouble()));
        Doc.Objects.UnselectAll();
        Assert.Equal(0, Transits().GetProperty("count").GetInt32());
    }

    [Fact]
    public async Task StartUiLoadsTheDocumentAndServesThePageUntilTheWindowCloses()
    {
        AddBuilding("Count=2");
        // The model is cleared but the document keeps the building, so StartUI must read it back
        // from the envelope layer.
        Model.Reset();

        try
        {
            Assert.Equal(Result.Success, Run(new StartUI_PELSATIXUrban()));

            Assert.Equal(Assert.Single(OnLayer(Doc, LayerConstants.BuildingEnvelope)).Id, Assert.Single(Model.Buildings).Id);
            Assert.Contains("<html", await Http.GetStringAsync("http://127.0.0.1:6300/"), StringComparison.OrdinalIgnoreCase);
        }
        finally
        {
            EtoHost.CloseForms();
        }
        // Once the window closes, the page request fails, showing the server stopped with it.
        await Assert.ThrowsAsync<HttpRequestException>(() => Http.GetStringAsync("http://127.0.0.1:6300/"));
    }

    [Fact]
    public async Task StartUiFailingOnABusyPortLeavesNoServerRunning()
    {
        // Holding port 6400, which the dashboard's websocket uses, makes StartUI fail.
        var busy = new TcpListener(System.Net.IPAddress.Loopback, 6400);
        busy.Start();
        try
        {
            Assert.Equal(Result.Failure, Run(new StartUI_PELSATIXUrban()));
        }
        finally
        {
            busy.Stop();
        }
        // The HTTP server on 6300 is not left running after the failed start.
        await Assert.ThrowsAsync<HttpRequestException>(() => Http.GetStringAsync("http://127.0.0.1:6300/"));
    }
}
