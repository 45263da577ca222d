/*
 * Holds a grid puzzle of pawns, coloured goals and blocks, and runs its sliding moves. A board is
 * filled either from a nested Hashtable (LoadHT, which Clone also uses after ToHashtable) or at
 * random by SetupNewRandom. The random path places blocks, packs pawns into a corner and then
 * derives goals by replaying random moves. Each cell keeps a saved copy of its items:
 * SaveInitialState records it, and LoadInitialPawnStates puts pawns back, which is how Restart and
 * goal generation return to the start. Move shifts every free pawn one cell per call, and
 * IsSolved, HashKey and the signatures read the resulting layout.
 */
using UnityEngine;
using System.Collections;

public class Board {

    /// <summary>
    /// Start is last, so RandomMovement, which draws 0 to 3, yields only the four directions.
    /// </summary>
    public enum Movement {
        Left,
        Right,
        Up,
        Down,
        Start
    }

    public int width;
    public int height;
    public int numberOfPawns;
    public int numberOfBlocks;
    public int numberOfColors;
	public int minMoves;

    /// <summary>
    /// Indexed [x, y]; y = 0 is the top row, since Up moves pawns toward smaller y and ToString
    /// prints row 0 first.
    /// </summary>
    public Cell[,] cells;

    /// <summary>
    /// RandomizeGoals creates goals[i] for pawns[i], but LoadHT fills both arrays in cell scan
    /// order, so their indices need not pair up there.
    /// </summary>
    public Goal[] goals;
    public Pawn[] pawns;
    public Block[] blocks;

    /// <summary>
    /// Count of pawns placed so far; CreatePawn writes to pawns[pawnsCreated], so callers reset it
    /// to 0 before rebuilding the array.
    /// </summary>
    int pawnsCreated;

    private bool debug = false;

    /// <summary>
    /// Invoked at the end of LoadHT; random setup does not fire it.
    /// </summary>
    public System.Action onLoad;

    /// <summary>
    /// moveId counts Move calls, including calls where nothing moved; lastMove keeps the direction
    /// of the latest call.
    /// </summary>
    public int moveId;
    public Movement lastMove;

    #region Setup

    public Board() {

    }

    public Board(int width, int height, int numberOfPawns, int numberOfColors, int numberOfBlocks) {
        this.width = width;
        this.height = height;
        this.numberOfPawns = numberOfPawns;
        this.numberOfColors = numberOfColors;
        this.numberOfBlocks = numberOfBlocks;
    }

    /// <summary>
    /// Copies through a Hashtable round-trip, so the clone gets new Cell and Item objects rather
    /// than shared ones; onLoad, moveId and lastMove are not carried over.
    /// </summary>
    public Board Clone() {
        Board newBoard = new Board();
        Hashtable ht = ToHashtable();
        newBoard.LoadHT( ht );
        return newBoard;
    }

    /// <summary>
    /// Expects ht["cells"] as a list of rows, each a list of cells, each a list of item Hashtables,
    /// read as cells[y][x], the same shape ToHashtable writes. Pawns, goals and blocks are gathered
    /// in row-major order, and the loaded layout becomes the state Restart returns to.
    /// </summary>
    public bool LoadHT(Hashtable ht) {
        width = (int)UVUtil.ToLong( ht["width"] );
        height = (int)UVUtil.ToLong( ht["height"] );
        numberOfPawns = (int)UVUtil.ToLong( ht["numberOfPawns"] );
        numberOfColors = (int)UVUtil.ToLong( ht["numberOfColors"] );
        numberOfBlocks = (int)UVUtil.ToLong( ht["numberOfBlocks"] );

        // Array sizes come from the header counts, so the cell data must hold no more of each item
        // type than these counts.
        goals = new Goal[numberOfPawns];
        pawns = new Pawn[numberOfPawns];
        blocks = new Block[numberOfBlocks];

        int goalId = 0;
        int pawnId = 0;
        int blockId = 0;

        cells = new Cell[width,height];
        for(int i=0;i<height;i++) {
            ArrayList rowAL = (ArrayList)((ArrayList)ht["cells"])[i];
            for(int j=0;j<width;j++) {
                cells[j,i] = new Cell( this, j, i, (ArrayList)rowAL[j] );
                if(cells[j,i].items == null) {
                    continue;
                }
                foreach( Item item in cells[j,i].items ) {
                    switch(item.itemType) {
                        case Item.ItemType.Pawn:
                            pawns[pawnId++] = item as Pawn;
                            break;
                        case Item.ItemType.Goal:
                            goals[goalId++] = item as Goal;
                            break;
                        case Item.ItemType.Block:
                            blocks[blockId++] = item as Block;
                            break;
                    }
                }

            }
        }
        // Snapshot taken after all cells exist, so Restart and InInitialState compare against the
        // loaded positions.
        SaveInitialState();

        if(onLoad != null) {
            onLoad();
        }

        return true;
    }

    /// <summary>
    /// Up to 10 attempts, each rebuilding cells, blocks and pawns from scratch; returns false when
    /// every attempt yields goals that are already solved or leave some pawn unmoved.
    /// </summary>
    public bool SetupNewRandom() {
        int tries = 10;
        while(tries-- > 0) {
            InitializeCells();
            GenerateBlocks();
            GeneratePawnsAtInitialPosition();
            if(RandomizeGoals()) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Cells start with null item lists; Cell methods create the list on first add.
    /// </summary>
    void InitializeCells() {
        cells = new Cell[width,height];
        for(int i=0;i<width;i++) {
            for(int j=0;j<height;j++) {
                cells[i,j] = new Cell(this,i,j);
            }
        }
    }

    /// <summary>
    /// Each block gets up to 20 random cells, and AddBlock rejects a cell that already holds a
    /// block; if all tries fail, the block stays in the array with no cell.
    /// </summary>
    void GenerateBlocks() {
        blocks = new Block[numberOfBlocks];
        for(int i = 0;i<numberOfBlocks;i++) {
            Block block = new Block();
            blocks[i] = block; 
            int tries = 20;
            while(tries-- > 0) {
                int x = Random.Range(0, width);
                int y = Random.Range(0, height);
                if(cells[x,y].AddBlock(block)) {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Derives goals by play: it saves the pawn layout, applies 35 to 49 random moves, drops a goal
    /// of each pawn's colour where that pawn ended, then restores the pawns and saves again so the
    /// goals join the initial state. Goals never block a pawn, so replaying the same moves from the
    /// start reaches them. Returns false if the puzzle is solved at the start or if some pawn never
    /// left its starting cell.
    /// </summary>
    public bool RandomizeGoals() {
        SaveInitialState();

        // Random.Range with int bounds excludes the upper bound, so 50 is never drawn.
        int movements = Random.Range( 35, 50 );

        // Cells are compared by reference below; each coordinate has one Cell object, so the test
        // tells whether a pawn still sits on its starting square.
        Cell[] initialPositions = new Cell[pawns.Length];
        bool[] hasMoved = new bool[pawns.Length];
        for(int i=0;i<pawns.Length;i++) {
            initialPositions[i] = pawns[i].cell;
            hasMoved[i] = false;
        }

        for(int i=0;i<movements;i++) {
            Move( RandomMovement() );
            // A pawn counts as moved once it is seen off its start cell after any move, even if it
            // later returns.
            for(int j=0;j<pawns.Length;j++) {
                if(hasMoved[j]) {
                    continue;
                }
                if(initialPositions[j] == pawns[j].cell) {
                    continue;
                }
                hasMoved[j] = true;
            }
        }

        goals = new Goal[numberOfPawns];
        int goalId = 0;
        foreach( Pawn pawn in pawns) {
            Goal goal = new Goal();
            goal.color = pawn.color;
            // On a freshly built board each pawn occupies its own cell, so each goal lands on a
            // distinct cell.
            pawn.cell.AddGoal( goal );
            goals[goalId++] = goal;
        }

        // Pawns go back to the cells saved at the top; goals stay where they were added.
        LoadInitialPawnStates();
        SaveInitialState();

        // Happens when every goal already holds a pawn of its colour in the start layout, for
        // example when same-coloured pawns end on each other's start cells.
        if(IsSolved()) {
            return false;
        }

        for(int i=0;i<pawns.Length;i++) {
            if(!hasMoved[i]) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// True only when every goal has a same-coloured pawn in its cell; an empty goals array also
    /// gives true.
    /// </summary>
    public bool IsSolved() {
        foreach( Goal goal in goals ) {
            if(!goal.IsSolved()) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Compares by pawn colour per cell, so two swapped pawns of the same colour still count as the
    /// initial state.
    /// </summary>
    public bool InInitialState() {
        for(int i = 0;i<height;i++) {
            for(int j = 0;j<width;j++) {
                if(!cells[j,i].PawnInInitialState()) {
                    return false;
                }
            }
        }
        return true;
    }

    public Movement RandomMovement() {
        return (Movement)Random.Range(0, 4);
    }

    #region Setup Pawns


    /// <summary>
    /// Packs pawns into the first free cells of one of eight scan orders chosen at random. Cases 0
    /// to 3 scan row by row from the top-left, bottom-left, top-right and bottom-right corners.
    /// Cases 4 to 7 scan column by column from the bottom-right, top-right, bottom-left and
    /// top-left corners. CreatePawn skips blocked cells.
    /// </summary>
    public void GeneratePawnsAtInitialPosition() {
        pawns = new Pawn[numberOfPawns];
        pawnsCreated = 0;
        int startCorner = Random.Range(0, 8);
        switch(startCorner) {
            case 0:
                for(int i = 0;i<height;i++) {
                    for(int j = 0;j<width;j++) {
                        Pawn pawn = CreatePawn( j, i );
                        if(pawn == null) {
                            continue;
                        }
                        // Both loops stop as soon as the quota is filled, so no pawn beyond
                        // numberOfPawns is placed.
                        if(pawnsCreated == numberOfPawns) {
                            break;
                        }
                    }
                    if(pawnsCreated == numberOfPawns) {
                        break;
                    }
                }
                break;
            case 1:
                for(int i = height-1;i>=0;i--) {
                    for(int j = 0;j<width;j++) {
                        Pawn pawn = CreatePawn( j, i );
                        if(pawn == null) {
                            continue;
                        }
                        if(pawnsCreated == numberOfPawns) {
                            break;
                        }
                    }
                    if(pawnsCreated == numberOfPawns) {
                        break;
                    }
                }
                break;
            case 2:
                for(int i = 0;i<height;i++) {
                    for(int j = width-1;j>=0;j--) {
                        Pawn pawn = CreatePawn( j, i );
                        if(pawn == null) {
                            continue;
                        }
                        if(pawnsCreated == numberOfPawns) {
                            break;
                        }
                    }
                    if(pawnsCreated == numberOfPawns) {
                        break;
                    }
                }
                break;
            case 3:
                for(int i = height-1;i>=0;i--) {
                    for(int j = width-1;j>=0;j--) {
                        Pawn pawn = CreatePawn( j, i );
                        if(pawn == null) {
                            continue;
                        }
                        if(pawnsCreated == numberOfPawns) {
                            break;
                        }
                    }
                    if(pawnsCreated == numberOfPawns) {
                        break;
                    }
                }
                break;
            case 4:
                for(int i = width-1;i>=0;i--) {
                    for(int j = height-1;j>=0;j--) {
                        Pawn pawn = CreatePawn( i, j );
                        if(pawn == null) {
                            continue;
                        }
                        if(pawnsCreated == numberOfPawns) {
                            break;
                        }
                    }
                    if(pawnsCreated == numberOfPawns) {
                        break;
                    }
                }
                break;
            case 5:
                for(int i = width-1;i>=0;i--) {
                    for(int j =0;j<height;j++) {
                        Pawn pawn = CreatePawn( i,j);
                        if(pawn == null) {
                            continue;
                        }
                        if(pawnsCreated == numberOfPawns) {
                            break;
                        }
                    }
                    if(pawnsCreated == numberOfPawns) {
                        break;
                    }
                }
                break;
            case 6:
                for(int i = 0;i<width;i++) {
                    for(int j = height-1;j>=0;j--) {
                        Pawn pawn = CreatePawn( i, j );
                        if(pawn == null) {
                            continue;
                        }
                        if(pawnsCreated == numberOfPawns) {
                            break;
                        }
                    }
                    if(pawnsCreated == numberOfPawns) {
                        break;
                    }
                }
                break;
            case 7:
                for(int i = 0;i<width;i++) {
                    for(int j = 0;j<height;j++){
                        Pawn pawn = CreatePawn( i, j );
                        if(pawn == null) {
                            continue;
                        }
                        if(pawnsCreated == numberOfPawns) {
                            break;
                        }
                    }
                    if(pawnsCreated == numberOfPawns) {
                        break;
                    }
                }
                break;
        }
        if(pawnsCreated != numberOfPawns) {
            // Reached when blocks leave fewer free cells than numberOfPawns.
            Debug.LogError("Couldn't create all pawns " + startCorner );
        }

        // Colours are dealt round-robin in pawn order: 5 pawns with 3 colours get 0, 1, 2, 0, 1.
        int color = 0;
        foreach( Pawn pawn in pawns ) {
            pawn.color = color++;
            if(color >= numberOfColors) {
                color = 0;
            }
        }
    }

    /// <summary>
    /// Returns null when the cell already has a pawn or a block; otherwise it places a new pawn
    /// with the default colour 0 and appends it at pawns[pawnsCreated].
    /// </summary>
    Pawn CreatePawn(int x, int y) {
        if(!cells[x,y].CanAddPawn()) {
            return null;
        }

        Pawn pawn = new Pawn();
        cells[x,y].AddPawn( pawn );
        pawns[pawnsCreated] = pawn;
        pawnsCreated++;
        return pawn;
    }

    #endregion

    #endregion

    #region Hashtable

    /// <summary>
    /// Writes cells row by row as cells[y][x], each cell as a list of item Hashtables, which is the
    /// shape LoadHT reads. Only the current items are written, not the saved initial items.
    /// </summary>
    public Hashtable ToHashtable() {
        Hashtable ht = new Hashtable();
        ht.Add("width",width);
        ht.Add("height",height);
        ht.Add("numberOfPawns",numberOfPawns);
        ht.Add("numberOfColors",numberOfColors);
        ht.Add("numberOfBlocks",numberOfBlocks);

        ArrayList cellsAL = new ArrayList();
        for(int i = 0;i<height;i++) {
            ArrayList rowAL = new ArrayList();
            for(int j = 0;j<width;j++) {
                rowAL.Add(cells[j,i].ToArrayList());
            }
            cellsAL.Add(rowAL);
        }

        ht.Add("cells", cellsAL);

        return ht;
    }



    #endregion

    /// <returns>0-5-2,3-1-0,...</returns>
    public string ToPawnsSignature() {
        // Scans column by column (x outer, y inner) and writes color-x-y for each pawn, comma
        // separated. A colour 3 pawn at (1,0) and a colour 0 pawn at (5,2) give 3-1-0,0-5-2, and a
        // board with no pawns gives an empty string.
        string result = string.Empty;
        for(int i=0;i<width;i++) {
            for(int j=0;j<height;j++) {
                Pawn pawn = cells[i,j].GetPawn();
                if(pawn != null) {
                    if(result != string.Empty) {
                        result = result + ",";
                    }
                    result = result + pawn.color + "-" + i + "-" + j ;
                }
            }
        }
        return result;
    }

    /// <returns>0-5-2,3-1-0,...</returns>
    public string ToGoalsSignature() {
        // Same format and column-major order as ToPawnsSignature, but for goals.
        string result = string.Empty;
        for(int i=0;i<width;i++) {
            for(int j=0;j<height;j++) {
                Goal goal = cells[i,j].GetGoal();
                if(goal != null) {
                    if(result != string.Empty) {
                        result = result + ",";
                    }
                    result = result + goal.color + "-" + i + "-" + j ;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Detaches every current pawn first so CreatePawn sees those cells as free, then rebuilds the
    /// pawns array in signature order.
    /// </summary>
    public void LoadPawnSignature(string signature) {
        foreach( Pawn p in pawns ) {
            p.cell.RemoveItem( p );
        }
        pawns = new Pawn[numberOfPawns];
        string[] split = signature.Split( ',' );
        pawnsCreated = 0;
        foreach( string ps in split ) {
            // Fields are colour, x and y, in the order ToPawnsSignature writes them.
            string[] p = ps.Split( '-' );
            Pawn newPawn = CreatePawn( int.Parse(p[1]), int.Parse(p[2]) );
            newPawn.color = int.Parse( p[0] );
        }
    }

    /// <summary>
    /// Shifts every pawn that has a free neighbour one cell in the given direction and returns
    /// whether any pawn moved. Only another pawn or a block stops a pawn; goals do not.
    /// </summary>
    public bool Move(Movement movement) {
        bool hasMoved = false;
        switch(movement) {
            // Each sweep starts next to the edge the pawns move toward, so a pawn can step into a
            // cell vacated moments earlier, and no pawn is visited twice. For example, the row _PP
            // moved Left becomes PP_, with each pawn moving one cell. Column 0 is skipped because
            // it has no left neighbour.
            case Movement.Left:
                for(int i=0;i<height;i++) {
                    for(int j=1;j<width;j++) {
                        Pawn pawn = cells[j,i].GetPawn();
                        if(pawn == null) {
                            continue;
                        }
                        if(cells[j-1,i].CanAddPawn()) {
                            cells[j,i].RemoveItem(pawn);
                            cells[j-1,i].AddPawn(pawn);
                            hasMoved = true;
                        }
                    }
                }
                break;
            // Mirror of Left: x runs from width-2 down, so the rightmost column is skipped and the
            // leading pawns move first.
            case Movement.Right:                
                for(int i=0;i<height;i++) {
                    for(int j=width-2;j>=0;j--) {
                        Pawn pawn = cells[j,i].GetPawn();
                        if(pawn == null) {
                            continue;
                        }
                        if(cells[j+1,i].CanAddPawn()) {
                            cells[j,i].RemoveItem(pawn);
                            cells[j+1,i].AddPawn(pawn);
                            hasMoved = true;
                        }
                    }
                }
                break;
            // Up and Down sweep each column, again starting next to the edge the pawns move
            // toward.
            case Movement.Up:
                for(int j=0;j<width;j++) {
                    for(int i=1;i<height;i++) {
                        Pawn pawn = cells[j,i].GetPawn();
                        if(pawn == null) {
                            continue;
                        }
                        if(cells[j,i-1].CanAddPawn()) {
                            cells[j,i].RemoveItem(pawn);
                            cells[j,i-1].AddPawn(pawn);
                            hasMoved = true;
                        }
                    }
                }
                break;
            case Movement.Down:
                for(int j=0;j<width;j++) {
                    for(int i=height-2;i>=0;i--) {
                        Pawn pawn = cells[j,i].GetPawn();
                        if(pawn == null) {
                            continue;
                        }
                        if(cells[j,i+1].CanAddPawn()) {
                            cells[j,i].RemoveItem(pawn);
                            cells[j,i+1].AddPawn(pawn);
                            hasMoved = true;
                        }
                    }
                }
                break;
        }

        if(debug) {
            Debug.Log("HasMoved "+hasMoved);
        }

        moveId++;
        lastMove = movement;

        return hasMoved;
    }

    #region  Comparing

    /// <summary>
    /// Indexes board.cells with this board's width and height, so both boards need the same size;
    /// pawns are matched per cell by colour only.
    /// </summary>
    public bool EqualPawns(Board board) {
        if(numberOfPawns != board.numberOfPawns || numberOfColors != board.numberOfColors) {
            return false;
        }
        for(int i=0;i<width;i++) {
            for(int j=0;j<height;j++) {
                if(!cells[i,j].EqualPawns(board.cells[i,j])) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Saves references to each cell's current items, pawns and goals alike, as the restart point.
    /// </summary>
    public void SaveInitialState() {
        for(int i = 0;i<width;i++) {
            for(int j = 0;j<height;j++) {
                cells[i,j].SaveInitialItems();
            }
        }
    }

    /// <summary>
    /// Moves each saved pawn back to the cell it was saved in; goals and blocks are left as they
    /// are.
    /// </summary>
    public void LoadInitialPawnStates() {
        for(int i = 0;i<width;i++) {
            for(int j = 0;j<height;j++) {
                cells[i,j].LoadInitialPawnState();
            }
        }
    }

    #endregion

    /// <summary>
    /// Does not reset the initial position
    /// </summary>
    public void Restart() {
        LoadInitialPawnStates();
    }

    #region ToString

    /// <summary>
    /// One text line per row, with cells joined by |: X for a block, V for a goal with any pawn on
    /// it, G for a goal, P for a pawn and _ for empty. A row holding a block, an empty cell and a
    /// pawn gives X|_|P.
    /// </summary>
    public override string ToString() {
        string s = string.Empty;
        for(int i = 0;i<height;i++) {
            string line = string.Empty;
            for(int j = 0;j<width;j++) {
                if(line != string.Empty) {
                    line = line + "|";
                }
                if(cells[j,i].IsBlocked()) {
                    line = line + "X";
                } else if(cells[j,i].GetGoal() != null) {
                    if(cells[j,i].GetPawn() != null) {
                        line = line + "V";
                    } else {
                        line = line + "G";
                    }
                } else if(cells[j,i].GetPawn() != null) {
                    line = line + "P";
                } else {
                    line = line + "_";
                }
            }
            s = s + line + "\n";
        }
        return s;
    }

    /// <summary>
    /// _=Empty
    /// X=Block
    /// otherwise (Goal Color+1)*10 + (Pawn Color+1) followed by ","
    /// </summary>
    public string HashKey() {
        // Reads row by row. Blocked and empty cells add X or _ with no comma, and every other cell
        // adds a number and a comma. A colour 1 goal under a colour 0 pawn gives (1+1)*10 + (0+1)
        // = 21, written 21,. A lone colour 0 goal gives 10, and a lone colour 2 pawn gives 3,.
        string s = string.Empty;
        for(int i=0;i<height;i++) {
            for(int j=0;j<width;j++) {
                if(cells[j,i].IsBlocked()) {
                    s = s + "X";
                    continue;
                }
                Goal goal = cells[j,i].GetGoal();
                Pawn pawn = cells[j,i].GetPawn();
                if(goal == null && pawn == null) {
                    s = s + "_";
                    continue;
                }
                int score = 0;
                if(goal != null) {
                    score = score + ((goal.color + 1)*10);
                }
                if(pawn != null) {
                    score = score + pawn.color + 1;
                }
                s = s + score + ",";
            }
        }
        return s;
    }

    #endregion

    /// <summary>
    /// Each neighbour getter returns null at the board edge; Up points toward y = 0.
    /// </summary>
    public Cell GetNeighbourUp(Cell cell) {
        if(cell.y == 0) {
            return null;
        } else {
            return cells[cell.x,cell.y-1];
        }
    }

    public Cell GetNeighbourDown(Cell cell) {
        if(cell.y == height-1) {
            return null;
        } else {
            return cells[cell.x,cell.y+1];
        }
    }

    public Cell GetNeighbourLeft(Cell cell) {
        if(cell.x == 0) {
            return null;
        } else {
            return cells[cell.x-1,cell.y];
        }
    }

    public Cell GetNeighbourRight(Cell cell) {
        if(cell.x == width-1) {
            return null;
        } else {
            return cells[cell.x+1,cell.y];
        }
    }
}
