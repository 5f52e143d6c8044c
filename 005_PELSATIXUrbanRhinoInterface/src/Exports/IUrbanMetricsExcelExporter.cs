using System;

namespace PELSATIX.Urban.RhinoInterface.Exports
{
    /// <summary>Exports urban model metric tables to an Excel workbook.</summary>
    public interface IUrbanMetricsExcelExporter
    {
        /// <summary>Writes metric tables and element summary sheets.</summary>
        void Export(PELSATIX.Urban.Core.UrbanModel urbanModel, string filePath, string projectName, DateTime exportedAt);
    }
}
