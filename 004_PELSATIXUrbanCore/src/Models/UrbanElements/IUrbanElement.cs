namespace PELSATIX.Urban.Core.Models.UrbanElements;

public interface IUrbanElement
{
    Guid Id { get; }

    /// <summary>
    /// Ids of the document objects that show this element.
    /// </summary>
    List<Guid> GetGeometryIds();

    Point3d GetRepresentativeCenter();
}
