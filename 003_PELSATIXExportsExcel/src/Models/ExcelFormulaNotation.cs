namespace PELSATIX.Exports.Excel.Models
{
    /// <summary>
    /// How cell references in formulas are notated.
    /// </summary>
    public enum ExcelFormulaNotation
    {
        /// <summary>
        /// A1 notation.
        /// </summary>
        A1,

        /// <summary>
        /// R1C1 notation.
        /// </summary>
        R1C1
    }
}
