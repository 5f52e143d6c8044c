/*
 * Immutable records hold one scope's totals and its per-use and per-transit breakdowns. The scope
 * record owns the three breakdown lists, so its child records are built before it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PELSATIX.Exports.Excel.Reports;

/// <summary>
/// Only ZoneBoundaryArea is nullable. A scope may lack a boundary area, but every other total must
/// be given.
/// </summary>
public sealed record MetricsScopeData(
    string DisplayName,
    double? ZoneBoundaryArea,
    double ParcelArea,
    double BuildingFootprint,
    double BuiltArea,
    double TransitLength,
    double TransitArea,
    int BuildingCount,
    int ParcelCount,
    int TransitCount,
    IReadOnlyList<ParcelUseData> ParcelUses,
    IReadOnlyList<BuiltPlateUseData> BuiltPlateUses,
    IReadOnlyList<TransitMetricData> TransitMetrics);

public sealed record ParcelUseData(
    string UseName,
    Color Color,
    int ParcelCount,
    double Area,
    double SumOfParcelPerimeters,
    double BuildingFootprint);

public sealed record BuiltPlateUseData(
    string UseName,
    Color Color,
    double BuiltArea);

public sealed record TransitMetricData(
    string Type,
    double Width,
    double RunningLength,
    double Area,
    Color Color);
