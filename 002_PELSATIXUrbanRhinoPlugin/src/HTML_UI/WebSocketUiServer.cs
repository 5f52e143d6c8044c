/*
 * Hosts a loopback WebSocket server with two endpoints: "/" for UI clients and "/mcp-bridge". Each
 * Publish serializes its message to camel-case JSON, stores it as the latest copy under that
 * message kind's own lock, and broadcasts only when the server is listening. The cached JSON
 * therefore stays current while stopped and can be read back through the Latest accessors.
 */
using PELSATIX.Urban.RhinoPlugin.HTML_UI;
using PELSATIX.Urban.RhinoPlugin.MCP_Bridge;
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;
using WebSocketSharp;
using WebSocketSharp.Server;
using System.Text.Json;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI;

/// <summary>
/// WS server for the UI to connect to. Wraps a `WebSocketServer` using WebSocketSharp nuget package.
/// </summary>
public static class WebSocketUiServer
{
	private static WebSocketServer _server;
	/// <summary>
	/// Camel-case naming turns properties such as Type or InstallationId into "type" and
	/// "installationId" in the JSON the UI reads.
	/// </summary>
	internal static readonly JsonSerializerOptions JsonOptions = new() {
		PropertyNamingPolicy = JsonNamingPolicy.CamelCase
	};
	private static readonly object _selectionMessageLock = new();
	private static string _latestSelectionMessageJson = JsonSerializer.Serialize(
		SelectionMetricsMessage.Empty,
		JsonOptions
	);
	private static readonly object _modelStateMessageLock = new();
	/// <summary>
	/// The JSON literal null, so a reader gets valid JSON before any model state has been cached.
	/// </summary>
	private static string _latestModelStateMessageJson = "null";
	private const string BridgeHost = "127.0.0.1";

	public static void Start(
		int port)
	{
		// A second Start while listening does nothing; a stopped or never-created server gets a
		// fresh instance.
		if ( _server?.IsListening ?? false )
		{
			return;
		}

		_server = new WebSocketServer($"ws://{BridgeHost}:{port}");
		_server.AddWebSocketService<UrbanUiWebSocketBehavior>("/");
		_server.AddWebSocketService<McpBridgeBehavior>("/mcp-bridge");
		_server.Start();
	}

	public static void Stop()
	{
		if ( _server is null )
		{
			return;
		}

		_server.Stop();
		// Cleared so that a later Start builds a new server.
		_server = null;
	}

	public static void Publish(
		SelectionMetricsMessage message)
	{
		var messageJson = JsonSerializer.Serialize(message, JsonOptions);

		lock ( _selectionMessageLock )
		{
			_latestSelectionMessageJson = messageJson;
		}

		if ( _server?.IsListening != true )
		{
			return;
		}

		// Only sessions on the UI path receive this, not those on /mcp-bridge.
		_server.WebSocketServices["/"].Sessions.Broadcast(messageJson);
	}

	internal static string LatestSelectionMessageJson()
	{
		lock ( _selectionMessageLock )
		{
			return _latestSelectionMessageJson;
		}
	}

	public static void Publish(
		ModelStateMessage message)
	{
		var messageJson = CacheModelState(message);
		if ( _server?.IsListening != true )
		{
			return;
		}

		_server.WebSocketServices["/"].Sessions.Broadcast(messageJson);
	}

	/// <summary>
	/// Public, so a caller can refresh the cached model state without broadcasting it.
	/// </summary>
	public static string CacheModelState(
		ModelStateMessage message)
	{
		var messageJson = JsonSerializer.Serialize(message, JsonOptions);

		lock ( _modelStateMessageLock )
		{
			_latestModelStateMessageJson = messageJson;
		}

		return messageJson;
	}

	internal static string LatestModelStateMessageJson()
	{
		lock ( _modelStateMessageLock )
		{
			return _latestModelStateMessageJson;
		}
	}
}
