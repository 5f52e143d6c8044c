using PELSATIX.Urban.Core.Models.Metrics;
using System.Text.Json;

namespace PELSATIX.Urban.Core.ModelActions
{
    public static class ProjectMetricsJsonSerializer
    {
        internal static readonly JsonSerializerOptions _jsonOptions = new()
        {
            WriteIndented = true,
            IncludeFields = true
        };

        public static void Save(ProjectMetrics metrics, string filePath)
        {
            var dir = Path.GetDirectoryName(filePath);
            // GetDirectoryName returns null for a root path and an empty string for a bare file
            // name; both mean there is no folder to create.
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var json = JsonSerializer.Serialize(metrics, _jsonOptions);
            // Overwrites any existing file at filePath.
            File.WriteAllText(filePath, json);
        }
    }
}
