/*
 * Holds the plugin singleton that ties the urban model to the UI and the MCP helper. OnLoad
 * creates one event handler for the active document and subscribes to its selection and model
 * changes, which push model state and selection metrics to WebSocket clients. StartMcpProcess
 * launches at most one running helper process at a time and forwards its output to the command
 * line. OnShutdown unsubscribes and disposes the handler, kills a running helper and deletes a
 * temp port file.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.RhinoInterface.EventHandler;
using PELSATIX.Urban.RhinoPlugin.HTML_UI;
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;
using Rhino;
using Rhino.PlugIns;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PELSATIX.Urban.RhinoPlugin;

///<summary>
/// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
/// class. DO NOT create instances of this class yourself. It is the
/// responsibility of Rhino to create an instance of this class.</para>
///</summary>
public class Urban_RhinoPlugin : PlugIn
{
    /// <summary>
    /// Null when no document was active at load; commands pass it on as it is.
    /// </summary>
    private RhinoUrbanEventHandler? _eventHandler;
    /// <summary>
    /// Set only by StartMcpProcess and released on shutdown; a process that has exited stays here
    /// until it is replaced.
    /// </summary>
    private Process? _mcpProcess;
    public Urban_RhinoPlugin()
    {

        Instance = this;
    }

    public static Urban_RhinoPlugin Instance { get; private set; }

    public RhinoUrbanEventHandler? EventHandler => _eventHandler;

    protected override LoadReturnCode OnLoad(ref string errorMessage)
    {
        var doc = RhinoDoc.ActiveDoc;
        // Without an active document at load, no handler is made and EventHandler stays null for
        // the session.
        if (doc != null && _eventHandler == null)
        {
            _eventHandler = new RhinoUrbanEventHandler(doc);
            _eventHandler.SelectionChanged += OnSelectionChanged;
            _eventHandler.ModelChanged += OnModelChanged;
        }
        return LoadReturnCode.Success;
    }

    private void OnSelectionChanged(object sender, EventArgs e) => PublishCurrentSelection();

    /// <summary>
    /// Sends the full model state first, then the metrics for the current selection.
    /// </summary>
    private void OnModelChanged(object sender, EventArgs e)
    {
        WebSocketUiServer.Publish(new ModelStateMessage(UrbanModel.Instance));
        PublishCurrentSelection();
    }

    public void PublishCurrentSelection()
    {
        var doc = RhinoDoc.ActiveDoc;
        if (doc == null)
            return;

        // Lights and grips are left out; an empty selection still publishes a message built from
        // an empty id list.
        var selectedIds = doc.Objects.GetSelectedObjects(false, false)
            .Select(rhinoObject => rhinoObject.Id)
            .ToList();

        WebSocketUiServer.Publish(SelectionMetricsMessage.FromSelection(UrbanModel.Instance, selectedIds));
    }

    public void StartMcpProcess()
    {
        // A helper that is still running is left alone, so repeated UI starts don't spawn extra
        // processes.
        if (_mcpProcess != null && !_mcpProcess.HasExited)
            return;

        try
        {
            // Locate PELSATIX.MCP.exe in the mcp subfolder next to the plugin
            var pluginDir = Path.GetDirectoryName(GetType().Assembly.Location) 
                ?? ".";
            var mcpExe = Path.Combine(
                pluginDir, 
                "mcp", 
                "PELSATIX.MCP.exe"
            );

            if (!File.Exists(mcpExe))
            {
                RhinoApp.WriteLine($"PELSATIX.MCP.exe not found at {mcpExe}");
                return;
            }

            // WebSocket URL for bridge connection
            const string wsUrl = "ws://127.0.0.1:6400/mcp-bridge";

            // Shell execute is off because stream redirection requires it; both redirected streams
            // are read asynchronously below.
            var startInfo = new ProcessStartInfo
            {
                FileName = mcpExe,
                Arguments = $"--bridge {wsUrl}",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            // A process that exited on its own is released before it is replaced.
            _mcpProcess?.Dispose();
            _mcpProcess = new Process { StartInfo = startInfo };
            _mcpProcess.OutputDataReceived += (_, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                    RhinoApp.WriteLine($"[MCP] {e.Data}");
            };
            _mcpProcess.ErrorDataReceived += (_, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                    RhinoApp.WriteLine($"[MCP Error] {e.Data}");
            };

            // Reading can begin only after Start; the handlers skip null or empty lines, including
            // the null sent when a stream closes.
            _mcpProcess.Start();
            _mcpProcess.BeginOutputReadLine();
            _mcpProcess.BeginErrorReadLine();

            RhinoApp.WriteLine($"PELSATIX.MCP process started (PID: {_mcpProcess.Id})");
        }
        catch (Exception ex)
        {
            RhinoApp.WriteLine($"Failed to start PELSATIX.MCP: {ex.Message}");
        }
    }

    protected override void OnShutdown()
    {
        // Stop event handler
        if (_eventHandler != null)
        {
            _eventHandler.SelectionChanged -= OnSelectionChanged;
            _eventHandler.ModelChanged -= OnModelChanged;
            _eventHandler.Dispose();
        }

        // Stop MCP process
        if (_mcpProcess != null && !_mcpProcess.HasExited)
        {
            RhinoApp.WriteLine("Stopping PELSATIX.MCP process...");
            try
            {
                _mcpProcess.Kill();
                // Waits at most 5000 ms; the finally block disposes and clears the field whether
                // or not the kill succeeded.
                _mcpProcess.WaitForExit(5000);
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error stopping PELSATIX.MCP: {ex.Message}");
            }
            finally
            {
                _mcpProcess.Dispose();
                _mcpProcess = null;
            }
        }
        else _mcpProcess?.Dispose();

        // Clean up temp file
        var portFile = Path.Combine(Path.GetTempPath(), "PELSATIX.MCP.port");
        // Any error while deleting the file is swallowed so shutdown continues.
        try { if (File.Exists(portFile)) File.Delete(portFile); } catch { }

        // Called last so the base shutdown runs after the handler and the helper are released.
        base.OnShutdown();
    }
}
