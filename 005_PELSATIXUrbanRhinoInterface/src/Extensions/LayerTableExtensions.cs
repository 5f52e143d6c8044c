using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino;
using System.Linq;

namespace PELSATIX.Urban.RhinoInterface.Extensions
{
  /// <summary>
  /// Provides extension methods for working with Rhino layer tables, adding layer management 
  /// utilities to create or retrieve layers by full path and to purge empty layer hierarchies.
  /// </summary>
  internal static class LayerTableExtensions
  {
    /// <summary>
    /// Ensures a layer exists at the specified full path, creating it and all parent layers if they don't exist,
    /// then returns the layer object at that path.
    /// </summary>
    /// <param name="layers">The layer table to search within</param>
    /// <param name="fullPath">Full path of the layer to ensure exists</param>
    /// <returns>The Layer object at the specified path (newly created or existing)</returns>
    public static Layer EnsureLayerExists(this LayerTable layers, string fullPath)
    {
      // Returns the existing layer when the path is found; otherwise AddPath creates any missing
      // parents along the path.
      var index = layers.FindByFullPath(fullPath, -1);

      if (index == -1)
      {
        index = layers.AddPath(fullPath);
      }

      return layers[index];
    }

    /// <summary>
    /// Purges all empty leaf layers in a hierarchical layer structure, iteratively removing 
    /// layers that contain no objects until only non-empty leaf layers remain.
    /// </summary>
    /// <param name="layers">The layer table to purge within</param>
    /// <param name="doc">Rhino document containing objects being checked for layer usage</param>
    /// <param name="rootLayerName">Name of the root layer whose hierarchy should be purged</param>
    public static void PurgeEmpty(this LayerTable layers, RhinoDoc doc, string rootLayerName)
    {
      var root = layers.FindByFullPath(rootLayerName, -1);
      if (root == -1) return;

      // Holds the indices of layers that still carry objects; only leaves outside this set are
      // deleted.
      var usedLayerIndices = doc.Objects.Select(x => x.Attributes.LayerIndex).Distinct();
      var current = layers[root].GetLeafChildren();
      // Works upward level by level: after leaves are deleted, their parents are tested next,
      // until no layer gets deleted.
      while (current.Count > 0)
      {
        var parents = new List<Layer>();
        foreach (var layer in current)
        {
          if (!usedLayerIndices.Contains(layer.Index))
          {
            var parent = layer.ParentLayer(false);
            if (layers.Delete(layer, true))
            {
              if (parent != null)
                parents.Add(parent);
            }
          }
        }
        // Distinct keeps a parent shared by several deleted leaves from being tested more than
        // once in the next pass.
        current = parents.Distinct().ToList();
      }
    }
  }
}
