/*
 * Something that can become a graph node at one point.
 */
namespace PELSATIX.Urban.Core.Models.UrbanGraph;

public interface IGraphableAsNode
{
    Point3d NodePoint { get; }
}
