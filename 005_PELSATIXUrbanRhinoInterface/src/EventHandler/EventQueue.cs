using PELSATIX.Primitives;
using Rhino;
using Rhino.DocObjects;
using PELSATIX.Urban.Core;

namespace PELSATIX.Urban.RhinoInterface.EventHandler
{
  /// <summary>
  /// Encapsulates the accumulated changes from RhinoDoc object events for a batch update.
  /// </summary>
  /// <param name="Adds">Geometry IDs that were added to the document</param>
  /// <param name="Deletes">Geometry IDs that were deleted from the document</param>
  /// <param name="Replacements">Pairs of (oldId, newId) representing geometry replacements (AddDelete events)</param>
  public record EventQueueBatch(
      List<Guid> Adds,
      List<Guid> Deletes,
      List<(Guid OldId, Guid NewId)> Replacements
  )
  {
    /// <summary>
    /// Returns true if this batch contains no pending changes.
    /// </summary>
    public bool IsEmpty => Adds.Count == 0 && Deletes.Count == 0 && Replacements.Count == 0;
  }

  /// <summary>
  /// Accumulator for RhinoDoc events that are batched and processed together.
  /// Coalesces rapid changes to minimize expensive recalculations.
  /// </summary>
  public class EventQueue
  {
    // --------------------------------------------------------------------
    // Internal state — reset on every batch drain
    // --------------------------------------------------------------------
    private readonly HashSet<Guid> _adds = [];
    private readonly HashSet<Guid> _deletes = [];
    private readonly Dictionary<Guid, Guid> _replacements = [];

    /// <summary>
    /// Returns true if no changes are queued.
    /// </summary>
    public bool IsEmpty => _adds.Count == 0 && _deletes.Count == 0 && _replacements.Count == 0;

    /// <summary>
    /// Records a geometry add event.
    /// </summary>
    public void EnqueueAdd(Guid id) => _adds.Add(id);

    /// <summary>
    /// Records a geometry delete event.
    /// </summary>
    public void EnqueueDelete(Guid id) => _deletes.Add(id);

    /// <summary>
    /// Records a geometry replacement (add-delete pair) event.
    /// Automatically removes the new ID from adds/deletes sets to prevent double-counting.
    /// </summary>
    public void EnqueueReplace(Guid oldId, Guid newId)
    {
      // A second replacement of the same old id overwrites the earlier target, so only the latest
      // new id is kept.
      _replacements[oldId] = newId;
      _adds.Remove(newId);
      _deletes.Remove(newId);
    }

    /// <summary>
    /// Returns accumulated changes and clears internal state.
    /// Processes replacement pairs to remove obsolete add/delete entries.
    /// </summary>
    public EventQueueBatch Drain()
    {
      // Remove replaced ids from the adds and deletes
      foreach (var (oldId, newId) in _replacements)
      {
        // A replaced old id must not reappear as a fresh add in the batch.
        _adds.Remove(oldId);
        if (_replacements.Keys.Contains(oldId)) _deletes.Remove(oldId);
      }

      // Remove things that are queued as adds AND deletes (ie autmated processes) 
      foreach (var intersectedId in _adds.Intersect(_deletes).ToArray())
      {
        _adds.Remove(intersectedId);
        _deletes.Remove(intersectedId);
      }

      // Remove things that return the id of an intermediate temporary object placeholder.
      // This rebinds the event to the final object id.
      foreach (var newId in _replacements.Values.ToHashSet().Intersect(_deletes).ToArray())
      {
        // Drops the replacement whose new id was later deleted, so the batch never points at an
        // object that no longer exists; the old id, gone with it, is queued as a delete again.
        var lastReplacement = _replacements.First(x => x.Value == newId);
        _replacements.Remove(lastReplacement.Key);
        _deletes.Add(lastReplacement.Key);
      }


      // Copies are taken before Clear so the returned batch stays intact after the internal sets
      // are emptied.
      var batch = new EventQueueBatch([.. _adds], [.. _deletes], [.. _replacements.Select(kvp => (kvp.Key, kvp.Value))]);

      Clear();
      return batch;
    }

    public void Clear()
    {
      _adds.Clear();
      _deletes.Clear();
      _replacements.Clear();
    }
  }
}
