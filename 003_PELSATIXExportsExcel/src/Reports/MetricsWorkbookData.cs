/*
 * Holds one project-level scope, its zone scopes and the export time for a single workbook.
 */
using System;
using System.Collections.Generic;

namespace PELSATIX.Exports.Excel.Reports;

public sealed record MetricsWorkbookData(
    string ProjectName,
    DateTime ExportedAt,
    MetricsScopeData Project,
    IReadOnlyList<MetricsScopeData> Zones);
