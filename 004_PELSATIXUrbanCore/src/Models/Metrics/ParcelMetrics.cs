using PELSATIX.Urban.Core.Models.UrbanElements;

namespace PELSATIX.Urban.Core.Models.Metrics;

/// <summary>
/// Represents metrics related to a parcel, including physical dimensions
/// and built area statistics.
/// </summary>
public class ParcelMetrics : IMetrics
{
    /// <summary>
    /// Gets the unique identifier of the source element that owns these
    /// metrics.
    /// </summary>
    public Guid SourceElementId { get; }

    /// <summary>
    /// Gets the usage specification associated with the parcel.
    /// </summary>
    public Use Use { get; }

    /// <summary>
    /// Gets the total land area of the parcel in square units.
    /// </summary>
    public double LandArea { get; }

    /// <summary>
    /// Gets the perimeter of the parcel in linear units.
    /// </summary>
    public double Perimeter { get; }

    /// <summary>
    /// Gets the total built-up area across all floor plates associated with the
    /// parcel, in square units.
    /// </summary>
    public double BuiltUpArea { get; }

    /// <summary>
    /// Gets the built footprint area of the parcel in square units.
    /// </summary>
    public double BuiltFootprint { get; }

    /// <summary>
    /// Gets the Floor Area Ratio (FAR), representing the ratio of
    /// <see cref="BuiltUpArea"/> to <see cref="LandArea"/>.
    /// </summary>
    public double FAR { get; }

    /// <summary>
    /// Gets the share of land covered by building footprints, as a percentage (0–100), unlike FAR,
    /// which is a plain ratio.
    /// </summary>
    public double CoverageRatio { get; }

    public ParcelMetrics(
        Parcel parcel,
        List<BuildingMetrics> buildingsOnParcel)
    {
        this.SourceElementId = parcel.Id;
        this.Use = parcel.Use;
        this.LandArea = parcel.Outline.Area();
        this.Perimeter = parcel.Outline.Perimeter();
        this.BuiltUpArea = buildingsOnParcel.Sum(x => x.BuiltUpArea);
        this.BuiltFootprint = buildingsOnParcel.Sum(x => x.FootprintArea);
        // Zero land area is not guarded here. It gives Infinity, or NaN when nothing is built.
        this.FAR = BuiltUpArea / LandArea;
        // For example, a 300 footprint on 1000 land gives 30, not 0.3.
        this.CoverageRatio = BuiltFootprint / LandArea * 100;
    }
}
