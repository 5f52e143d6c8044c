using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using PELSATIX.Urban.Core;
using PELSATIX.Urban.RhinoPlugin;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Runtime;

namespace PELSATIX.Urban.Tests.Web;

/// <summary>
/// Starts the dashboard as the PELSATIXUrban command does, on a new document with the plug-in
/// loaded; closing the window at the end stops both servers. This thread is the UI thread, so
/// waiting for a reply pumps the queued UI calls and Idle.
/// </summary>
public abstract class UiSession : IDisposable
{
    protected readonly RhinoDoc Doc = HostUtils.CreateDocument();
    protected readonly UrbanModel Model = UrbanModel.Instance;
    private readonly Urban_RhinoPlugin _plugIn = new();
    private readonly List<ClientWebSocket> _sockets = [];

    protected UiSession()
    {
        HostUtils.SetActiveDoc(Doc);
        EtoHost.Initialize();
        Model.Reset();
        HostUtils.LoadPlugIn(_plugIn, out _);
        try
        {
            Assert.Equal(Result.Success, HostUtils.RunCommand(new StartUI_PELSATIXUrban(), Doc));
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public void Dispose()
    {
        _sockets.FindAll(s => s.State == WebSocketState.Open).ForEach(s => s.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait(2000));
        _sockets.ForEach(s => s.Dispose());
        EtoHost.CloseForms();
        HostUtils.ShutdownPlugIn(_plugIn);
        Model.Reset();
    }

    /// <summary>Connects and reads past the given number of greeting messages.</summary>
    protected ClientWebSocket Connect(string path = "", int greetings = 2)
    {
        var socket = new ClientWebSocket();
        socket.ConnectAsync(new Uri("ws://127.0.0.1:6400/" + path), CancellationToken.None).Wait(10000);
        _sockets.Add(socket);
        for (var i = 0; i < greetings; i++)
            Receive(socket);
        // websocket-sharp drops the connection when a message arrives before its open() ends (it
        // calls Delegate.BeginInvoke, which .NET does not support).
        Thread.Sleep(100);
        return socket;
    }

    protected Guid Select(Curve curve)
    {
        var id = Doc.Objects.AddCurve(curve, new());
        Doc.Objects.Select(id, true);
        return id;
    }

    protected static void Send(ClientWebSocket socket, string json) =>
        socket.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None).Wait();

    /// <summary>The next message, or the JSON null after 10 s.</summary>
    protected static JsonElement Receive(ClientWebSocket socket)
    {
        var text = new StringBuilder();
        var buffer = new byte[8192];
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (DateTime.UtcNow < deadline)
        {
            var read = socket.ReceiveAsync(buffer, CancellationToken.None);
            while (!read.IsCompleted && DateTime.UtcNow < deadline)
            {
                if (HostUtils.RunQueuedUiCalls() > 0)
                    HostUtils.RaiseIdle();
                Thread.Sleep(5);
            }
            if (!read.IsCompleted)
                break;
            text.Append(Encoding.UTF8.GetString(buffer, 0, read.Result.Count));
            if (read.Result.EndOfMessage)
                return JsonDocument.Parse(text.ToString()).RootElement.Clone();
        }
        return JsonDocument.Parse("null").RootElement.Clone();
    }

    /// <summary>Sends the request and returns the first message of the given type or an error.</summary>
    protected static JsonElement Ask(ClientWebSocket socket, string json, string replyType)
    {
        Send(socket, json);
        return Next(socket, replyType);
    }

    /// <summary>The first message of the given type or an error, or the JSON null after a timeout.</summary>
    protected static JsonElement Next(ClientWebSocket socket, string replyType)
    {
        while (true)
        {
            var reply = Receive(socket);
            if (reply.ValueKind != JsonValueKind.Object || reply.GetProperty("type").GetString() is { } type && (type == replyType || type == "Error"))
                return reply;
        }
    }
}
