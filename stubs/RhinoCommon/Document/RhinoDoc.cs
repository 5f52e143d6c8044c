// Stand-in for the Rhino SDK (RhinoCommon).
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino;

public sealed class RhinoDoc
{
    private static volatile RhinoDoc? s_activeDoc;

    internal RhinoDoc(string? name, double modelAbsoluteTolerance)
    {
        Name = name;
        ModelAbsoluteTolerance = modelAbsoluteTolerance;
        Objects = new ObjectTable(this);
        Layers = new LayerTable(this);
    }

    public static RhinoDoc? ActiveDoc { get => s_activeDoc; internal set => s_activeDoc = value; }

    public string? Name { get; }
    public double ModelAbsoluteTolerance { get; }
    public ObjectTable Objects { get; }
    public LayerTable Layers { get; }
    public ViewTable Views { get; } = new();

    public static event EventHandler<RhinoObjectEventArgs>? AddRhinoObject;
    public static event EventHandler<RhinoObjectEventArgs>? DeleteRhinoObject;
    public static event EventHandler<RhinoReplaceObjectEventArgs>? ReplaceRhinoObject;
    public static event EventHandler<RhinoObjectSelectionEventArgs>? SelectObjects;
    public static event EventHandler<RhinoObjectSelectionEventArgs>? DeselectObjects;
    public static event EventHandler<RhinoDeselectAllObjectsEventArgs>? DeselectAllObjects;
    public static event EventHandler<DocumentOpenEventArgs>? BeginOpenDocument;
    public static event EventHandler<DocumentOpenEventArgs>? EndOpenDocument;

    internal void RaiseAdd(RhinoObject obj) => AddRhinoObject?.Invoke(this, new RhinoObjectEventArgs(obj));
    internal void RaiseDelete(RhinoObject obj) => DeleteRhinoObject?.Invoke(this, new RhinoObjectEventArgs(obj));
    internal void RaiseReplace(RhinoObject oldObj, RhinoObject newObj) => ReplaceRhinoObject?.Invoke(this, new RhinoReplaceObjectEventArgs(oldObj, newObj));
    internal void RaiseSelect(bool select) => (select ? SelectObjects : DeselectObjects)?.Invoke(this, new RhinoObjectSelectionEventArgs());
    internal void RaiseDeselectAll() => DeselectAllObjects?.Invoke(this, new RhinoDeselectAllObjectsEventArgs());
    internal void RaiseOpen(bool begin) => (begin ? BeginOpenDocument : EndOpenDocument)?.Invoke(this, new DocumentOpenEventArgs());
}

/// <summary>
/// Carries no data here, unlike RhinoCommon's args with the file name and merge flag.
/// </summary>
public class DocumentOpenEventArgs : EventArgs
{
    internal DocumentOpenEventArgs() { }
}
