// Stand-in for the Rhino SDK (RhinoCommon).
using Rhino.Commands;

namespace Rhino.Input.Custom;

public class GetString
{
    private string _prompt = "";
    private string _text = "";
    private GetResult _result = GetResult.Cancel;

    public void SetCommandPrompt(string prompt) => _prompt = prompt;

    /// <summary>
    /// The text comes from HostUtils.CommandLineSource, not from Rhino's command prompt.
    /// </summary>
    public GetResult Get()
    {
        var line = CommandLine.Read(_prompt);
        _text = line ?? "";
        return _result = line is null ? GetResult.Cancel : line.Length == 0 ? GetResult.Nothing : GetResult.String;
    }

    public string StringResult() => _text;

    public Result CommandResult() => CommandLine.ToCommandResult(_result);
}
