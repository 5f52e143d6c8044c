/*
 * Starts the browser-based UI. The urban model is loaded from the document, its state is cached
 * and the current selection is published. Then the HTTP and WebSocket servers start and the MCP
 * helper process is launched. Last, a window opens on the HTTP port and is handed StopServers.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.Core.Models;
using PELSATIX.Urban.Core.ModelActions;
using PELSATIX.Urban.RhinoInterface;
using PELSATIX.Urban.RhinoInterface.Logging;
using PELSATIX.Urban.RhinoPlugin.HTML_UI;
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;
using Microsoft.Extensions.Logging;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.UI;
using System;

namespace PELSATIX.Urban.RhinoPlugin;

public class StartUI_PELSATIXUrban : Command
{
    private const int HttpServerPort = 6300;
    /// <summary>
    /// The plugin class gives the MCP helper a WebSocket URL with this port written into it, so
    /// both must be changed together.
    /// </summary>
    private const int WebSocketServerPort = 6400;

    public StartUI_PELSATIXUrban()
    {
        Instance = this;
    }

    public static StartUI_PELSATIXUrban Instance { get; private set; }

    public override string EnglishName => "PELSATIXUrban";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        using var loggerFactory = new LoggerFactory()
            .AddRhinoLog();

        try
        {
                new RhinoUrbanModelPipeline(doc, UrbanModel.Instance, loggerFactory)
                .WithDocModelLoad(doc)
                .WithEventHandler(Urban_RhinoPlugin.Instance.EventHandler)
                .Run();

            WebSocketUiServer.CacheModelState(new ModelStateMessage(UrbanModel.Instance));
            Urban_RhinoPlugin.Instance.PublishCurrentSelection();

            HttpUiServer.Start(HttpServerPort);
            // StartMcpProcess catches its own errors, so a failing helper does not reach the catch
            // below.
            WebSocketUiServer.Start(WebSocketServerPort);
            
            // Start PELSATIX.MCP.exe process in bridge mode with WebSocket URL
            Urban_RhinoPlugin.Instance.StartMcpProcess();
            
            UrbanHtmlUi.OpenWindow(
                HttpServerPort,
                StopServers);
            RhinoApp.WriteLine("PELSATIX Urban UI started at http://localhost:{0}/", HttpServerPort);
            return Result.Success;
        }
        catch (Exception ex)
        {
            // Stops both servers even if only the first one started.
            StopServers();
            Eto.Forms.MessageBox.Show(ex.Message, "Failed to start PELSATIX Urban UI", Eto.Forms.MessageBoxType.Error);
            return Result.Failure;
        }
    }

    private static void StopServers()
    {
        HttpUiServer.Stop();
        WebSocketUiServer.Stop();
    }
}
