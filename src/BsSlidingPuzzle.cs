/*
 * Runs an N×N sliding-tile puzzle: Start builds tiles from a prefab's numbered child buttons, then
 * scrambles them with random legal moves of the empty cell. Each tile tracks its grid cell in
 * xPos/yPos and EmptyTileX/EmptyTileY track the gap; SwapTile is the one place both change, and
 * GetPosition maps a cell to a local position on PuzzlePlane. Players tap or drag a tile next to
 * the gap, and each completed player move is followed by a completeness check that calls Success.
 * An A*-style Solve builds a board from the tiles and returns moves of the gap, which
 * PerformSolution replays with short animations.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BsSlidingPuzzle : BsPuzzle
{
	#region Inner Classes

	/// <summary>
	/// Search node: State[x, y] holds a tile's solved index + 1, with 0 for the gap; g counts moves
	/// from the start board, and Parent and movement record how this board was reached.
	/// </summary>
	private class PuzzleState : System.IEquatable<PuzzleState>
    {
        private int size;
        /// <summary>
        /// -1 marks the heuristic as not yet computed; h fills it once and then reuses it, since
        /// moves build a new node from a cloned array instead of editing this board.
        /// </summary>
        private int _h = -1;

        public Movement movement;
        public int[,] State;
        public PuzzleState Parent;

        public int g;
        public int ZeroX, ZeroY;

        public PuzzleState(int[,] state, int size, int g = 0, Movement movement = Movement.None, PuzzleState parent = null)
        {
            State = state;
            this.size = size;
            this.g = g;
            this.movement = movement;
            this.Parent = parent;

            // Scans for the gap; setting i to size together with break leaves both loops at the
            // first 0. If no 0 is found, ZeroX and ZeroY stay 0.
            for (int i = 0; i < size; ++i)
            {
                for (int j = 0; j < size; ++j)
                {
                    if (State[i, j] == 0)
                    {
                        ZeroX = i;
                        ZeroY = j;
                        i = size;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Compares board contents cell by cell. List.Contains on the closed list reaches this
        /// implementation through the default equality comparer, so two separately built nodes with
        /// the same board count as equal.
        /// </summary>
        bool System.IEquatable<PuzzleState>.Equals(PuzzleState other)
        {
            if (other != null)
            {
                if (other.size != this.size)
                    return false;

                for (int i = 0; i < size; ++i)
                {
                    for (int j = 0; j < size; ++j)
                    {
                        if (State[i, j] != other.State[i, j])
                            return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The open list is ordered by f = g + h, and lower values are expanded first.
        /// </summary>
        public int f
        {
            get { return g + h; }
        }

        public int h
        {
            get
            {
                if (_h < 0)
                {
                    int error = 0;
                    for (int i = 0; i < size; ++i)
                    {
                        for (int j = 0; j < size; ++j)
                        {
                            // Cell (i, j) is column i, row j; its solved tile number is j * size +
                            // i + 1, which matches BuildGrid's index + 1.
                            int correctValue = j * size + i;
                            int actualValue = State[i, j];

                            // The gap is skipped, so h is the summed Manhattan distance of the
                            // tiles only. For example, on a 3×3 board tile 5 at (0, 0) belongs at
                            // column 1, row 1, which adds 1 + 1 = 2.
                            if (actualValue != correctValue + 1 && actualValue != 0)
                            {
                                int actualY = (actualValue - 1) / size;
                                int actualX = (actualValue - 1) % size;
                                
                                error += Mathf.Abs(actualX - i) + Mathf.Abs(actualY - j);
                            }
                            
                        }
                    }
                    _h = error;
                }

                return _h;
            }
        }

        /// <summary>
        /// Each move slides the gap one cell in the named direction by swapping it with the
        /// neighbouring tile in a cloned array, and returns null at the board edge; Left moves the
        /// gap to ZeroX - 1.
        /// </summary>
        public PuzzleState Left()
        {
            if (ZeroX > 0)
            {
                //swap (i,j) with (i - 1, j)
                int[,] newState = (int[,])this.State.Clone();
                newState[ZeroX, ZeroY] = newState[ZeroX - 1, ZeroY];
                newState[ZeroX - 1, ZeroY] = 0;
                return new PuzzleState(newState, size, this.g + 1, Movement.Left, this);
            }
            return null;
        }

        public PuzzleState Right()
        {
            if (ZeroX < size - 1)
            {
                //swap (i,j) with (i + 1, j)
                int[,] newState = (int[,])this.State.Clone();
                newState[ZeroX, ZeroY] = newState[ZeroX + 1, ZeroY];
                newState[ZeroX + 1, ZeroY] = 0;
                return new PuzzleState(newState, size, this.g + 1, Movement.Right, this);
            }
            return null;
        }

        public PuzzleState Up()
        {
            if (ZeroY > 0)
            {
                //swap (i,j) with (i, j - 1)
                int[,] newState = (int[,])this.State.Clone();
                newState[ZeroX, ZeroY] = newState[ZeroX, ZeroY - 1];
                newState[ZeroX, ZeroY - 1] = 0;
                return new PuzzleState(newState, size, this.g + 1, Movement.Up, this);
            }
            return null;
        }

        public PuzzleState Down()
        {
            if (ZeroY < size - 1)
            {
                //swap (i,j) with (i, j + 1)
                int[,] newState = (int[,])this.State.Clone();
                newState[ZeroX, ZeroY] = newState[ZeroX, ZeroY + 1];
                newState[ZeroX, ZeroY + 1] = 0;
                return new PuzzleState(newState, size, this.g + 1, Movement.Down, this);
            }
            return null;
        }

        /// <summary>
        /// Yields only legal moves, in the order Up, Right, Left, Down; each neighbour has a g one
        /// higher than this node and links back to it.
        /// </summary>
        public IEnumerable<PuzzleState> GetNeighbours()
        {
            PuzzleState next = Up();
            if (next != null)
                yield return next;
            next = Right();
            if (next != null)
                yield return next;
            next = Left();
            if (next != null)
                yield return next;
            next = Down();
            if (next != null)
                yield return next;
        }
    }	
	
	#endregion
	#region Public Properties
	public GameObject Prefab;
	public Transform PuzzlePlane;
	
	public Material PuzzleMaterial;
	public int GridSize;
	/// <summary>
	/// GridSize is the configured value handed to BuildGrid; this property is the size the grid was
	/// actually built with, and every other method reads it.
	/// </summary>
	public int gridSize
    {
        get;
        private set;
		}
	
	/// <summary>
	/// Spacing between cell centres in PuzzlePlane local units, used by GetPosition.
	/// </summary>
	public float tileSize = 1;
	
	/// <summary>
	/// Number of random gap moves applied by ShuffleGrid when Start scrambles the board.
	/// </summary>
	public int Difficulty = 100;
	
	#endregion
	
	#region Private Properties
	
	Plane projectPlane;
	
	/// <summary>
	/// Holds gridSize * gridSize - 1 tiles indexed by solved position y * gridSize + x; the array
	/// order never changes, only each tile's xPos/yPos.
	/// </summary>
	BsSlidingPuzzleTile[] puzzle;
	int EmptyTileX, EmptyTileY;
    Vector3 PrevDragPos;
    BsSlidingPuzzleTile DraggingTile;

    List<Movement> solution;
    bool Solving;
    int SolutionProgress;
	#endregion
	
    #region Event Functions

    /// <summary>
    /// The order matters: the plane is needed for drag projection, BuildGrid sets gridSize and the
    /// gap, and ShuffleGrid then scrambles from the solved layout, so the board can always be
    /// brought back to solved.
    /// </summary>
    void Start()
    {
        projectPlane = new Plane(PuzzlePlane.up, PuzzlePlane.position);
        BuildGrid(PuzzleMaterial, GridSize);
        ShuffleGrid(Difficulty);
    }

    void Update()
    {
    }

    #endregion

    #region Solving

    /// <summary>
    /// Times Solve, logs the move list or a failure, logs the elapsed milliseconds, then waits
    /// while PerformSolution replays the moves.
    /// </summary>
    private IEnumerator Solver()
    {
        System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
        timer.Start();
        solution = Solve();
        timer.Stop();
        if (solution != null)
        {
            string Solution = string.Empty;
            foreach (Movement move in solution)
            {
                Solution += move.ToString() + ", ";
            }
            Debug.Log(Solution);
        }
        else
        {
            Debug.Log("Solution failure");
        }
        Debug.Log(timer.ElapsedMilliseconds);
        yield return StartCoroutine("PerformSolution");
    }

    /// <summary>
    /// Each movement names where the gap goes, and the tile in that cell is swapped into the gap
    /// with a 0.15 animation, followed by a 0.1 s wait before the next move. For example, with the
    /// gap at (2, 2), Up moves the tile at (2, 1) down into (2, 2).
    /// </summary>
    private IEnumerator PerformSolution()
    {
        SolutionProgress = 0;
        while (SolutionProgress < solution.Count)
        {
            int SwapTileX = EmptyTileX;
            int SwapTileY = EmptyTileY;
            switch (solution[SolutionProgress])
            {
                case Movement.Down:
                    ++SwapTileY;
                    break;
                case Movement.Up:
                    --SwapTileY;
                    break;
                case Movement.Right:
                    ++SwapTileX;
                    break;
                case Movement.Left:
                    --SwapTileX;
                    break;
            }

            // Linear scan, because tiles are indexed by solved position rather than by current
            // cell.
            for (int i = 0; i < ((gridSize * gridSize) - 1); ++i)
            {
                BsSlidingPuzzleTile tile = puzzle[i];
                if (tile.xPos == SwapTileX && tile.yPos == SwapTileY)
                {
                    SwapTile(tile, 0.15f);
                    break;
                }
            }

            yield return new WaitForSeconds(0.1f);
            ++SolutionProgress;
        }
        solution = null;
        Solving = false;
    }

    private enum Movement { Left, Right, Up, Down, None }

    private List<Movement> Solve()
    {
        // Rebuilds the board from the tiles' current cells; the gap's cell stays 0 from array
        // initialisation.
        int[,] start = new int[gridSize, gridSize];
        for (int i = 0; i < (gridSize * gridSize) - 1; ++i)
        {
            BsSlidingPuzzleTile tile = puzzle[i];
            start[tile.xPos, tile.yPos] = i + 1;
        }

        // The open list is kept in descending f from First to Last, so Last always holds a
        // lowest-f node and is expanded next.
        LinkedList<PuzzleState> openList = new LinkedList<PuzzleState>();
        openList.AddLast(new PuzzleState(start, gridSize));

        List<PuzzleState> closedList = new List<PuzzleState>();

        int Counter = 0;

        while (openList.Count > 0)
        {
            PuzzleState current = openList.Last.Value;
            ++Counter;

            // The goal test happens when a node is expanded, not when it is generated; h is 0 only
            // when every tile sits in its solved cell.
            if (current.h == 0)
            {
                List<Movement> Solution = new List<Movement>();
                string DEBUG = string.Empty;
                // Walks Parent links back to the start node, whose movement is None, collecting
                // moves goal-first, then reverses them into play order.
                while (current != null && current.movement != Movement.None)
                {
                    DEBUG += string.Format("h: {0}, g: {1}\n", current.h, current.g);
                    Solution.Add(current.movement);
                    current = current.Parent;
                }
                Debug.Log(DEBUG);
                Solution.Reverse();
                Debug.Log(string.Format("Nodes searched: {0}\nOpen: {1}\nClosed: {2}", Counter, openList.Count, closedList.Count));
                return Solution;
            }

            openList.RemoveLast();
            closedList.Add(current);

            foreach (PuzzleState Neighbour in current.GetNeighbours())
            {
                // Boards already expanded are skipped, whatever route reached them this time.
                if (closedList.Contains(Neighbour))
                {
                    continue;
                }
                else
                {
                    LinkedListNode<PuzzleState> alreadyInOpen = openList.First;
                    // Compares each node's board with the neighbour's board through IEquatable.
                    while (alreadyInOpen != null && !((System.IEquatable<PuzzleState>)alreadyInOpen.Value).Equals(Neighbour))
                    {
                        alreadyInOpen = alreadyInOpen.Next;
                    }
                    if (alreadyInOpen != null)
                    {
                        // For a shorter route to a board already waiting, the existing node is
                        // kept but takes the new g, parent and move.
                        if (Neighbour.g < alreadyInOpen.Value.g)
                        {
                            alreadyInOpen.Value.g = Neighbour.g;
                            alreadyInOpen.Value.Parent = current;
                            alreadyInOpen.Value.movement = Neighbour.movement;
                        }
                    }
                    else
                    {
                        bool added = false;
                        // Scans from Last toward First and inserts after the first node with a
                        // higher f, or at First if none is higher. For example, with f values 9,
                        // 7, 5 from First to Last, a neighbour with f 6 goes between 7 and 5.
                        // Among equal f values, nodes inserted earlier stay nearer Last and are
                        // expanded first.
                        for (LinkedListNode<PuzzleState> node = openList.Last; node != null;
                            node = node.Previous)
                        {
                            if (Neighbour.f < node.Value.f)
                            {
                                openList.AddAfter(node, Neighbour);
                                added = true;
                                break;
                            }
                        }
                        if (!added)
                        {
                            openList.AddFirst(Neighbour);
                        }
                    }
                }
            }
        }
        // Reached only when the open list empties without any expanded board having h 0.
        return null;
    }

    #endregion

    #region Building

    /// <summary>
    /// With a null material nothing is built. The prefab is instantiated as a template; its
    /// children named Button_01, Button_02 and so on become tiles and are reparented to
    /// PuzzlePlane, and the rest of the template is destroyed.
    /// </summary>
    public void BuildGrid(Material mat, int gridSize)
    {
        if (mat == null) return;
        GameObject pTemplate = Instantiate(Prefab) as GameObject;
        // There is one tile fewer than cells, and the bottom-right cell starts as the gap.
        puzzle = new BsSlidingPuzzleTile[(gridSize * gridSize) - 1];
        this.gridSize = gridSize;
        EmptyTileX = gridSize - 1;
        EmptyTileY = gridSize - 1;
        for (int y = 0; y < gridSize; y++)
        {
            for (int x = 0; x < gridSize; x++)
            {
                if (x == gridSize - 1 && y == gridSize - 1) continue;
                // The solved index and child name both follow row-major order: on a 3×3 grid, x =
                // 1, y = 2 gives index 7 and child Button_08.
                int index = (y * gridSize) + x;
                BsSlidingPuzzleTile NewTile = (BsSlidingPuzzleTile)BSUtil.FindChildTransform(pTemplate, string.Format("Button_{0:00}", index + 1)).gameObject.AddComponent<BsSlidingPuzzleTile>();
                puzzle[index] = NewTile;
                NewTile.transform.parent = PuzzlePlane;
                NewTile.transform.localRotation = Quaternion.identity;
                NewTile.transform.eulerAngles = new Vector3(0, 180, 0);
                NewTile.transform.localScale = Vector3.one;
                NewTile.Setup(mat, x, y, gridSize);

                /* if z's equal, its a right handed system, but z orientation is opposite so !=
                 * if x's are equal, its left handed system, but because x is mirrored it becomes a right handed system.
                 * */
                NewTile.transform.localPosition = GetPosition(x, y);
                NewTile.xPos = x;
                NewTile.yPos = y;
                // Each tile forwards its pointer input to OnTileClick.
                NewTile.Button.AddInputDelegate(OnTileClick);
            }
        }
        // The tiles were already moved under PuzzlePlane, so destroying the template leaves them
        // in place.
        Destroy(pTemplate);
    }

    /// <summary>
    /// Performs a random walk of the gap: each step picks an axis, then a direction, and is forced
    /// inward at an edge, then swaps the tile in the target cell with no animation. For example, a
    /// gap at x = 0 must move to x = 1, and a gap at x = gridSize - 1 must move to x - 1. Because
    /// only legal moves are applied to a solved board, the result stays solvable.
    /// </summary>
    public void ShuffleGrid(int numShuffles)
    {
        for (int i = 0; i < numShuffles; ++i)
        {
            int targetX = EmptyTileX;
            int targetY = EmptyTileY;

            // pick a direction to move
            if (Random.value < 0.5)
            {
                // left/right
                if (EmptyTileX == 0 || (Random.value < 0.5 && EmptyTileX != gridSize - 1))
                {
                    // left
                    ++targetX;
                }
                else
                {
                    // right
                    --targetX;
                }
            }
            else
            {
                // up/down
                if (EmptyTileY == 0 || (Random.value < 0.5 && EmptyTileY != gridSize - 1))
                {
                    // up
                    ++targetY;
                }
                else
                {
                    // down
                    --targetY;
                }
            }

            // move tile.
            for (int j = 0; j < ((gridSize * gridSize) - 1); ++j)
            {
                BsSlidingPuzzleTile t = puzzle[j];
                if (t.xPos == targetX && t.yPos == targetY)
                {
                    SwapTile(t, 0);
                    break;
                }
            }
        }
    }

    #endregion

    #region Puzzle Interaction

    /// <summary>
    /// Handles every pointer event from the tile buttons and ignores them all while Solving. A tap
    /// or press only counts on a tile exactly one cell from the gap (Manhattan distance 1).
    /// </summary>
    private void OnTileClick(ref POINTER_INFO ptr)
    {
        if (Solving) return;
        UIButton3D target = ptr.targetObj as UIButton3D;
        if (target != null)
        {
            BsSlidingPuzzleTile tile = target.GetComponent<BsSlidingPuzzleTile>();
            if (tile != null)
            {
                if (Mathf.Abs(tile.xPos - EmptyTileX) + Mathf.Abs(tile.yPos - EmptyTileY) == 1)
                {
                    if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
                    {
                        SwapTile(tile, 0.5f);
                        CheckComplete();
                    }

                    if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
                    {
                        PrevDragPos = Project2DOntoPuzzlePlane(ptr.ray);
                        DraggingTile = tile;
                    }
                }
            }
        }

        // A drag moves the pressed tile by the pointer's change on the plane, clamped to the box
        // between the tile's cell and the gap. Since those cells share one axis, the tile can only
        // slide toward the gap; its height is forced to 0.
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG && DraggingTile)
        {
            Vector3 currentPoint = Project2DOntoPuzzlePlane(ptr.ray);
            Vector3 change = currentPoint - PrevDragPos;
            PrevDragPos = currentPoint;

            Vector3 TileStart = GetPosition(DraggingTile.xPos, DraggingTile.yPos);
            Vector3 TileEnd = GetPosition(EmptyTileX, EmptyTileY);

            float minX = Mathf.Min(TileStart.x, TileEnd.x);
            float maxX = Mathf.Max(TileStart.x, TileEnd.x);
            float minZ = Mathf.Min(TileStart.z, TileEnd.z);
            float maxZ = Mathf.Max(TileStart.z, TileEnd.z);

            float newX = Mathf.Clamp(DraggingTile.transform.localPosition.x + change.x, minX, maxX);
            float newZ = Mathf.Clamp(DraggingTile.transform.localPosition.z + change.z, minZ, maxZ);
            DraggingTile.transform.localPosition = new Vector3(newX, 0, newZ);
        }

        // On release, the tile commits to the gap if it ended nearer the gap's position than its
        // own cell's; otherwise it slides back over 0.4 s. DraggingTile is cleared on any release.
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
        {
            if (DraggingTile)
            {
                Vector3 TileStart = GetPosition(DraggingTile.xPos, DraggingTile.yPos);
                Vector3 TileEnd = GetPosition(EmptyTileX, EmptyTileY);

                if (Vector3.SqrMagnitude(TileEnd - DraggingTile.transform.localPosition) <
                    Vector3.SqrMagnitude(TileStart - DraggingTile.transform.localPosition))
                {
                    // SwapTile animates from wherever the drag left the tile to its new cell.
                    SwapTile(DraggingTile);
                    CheckComplete();
                }
                else
                {
                    AnimatePosition.Do(DraggingTile.gameObject, EZAnimation.ANIM_MODE.To,
                        TileStart,
                        EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear),
                        0.4f);
                }
            }
            DraggingTile = null;
        }
    }

    /// <summary>
    /// Intersects the pointer ray with the plane built in Start and returns the hit in PuzzlePlane
    /// local space; a miss returns the origin.
    /// </summary>
    private Vector3 Project2DOntoPuzzlePlane(Ray ray)
    {
        float enter;
        if (projectPlane.Raycast(ray, out enter))
        {
            return PuzzlePlane.InverseTransformPoint(ray.GetPoint(enter));
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Non-adjacent tiles are ignored. Otherwise the tile takes the gap's old cell and the gap
    /// takes the tile's cell. An AnimSpeed above 0 is passed to AnimatePosition.Do with bounce
    /// easing, while 0 or less snaps the tile into place.
    /// </summary>
    void SwapTile(BsSlidingPuzzleTile tile, float AnimSpeed = 0.5f)
    {
        if (Mathf.Abs(tile.xPos - EmptyTileX) + Mathf.Abs(tile.yPos - EmptyTileY) == 1)
        {
            int OldXTile = EmptyTileX;
            int OldYTile = EmptyTileY;

            EmptyTileX = tile.xPos;
            EmptyTileY = tile.yPos;

            tile.xPos = OldXTile;
            tile.yPos = OldYTile;

            Vector3 localPos = GetPosition(OldXTile, OldYTile);

            if (AnimSpeed > 0)
            {
                AnimatePosition.Do(tile.gameObject, EZAnimation.ANIM_MODE.To,
                    localPos,
                    EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.BounceOut),
                    AnimSpeed);
            }
            else
            {
                tile.transform.localPosition = localPos;
            }
        }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Centres the grid on PuzzlePlane's origin, with x growing rightward and y growing toward
    /// negative z. For example, with tileSize 1 and gridSize 3, cell (0, 0) maps to (-1, 0, 1) and
    /// cell (2, 2) maps to (1, 0, -1).
    /// </summary>
    Vector3 GetPosition(int x, int y)
    {
        Vector3 pos = Vector3.zero;
        pos.x -= (tileSize * (gridSize - 1) / 2);
        pos.z += (tileSize * (gridSize - 1) / 2);
        pos.x += x * tileSize;
        pos.z -= y * tileSize;
        return pos;
    }

    void CheckComplete()
    {
        if (IsComplete())
        {
            Debug.Log("Great success");
            Success();
        }
    }

    /// <summary>
    /// Row i, column j: the tile with solved index i * gridSize + j must be at x = j, y = i. The
    /// bottom-right cell is skipped because it belongs to the gap.
    /// </summary>
    bool IsComplete()
    {
        for (int i = 0; i < gridSize; ++i)
        {
            for (int j = 0; j < gridSize; ++j)
            {
                if (j == gridSize - 1 && i == gridSize - 1) continue;

                int index = (i * gridSize) + j;
                BsSlidingPuzzleTile tile = puzzle[index];

                if (tile.xPos != j || tile.yPos != i)
                {
                    return false;
                }
            }
        }
        return true;
    }
    #endregion
}
