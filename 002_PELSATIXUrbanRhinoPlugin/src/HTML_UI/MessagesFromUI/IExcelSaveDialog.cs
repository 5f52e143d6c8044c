namespace PELSATIX.Urban.RhinoPlugin.HTML_UI.MessagesFromUI;

/// <summary>
/// File save dialog. Returns the chosen path or null if the user cancels.
/// </summary>
internal interface IExcelSaveDialog
{
    /// <summary>
    /// Shows the save dialog with the suggested file name (e.g. "exported_model.xlsx").
    /// Returns the chosen absolute path, or null if the user cancelled.
    /// </summary>
    string Show(string suggestedFileName);
}
