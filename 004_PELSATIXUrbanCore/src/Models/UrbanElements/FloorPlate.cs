using PELSATIX.Urban.Core.Models.GeometryElements;
using Rhino.Geometry;
using System.Runtime.InteropServices;

namespace PELSATIX.Urban.Core.Models.UrbanElements;

/// <summary>
/// Represents a floor plate within a building, including its spatial outline and the intended use of the space.
/// </summary>
public class FloorPlate : IUrbanElement
{
    /// <summary>
    /// Gets the unique identifier associated with the 2-dimensionsl outline.
    /// </summary>
    public Guid Id => Outline.Id;
    
    /// <summary>
    /// Gets the 2D polygonal representation of the structure's within the plate.
    /// </summary>
    public Polygon2D Outline { get; }
    
    /// <summary>
    /// Gets the use assigned to the plate.
    /// </summary>
    public Use Use { get; private set; }
    
    /// <summary>
    /// Gets the building to which this floor plate belongs.
    /// </summary>
    public Building Parent { get; set; }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="FloorPlate"/> class with the specified outline and program.
    /// </summary>
    public FloorPlate(Polygon2D outline, Use use)
    {
        this.Outline = outline;
        this.Use = use;
    }
    
    /// <summary>
    /// Updates the use assigned to the plate.
    /// </summary>
    /// <param name="use">The use to assign.</param>
    public void SetUse(Use use)
    {
        Use = use;
    }

    /// <summary>
    /// Calculates the representative center point of the floor's footprint based on the area integral.
    /// </summary>
    /// <remarks>This method uses the plate's outline and calculates the area centroid.</remarks>
    /// <returns>Returns a Point3d representing the approximate center of the floor's footprint.</returns>
    public Point3d GetRepresentativeCenter()
    {
        // The centroid depends on AreaMassProperties succeeding for the outline; an open curve
        // gives no result.
        return AreaMassProperties.Compute(Outline.Geometry).Centroid;
    }

    /// <summary>
    /// Returns a collection of unique identifiers for the floor plate.
    /// </summary>
    /// <returns>Presently a List of length one; the identifier (a 128 bit integer).</returns>
    public List<Guid> GetGeometryIds()
    {
        const int length = 1;
        var result = new List<Guid>(length);
        // SetCount sets the list length directly, so the single slot can be written through the
        // span without an Add.
        CollectionsMarshal.SetCount(result, length);
        var span = CollectionsMarshal.AsSpan(result);
        span[0] = Outline.Id;
        return result;
    }

    // ---------------------------------------------
    // OTHER
    // ---------------------------------------------

    internal double Area() => Outline.Area();
    
    /// <summary>
    /// The level is the Z of the outline's start point, so the rule holds only for flat, horizontal
    /// plates.
    /// </summary>
    public double Z() => Outline.Geometry.PointAtStart.Z;
}
