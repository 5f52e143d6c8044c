/*
 * Something that can become a graph edge through its curve.
 */
namespace PELSATIX.Urban.Core.Models.UrbanGraph;

public interface IGraphableAsEdge
{
    Curve GraphableGeometry { get; }
}
