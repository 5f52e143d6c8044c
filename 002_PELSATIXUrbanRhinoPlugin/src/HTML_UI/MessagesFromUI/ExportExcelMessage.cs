/*
 * Exports the model's urban metrics to an Excel workbook. It first requires calculated metrics,
 * then derives a project name and a suggested file name from the document name. It shows a save
 * dialog and passes the chosen path, project name and current time to the exporter. The public
 * constructor wires in the Rhino dialog, the real exporter, the active document name, the system
 * clock, the shared model and the command line. The internal constructor accepts substitutes for
 * all of these. Any exception is logged in full to the command history, and the UI gets a generic
 * failure.
 */
using PELSATIX.Urban.Core;
using PELSATIX.Urban.RhinoInterface.Exports;
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;
using Eto.Forms;
using Rhino.UI;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI.MessagesFromUI;

public sealed class ExportExcelMessage : IMessageFromUI<ExcelExportResultMessage>
{
    /// <summary>
    /// Used both as the project name and as the file name when the document has no usable name.
    /// </summary>
    private const string UnsavedProjectName = "Urban Metrics";
    private readonly IExcelSaveDialog _saveDialog;
    private readonly IUrbanMetricsExcelExporter _exporter;
    private readonly Func<string?> _documentName;
    private readonly Func<DateTime> _clock;
    private readonly UrbanModel _urbanModel;
    private readonly Action<string> _log;

    public ExportExcelMessage()
        : this(
            new RhinoExcelSaveDialog(),
            new UrbanMetricsExcelExporter(),
            () => Rhino.RhinoDoc.ActiveDoc?.Name,
            () => DateTime.Now,
            UrbanModel.Instance,
            Rhino.RhinoApp.WriteLine)
    {
    }

    internal ExportExcelMessage(
        IExcelSaveDialog saveDialog,
        IUrbanMetricsExcelExporter exporter,
        Func<string?> documentName,
        Func<DateTime> clock,
        UrbanModel urbanModel,
        Action<string> log)
    {
        _saveDialog = saveDialog;
        _exporter = exporter;
        _documentName = documentName;
        _clock = clock;
        _urbanModel = urbanModel;
        _log = log;
    }

    public TypeOfMessage MessageType => TypeOfMessage.ExportExcel;

    public ExcelExportResultMessage HandleMessage()
    {
        // Checked outside the try block, so no dialog opens and nothing is logged when metrics are
        // missing.
        if (_urbanModel.ProjectMetrics == null) {
            return ExcelExportResultMessage.Failed("Calculate urban metrics before exporting.");
        }

        try {
            var savedProjectName = GetSavedProjectName(_documentName());
            var projectName = savedProjectName ?? UnsavedProjectName;
            // For a document named "Block A.3dm" this gives project "Block A" and file "Block A -
            // Urban Metrics.xlsx". With no name it gives project "Urban Metrics" and file "Urban
            // Metrics.xlsx".
            var suggestedFileName = savedProjectName is null
                ? $"{UnsavedProjectName}.xlsx"
                : GetSuggestedFileName(savedProjectName);
            var filePath = _saveDialog.Show(suggestedFileName);

            // The dialog returns null when the user cancels, and a blank path is treated the same
            // way.
            if (string.IsNullOrWhiteSpace(filePath)) {
                return ExcelExportResultMessage.Cancelled();
            }

            _exporter.Export(_urbanModel, filePath, projectName, _clock());
            return ExcelExportResultMessage.Succeeded(filePath);
        }
        catch (Exception exception) {
            _log($"PELSATIX Urban Excel export failed: {exception}");
            return ExcelExportResultMessage.Failed("Excel export failed. Check the Rhino command history for details.");
        }
    }

    /// <summary>
    /// Strips the extension and trims the rest. For example "site.3dm" becomes "site", while "
    /// .3dm" trims to empty and yields null.
    /// </summary>
    private static string? GetSavedProjectName(string? documentName)
    {
        if (string.IsNullOrWhiteSpace(documentName))
        {
            return null;
        }

        var name = Path.GetFileNameWithoutExtension(documentName).Trim();
        return name.Length == 0 ? null : name;
    }

    /// <summary>
    /// Replaces each character listed by Path.GetInvalidFileNameChars, a list that varies by
    /// platform, with '_' so the project name can seed a file name.
    /// </summary>
    private static string GetSuggestedFileName(string projectName)
    {
        var invalidCharacters = Path.GetInvalidFileNameChars();
        var safeProjectName = new string(projectName
            .Select(character => invalidCharacters.Contains(character) ? '_' : character)
            .ToArray());
        return $"{safeProjectName} - Urban Metrics.xlsx";
    }
}

/// <summary>
/// Shows an Eto save dialog owned by the Rhino main window and filtered to .xlsx. It returns the
/// chosen path only on OK, and null otherwise.
/// </summary>
internal sealed class RhinoExcelSaveDialog : IExcelSaveDialog
{
    public string? Show(string suggestedFileName)
    {
        var dialog = new SaveFileDialog
        {
            Title = "Export Urban Metrics",
            FileName = suggestedFileName,
        };
        dialog.Filters.Add(new FileFilter("Excel Workbook", ".xlsx"));

        return dialog.ShowDialog(RhinoEtoApp.MainWindow) == DialogResult.Ok
            ? dialog.FileName
            : null;
    }
}
