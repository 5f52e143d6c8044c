using System.Text.Json;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;

/// <summary>
/// This is an interface for messages to be sent to the UI
/// </summary>
public interface IMessageToUI
{
    /// <summary>
    /// The type of the message
    /// </summary>
    string Type { get; }
}
