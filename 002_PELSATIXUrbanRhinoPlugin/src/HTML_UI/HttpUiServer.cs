/*
 * Serves static files from the ui folder beside the plug-in assembly over HTTP, through one static
 * HttpServer that Start creates and Stop stops and drops. Each GET maps the unescaped URL path
 * onto that folder, with the bare root giving index.html, and answers 404 for a path that resolves
 * outside the folder or names no file. Start returns early while a server is listening, and Stop
 * clears the field so the next Start builds a new server.
 */
using System.IO;
using System.Net;
using WebSocketSharp.Server;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI;

/// <summary>
/// Serves the dashboard page from the ui folder next to the plug-in, on the loopback address only.
/// </summary>
internal static class HttpUiServer
{
    private static HttpServer? _server;

    private static readonly Dictionary<string, string> ContentTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        [".html"] = "text/html; charset=utf-8",
        [".js"] = "text/javascript; charset=utf-8",
        [".css"] = "text/css; charset=utf-8",
        [".json"] = "application/json; charset=utf-8",
        [".svg"] = "image/svg+xml",
        [".png"] = "image/png",
        [".ico"] = "image/x-icon",
    };

    /// <summary>
    /// Throws when the port is taken, so the caller can stop both servers.
    /// </summary>
    public static void Start(int port)
    {
        // A server that is stored but no longer listening does not block a restart; only a
        // listening one returns early.
        if (_server?.IsListening ?? false)
        {
            return;
        }

        var pluginDir = Path.GetDirectoryName(typeof(HttpUiServer).Assembly.Location) ?? ".";
        var root = Path.GetFullPath(Path.Combine(pluginDir, "ui"));

        var server = new HttpServer(IPAddress.Loopback, port);
        server.OnGet += (_, e) =>
        {
            var relative = Uri.UnescapeDataString(e.Request.Url.AbsolutePath).TrimStart('/');
            // An escaped path such as %2e%2e/x becomes ../x after unescaping, and GetFullPath then
            // resolves it outside ui, where the check below refuses it.
            var filePath = Path.GetFullPath(Path.Combine(root, relative.Length == 0 ? "index.html" : relative));
            var response = e.Response;

            // The trailing separator keeps a sibling folder such as ui2 from passing the prefix
            // test.
            if (!filePath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal)
                || !File.Exists(filePath))
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }

            var content = File.ReadAllBytes(filePath);
            response.ContentType = ContentTypes.GetValueOrDefault(Path.GetExtension(filePath), "application/octet-stream");
            response.ContentLength64 = content.Length;
            response.Close(content, true);
        };
        server.Start();
        // Stored only after Start succeeds, so a port that is taken leaves the field as it was.
        _server = server;
    }

    public static void Stop()
    {
        if (_server is null)
        {
            return;
        }

        _server.Stop();
        _server = null;
    }
}
