// Stand-in for the Rhino SDK (RhinoCommon).
namespace Rhino.PlugIns;

public enum LoadReturnCode
{
    /// <summary>
    /// Only Success here; RhinoCommon also has error codes.
    /// </summary>
    Success,
}

public abstract class PlugIn
{
    protected PlugIn() { }

    protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;

    protected virtual void OnShutdown() { }

    internal LoadReturnCode Load(ref string errorMessage) => OnLoad(ref errorMessage);

    internal void Shutdown() => OnShutdown();
}
