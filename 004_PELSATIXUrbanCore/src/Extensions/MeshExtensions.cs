/*
 * Offers a Mesh extension that passes the mesh to TriangleToQuadConverter.Convert and returns the
 * mesh it produces.
 */
using PELSATIX.Urban.Core.GeometryOperations;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Diagnostics.Metrics;
using System.Text;

namespace PELSATIX.Urban.Core.Extensions;

public static class MeshExtensions
{
    public static Mesh ToQuadMesh(this Mesh mesh)
    {
        return TriangleToQuadConverter.Convert(mesh);
    }
}
