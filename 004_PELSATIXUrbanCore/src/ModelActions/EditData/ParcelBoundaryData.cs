using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.Models.UrbanElements;

namespace PELSATIX.Urban.Core.ModelActions.EditData;
/// <summary>
/// Represents parcel boundary data for a 2D curve.
/// </summary>
public record ParcelBoundaryData(Curve2D Curve) : IModelEditData
{
    /// <summary>
    /// Creates an instance of ParcelBoundary from this ParcelBoundaryData.
    /// </summary>
    /// <returns>A new ParcelBoundary instance.</returns>
    public ParcelBoundary ToParcelBoundary()
    {
        // The boundary keeps this record's Curve reference, so both share one curve; each call
        // gives a new boundary with the same curve.
        return new ParcelBoundary(Curve);
    }

}
