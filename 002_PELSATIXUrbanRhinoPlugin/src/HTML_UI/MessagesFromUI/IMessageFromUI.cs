using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI.MessagesFromUI;

/// <summary>
/// This is an interface for messages from the UI
/// </summary>
/// <typeparam name="T">A type of Message to create for response.  Must implement IMessageToUI</typeparam>
public interface IMessageFromUI<out T> where T : IMessageToUI
{
    /// <summary>
    /// Identifies which kind of panel request this message answers.
    /// </summary>
    TypeOfMessage MessageType { get; }

    /// <summary>
    /// Runs the request and builds the reply sent back to the panel.
    /// </summary>
    T HandleMessage();
}

public enum TypeOfMessage
{
    Transit,
    Building,
    Zone,
    Divider,
    Landuse,
    LanduseListEdit,
    ToolSelection,
    GetInstallationId,
    ExportExcel
}
