namespace PELSATIX.Exports.Excel.Models
{
    /// <summary>
    /// Vertical alignment within a cell.
    /// </summary>
    public enum ExcelVerticalAlignment
    {
        /// <summary>
        /// Top vertical alignment.
        /// </summary>
        Top,

        /// <summary>
        /// Center vertical alignment.
        /// </summary>
        Center,

        /// <summary>
        /// Bottom vertical alignment.
        /// </summary>
        Bottom,

        /// <summary>
        /// Justify vertical alignment.
        /// </summary>
        Justify,

        /// <summary>
        /// Distributed vertical alignment.
        /// </summary>
        Distributed
    }
}
