namespace PELSATIX.Urban.Core.ModelActions.EditData;

using Models;
using Rhino.Geometry;

/// <summary>
/// Represents data associated with a centroid point and its use.
/// </summary>
public record CentroidUseData(Point3d Centroid, Use Use) : IModelEditData ;
