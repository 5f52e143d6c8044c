// Stand-in for the Rhino SDK (RhinoCommon).
using Rhino.Commands;
using Rhino.Runtime;

namespace Rhino.Input;

/// <summary>
/// RhinoCommon's GetResult has many more members, with NoResult at 0, so these numeric values
/// differ.
/// </summary>
public enum GetResult
{
    Object,
    Option,
    Cancel,
    Nothing,
    String,
}

public static class RhinoGet
{
    public static Result GetString(string prompt, bool acceptNothing, ref string outputString)
    {
        while (true)
        {
            var line = CommandLine.Read(prompt);
            if (line is null)
                return Result.Cancel;
            if (line.Length > 0 || acceptNothing)
            {
                outputString = line;
                return Result.Success;
            }
        }
    }
}

internal static class CommandLine
{
    internal static string? Read(string prompt)
    {
        RhinoApp.WriteLine(prompt + ":");
        var line = HostUtils.CommandLineSource?.Invoke()?.Trim();
        return line is null || line.Equals("Cancel", StringComparison.OrdinalIgnoreCase)
            || line.Equals("Esc", StringComparison.OrdinalIgnoreCase) ? null : line;
    }

    internal static Result ToCommandResult(GetResult result) => result switch
    {
        GetResult.Cancel => Result.Cancel,
        GetResult.Nothing => Result.Nothing,
        _ => Result.Success,
    };
}
