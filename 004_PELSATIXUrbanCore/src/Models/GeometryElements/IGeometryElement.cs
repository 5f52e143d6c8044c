namespace PELSATIX.Urban.Core.Models.GeometryElements;

public interface IGeometryElement<T>
{
    T Geometry { get; }

    /// <summary>
    /// Id of the document object, written back by the outputters.
    /// </summary>
    Guid Id { get; set; }
}
