using System.Text.Json;
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessagesFromUI;
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;
using Rhino;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI;

/// <summary>
/// Dashboard connection: each message is one JSON object whose "type" names a TypeOfMessage, and
/// it is handled on the UI thread because the handlers touch the document.
/// </summary>
internal class UrbanUiWebSocketBehavior : WebSocketBehavior
{
    private static readonly JsonSerializerOptions ReadOptions = new() { PropertyNameCaseInsensitive = true };

    protected override void OnOpen()
    {
        Send(WebSocketUiServer.LatestModelStateMessageJson());
        Send(WebSocketUiServer.LatestSelectionMessageJson());
    }

    protected override void OnMessage(MessageEventArgs e)
    {
        var json = e.Data;
        RhinoApp.InvokeOnUiThread(new Action(() => Handle(json)));
    }

    private void Handle(string json)
    {
        IMessageToUI reply;
        try
        {
            reply = Read(json).HandleMessage();
        }
        catch (Exception ex)
        {
            reply = new ErrorMessage(ex.Message);
        }

        // Model state goes to every panel through the cache, the sender included. A panel that
        // closed while its request ran gets no other reply.
        if (reply is ModelStateMessage modelState)
            WebSocketUiServer.Publish(modelState);
        else if (State == WebSocketState.Open)
            Send(JsonSerializer.Serialize(reply, reply.GetType(), WebSocketUiServer.JsonOptions));
    }

    private static IMessageFromUI<IMessageToUI> Read(string json)
    {
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;
        var type = root.TryGetProperty("type", out var typeProp) ? typeProp.GetString() : null;

        return type switch
        {
            nameof(TypeOfMessage.Transit) => root.Deserialize<TransitMessage>(ReadOptions)!,
            nameof(TypeOfMessage.Building) => root.Deserialize<BuildingMessage>(ReadOptions)!,
            nameof(TypeOfMessage.Zone) => root.Deserialize<AddZoneMessage>(ReadOptions)!,
            nameof(TypeOfMessage.Divider) => root.Deserialize<AddParcelBoundaryMessage>(ReadOptions)!,
            nameof(TypeOfMessage.Landuse) => root.Deserialize<ChangeUseMessage>(ReadOptions)!,
            nameof(TypeOfMessage.LanduseListEdit) => root.Deserialize<LanduseListEditMessage>(ReadOptions)!,
            nameof(TypeOfMessage.ToolSelection) => new ToolSelectionMessage(),
            nameof(TypeOfMessage.GetInstallationId) => new GetInstallationIdMessage(),
            nameof(TypeOfMessage.ExportExcel) => new ExportExcelMessage(),
            null => throw new ArgumentException("The message has no type."),
            _ => throw new ArgumentException($"Unknown message type: {type}")
        };
    }
}
