namespace PELSATIX.Exports.Excel.Models
{
    /// <summary>
    /// Horizontal alignment within a cell.
    /// </summary>
    public enum ExcelHorizontalAlignment
    {
        /// <summary>
        /// General horizontal alignment (text left, numbers right).
        /// </summary>
        General,

        /// <summary>
        /// Left horizontal alignment.
        /// </summary>
        Left,

        /// <summary>
        /// Center horizontal alignment.
        /// </summary>
        Center,

        /// <summary>
        /// Right horizontal alignment.
        /// </summary>
        Right,

        /// <summary>
        /// Fill horizontal alignment.
        /// </summary>
        Fill,

        /// <summary>
        /// Justify horizontal alignment.
        /// </summary>
        Justify,

        /// <summary>
        /// Center across selection horizontal alignment.
        /// </summary>
        CenterContinuous,

        /// <summary>
        /// Distributed horizontal alignment.
        /// </summary>
        Distributed
    }
}
