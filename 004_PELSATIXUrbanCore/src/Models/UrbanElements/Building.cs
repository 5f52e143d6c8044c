using PELSATIX.Urban.Core.Extensions;
using PELSATIX.Urban.Core.Models.GeometryElements;
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.Models.UrbanElements;

/// <summary>
/// Represents a building or urban structure within an urban design context, including its geometry and floor plates.
/// </summary>
/// <remarks>The Building type provides access to its envelope, floor plates, floor count, and
/// 2D footprint.</remarks>
public class Building : IUrbanElement, UrbanGraph.IGraphableAsNode
{
    public Guid Id => Envelope.Id;
    public BrepElement Envelope { get; }
    public List<FloorPlate> FloorPlates {get;}

    // derived
    public double TypicalFloorHeight => ComputeTypicalFloorHeight(FloorPlates);
    
    /// <summary>
    /// Gets the number of floors in the structure.
    /// </summary>
    public int FloorCount {get;}
    
    /// <summary>
    /// Gets the 2D polygonal representation of the structure's footprint.
    /// </summary>
    public Polygon2D Footprint { get; }
    public Point3d NodePoint { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="Building"/> class using the specified 
    /// footprint, program, and floor configuration.
    /// </summary>
    /// <remarks>This constructor validates the footprint and automatically normalizes its orientation.
    /// Additionally, it computes the building envelope (extrusion), generates floor plates. This initializer should
    /// be used when the floor to floor height is known and well defined. 
    /// </remarks>
    /// <param name="footprint">The 2D polygon defining the building's footprint.</param>
    /// <param name="typicalFloorHeight">The height of each floor.</param>
    /// <param name="floorCount">The number of floors in the building.</param>
    /// <param name="use">The program assigned to each floor plate.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="footprint"/> is null.</exception>
    /// <exception cref="ArgumentException">Thrown when the footprint self-intersects.</exception>
    public Building(Polygon2D footprint, double typicalFloorHeight, int floorCount, Use use)
    {
        ArgumentNullException.ThrowIfNull(footprint, nameof(footprint));
        // A footprint that self-intersects would give an invalid extrusion and invalid plates, so
        // it is rejected before any geometry is built.
        if (footprint.Geometry.IsSelfIntersecting(1e-5))
        {
            throw new ArgumentException("Building footprint must not self-intersect.", nameof(footprint));
        }
        this.FloorCount = floorCount;

        var outline = footprint.Geometry;
        // The curve is reversed when its plane faces down, so that footprint, envelope and plates
        // all face +Z.
        outline.TryGetPlane(out var plane);
        if (plane.Normal.Z < 0)
        {
            // The curve is copied before it is reversed, so the caller's footprint is left as it
            // was.
            outline = outline.DuplicateCurve() as PolylineCurve;
            outline.Reverse();
        }
        
        Footprint = new Polygon2D(outline);
        // The envelope height is floor height times floor count, for example 3.5 times 10 gives
        // 35.
        Envelope = ComputeEnvelope(outline, typicalFloorHeight * floorCount);
        FloorPlates = ComputeOrderedFloorPlates(outline, typicalFloorHeight, floorCount, use);
        foreach (var plate in FloorPlates)
        {
            plate.Parent = this;
        }
        // This must run after FloorPlates is set, because the centre comes from the first plate;
        // with zero floors there is no first plate.
        NodePoint = GetRepresentativeCenter();
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="Building"/> class from a 3D envelope and a floor-to-floor height.
    /// </summary>
    /// <remarks>This constructor intersects horizontal planes with the envelope to derive floor plates
    /// at a fixed floor-to-floor height. It is less geometrically 
    /// precise/assertive about individual floor plates.
    /// </remarks>
    /// <param name="envelope">The outer envelope of the building.</param>
    /// <param name="typicalFloorHeight">The vertical distance between successive floor plates, in the same measurement units as the envelope geometry.</param>
    /// <param name="use">The usage type to associate with the building.</param>
    /// <param name="tolerance">Tolerance for contour computation; lower values represent greater precision at the expense of performance/function calls.</param>
    public Building(
        Brep envelope,
        double typicalFloorHeight,
        Use use,
        double tolerance = 1e-5
    )
    {
        // The floor count is found apart from the contours, so it can differ from the number of
        // plates.
        this.FloorCount = ComputeFloorCount(envelope, typicalFloorHeight); // uses typicalFloorHeight
        var (floorPlates, footprint) = ComputeContours(envelope, typicalFloorHeight, use, tolerance); // uses typicalFloorHeight
        this.FloorPlates = floorPlates;
        foreach (var plate in FloorPlates)
        {
            plate.Parent = this;
        }
        this.Footprint = footprint;
        this.Envelope = new BrepElement(
            geometry: envelope.DuplicateBrep(),
            id: Guid.NewGuid()
        );
        this.NodePoint = GetRepresentativeCenter();
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="Building"/> class using the specified envelope and existing
    /// floor plates.
    /// </summary>
    /// <remarks>The constructor duplicates the provided envelope and creates a copy of the floor plate list,
    /// ordered by elevation. The building's footprint is set to the outline of the lowest floor plate.</remarks>
    /// <param name="envelope">The 3D geometry representing the building's exterior shell. Cannot be null.</param>
    /// <param name="existingPlates">A read-only list of floor plates that define the building's internal structure. Must not be empty.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="envelope"/> or <paramref name="existingPlates"/> is null.</exception>
    /// <exception cref="ArgumentException">Thrown when <paramref name="existingPlates"/> is empty.</exception>
    public Building(Brep envelope, IReadOnlyList<FloorPlate> existingPlates)
    {
        ArgumentNullException.ThrowIfNull(envelope);
        ArgumentNullException.ThrowIfNull(existingPlates);
        if (existingPlates.Count == 0)
        {
            throw new ArgumentException("At least one floor plate is required.", nameof(existingPlates));
        }
        this.Envelope = new BrepElement(
            geometry: envelope.DuplicateBrep(),
            id: Guid.NewGuid()
        );
        this.FloorPlates = existingPlates.OrderBy(x => x.Z()).ToList();
        foreach (var plate in FloorPlates)
        {
            plate.Parent = this;
        }
        this.FloorCount = existingPlates.Count;
        this.Footprint = FloorPlates[0].Outline;
        this.NodePoint = GetRepresentativeCenter();
    }

    private static BrepElement ComputeEnvelope(Curve footprint, double height, double tolerance = 1e-5)
    {
        var result = Surface.CreateExtrusion(footprint, new Vector3d(0, 0, height)).ToBrep().CapPlanarHoles(tolerance);
        return new BrepElement(result, Guid.NewGuid());
    }

    /// <summary>
    /// Calculates the total number of complete floors based on a building envelope and standard floor height.
    /// In other words, the number of floors when you float v floor-heights above the envelope minimum height.
    /// </summary>
    /// <param name="typicalFloorHeight">The floor to floor height.</param>
    private static int ComputeFloorCount(Brep envelope, double typicalFloorHeight)
    {
        var bb = envelope.GetBoundingBox(true);
        // Partial storeys are dropped; for example a height of 31 with floor height 3 gives 10.
        return (int)Math.Floor((bb.Max.Z - bb.Min.Z) / typicalFloorHeight);
    }
    
    /// <summary>
    /// Generates floor plate contours at fixed floor to floor heights within a building envelope.
    /// </summary>
    /// <param name="envelope">The spatial bounds of the building (minimum Z to maximum Z)</param>
    /// <param name="floorHeight">The vertical spacing between floor plates.</param>
    /// <param name="use">The program to assign to each resulting floor plate.</param>
    /// <param name="tolerance">Tolerance for contour computation; lower values represent greater precision at the expense of performance/function calls.</param>
    /// <returns>A tuple containing the ordered list of floor plates and the 2D footprint polygon. The footprint is derived from the first contour plane.</returns>
    /// <exception cref="InvalidOperationException">Thrown when no contours can be generated from the envelope.</exception>
    private static (List<FloorPlate>, Polygon2D) ComputeContours(
        Brep envelope,
        double floorHeight,
        Use use,
        double tolerance)
    {
        var bb = envelope.GetBoundingBox(true);
        // Starting a small amount above the base keeps the first cut off the bottom face, where a
        // contour could come out degenerate or doubled.
        var startPoint = new Point3d(0,0, bb.Min.Z + tolerance);
        var endPoint = new Point3d(0,0, bb.Max.Z);
        
        // returns an empty array on error or invalid envelope
        var contours = Brep.CreateContourCurves(envelope, startPoint, endPoint, floorHeight);
        
        var floors = new List<FloorPlate>();
        Polygon2D footprint = null;

        if (contours != null)
        {
            foreach (var contour in contours)
            {
                // Contours shorter than the tolerance are skipped, since they would give plates
                // with no real outline.
                if (contour.GetLength() < tolerance) continue;
                var curve = new Polygon2D(contour);
                // The footprint is the first contour in returned order, which may not be the
                // lowest plate.
                footprint ??= curve;
                floors.Add(new FloorPlate(curve, use));
            }
        }

        var orderedFloors= floors
            .OrderBy(x => x.Outline.Geometry.PointAtStart.Z)
            .ToList();
        
        // An envelope that gives no usable contour throws, so a building always has at least one
        // plate.
        var validFootprint = footprint
                             ?? throw new InvalidOperationException("No valid contours found in envelope.");
        
        return (orderedFloors, validFootprint);
    }
    
    /// <summary>
    /// Calculates the most common floor-to-floor height from a list of floors.
    /// </summary>
    /// <param name="plates">The list of floor plates to evaluate.</param>
    /// <returns>The most frequently occurring floor-to-floor height. Returns 3.0 if there are fewer than 2 floors.</returns>
    private static double ComputeTypicalFloorHeight(IReadOnlyList<FloorPlate> plates)
    {
        if (plates.Count < 2)
        {
            // With fewer than two plates there is no spacing to measure, so 3.0 is returned as a
            // fixed default.
            return 3.0;
        }
    
        const double tolerance = 1e-6;
            
        var zValues = plates
            .OrderBy(p => p.Outline.Geometry.PointAtStart.Z)
            .Select(p => p.Outline.Geometry.PointAtStart.Z)
            .ToList();
            
        var heights = new List<double>();
        for (int i = 1; i < zValues.Count; i++)
        {
            var height = zValues[i] - zValues[i - 1];
            // Plates at the same level give a gap near zero, and such gaps are left out.
            if (Math.Abs(height) > tolerance)
            {
                heights.Add(height);
            }
        }
            
        if (heights.Count == 0)
            return 3.0;
    
        // Gaps are rounded to 4 places before grouping, so 3.00001 and 2.99999 count as the same
        // 3.0; on a tie the first group in order wins.
        var mostCommon = heights
            .GroupBy(d => Math.Round(d, 4))
            .OrderByDescending(g => g.Count())
            .First()
            .Key;
            
        return mostCommon;
    }
    
    /// <summary>
    /// Creates a list of floor plates that have been translated along the Z axis such that
    /// their order is the same as a plate's position along the Z axis.
    /// </summary>
    /// <param name="footprint">The footprint to offset to create the floor plates.</param>
    /// <param name="floorHeight">The vertical translation of each floor, in the same units as the floor plates.</param>
    /// <param name="floorCount">The number of floors (translations).</param>
    /// <param name="use">The program/use of each floor plate.</param>
    /// <returns>A list ordered by the Z coordinate of the first point in the floor plate.</returns>
    private static List<FloorPlate> ComputeOrderedFloorPlates(Curve footprint, double floorHeight, int floorCount, Use use)
    {
        var floorPlates = new List<FloorPlate>(floorCount);

        for (var i = 0; i < floorCount; i++)
        {
            var translation = footprint.DuplicateCurve();
            var transform = Transform.Translation(0, 0, (i * floorHeight));
            translation.Transform(transform);
            var plate = new Polygon2D(translation);
            floorPlates.Add(new FloorPlate(plate, use));
        }
    
        // Plates are built in rising Z already, so this sort only keeps the rule that index 0 is
        // the lowest plate.
        floorPlates = floorPlates.OrderBy(x => x.Outline.Geometry.PointAtStart.Z).ToList();

        return floorPlates;
    }

    /// <summary>
    /// Calculates the representative center point of the building's footprint based on the area integral.
    /// </summary>
    /// <remarks>This method uses the building's ground floor plate and calculates the area centroid.</remarks>
    /// <returns>Returns a Point3d representing the approximate center of the building's footprint.</returns>
    public Point3d GetRepresentativeCenter()
    {
        // Uses the lowest plate, so the node point sits at ground level.
        return AreaMassProperties.Compute(FloorPlates[0].Outline.Geometry).Centroid;
    }
    
    /// <summary>
    /// Returns a collection of unique identifiers for every floor of the building plus the envelope.
    /// </summary>
    /// <returns>The identifiers (each a 128 bit integer).</returns>
    public List<Guid> GetGeometryIds()
    {
        return FloorPlates.SelectMany(x => x.GetGeometryIds()).Append(Envelope.Id).ToList();
    }
    
    // ---------------------------------------------
    // OTHER
    // ---------------------------------------------
    
    /// <summary>
    /// Gets the ground level floor plate (with the lowest Z value).
    /// </summary>
    /// <returns>
    /// The first (lowest in Z) floor plate.
    /// </returns>
    internal FloorPlate GroundFloor() => FloorPlates[0];
    
    /// <summary>
    /// Calculates the height from the ground floor plate to the top floor plate.
    /// </summary>
    /// <returns>
    /// The elevation difference between the top and ground floor plates.
    /// </returns>
    internal double Height() => FloorPlates[^1].Z() - FloorPlates[0].Z();
}
