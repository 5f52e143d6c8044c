/*
 * Computes metrics for each building, parcel, transit and zone of an urban model and stores them
 * together on the model's ProjectMetrics. Building metrics come first because parcel and zone
 * metrics reuse those same objects. Each parcel gets the buildings whose centres lie inside its
 * outline. Each zone then looks up its contained buildings and parcels in dictionaries keyed by
 * element.
 */
using PELSATIX.Urban.Core.Models.UrbanElements;

namespace PELSATIX.Urban.Core.Models.Metrics;

public static class ProjectMetricsCalculator
{
    public static void CalculateAndStore(UrbanModel urbanModel, double containmentTolerance)
    {
        var buildingMetrics = urbanModel.Buildings.Select(b =>
            new BuildingMetrics(b)
        ).ToList();

        // Zip depends on buildingMetrics keeping the order of Buildings, and ToDictionary throws
        // if one building object appears twice.
        var buildingMetricsDict = urbanModel.Buildings
            .Zip(buildingMetrics, (b, m) => (b, m))
            .ToDictionary(x => x.b, x => x.m);

        var parcelMetrics = urbanModel.Parcels.Select(p => 
            new ParcelMetrics(p, FindBuildingsOnParcel(p, urbanModel, buildingMetrics, containmentTolerance))
        ).ToList();

        var parcelMetricsDict = urbanModel.Parcels
            .Zip(parcelMetrics, (p, m) => (p, m))
            .ToDictionary(x => x.p, x => x.m);

        var transitMetrics = urbanModel.Transits.Select(t => 
            new TransitMetrics(t)
        ).ToList();

        var zoneMetrics = ComputeZoneMetrics(urbanModel, buildingMetricsDict, parcelMetricsDict);

        urbanModel.ProjectMetrics = new ProjectMetrics(buildingMetrics, parcelMetrics, transitMetrics, zoneMetrics);
    }

    private static List<ZoneMetrics> ComputeZoneMetrics(UrbanModel urbanModel, Dictionary<Building, BuildingMetrics> buildingMetricsDict, Dictionary<Parcel, ParcelMetrics> parcelMetricsDict) =>
        urbanModel.Zones.Select(zone =>
        {
            var containedElements = zone.GetContainedElements(urbanModel);

            // The indexer throws if a contained building or parcel is not in the model's own
            // lists.
            var buildings = containedElements.OfType<Building>()
                .Select(b => buildingMetricsDict[b])
                .ToList();

            var parcels = containedElements.OfType<Parcel>()
                .Select(p => parcelMetricsDict[p])
                .ToList();

            var transits = containedElements.OfType<Transit>().ToList();

            return new ZoneMetrics(zone.Id, zone.Name, zone.Boundary.Area(), buildings, parcels, transits);
        }).ToList();

    private static List<BuildingMetrics> FindBuildingsOnParcel(Parcel parcel, UrbanModel urbanModel, List<BuildingMetrics> buildingMetrics, double tolerance)
    {
        var parcelCurve = parcel.Outline.Geometry;
        parcelCurve.TryGetPlane(out var parcelPlane);

        var buildingsOnParcel = new List<BuildingMetrics>();

        for (int i = 0; i < urbanModel.Buildings.Count; i++)
        {
            var buildingCenter = urbanModel.Buildings[i].GetRepresentativeCenter();

            // Only the centre's X and Y are kept, and Z moves to the parcel plane's origin height,
            // so centre (5,5,12) over a plane at Z=0 is tested as (5,5,0).
            var buildingCenterOnPlane = new Point3d(buildingCenter.X, buildingCenter.Y, parcelPlane.OriginZ);
            
            // Only Inside counts, so a centre lying on the outline within tolerance (Coincident)
            // is left out.
            if (parcelCurve.Contains(buildingCenterOnPlane, parcelPlane, tolerance)
                is PointContainment.Inside)
            {
                // Index i is valid because buildingMetrics was built from Buildings in the same
                // order.
                buildingsOnParcel.Add(buildingMetrics[i]);
            }
        }

        return buildingsOnParcel;
    }
}
