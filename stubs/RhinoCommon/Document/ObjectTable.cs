// Stand-in for the Rhino SDK (RhinoCommon).
using System.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables;

public sealed class ObjectTable : IEnumerable<RhinoObject>
{
    private readonly RhinoDoc _doc;
    private readonly OrderedDictionary<Guid, RhinoObject> _objects = [];
    private readonly List<Guid> _selected = [];

    internal ObjectTable(RhinoDoc doc) => _doc = doc;

    public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
    public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep, attributes);
    public Guid AddExtrusion(Extrusion extrusion, ObjectAttributes attributes) => Add(extrusion, attributes);

    private Guid Add(GeometryBase? geometry, ObjectAttributes attributes)
    {
        if (geometry is null)
            return Guid.Empty;
        var obj = new RhinoObject(Guid.NewGuid(), geometry.Duplicate(), attributes.Duplicate());
        _objects.Add(obj.Id, obj);
        _doc.RaiseAdd(obj);
        return obj.Id;
    }

    public bool Replace(Guid objectId, Curve curve) => Replace(objectId, (GeometryBase)curve);
    public bool Replace(Guid objectId, Brep brep) => Replace(objectId, (GeometryBase)brep);

    private bool Replace(Guid objectId, GeometryBase geometry)
    {
        if (!_objects.TryGetValue(objectId, out var oldObj))
            return false;
        var newObj = new RhinoObject(objectId, geometry.Duplicate(), oldObj.Attributes.Duplicate());
        _objects[objectId] = newObj;
        _doc.RaiseReplace(oldObj, newObj);
        _doc.RaiseDelete(oldObj);
        _doc.RaiseAdd(newObj);
        return true;
    }

    public bool Delete(RhinoObject obj, bool quiet, bool ignoreDeletionLocks) => Delete(obj.Id, quiet);

    public bool Delete(Guid objectId, bool quiet)
    {
        if (!_objects.Remove(objectId, out var obj))
            return false;
        _selected.Remove(objectId);
        _doc.RaiseDelete(obj);
        return true;
    }

    public RhinoObject? FindId(Guid id) => _objects.GetValueOrDefault(id);

    public RhinoObject? Find(Guid objectId) => FindId(objectId);

    public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) =>
        _selected.Select(id => _objects[id]).ToList();

    public bool Select(Guid objectId, bool select)
    {
        if (!_objects.ContainsKey(objectId))
            return false;
        if (select == _selected.Contains(objectId))
            return true;
        if (select)
            _selected.Add(objectId);
        else
            _selected.Remove(objectId);
        // Raised with empty event args; RhinoCommon's args list the affected objects.
        _doc.RaiseSelect(select);
        return true;
    }

    public int UnselectAll()
    {
        var count = _selected.Count;
        _selected.Clear();
        if (count > 0)
            _doc.RaiseDeselectAll();
        return count;
    }

    public IEnumerator<RhinoObject> GetEnumerator() => _objects.Values.ToList().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
