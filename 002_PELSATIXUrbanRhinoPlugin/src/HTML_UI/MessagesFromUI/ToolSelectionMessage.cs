/*
 * Answers a tool-selection message with an empty reply and leaves the model and document
 * untouched.
 */
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI.MessagesFromUI;

public class ToolSelectionMessage : IMessageFromUI<EmptyMessage>
{
    public TypeOfMessage MessageType => TypeOfMessage.ToolSelection;
    public EmptyMessage HandleMessage()
    {
       return new EmptyMessage();
    }
}
