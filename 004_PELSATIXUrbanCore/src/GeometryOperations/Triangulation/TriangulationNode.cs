/*
 * Forms the search structure for the trapezoid decomposition. Each node starts as a leaf holding a
 * trapezoid and is turned in place into a vertex or edge test node when that trapezoid is split,
 * so parents keep their references and the root object stays the root. A vertex insert finds the
 * leaf containing the point and splits it into a lower and an upper trapezoid. An edge insert
 * finds the leaf around the edge's midpoint and walks neighbouring trapezoids down and up to the
 * edge's ends. It splits each of them into left and right parts, then hands the new pairs to
 * TriangulationTrapezoid for neighbour fix-up and merging.
 */
namespace PELSATIX.Urban.Core.GeometryOperations.Triangulation;

/// <summary>
/// A node of the Trapezoidal Decomposition search tree (DAG).
/// </summary>
internal class TriangulationNode
{
    private enum NodeType { Trapezoid, Vertex, Edge }

    /// <summary>
    /// A node can have several parents once it replaces another; an empty list marks the root.
    /// </summary>
    private readonly List<TriangulationNode> _parents = new();
    private NodeType _nodeType;
    /// <summary>
    /// Holds a trapezoid, vertex or edge according to _nodeType; the typed getters below cast it
    /// and throw on a mismatch.
    /// </summary>
    private object _associatedObj;
    private TriangulationNode? _leftChild;
    private TriangulationNode? _rightChild;

    internal TriangulationNode(TriangulationTrapezoid trapezoid, TriangulationNode? parent = null)
    {
        _nodeType = NodeType.Trapezoid;
        _associatedObj = trapezoid;
        // Back-link from the trapezoid to its leaf, used by FindNodesToSplitInDirection to reach
        // the node of a neighbouring trapezoid.
        trapezoid.AssociatedNode = this;
        if (parent != null) _parents.Add(parent);
    }

    private TriangulationTrapezoid Trapezoid
        => _nodeType == NodeType.Trapezoid
            ? (TriangulationTrapezoid)_associatedObj
            : throw new InvalidOperationException("Node is not a trapezoid.");

    private TriangulationVertex Vertex
        => _nodeType == NodeType.Vertex
            ? (TriangulationVertex)_associatedObj
            : throw new InvalidOperationException("Node is not a vertex.");

    private TriangulationEdge Edge
        => _nodeType == NodeType.Edge
            ? (TriangulationEdge)_associatedObj
            : throw new InvalidOperationException("Node is not an edge.");

    private TriangulationNode LeftChild => _leftChild ?? throw new InvalidOperationException("Node has no left child.");
    private TriangulationNode RightChild => _rightChild ?? throw new InvalidOperationException("Node has no right child.");

    internal void ReplaceByAnotherNodeInTree(TriangulationNode newNode)
    {
        if (_nodeType != NodeType.Trapezoid)
            throw new InvalidOperationException("Only a trapezoid node can be replaced.");
        if (newNode._nodeType != NodeType.Trapezoid)
            throw new InvalidOperationException("Can only replace with a trapezoid node.");
        // Replacing a node with itself would append its parent list to itself, doubling it, so it
        // returns early.
        if (newNode == this) return;

        // Update each parent to point to newNode instead of this
        foreach (var parent in _parents)
        {
            if (ReferenceEquals(parent._leftChild, this))
                parent._leftChild = newNode;
            else if (ReferenceEquals(parent._rightChild, this))
                parent._rightChild = newNode;
        }

        // Transfer all parents to newNode
        newNode._parents.AddRange(_parents);
    }

    internal void InsertVertex(TriangulationVertex vertex)
    {
        EnsureIsRoot();
        // Descends by vertex-order and edge-side tests to the single leaf whose region holds the
        // vertex.
        var nodeContainingVertex = SearchAreaContainingVertex(vertex);
        // That leaf becomes a vertex node with the lower trapezoid as left child and the upper as
        // right child.
        nodeContainingVertex.SplitByVertex(vertex);
    }

    internal void InsertEdge(TriangulationEdge edge, bool topJustInserted, bool bottomJustInserted)
    {
        EnsureIsRoot();
        // The midpoint lies on the edge away from its ends, so the leaf found is one the edge
        // crosses; the walks below collect the rest.
        var nodeContainingMidpoint = SearchAreaContainingVertex(edge.MidPoint);
        var nodesToSplitBelow = nodeContainingMidpoint.FindNodesToSplitInDirection(edge, false);
        var nodesToSplitAbove = nodeContainingMidpoint.FindNodesToSplitInDirection(edge, true);

        var createdTrapCouples = new List<(TriangulationTrapezoid Left, TriangulationTrapezoid Right)>();
        // Upward nodes are collected nearest-first, so they are split in reverse; with the
        // midpoint node and the downward list after them, createdTrapCouples is filled from the
        // edge's top end to its bottom end.
        for (var i = nodesToSplitAbove.Count - 1; i >= 0; i -= 1)
            nodesToSplitAbove[i].SplitByEdge(edge, createdTrapCouples);
        nodeContainingMidpoint.SplitByEdge(edge, createdTrapCouples);
        foreach (var node in nodesToSplitBelow)
            node.SplitByEdge(edge, createdTrapCouples);

        // Neighbour fix-up and merging run only after every crossed trapezoid is split, using the
        // ordered couples and whether each endpoint was just inserted.
        TriangulationTrapezoid.ManageAdjacentTrapezoidsAfterEdgeSplit(
            edge, createdTrapCouples, topJustInserted, bottomJustInserted);
        TriangulationTrapezoid.MergeRedundantTrapezoids(createdTrapCouples);
    }

    internal List<TriangulationTrapezoid> GetAllTraps()
    {
        var result = new List<TriangulationTrapezoid>();
        CollectTraps(result, new HashSet<TriangulationNode>());
        return result;
    }

    private void CollectTraps(List<TriangulationTrapezoid> acc, HashSet<TriangulationNode> visited)
    {
        // A merged trapezoid's node has several parents, so each node is walked only once.
        if (!visited.Add(this)) return;
        // Leaves end the walk; an internal node has both children, because both are set together
        // when it is split.
        if (_nodeType == NodeType.Trapezoid) { acc.Add(Trapezoid); return; }
        LeftChild.CollectTraps(acc, visited);
        RightChild.CollectTraps(acc, visited);
    }

    private TriangulationNode SearchAreaContainingVertex(TriangulationVertex vertex)
    {
        if (_nodeType == NodeType.Trapezoid)
            return this;

        var nextNode = LeftChild;
        // Vertex nodes send points that compare greater than their vertex to the right (upper)
        // child, and edge nodes send points strictly right of the edge to the right child;
        // everything else, ties included, goes left.
        if (_nodeType == NodeType.Vertex && vertex > Vertex
            || _nodeType == NodeType.Edge && Edge.IsVertexAtTheRight(vertex))
            nextNode = RightChild;

        return nextNode.SearchAreaContainingVertex(vertex);
    }

    private void SplitByVertex(TriangulationVertex vertex)
    {
        var (bottomTrap, topTrap) = Trapezoid.SplitByVertex(vertex);

        // The node object is reused in place, so every parent link to it stays valid.
        _nodeType = NodeType.Vertex;
        _associatedObj = vertex;
        _leftChild = new TriangulationNode(bottomTrap, this);
        _rightChild = new TriangulationNode(topTrap, this);
    }

    private void SplitByEdge(
        TriangulationEdge edge,
        List<(TriangulationTrapezoid Left, TriangulationTrapezoid Right)> createdTrapCouples)
    {
        var (leftTrap, rightTrap) = Trapezoid.SplitByEdge(edge);
        // Couples are appended in split order, which InsertEdge arranges to run from top to bottom
        // along the edge.
        createdTrapCouples.Add((leftTrap, rightTrap));

        _nodeType = NodeType.Edge;
        _associatedObj = edge;
        _leftChild = new TriangulationNode(leftTrap, this);
        _rightChild = new TriangulationNode(rightTrap, this);
    }

    private List<TriangulationNode> FindNodesToSplitInDirection(TriangulationEdge edge, bool upDirection)
    {
        var result = new List<TriangulationNode>();
        var currentTrap = Trapezoid;

        // Starts at this leaf's trapezoid, which is not added, and steps across neighbours until
        // one ends at the edge's endpoint in that direction.
        while (!IsEndOfEdge(currentTrap, edge, upDirection))
        {
            var neighboursInDirection = currentTrap.GetAdjacentTraps(upDirection);
            switch (neighboursInDirection.Count)
            {
                case 1:
                    currentTrap = neighboursInDirection[0];
                    break;
                // With two neighbours, the point GetExtremePoint gives for the first one is tested
                // against the edge: the first neighbour is taken when that point lies right of the
                // edge, the second otherwise.
                case 2:
                {
                    var representativeVertex = neighboursInDirection[0].GetExtremePoint(!upDirection, true);
                    currentTrap = edge.IsVertexAtTheRight(representativeVertex)
                        ? neighboursInDirection[0]
                        : neighboursInDirection[1];
                    break;
                }
                // No neighbour, or more than two, is treated as inconsistent adjacency and stops
                // the walk with an exception.
                default:
                    throw new InvalidOperationException("Inconsistent trapezoid neighborhood.");
            }

            result.Add(currentTrap.AssociatedNode);
        }

        return result;
    }

    private static bool IsEndOfEdge(TriangulationTrapezoid trap, TriangulationEdge edge, bool upDirection)
    {
        var trapVertex = upDirection ? trap.TopVertex : trap.BottomVertex;
        var edgeVertex = upDirection ? edge.TopVertex : edge.BottomVertex;
        // A trapezoid without a vertex on that side never ends the walk.
        return trapVertex.HasValue && trapVertex.Value == edgeVertex;
    }

    private void EnsureIsRoot()
    {
        // Only the root has no parents; searches and inserts must start there to reach every leaf.
        if (_parents.Count != 0)
            throw new InvalidOperationException("This method must be called on the root node.");
    }
}
