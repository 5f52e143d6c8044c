/*
 * Builds the per-user output folder under Documents and a project metrics JSON path named from the
 * document, falling back to "Untitled" when the document has no name.
 */
using Rhino;

namespace PELSATIX.Urban.RhinoInterface.Utils;

internal static class PathConstants
{
    private const string _rootFolderName = "PELSATIX Urban";
    
    public static string RootOutputFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), _rootFolderName);

    public static string ProjectMetricsFilePath(RhinoDoc doc)
    {
        var fileName = string.IsNullOrEmpty(doc.Name) ? "Untitled" : Path.GetFileNameWithoutExtension(doc.Name);
        return Path.Combine(RootOutputFolder, $"{fileName}-project-metrics.json");
    }
}
