using System;
using Rhino.Geometry;

namespace PELSATIX.Urban.Core.Models.GeometryElements;

/// <summary>
/// Represents a 2D mesh.
/// </summary>
public class Mesh2D : IGeometryElement<Mesh>
{
    /// <summary>
    /// Gets the underlying mesh geometry.
    /// </summary>
    public Mesh Geometry { get; }
    public Guid Id { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="Mesh2D"/> class with the specified mesh geometry.
    /// </summary>
    /// <param name="geometry">The mesh geometry.</param>
    /// <param name="id">The identifier; a new one is generated when omitted.</param>
    public Mesh2D(Mesh geometry, Guid? id = default)
    {
        // The mesh is stored without being copied. The check needs every vertex within 1e-5 of a
        // fitted plane; it does not check whether the plane is XY.
        if (!Validate2D(geometry)) throw new ArgumentException("Mesh is not flat");

        Geometry = geometry;
        Id = id ?? Guid.NewGuid();
    }

    /// <summary>
    /// Validates whether the given mesh geometry is completely planar.
    /// </summary>
    /// <param name="geometry">The mesh geometry to validate.</param>
    /// <returns>True if the mesh is completely planar, false otherwise.</returns>
    private static bool Validate2D(Mesh geometry)
    {
        // Extract vertices from mesh
        var vertices = geometry.Vertices.Select(v => new Point3d(v.X, v.Y, v.Z)).ToList();

        // An empty mesh counts as not flat, so the constructor throws.
        if (vertices.Count == 0) return false;

        // Fit plane to all vertices
        var fitResult = Plane.FitPlaneToPoints(vertices, out var _, out double maximumDeviation);

        return fitResult == PlaneFitResult.Success && maximumDeviation <= 1e-5;
    }

    public static Mesh2D Create(Profile2D profile)
    {
        // Only the first mesh returned is kept, so a profile that meshes into several pieces loses
        // the rest.
        var meshes = Mesh.CreateFromBrep(profile.GetBrep(1e-5), MeshingParameters.FastRenderMesh);

        var mesh = meshes?.FirstOrDefault() ?? throw new InvalidOperationException("Failed to create mesh from profile");

        return new Mesh2D(mesh);
    }
}
