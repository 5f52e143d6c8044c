/*
 * Metrics of one element, tied to it by that element's id.
 */
namespace PELSATIX.Urban.Core.Models.Metrics;

public interface IMetrics
{
    Guid SourceElementId { get; }
}
