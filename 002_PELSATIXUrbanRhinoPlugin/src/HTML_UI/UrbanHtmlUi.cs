/*
 * Opens one Eto form, owned by Rhino's main window, whose WebView loads the dashboard from
 * localhost on the given port. A second call only brings that form forward, leaving its own port
 * and onClosed unused; closing the form clears the field and runs the first caller's onClosed.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI;

/// <summary>
/// Window hosting the dashboard page; only one is open at a time.
/// </summary>
internal static class UrbanHtmlUi
{
    private static Form? _window;

    public static void OpenWindow(int port, Action onClosed)
    {
        if (_window != null)
        {
            _window.BringToFront();
            return;
        }

        var window = new Form
        {
            Title = "PELSATIX Urban",
            ClientSize = new Size(1200, 800),
            Content = new WebView { Url = new Uri($"http://localhost:{port}/") },
            Owner = RhinoEtoApp.MainWindow,
        };
        window.Closed += (_, _) =>
        {
            _window = null;
            onClosed();
        };
        _window = window;
        window.Show();
    }
}
