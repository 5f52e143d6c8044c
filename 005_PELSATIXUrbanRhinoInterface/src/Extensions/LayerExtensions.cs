using Rhino.DocObjects;

namespace PELSATIX.Urban.RhinoInterface.Extensions
{
  /// <summary>
  /// Provides extension methods for working with Rhino layer objects.
  /// </summary>
  public static class LayerExtensions
  {
    /// <summary>
    /// Returns a list of descendant layers that have no children (leaf layers).
    /// </summary>
    /// <param name="layer">The parent layer to search within</param>
    /// <returns>List of leaf descendant layers, or just [layer] if no children exist</returns>
    public static List<Layer> GetLeafChildren(this Layer layer)
    {
      // Passing true collects all descendants, not just direct children, so each must then be
      // tested for having no children.
      // Rhino gives null rather than an empty array for a layer with no children.
      Layer[] descendants = layer.GetChildren(true) ?? [];
      // A layer without descendants counts as its own single leaf.
      if(descendants.Length == 0) return [layer];
      List<Layer> result = new();
      foreach (var descendant in descendants)
      {
        var children = descendant.GetChildren();
        // A null child array means no children, so such a layer is counted as a leaf.
        if ((children?.Length ?? 0) == 0) result.Add(descendant);
      }
      return result;
    }
  }
}
