namespace PELSATIX.Urban.Core.GeometryOperations.Triangulation;

/// <summary>
/// A trapezoid of the decomposition. It is bounded by a top and a bottom vertex and by a
/// left and a right edge, and it keeps its neighbors above and below and a cached inside
/// state. The right edge may be the null value.
/// </summary>
internal class TriangulationTrapezoid
{
    /// <summary>
    /// Any write to the right edge must go through the RightEdge setter so the static reverse index
    /// stays in step with it.
    /// </summary>
    private TriangulationEdge? _rightEdge;
    private bool _isInsideComputed;
    private bool _isInsideValue;

    // Reverse index: given an edge, find the trapezoids that have it as their right edge.
    private static readonly Dictionary<TriangulationEdge, HashSet<TriangulationTrapezoid>>
        TrapsByRightEdge = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="TriangulationTrapezoid"/> class.
    /// </summary>
    internal TriangulationTrapezoid() { }

    /// <summary>
    /// Registers the new trapezoid in the reverse index at once, so a duplicate is visible to
    /// inside tests as soon as it exists.
    /// </summary>
    private TriangulationTrapezoid(
        TriangulationVertex? topVertex,
        TriangulationVertex? bottomVertex,
        TriangulationEdge? leftEdge,
        TriangulationEdge? rightEdge)
    {
        TopVertex = topVertex;
        BottomVertex = bottomVertex;
        LeftEdge = leftEdge;
        _rightEdge = rightEdge;
        if (rightEdge is TriangulationEdge edge)
        {
            this.RegisterInEdgeRegistry(edge);
        }
    }

    internal TriangulationVertex? TopVertex { get; set; }

    internal TriangulationVertex? BottomVertex { get; set; }

    /// <summary>
    /// Gets or sets the right edge of the trapezoid. Null stands for the infinite extent
    /// on the right, the extreme case where the trapezoid has no vertex on that side.
    /// </summary>
    internal TriangulationEdge? RightEdge
    {
        get => this._rightEdge;
        set
        {
            // Unregister under the old edge before switching; otherwise the trapezoid would stay
            // listed under an edge it no longer borders.
            this.RemoveFromEdgeRegistry();
            this._rightEdge = value;
            if (value is TriangulationEdge edge)
            {
                this.RegisterInEdgeRegistry(edge);
            }
        }
    }

    internal TriangulationEdge? LeftEdge { get; set; }

    internal TriangulationNode? AssociatedNode { get; set; }

    internal List<TriangulationTrapezoid> TrapezoidsAbove { get; set; } = new();

    internal List<TriangulationTrapezoid> TrapezoidsBelow { get; set; } = new();

    /// <summary>
    /// Gets a value indicating whether the trapezoid is inside the polygon. Computed
    /// lazily the first time it is accessed and cached afterwards.
    /// </summary>
    internal bool IsInside
    {
        get
        {
            if (!this._isInsideComputed)
            {
                this._isInsideValue = this.ComputeIsInside();
                this._isInsideComputed = true;
            }

            return this._isInsideValue;
        }
    }

    /// <summary>
    /// Computes the state from the trapezoids whose right edge is the left edge of this
    /// trapezoid: this trapezoid is inside exactly when the first of them is outside.
    /// A trapezoid lacking either edge, or without such a neighbor, is outside.
    /// </summary>
    private bool ComputeIsInside()
    {
        // A missing edge means the trapezoid reaches the unbounded region, so it counts as
        // outside.
        if (this._rightEdge is null || this.LeftEdge is null)
        {
            return false;
        }

        if (!TrapsByRightEdge.TryGetValue(
            this.LeftEdge.Value,
            out var chords) || chords.Count == 0)
        {
            return false;
        }

        // Inside state alternates across each edge: the trapezoid to the left of our left edge has
        // the opposite state. This recursion walks leftward until it reaches a trapezoid with a
        // missing edge or no registered neighbor.
        return !chords.First().IsInside;
    }

    /// <summary>
    /// Gets the list of neighbor traps above or below the trapezoid.
    /// </summary>
    /// <param name="top">True for the neighbors above, false for the ones below.</param>
    /// <returns>The adjacent traps.</returns>
    internal List<TriangulationTrapezoid> GetAdjacentTraps(bool top)
    {
        return top ? this.TrapezoidsAbove : this.TrapezoidsBelow;
    }

    /// <summary>
    /// Replaces the list of neighbor traps on the given chord.
    /// </summary>
    internal void SetAdjacentTraps(List<TriangulationTrapezoid> newTraps, bool top)
    {
        if (top)
        {
            this.TrapezoidsAbove = newTraps;
        }
        else
        {
            this.TrapezoidsBelow = newTraps;
        }
    }

    /// <summary>
    /// Removes the trapezoid from the reverse index of its right edge.
    /// </summary>
    internal void RemoveFromEdgeRegistry()
    {
        if (this._rightEdge is TriangulationEdge edge
            && TrapsByRightEdge.TryGetValue(edge, out var traps))
        {
            traps.Remove(this);
        }
    }

    /// <summary>
    /// Cuts this trapezoid horizontally at the vertex. The copy becomes the lower part and takes
    /// over the old lower neighbors; this instance keeps the upper part. The tuple returns the
    /// lower part first.
    /// </summary>
    internal (TriangulationTrapezoid Bottom, TriangulationTrapezoid Top) SplitByVertex(
        TriangulationVertex vertex)
    {
        var bottomTrap = this.Duplicate();
        this.BottomVertex = vertex;
        bottomTrap.TopVertex = vertex;
        bottomTrap.TrapezoidsAbove = new List<TriangulationTrapezoid> { this };
        bottomTrap.TrapezoidsBelow = this.TrapezoidsBelow;
        // Lower neighbors still point up at this instance, so their links are redirected to the
        // new lower part.
        foreach (var adjacent in this.TrapezoidsBelow)
        {
            Replace(adjacent.TrapezoidsAbove, this, bottomTrap);
        }

        this.TrapezoidsBelow = new List<TriangulationTrapezoid> { bottomTrap };
        return (bottomTrap, this);
    }

    /// <summary>
    /// Cuts this trapezoid along the edge. The copy keeps the old left edge and gets the edge as
    /// its right side; this instance becomes the right half. Neighbor lists are shared with the
    /// original and are fixed up afterwards.
    /// </summary>
    internal (TriangulationTrapezoid Left, TriangulationTrapezoid Right) SplitByEdge(
        TriangulationEdge edge)
    {
        var leftTrap = this.Duplicate();
        // Set through the property so the copy is listed under the new edge in the reverse index.
        leftTrap.RightEdge = edge;
        this.LeftEdge = edge;
        return (leftTrap, this);
    }

    /// <summary>
    /// Returns the point where the top or bottom chord meets the left or right side, found by
    /// evaluating the side edge at the chord's Y. Throws when either the vertex or the edge is
    /// missing.
    /// </summary>
    internal TriangulationVertex GetExtremePoint(bool top, bool right)
    {
        var vertex = top ? this.TopVertex : this.BottomVertex;
        var edge = right ? this.RightEdge : this.LeftEdge;
        if (vertex is not TriangulationVertex chordVertex || edge is not TriangulationEdge bound)
        {
            throw new InvalidOperationException("Extreme point does not exist.");
        }

        var y = chordVertex.Y;
        return new TriangulationVertex(bound.GetXByY(y), y);
    }

    private TriangulationTrapezoid Duplicate()
    {
        return new TriangulationTrapezoid(
            this.TopVertex,
            this.BottomVertex,
            this.LeftEdge,
            this._rightEdge);
    }

    /// <summary>
    /// An edge may bound several trapezoids on their right, so each edge maps to a set.
    /// </summary>
    private void RegisterInEdgeRegistry(TriangulationEdge edge)
    {
        if (!TrapsByRightEdge.TryGetValue(
            edge, out var traps))
        {
            traps = new HashSet<TriangulationTrapezoid>();
            TrapsByRightEdge[edge] = traps;
        }

        traps.Add(this);
    }

    /// <summary>
    /// Resets the reverse index of right edges to trapezoids.
    /// </summary>
    internal static void ClearEdgeRegistry()
    {
        // The index is static and shared by every decomposition, so it must be cleared between
        // runs or stale trapezoids would affect inside tests.
        TrapsByRightEdge.Clear();
    }

    /// <summary>
    /// Resolves the up and down neighborhood of the trapezoid couples created on both
    /// sides of a newly inserted edge.
    /// </summary>
    internal static void ManageAdjacentTrapezoidsAfterEdgeSplit(
        TriangulationEdge edge,
        List<(TriangulationTrapezoid Left, TriangulationTrapezoid Right)> createdTrapCouples,
        bool topJustInserted,
        bool bottomJustInserted)
    {
        // The first couple holds the top end of the edge and the last couple holds the bottom end;
        // the list is ordered from top to bottom.
        ManageAdjacentTrapezoidAtInsertedEdgeEnd(
            edge,
            createdTrapCouples[0].Left,
            createdTrapCouples[0].Right,
            topJustInserted,
            true);

        var last = createdTrapCouples[createdTrapCouples.Count - 1];
        ManageAdjacentTrapezoidAtInsertedEdgeEnd(
            edge,
            last.Left,
            last.Right,
            bottomJustInserted,
            false);

        for (int i = 0; i < createdTrapCouples.Count - 1; i++)
        {
            var (leftTrapCurrent, rightTrapCurrent) = createdTrapCouples[i];
            var (leftTrapNext, rightTrapNext) = createdTrapCouples[i + 1];
            // A couple with two neighbors below it, or two above the next couple, marks a vertex
            // where the neighborhood branches. With one neighbor on each side the left halves
            // simply link to each other; any other count throws.
            if (rightTrapCurrent.TrapezoidsBelow.Count == 2)
            {
                ManageAdjacentTrapezoidsOnBranch(
                    edge,
                    leftTrapNext,
                    rightTrapNext,
                    leftTrapCurrent,
                    rightTrapCurrent,
                    false);
            }
            else if (rightTrapNext.TrapezoidsAbove.Count == 2)
            {
                ManageAdjacentTrapezoidsOnBranch(
                    edge,
                    leftTrapCurrent,
                    rightTrapCurrent,
                    leftTrapNext,
                    rightTrapNext,
                    true);
            }
            else if (rightTrapNext.TrapezoidsAbove.Count == 1
                && rightTrapCurrent.TrapezoidsBelow.Count == 1)
            {
                leftTrapCurrent.TrapezoidsBelow = [leftTrapNext];
                leftTrapNext.TrapezoidsAbove = [leftTrapCurrent];
            }
            else
            {
                throw new InvalidOperationException("Inconsistent trapezoid neighborhood.");
            }
        }
    }

    /// <summary>  
    /// Merge dangling left/right trapezoids.  
    /// </summary>  
    internal static void MergeRedundantTrapezoids(
        List<(TriangulationTrapezoid Left, TriangulationTrapezoid Right)> createdTrapCouples)
    {
        // Two passes are made: one over the left halves and one over the right halves of the
        // couples.
        for (int pass = 0; pass <= 1; pass++)
        {
            var trapezoidsStack = new List<TriangulationTrapezoid>
                { pass == 0 ? createdTrapCouples[0].Left : createdTrapCouples[0].Right };

            for (int coupleIndex = 1; coupleIndex < createdTrapCouples.Count; coupleIndex++)
            {
                var trap = pass == 0
                    ? createdTrapCouples[coupleIndex].Left
                    : createdTrapCouples[coupleIndex].Right;
                // Consecutive trapezoids that share both side edges form one run and are merged
                // together. A change of either edge closes the current run.
                if (trapezoidsStack[trapezoidsStack.Count - 1].LeftEdge
                        != trap.LeftEdge
                    || trapezoidsStack[trapezoidsStack.Count - 1]._rightEdge
                        != trap._rightEdge)
                {
                    MergeTrapezoidsStack(trapezoidsStack);
                    trapezoidsStack = new List<TriangulationTrapezoid>();
                }

                trapezoidsStack.Add(trap);
            }

            MergeTrapezoidsStack(trapezoidsStack);
        }
    }

    // Internal logic  

    /// <summary>  
    /// Resolves the adjacency at one of the two end trapezoids of an inserted edge.  
    /// </summary>  
    internal static void ManageAdjacentTrapezoidAtInsertedEdgeEnd(
        TriangulationEdge edge,
        TriangulationTrapezoid endTrapLeft,
        TriangulationTrapezoid endTrapRight,
        bool endJustInserted,
        bool topEnd)
    {
        // The right half still holds the neighbor list inherited from before the split, so that
        // list is what gets redistributed.
        var adjacentTraps = endTrapRight.GetAdjacentTraps(topEnd);
        if (endJustInserted)
        {
            if (adjacentTraps.Count != 1)
            {
                throw new InvalidOperationException("Inconsistent trapezoid neighborhood.");
            }

            // The list is copied so the left and right halves do not share one list instance.
            endTrapLeft.SetAdjacentTraps(adjacentTraps.ToList(), topEnd);
            adjacentTraps[0].SetAdjacentTraps([endTrapLeft, endTrapRight], !topEnd);
        }
        else
        {
            var endPointOfInsertedEdge =
                TriangulationEdge.GetEdgeVertex(edge, topEnd);
            var leftBoundEnd =
                TriangulationEdge.GetEdgeVertex(endTrapLeft.LeftEdge, topEnd);
            var rightBoundEnd =
                TriangulationEdge.GetEdgeVertex(endTrapRight.RightEdge, topEnd);
            // The edge ends on the left bound, so the left half gets no neighbor on this side and
            // the right half keeps the single neighbor.
            if (leftBoundEnd is TriangulationVertex exitLeft && exitLeft == endPointOfInsertedEdge!.Value)
            {
                if (adjacentTraps.Count != 1)
                {
                    throw new InvalidOperationException("Inconsistent trapezoid neighborhood.");
                }
            }
            else if (rightBoundEnd is TriangulationVertex exitRight && exitRight
                        == endPointOfInsertedEdge!.Value)
            {
                if (adjacentTraps.Count != 1)
                {
                    throw new InvalidOperationException("Inconsistent trapezoid neighborhood.");
                }

                endTrapLeft.SetAdjacentTraps(adjacentTraps, topEnd);
                endTrapRight.SetAdjacentTraps([], topEnd);
                Replace(
                    adjacentTraps[0].GetAdjacentTraps(!topEnd), endTrapRight, endTrapLeft);
            }
            else
            {
                // The edge ends inside the chord, so the two old neighbors are split between the
                // halves, the first going to the left half and the second to the right half.
                if (adjacentTraps.Count != 2)
                {
                    throw new InvalidOperationException("Inconsistent trapezoid neighborhood.");
                }

                var adjacentTrap0 = adjacentTraps[0];
                var adjacentTrap1 = adjacentTraps[1];
                endTrapLeft.SetAdjacentTraps([adjacentTrap0], topEnd);
                endTrapRight.SetAdjacentTraps([adjacentTrap1], topEnd);
                Replace(
                    adjacentTrap0.GetAdjacentTraps(!topEnd),
                    endTrapRight,
                    endTrapLeft);
            }
        }
    }

    /// <summary>  
    /// Resolves the vertical adjacency on the branched side of a newly inserted edge.  
    /// </summary>  
    internal static void ManageAdjacentTrapezoidsOnBranch(
        TriangulationEdge edge,
        TriangulationTrapezoid leftTrapA,
        TriangulationTrapezoid rightTrapA,
        TriangulationTrapezoid leftTrapB,
        TriangulationTrapezoid rightTrapB,
        bool upwardBranch)
    {
        if (rightTrapA.GetAdjacentTraps(!upwardBranch).Count != 1)
        {
            throw new InvalidOperationException("Inconsistent trapezoid neighborhood.");
        }

        leftTrapA.SetAdjacentTraps([leftTrapB], !upwardBranch);
        var extremeUp = rightTrapB.GetAdjacentTraps(upwardBranch)[0]
            .GetExtremePoint(!upwardBranch, true);
        // Decides whether the far neighbor's corner lies right of the inserted edge, which tells
        // which half it stays attached to.
        if (edge.IsVertexAtTheRight(extremeUp))
        {
            leftTrapB.SetAdjacentTraps([leftTrapA], upwardBranch);
        }
        else
        {
            var branchTrap = rightTrapB.GetAdjacentTraps(upwardBranch)[0];
            rightTrapA.SetAdjacentTraps([rightTrapB], !upwardBranch);
            rightTrapB.SetAdjacentTraps([rightTrapA], upwardBranch);
            leftTrapB.SetAdjacentTraps([branchTrap, leftTrapA], upwardBranch);
            branchTrap.SetAdjacentTraps([leftTrapB], !upwardBranch);
        }
    }

    /// <summary>  
    /// Merges a vertically stacked run of trapezoids into its top one.  
    /// </summary>  
    internal static void MergeTrapezoidsStack(
        List<TriangulationTrapezoid> trapezoidsStack)
    {
        // Runs of zero or one trapezoid need no merge.
        if (trapezoidsStack.Count < 2)
        {
            return;
        }

        var trapTop = trapezoidsStack[0];
        var trapBottom = trapezoidsStack[trapezoidsStack.Count - 1];
        trapTop.BottomVertex = trapBottom.BottomVertex;
        trapTop.TrapezoidsBelow = trapBottom.TrapezoidsBelow;
        foreach (var adjacent in trapBottom.TrapezoidsBelow)
        {
            Replace(adjacent.TrapezoidsAbove, trapBottom, trapTop);
        }

        // Tree nodes that pointed at the absorbed trapezoids are redirected to the top one, and
        // the absorbed trapezoids are removed from the index so inside tests never reach them.
        for (int i = 1; i < trapezoidsStack.Count; i++)
        {
            var removedTrap = trapezoidsStack[i];
            removedTrap.AssociatedNode?.ReplaceByAnotherNodeInTree(
                trapTop.AssociatedNode!);
            removedTrap.RemoveFromEdgeRegistry();
        }
    }

    /// <summary>
    /// Every occurrence is replaced, not only the first.
    /// </summary>
    private static void Replace<T>(List<T> list, T toReplace, T replaceBy)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (Equals(list[i], toReplace))
            {
                list[i] = replaceBy;
            }
        }
    }
}
