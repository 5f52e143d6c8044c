using PELSATIX.Urban.Core.Models.GeometryElements;

namespace PELSATIX.Urban.Core.Models.ShapeSubdividers
{
    /// <summary>
    /// Result of shape subdivision: resulting fragments and any divider lines generated.
    /// </summary>
    public class DivisionResult
    {
        public List<Profile2D> Fragments { get; }
        public List<Curve2D> Dividers { get; }

        /// <summary>
        /// The lists are stored as given, not copied.
        /// </summary>
        public DivisionResult(List<Profile2D> fragments, List<Curve2D> dividers)
        {
            Fragments = fragments;
            Dividers = dividers;
        }
    }
}
