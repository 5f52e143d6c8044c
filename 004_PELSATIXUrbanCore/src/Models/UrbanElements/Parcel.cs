/*
 * Represents a land parcel as a closed outline plus a use that can be changed later, exposed to
 * the urban graph as a node; its Id and its single geometry Id are both the outline's Id.
 */
using PELSATIX.Urban.Core.Models.GeometryElements;
using PELSATIX.Urban.Core.Models.UrbanGraph;
using PELSATIX.Urban.Core.Serialization;

namespace PELSATIX.Urban.Core.Models.UrbanElements
{
    [UrbanTypeId("Parcel")]
    public class Parcel : IUrbanElement, IGraphableAsNode
    {
        public PolyCurve2D Outline { get; }
        public Point3d NodePoint { get; }
        public Use Use { get; private set; }
        public Guid Id => Outline.Id;

        public Parcel(PolyCurve2D outline, Use use)
        {
            Outline = outline;
            Use = use;
            // NodePoint is computed once here from the outline's area centroid, so later SetUse
            // calls never move the graph node.
            NodePoint = GetRepresentativeCenter();
        }

        public void SetUse(Use use)
        {
            this.Use = use;
        }

        public Point3d GetRepresentativeCenter()
        {
            var massProperties = AreaMassProperties.Compute(Outline.Geometry);
            return massProperties!.Centroid;
        }
        public List<Guid> GetGeometryIds()
        {
            return [Outline.Id];
        }

    }
}
