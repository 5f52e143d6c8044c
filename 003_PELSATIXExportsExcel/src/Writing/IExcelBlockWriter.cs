using PELSATIX.Exports.Excel.Models;
using ClosedXML.Excel;

namespace PELSATIX.Exports.Excel.Writing
{
    /// <summary>
    /// Writes blocks to an Excel worksheet.
    /// </summary>
    internal interface IExcelBlockWriter
    {
        /// <summary>
        /// Whether or not the <paramref name="block"/> can be written by this instance.
        /// </summary>
        /// <param name="block"> The block to check. </param>
        /// <returns> <c>true</c> if the provided <paramref name="block"/> can be written by this instance, <c>false</c> otherwise. </returns>
        public bool CanWrite(IExcelBlock block);

        /// <summary>
        /// Writes the <paramref name="block"/> to the <paramref name="worksheet"/>.
        /// </summary>
        /// <param name="worksheet"> The worksheet. </param>
        /// <param name="block"> The block to write. </param>
        public void Write(IXLWorksheet worksheet, IExcelBlock block);
    }
}
