using PELSATIX.Urban.Core.Models.UrbanElements;
using PELSATIX.Urban.Core.Models.UrbanGraph;
using Rhino.Geometry.Intersect;

namespace PELSATIX.Urban.Core.Models.UrbanGraph;

/// <summary>
/// Builds the graph in three ordered steps: transit lines give the junction and end nodes, lots
/// attach to those nodes, and buildings attach to the lots.
/// </summary>
internal class UrbanGraphBuilder
{
    private double approachTolerance;
    private double tolerance;

    private List<Parcel> _parcels;
    private List<Building> _buildings;
    private List<Transit> _transit;
    
    /// <summary>
    /// Provides a fluent builder for constructing urban graphs from parcels, buildings, and transit elements.
    /// </summary>
    /// <remarks>Use this class to assemble an urban graph by specifying tolerances and supplying the
    /// relevant urban elements via the With methods. The resulting graph can be retrieved using the Run
    /// method.</remarks>
    /// <param name="_approachTolerance">The distance threshold used to detect when a rhino curve is approaching another outside the plane.</param>
    /// <param name="_tolerance">The distance threshold used to detect when a rhino curve touches another ON the plane.</param>
    public UrbanGraphBuilder(double _approachTolerance = 1e-5, double _tolerance = 1e-5)
    {
        this.approachTolerance = _approachTolerance;
        this.tolerance = _tolerance;

        _parcels = [];
        _buildings = [];
        _transit = [];
    }

    /// <summary>
    /// Adds parcel data to the builder for use in subsequent operations.
    /// </summary>
    /// <remarks>Call this method before processing to ensure all relevant parcels are included in the operation.</remarks>
    /// <param name="parcels">A list of <see cref="Parcel"/> objects representing the parcels to be assigned. Cannot be <see langword="null"/>.</param>
    /// <returns>The current <see cref="UrbanGraphBuilder"/> instance, enabling method chaining.</returns>
    internal UrbanGraphBuilder WithParcels(List<Parcel> parcels)
    {
        _parcels = parcels;
        return this;
    }
    
    /// <summary>
    /// Assigns a collection of buildings to the builder for subsequent processing.
    /// </summary>
    /// <param name="buildings">The list of <see cref="Building"/> objects to associate with the builder. Cannot be <see langword="null"/>.</param>
    /// <returns>The current <see cref="UrbanGraphBuilder"/> instance with the specified buildings set.</returns>
    internal UrbanGraphBuilder WithBuildings(List<Building> buildings)
    {
        _buildings = buildings;
        return this;
    }
    
    /// <summary>
    /// Configures the builder to include transit data in the urban graph generation process.
    /// </summary>
    /// <param name="transit">A list of transit elements to be modeled as a part of the urban graph. Cannot be null or empty.</param>
    /// <returns>The current <see cref="UrbanGraphBuilder"/> instance with transit data set.</returns>
    internal UrbanGraphBuilder WithTransit(List<Transit> transit)
    {
        _transit = transit;
        return this;
    }

    /// <summary>
    /// Executes the urban graph construction process and returns the resulting graph representation.
    /// </summary>
    /// <returns>A <see cref="Graph"/> instance containing the nodes and edges that model the constructed urban network.</returns>
    internal Graph Run()
    {
        // With no transit there are no street nodes for lots to reach, so an empty graph is
        // returned even when lots and buildings were supplied.
        if (this._transit.Count == 0)
        {
            return new Graph([], []);
        }

        var graph = RunTransitStep(this._transit, this.tolerance, this.approachTolerance);
        
        if (this._parcels.Count == 0)
        {
            return graph;
        }

        // Lots are only added once transit nodes exist, and buildings are only linked to lot
        // nodes, so this order must be kept.
        graph = RunProximalParcelsStep(graph, this._parcels, this.tolerance);
        
        if (this._buildings.Count == 0)
        {
            return graph;
        }

        graph = RunContainedBuildingsStep(graph, this._buildings, this.tolerance);
        
        return graph;
    }



    // ---------------------------------------------
    // STEPS
    // ---------------------------------------------

    /// <summary>
    /// Adds graph nodes and edges for each specified parcel that is within tolerance distance of a transit edge.
    /// </summary>
    /// <remarks>A graph edge is only added if the parcel is within the sum of tolerance and half the width of a
    /// transit element'sGeometry. This method preserves the original transit edges and adds new edges connecting each matching
    /// transit node to the parcel node.</remarks>
    /// <param name="graph">The graph to which new parcel nodes and edges will be added. Must not be null.</param>
    /// <param name="parcels">The list of parcels to be associated with transit nodes in the graph. Each parcel represents a new node to be inserted.
    /// Cannot be null.</param>
    /// <param name="tolerance">The maximum allowable distance for matching a parcel to a transit node, in addition to half the width of the transit
    /// edge. Must be greater than zero.</param>
    /// <returns>The same <see cref="Graph"/> instance, containing all original transit edges, plus additional nodes and edges
    /// connecting each specified parcel to relevant transit nodes.</returns>
    internal static Graph RunProximalParcelsStep(Graph graph, List<Parcel> parcels, double tolerance = 1e-5)
    {
        var transitEdges = new List<(Edge edge, Transit source)>();
        foreach (var edge in graph.Edges)
        {
            if (edge.SourceElement is Transit transitEdge)
            {
                transitEdges.Add((edge, transitEdge));
            }
        }
        
        foreach (var parcel in parcels)
        {
            // Every lot becomes a node even if no street is near it, so unlinked lot nodes stay in
            // the graph.
            var parcelNode = new GraphNode(parcel, []);
            graph.Nodes.Add(parcelNode);
            
            foreach (var (transitTopologicalEdge, transitSource) in transitEdges)
            {
                // A lot counts as near when its outline lies within half the street width plus the
                // tolerance of the edge midpoint; for example a street of width 8 with tolerance
                // 1e-5 gives a reach of 4.00001.
                var reach = transitSource.Width / 2 + tolerance;
                
                // Only the midpoint of each segment is tested, so a lot beside the end of a long
                // segment can fall outside the reach.
                var edgeCenter = transitTopologicalEdge.Curve.Value.PointAtMid;
                
                // A lot near several segments gets two edges per segment, so a node shared by
                // neighbouring segments can be linked to the same lot more than once.
                if (parcel.Outline.Geometry.ClosestPoint(edgeCenter, out var _, reach))
                {
                    // attach outline to end nodes
                    var edge1 = new  Edge(transitTopologicalEdge.Start, parcelNode);
                    var edge2 = new  Edge(transitTopologicalEdge.End, parcelNode);
                    
                    parcelNode.Edges.Add(edge1);
                    parcelNode.Edges.Add(edge2);
                    graph.Edges.Add(edge1);
                    graph.Edges.Add(edge2);
                    
                }
            }
        }
        return graph;
    }

    /// <summary>
    /// Links each building to the first lot node whose outline holds the building's node point. A
    /// building in no lot is still added as a node, with no edge.
    /// </summary>
    internal static Graph RunContainedBuildingsStep(Graph graph, List<Building> buildings, double tolerance = 1e-5)
    {
        // Takes lot nodes from the graph rather than from the input list, so only lots added by
        // the lot step can receive buildings.
        var parcels = graph.Nodes.Where(x => x.SourceObject is Parcel).ToDictionary(x => x,x => x.SourceObject as Parcel);
        foreach (var building in buildings)
        {
            var buildingNode = new GraphNode(building, []);
            graph.Nodes.Add(buildingNode);
            
            foreach ((var parcelNode, var parcel)  in parcels)
            {
                // Containment is checked in the world XY plane, and only a point that is strictly
                // Inside counts; a point on the boundary links to no lot.
                if (parcel.Outline.Geometry.Contains(building.NodePoint, Plane.WorldXY, tolerance) == PointContainment.Inside)
                {
                    var edge = new Edge(parcelNode, buildingNode);
                    graph.Edges.Add(edge);
                    // A building is linked to one lot at most, the first one in dictionary order
                    // that contains its point.
                    break;
                }
            }
        }
        return graph;
    }
    
    /// <summary>
    /// Constructs a graph representation from a collection of transit elements.
    /// </summary>
    /// <remarks>The tolerance parameter allows control over how closely nodes and intersections are matched
    /// when building the graph. This can be useful for handling imprecise input data, but lower values increase
    /// precision at the cost of performance. The generated graph includes both nodes and the connecting edges as
    /// defined by the transit source objects.</remarks>
    /// <param name="sourceObjects">A list of transit elements to be used as the basis for constructing the graph. Each element may represent a
    /// location or connection within the transit network.</param>
    /// <param name="tolerance">The maximum distance within which elements are considered coincident when building the graph. Used to control
    /// precision in matching and connecting nodes.</param>
    /// <param name="approachTolerance">Additional tolerance appplied in searching for ievent intersections between curves.</param>
    /// <returns>A Graph object containing nodes and edges that represent the structure of the transit network derived from the
    /// provided elements.</returns>
    internal static Graph RunTransitStep(List<Transit> sourceObjects,
        double tolerance = 1e-5,
        double approachTolerance = 1e-5)
    {
        // add intersection nodes
        var nodesData = new List<NodeData>();
        // Each unordered pair of lines is tested once, since j starts at i + 1.
        for (var i = 0; i < sourceObjects.Count; i++)
        {
            var sourceObject1 = sourceObjects[i];
            for (var j = i + 1; j < sourceObjects.Count; j++)
            {
                var sourceObject2 = sourceObjects[j];
                var intersections = Intersection.CurveCurve(
                    sourceObject1.GraphableGeometry, 
                    sourceObject2.GraphableGeometry, 
                    approachTolerance, 
                    tolerance
                );
                foreach (var ssi in intersections)
                {
                    // Every crossing point records both lines, so that both lines later split at
                    // it.
                    var nodeData = new NodeData(ssi.PointA, [sourceObject1, sourceObject2]);
                    nodesData.Add(nodeData);
                    
                    // An overlap returns a segment rather than a point, so both of its ends are
                    // added as nodes.
                    if (ssi.IsOverlap)
                    {
                        var mergeNode = new NodeData(ssi.PointA2, [sourceObject1, sourceObject2]);
                        nodesData.Add(mergeNode);
                    }
                    
                }
            }
        }

        // add end nodes (of lines)
        foreach (var sourceObject in sourceObjects)
        {
            nodesData.Add(new NodeData(
                sourceObject.GraphableGeometry.PointAtStart, 
                [sourceObject]
            ));
            nodesData.Add(new NodeData(
                sourceObject.GraphableGeometry.PointAtEnd, 
                [sourceObject]
            ));
        }
        
        // Merging must come before node creation, or points that coincide would become separate
        // nodes and the lines meeting there would not share a node.
        nodesData = MergeNodeData(nodesData, tolerance);
        
        var nodesAndData = BuildNodes(nodesData);
        // Distinct removes repeated edges by equality, which depends on how Edge defines equality.
        var edges = BuildEdges(sourceObjects.Cast<IGraphableAsEdge>().ToList(), nodesAndData).Distinct().ToList();
        
        return new Graph(
            nodes: nodesAndData.Select(x => x.node).Distinct().ToList(),
            edges: edges
        );
    }

    private static List<(GraphNode node, NodeData data)> BuildNodes(List<NodeData> nodeData)
    {
        return nodeData.Select(x => (node: new GraphNode(x.Point, []), data: x)).ToList();
    }
    
    // make edges between nodes sharing a source
    private static List<Edge> BuildEdges(
        List<IGraphableAsEdge> sources,
        List<(GraphNode node, NodeData data)> nodesAndData)
    {
        // Each line's nodes are sorted by curve parameter, so that edges join neighbouring nodes
        // along the line and do not skip over them.
        var ordered = sources
            .Select(src => (source: src, nodes: FindNodesWithSource(nodesAndData, src)))
            .Select(x => OrderAlongSource(x.nodes, x.source))
            .ToList();
        
        var edges = new List<Edge>();
        
        foreach (var (source, nodes) in ordered)
        {
            for (var i = 0; i < nodes.Count - 1; i++)
            {
                var node  = nodes[i];
                var next = nodes[i + 1];
                var edge = new Edge(node, next, source);
                edges.Add(edge);
            }
        }

        return edges;
    }
    
    private static (IGraphableAsEdge source, List<GraphNode> nodes) OrderAlongSource(List<GraphNode> nodes, IGraphableAsEdge source)
    {
        var curve = source.GraphableGeometry;
        var ordered = nodes.OrderBy(x =>
        {
            // A node is placed by its closest-point parameter; a line that passes through the same
            // point twice gets only one position for it.
            curve.ClosestPoint(x.Point, out var t);
            return t;
        }).ToList();
        return (source, ordered);
    }
    
    private static List<GraphNode> FindNodesWithSource(
        List<(GraphNode node, NodeData data)> nodesAndData,
        IGraphableAsEdge source)
    {
        return nodesAndData
            .Where(nd => nd.data.Items.Contains(source))
            .Select(x => x.node)
            .ToList();
    }
    
    private static List<NodeData> MergeNodeData(List<NodeData> nodeData, double tolerance)
    {
        // The list is changed in place while it is scanned, so the caller's list is returned
        // changed.
        for (var i = 0; i < nodeData.Count - 1; i++)
        {
            var n1 = nodeData[i];
            for (var j = i + 1; j < nodeData.Count; j++)
            {
                var n2 = nodeData[j];
                // Points are compared within the tolerance as a chain from the first point, so
                // points can merge even if they are farther than the tolerance from each other.
                if (n1.Point.EpsilonEquals(n2.Point, tolerance))
                {
                    // Removing the later point and stepping j back keeps the scan on the item that
                    // moved into slot j.
                    nodeData.Remove(n2);
                    j--;

                    // The merged node keeps the first point's position and takes the line sets of
                    // both, with no duplicates.
                    var mergedNode = new NodeData(
                        n1.Point,
                        n1.Items.Concat(n2.Items).Distinct().ToHashSet()
                    );
                    nodeData[i] = mergedNode;
                    n1 = mergedNode;
                }
            }
        }
        return nodeData;
    }
    
    // helpers
    private sealed record NodeData(Point3d Point, HashSet<IGraphableAsEdge> Items);
}
