// Stand-in for the Rhino SDK (RhinoCommon).
using Rhino.DocObjects;

namespace Rhino.DocObjects.Tables;

public sealed class LayerTable
{
    private readonly RhinoDoc _doc;
    private readonly List<Layer> _layers = [];

    internal LayerTable(RhinoDoc doc)
    {
        _doc = doc;
        _layers.Add(new Layer(this, 0, "Default", null));
    }

    internal IEnumerable<Layer> Live => _layers.Where(l => !l.IsDeleted);

    public int Count => _layers.Count;

    public Layer this[int index] => _layers[index];

    public int FindByFullPath(string layerPath, int notFoundReturnValue) =>
        Live.FirstOrDefault(l => string.Equals(l.FullPath, layerPath, StringComparison.OrdinalIgnoreCase))?.Index ?? notFoundReturnValue;

    public int AddPath(string layerPath)
    {
        Layer? layer = null;
        foreach (var name in layerPath.Split("::"))
        {
            var parent = layer;
            layer = Live.FirstOrDefault(l => l.Parent == parent && string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
            if (layer is null)
            {
                layer = new Layer(this, _layers.Count, name, parent);
                _layers.Add(layer);
            }
        }
        return layer!.Index;
    }

    public bool Delete(Layer layer, bool quiet)
    {
        if (layer.Index == 0 || layer.IsDeleted || layer.GetChildren().Length > 0
            || _doc.Objects.Any(o => o.Attributes.LayerIndex == layer.Index))
            return false;
        layer.IsDeleted = true;
        return true;
    }
}

public sealed class ViewTable
{
    internal ViewTable() { }

    /// <summary>
    /// Does nothing here; in Rhino it redraws the document's views.
    /// </summary>
    public void Redraw() { }
}
