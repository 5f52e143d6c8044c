// Stand-in for the Rhino SDK (RhinoCommon).
using System.Drawing;
using Rhino.DocObjects.Tables;

namespace Rhino.DocObjects;

public class Layer
{
    private readonly LayerTable _table;

    internal Layer(LayerTable table, int index, string name, Layer? parent)
    {
        _table = table;
        Index = index;
        Name = name;
        Parent = parent;
    }

    internal string Name { get; }
    internal Layer? Parent { get; }
    internal bool IsDeleted { get; set; }

    public int Index { get; }
    public string FullPath => Parent is null ? Name : Parent.FullPath + "::" + Name;
    public Color Color { get; set; } = Color.Black;

    /// <summary>
    /// Gives an empty array when there are no children, where RhinoCommon returns null.
    /// </summary>
    public Layer[] GetChildren() => _table.Live.Where(l => l.Parent == this).ToArray();

    public Layer[] GetChildren(bool allChildren) =>
        allChildren ? GetChildren().SelectMany(c => c.GetChildren(true).Prepend(c)).ToArray() : GetChildren();

    public Layer? ParentLayer(bool rootLevelParent)
    {
        var parent = Parent;
        while (rootLevelParent && parent?.Parent is not null)
            parent = parent.Parent;
        return parent;
    }
}
