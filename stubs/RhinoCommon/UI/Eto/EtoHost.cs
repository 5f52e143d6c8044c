// Stand-in for the Rhino SDK (RhinoCommon).
using Eto.Forms;

namespace Rhino.Runtime;

/// <summary>
/// The Eto platform Rhino hands its plug-ins, reduced to the widgets the plug-in creates: a form
/// holding a web view, a save-file dialog and message boxes, all on the host's command line.
/// </summary>
public static class EtoHost
{
    private static bool _initialized;

    public static void Initialize()
    {
        if (_initialized)
            return;
        new Application(new HostPlatform());
        _initialized = true;
    }

    /// <summary>Closes every shown form, raising its <c>Closed</c> event.</summary>
    public static void CloseForms()
    {
        foreach (var window in Application.Instance.Windows.ToArray())
            window.Close();
    }
}

internal sealed class HostPlatform : Eto.Platform
{
    public HostPlatform()
    {
        foreach (var type in new[] { typeof(Application.IHandler), typeof(Form.IHandler), typeof(WebView.IHandler), typeof(SaveFileDialog.IHandler), typeof(MessageBox.IHandler) })
            Add(type, () => HostHandler.Create(type));
    }

    public override string ID => "RhinoHost";
}
