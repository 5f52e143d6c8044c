/*
 * Captures a transit's id, type, width and centreline length, and approximates its area as length
 * times width; for example, 100 long and 6 wide gives 600.
 */
using PELSATIX.Urban.Core.Enums;
using PELSATIX.Urban.Core.Models.UrbanElements;
using System;
using System.Text.Json.Serialization;

namespace PELSATIX.Urban.Core.Models.Metrics;

public class TransitMetrics : IMetrics
{

    public Guid SourceElementId { get; }
    public TransitType Type { get; }
    public double Width { get; }
    public double RunningLength { get; }
    public double Area { get; }


    public TransitMetrics(Transit transit)
    {
        SourceElementId = transit.Id;
        Type = transit.TransitType;
        Width = transit.Width;
        RunningLength = transit.Centerline.Geometry.GetLength();
        Area = RunningLength * transit.Width;
    }
}
