/*
 * Gives a GUID string that stays the same for one directory, reading it from the installation-id
 * file there or creating and writing a new one. I/O and access errors do not throw from
 * GetOrCreate; they come back as text in the warning out parameter, which stays empty on a clean
 * read or write. Ids that could not be written are held in a static dictionary keyed by file path,
 * so later calls in the process return the same id and retry the write.
 */
using System.IO;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI;

/// <summary>
/// Keeps one id per installation in a file. When the file cannot be written, the new id is kept in
/// memory for the rest of the process.
/// </summary>
internal class InstallationIdProvider
{
    private const string FileName = "installation-id";
    private static readonly Dictionary<string, string> UnsavedIds = new();
    private readonly string _directoryPath;

    public InstallationIdProvider(string directoryPath)
    {
        _directoryPath = directoryPath;
    }

    public static string DefaultDirectoryPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "PELSATIX Urban");

    public string GetOrCreate(out string warning)
    {
        warning = string.Empty;
        var filePath = Path.Combine(_directoryPath, FileName);

        try
        {
            if (File.Exists(filePath))
            {
                // Surrounding whitespace is ignored, so a file with a trailing newline still
                // parses.
                if (Guid.TryParse(File.ReadAllText(filePath).Trim(), out var savedId))
                    return savedId.ToString();

                warning = $"The installation id file '{filePath}' was corrupt and has been replaced.";
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            warning = $"The installation id file '{filePath}' could not be read: {ex.Message}";
        }

        lock (UnsavedIds)
        {
            var id = UnsavedIds.GetValueOrDefault(filePath) ?? Guid.NewGuid().ToString();
            try
            {
                Directory.CreateDirectory(_directoryPath);
                File.WriteAllText(filePath, id);
                UnsavedIds.Remove(filePath);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                UnsavedIds[filePath] = id;
                // Replaces any earlier read warning, so only the save failure is reported.
                warning = $"The installation id could not be saved to '{filePath}': {ex.Message}";
            }

            return id;
        }
    }
}
