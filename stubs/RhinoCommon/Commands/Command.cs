// Stand-in for the Rhino SDK (RhinoCommon).
namespace Rhino.Commands;

public enum Result
{
    Success,
    Cancel,
    Failure,
    Nothing,
}

public enum RunMode
{
    /// <summary>
    /// Only Interactive here; RhinoCommon also has Scripted.
    /// </summary>
    Interactive,
}

public abstract class Command
{
    protected Command() { }

    public abstract string EnglishName { get; }

    protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

    internal Result Run(RhinoDoc doc) => RunCommand(doc, RunMode.Interactive);
}
