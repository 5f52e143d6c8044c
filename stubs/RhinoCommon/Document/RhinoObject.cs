// Stand-in for the Rhino SDK (RhinoCommon).
using Rhino.Geometry;

namespace Rhino.DocObjects;

[Flags]
public enum ObjectType : uint
{
    None = 0,
    Curve = 0x4,
    Brep = 0x10,
    Extrusion = 0x40000000,
}

public class RhinoObject
{
    internal RhinoObject(Guid id, GeometryBase geometry, ObjectAttributes attributes)
    {
        Id = id;
        Geometry = geometry;
        Attributes = attributes;
    }

    public Guid Id { get; }
    public GeometryBase Geometry { get; }
    public ObjectAttributes Attributes { get; }

    /// <summary>
    /// Any geometry other than a curve or brep reports Extrusion here, whereas RhinoCommon reports
    /// its actual type.
    /// </summary>
    public ObjectType ObjectType => Geometry switch
    {
        Curve => ObjectType.Curve,
        Brep => ObjectType.Brep,
        _ => ObjectType.Extrusion,
    };
}

public class ObjectAttributes
{
    public int LayerIndex { get; set; }

    internal ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();
}

public class ObjRef
{
    private readonly RhinoDoc _doc;

    internal ObjRef(RhinoDoc doc, Guid objectId)
    {
        _doc = doc;
        ObjectId = objectId;
    }

    public Guid ObjectId { get; }

    public RhinoObject? Object() => _doc.Objects.FindId(ObjectId);
}

public class RhinoObjectEventArgs : EventArgs
{
    internal RhinoObjectEventArgs(RhinoObject obj) => TheObject = obj;

    public RhinoObject TheObject { get; }
    public Guid ObjectId => TheObject.Id;
}

public class RhinoReplaceObjectEventArgs : EventArgs
{
    internal RhinoReplaceObjectEventArgs(RhinoObject oldObject, RhinoObject newObject)
    {
        OldRhinoObject = oldObject;
        NewRhinoObject = newObject;
    }

    public RhinoObject OldRhinoObject { get; }
    public RhinoObject NewRhinoObject { get; }
}

public class RhinoObjectSelectionEventArgs : EventArgs
{
    internal RhinoObjectSelectionEventArgs() { }
}

public class RhinoDeselectAllObjectsEventArgs : EventArgs
{
    internal RhinoDeselectAllObjectsEventArgs() { }
}
