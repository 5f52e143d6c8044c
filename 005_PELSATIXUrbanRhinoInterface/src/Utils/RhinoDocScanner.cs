using System;
using System.Collections.Generic;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace PELSATIX.Urban.RhinoInterface.Utils;

/// <summary>
/// A utility class for scanning Rhino documents and filtering objects by layer path prefix.
/// </summary>
internal static class RhinoDocScanner
{
    /// <summary>
    /// Iterates through all Curve objects in the Rhino document, resolves each object's
    /// full layer path (with child layers), and returns those whose layer path starts
    /// with the specified layer prefix.
    /// </summary>
    /// <param name="doc">The Rhino document to scan.</param>
    /// <param name="layerPrefix">The fully qualified layer path prefix to filter by (e.g. "PELSATIX::Parcels")</param>
    /// <returns>A list of tuples containing the duplicated Curve, its RhinoObject Id, and its fully qualified layer path.</returns>
    public static List<(Curve Curve, Guid ObjectId, string LayerPath)> FindCurvesOnLayerPrefix(RhinoDoc doc, string layerPrefix)
    {
        var curves = new List<(Curve, Guid, string)>();
        
        foreach (var obj in doc.Objects)
        {
            // HasFlag also admits objects whose type includes the curve bit; the pattern match
            // below still keeps only real Curve geometry.
            if (!obj.ObjectType.HasFlag(ObjectType.Curve))
                continue;
                
            int layerIndex = obj.Attributes.LayerIndex;
            // Objects on a missing or out-of-range layer get a null path and are skipped rather
            // than throwing.
            string? layerPath = GetLayerPath(doc, layerIndex);
            
            // The match is a plain case-insensitive prefix, so "PELSATIX::Parcels" also matches a
            // sibling such as "PELSATIX::ParcelsOld"; callers append "::" to restrict it to child
            // layers.
            if (layerPath is not null && layerPath.StartsWith(layerPrefix, StringComparison.OrdinalIgnoreCase))
            {
                if (obj.Geometry is Curve curve)
                {
                    // A duplicate is returned so callers can normalize or change the curve without
                    // touching the document object.
                    curves.Add((curve.DuplicateCurve(), obj.Id, layerPath));
                }
            }
        }
        
        return curves;
    }

    /// <summary>
    /// Iterates through all Brep objects in the Rhino document, resolves each object's
    /// full layer path (with child layers), and returns those whose layer path starts
    /// with the specified layer prefix.
    /// </summary>
    /// <param name="doc">The Rhino document to scan.</param>
    /// <param name="layerPrefix">The fully qualified layer path prefix to filter by (e.g. "PELSATIX::Parcels")</param>
    /// <returns>A list of tuples containing the duplicated Brep, its RhinoObject Id, and its fully qualified layer path.</returns>
    public static List<(Brep Brep, Guid ObjectId, string LayerPath)> FindBrepsOnLayerPrefix(RhinoDoc doc, string layerPrefix)
    {
        var breps = new List<(Brep, Guid, string)>();
        
        foreach (var obj in doc.Objects)
        {
            // Same filtering as the curve scan: the type flag is checked first and the pattern
            // match confirms the geometry is a Brep.
            if (!obj.ObjectType.HasFlag(ObjectType.Brep))
                continue;
                
            int layerIndex = obj.Attributes.LayerIndex;
            string? layerPath = GetLayerPath(doc, layerIndex);
            
            if (layerPath is not null && layerPath.StartsWith(layerPrefix, StringComparison.OrdinalIgnoreCase))
            {
                if (obj.Geometry is Brep brep)
                {
                    // The Brep is duplicated so later edits leave the document geometry unchanged.
                    breps.Add((brep.DuplicateBrep(), obj.Id, layerPath));
                }
            }
        }
        
        return breps;
    }

    /// <summary>
    /// Iterates through all geometry objects in the Rhino document, resolves each object's
    /// full layer path (with child layers), and returns those whose layer path starts
    /// with the specified layer prefix. This method finds all geometric objects regardless
    /// of their underlying RhinoCommon type (Curve, Brep, Mesh, SubD, etc.).
    /// </summary>
    /// <param name="doc">The Rhino document to scan.</param>
    /// <param name="layerPrefix">The fully qualified layer path prefix to filter by (e.g. "PELSATIX::Parcels")</param>
    /// <returns>A list of tuples containing the duplicated GeometryBase, its RhinoObject Id, its fully qualified layer path, and its object type.</returns>
    public static List<(GeometryBase Geometry, Guid ObjectId, string LayerPath, ObjectType ObjectType)> FindObjectsOnLayerPrefix(RhinoDoc doc, string layerPrefix)
    {
        var results = new List<(GeometryBase, Guid, string, ObjectType)>();
        
        foreach (var obj in doc.Objects)
        {
            // There is no type filter here, so every object on a matching layer is returned,
            // whatever its geometry kind.
            int layerIndex = obj.Attributes.LayerIndex;
            string? layerPath = GetLayerPath(doc, layerIndex);
            
            if (layerPath is not null && layerPath.StartsWith(layerPrefix, StringComparison.OrdinalIgnoreCase))
            {
                results.Add((obj.Geometry.Duplicate(), obj.Id, layerPath, obj.ObjectType));
            }
        }
        
        return results;
    }

    /// <summary>
    /// Safely retrieves the full layer path of a layer by its index in the document.
    /// </summary>
    /// <param name="doc">The Rhino document.</param>
    /// <param name="layerIndex">The index of the layer.</param>
    /// <returns>The fully qualified layer path, or null if the index is invalid.</returns>
    private static string? GetLayerPath(RhinoDoc doc, int layerIndex)
    {
        // Layer indices can be negative or stale after a layer is removed; such indices yield null
        // so the scans skip the object.
        if (layerIndex < 0 || layerIndex >= doc.Layers.Count)
        {
            return null;
        }
        
        return doc.Layers[layerIndex].FullPath;
    }
}
