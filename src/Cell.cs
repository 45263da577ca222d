/*
 * Holds the items on one board square and the rules for stacking them: at most one pawn, and no
 * pawn or goal under a new block. The item list stays null until something is added, and every
 * query treats null as empty. A separate saved list records the items of the initial state, which
 * Board uses to restore pawn positions and to test whether pawns are back where they started.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Cell {

	public Board board;

	public List<Item> items;
    List<Item> initialItems;

	public int x;
	public int y;

    bool debug = false;

	public Cell(Board board, int x, int y ) {
		this.board = board;
		this.x = x;
		this.y = y;
	}

    /// <summary>
    /// Rebuilds items from serialized Hashtables; the list is created even for an empty cell, and
    /// each item's cell is pointed back here.
    /// </summary>
    public Cell(Board board, int x, int y, ArrayList itemsAL ) {
        this.board = board;
        this.x = x;
        this.y = y;
        items = new List<Item>();
        ItemFactory itemFactory = new ItemFactory();
        foreach( Hashtable item in itemsAL ) {
            Item newItem = itemFactory.CreateItem( item );
            newItem.cell = this;
            items.Add( newItem );
        }
    }
    
    /// <summary>
    /// A block goes only into a cell with no pawn, block or goal.
    /// </summary>
    public bool AddBlock(Block block) {
        Pawn pawn = GetPawn();
        if(pawn != null) {
            return false;
        }
        if(IsBlocked()) {
            return false;
        }
        Goal goal = GetGoal();
        if(goal != null) {
            return false;
        }
        if(items == null) {
            items = new List<Item>();
        }
        items.Add( block );
        block.cell = this;
        return true;
    }

    public bool CanAddPawn() {
        if(GetPawn() != null) {
            return false;
        }
        if(IsBlocked()) {
            return false;
        }
        return true;
    }

	/// <summary>
	/// Goals do not stop a pawn, so a pawn can stand on a goal; returns false without adding when a
	/// pawn or block is already present.
	/// </summary>
	public bool AddPawn(Pawn pawn) {
        if(!CanAddPawn()) { 
            return false;
        }
        if(debug) {
            Debug.Log("Adding Pawn "+x+","+y);
        }

        if(items == null) {
            items = new List<Item>();
        }
        items.Add( pawn );
        pawn.cell = this;
        return true;
	}

    public void AddGoal(Goal goal) {
        if(IsBlocked()) {
            Debug.LogError("Cant Add Goal over Block");
        }
        Goal existingGoal = GetGoal();
        if(existingGoal != null) {
            Debug.LogError("Cant Add Goal over Goal");
            return;
        }
        if(items == null) {
            items = new List<Item>();
        }
        items.Add( goal );
        goal.cell = this;
    }

	public Pawn GetPawn() {
        if(items == null) {
            return null;
        }
        foreach( Item item in items ) {
            if(item.itemType == Item.ItemType.Pawn) {
                return item as Pawn;
            }
        }
        return null;
    }

    public Goal GetGoal() {
        if(items == null) {
            return null;
        }
        foreach( Item item in items ) {
            if(item.itemType == Item.ItemType.Goal) {
                return item as Goal;
            }
        }
        return null;
    }

    public bool IsBlocked() {
        if(items == null) {
            return false;
        }
        foreach( Item item in items ) {
            if(item.itemType == Item.ItemType.Block) {
                return true;
            }
        }
        return false;
    }

    public bool RemoveItem(Item item) {
        if(items == null) {
            return false;
        }
        // This check matters during a board-wide pawn reset. If a pawn's start cell is processed
        // first, the pawn already points there, and removing its stale entry from the old cell
        // must not clear that link.
        if(item.cell == this) {
            item.cell = null;
        }
        return items.Remove( item );
    }

    public ArrayList ToArrayList() {
        ArrayList result = new ArrayList();
        if(items != null) {
            foreach( Item item in items ) {
                result.Add( item.ToHashtable() ); 
            }
        }
        return result;
    }
    
	/// <summary>
	/// True when both cells are empty or hold the same pawn object; otherwise the pawns are
	/// compared by colour.
	/// </summary>
	public bool EqualPawns(Cell cell) {
        Pawn pawnMine = GetPawn();
        Pawn pawnOther = cell.GetPawn();
        if(pawnMine == pawnOther) {
            return true;
        }
        if(pawnMine == null && pawnOther != null) {
            return false;
        }
        if(pawnMine != null && pawnOther == null) {
            return false;
        }
        return pawnMine.Equals( pawnOther );
	}

    /// <summary>
    /// Copies the list but not the items, so later changes to an item's fields also show in the
    /// saved state.
    /// </summary>
    public void SaveInitialItems() {
        if(items == null) {
            initialItems = null;
            return;
        }

        initialItems = new List<Item>();
        foreach( Item item in items ) {
            initialItems.Add( item );
       }
    }

    /// <summary>
    /// Restores every saved item, not just pawns, and repoints each one to this cell.
    /// </summary>
    public void LoadInitialState() {
        if(initialItems == null) {
            if(debug) {
                Debug.Log("Loading nothing");
            }
            items = null;
        } else {
            items = new List<Item>();
            foreach( Item item in initialItems ) {
                if(debug) {
                    Debug.Log( "Adding item "+item.itemType );
                }
                items.Add( item );
                item.cell = this;
            }
        }
    }

    /// <summary>
    /// Re-adds the same pawn object that was saved, so the pawn keeps its identity and colour
    /// across a restart.
    /// </summary>
    public void LoadInitialPawnState() {
        Pawn pawn = GetPawn();
        if(pawn != null) {
            RemoveItem( pawn );
            if(debug) {
                Debug.Log("Removing  pawn ");
            }
        }

        if(initialItems == null) {
            return;
        }

        foreach( Item item in initialItems ) {
            switch(item.itemType) {
                case Item.ItemType.Pawn:
                    AddPawn( item as Pawn );
                    break;
            }
        }
    }

    /// <summary>
    /// Compares the saved and current pawns by colour; true when neither exists.
    /// </summary>
    public bool PawnInInitialState() {
        Pawn currentPawn = GetPawn();

        if(initialItems == null && currentPawn == null) {
            return true;
        }
        if(initialItems == null && currentPawn != null) {
            return false;
        }

        foreach( Item item in initialItems ) {
            switch(item.itemType) {
                case Item.ItemType.Pawn:
                    if(currentPawn == null) {
                        return false;
                    }
                    return (item as Pawn).Equals( currentPawn );
            }
        }

        return currentPawn == null;
    }

    /// <summary>
    /// Squared Distance
    /// </summary>
    public int GetSqrDistance(Cell cell) {
        // From (1,2) to (4,6): 3*3 + 4*4 = 25.
        if(cell == this) {
            return 0;
        }
        int difx = (this.x - cell.x);
        int dify = (this.y - cell.y);
        return (difx * difx) + (dify * dify);
    }

    /// <summary>
    /// Rounds the Euclidean distance to a whole number, so (0,0) to (1,1) gives round(1.41) = 1.
    /// </summary>
    public int GetDistance(Cell cell) {
        return (int)Mathf.Round( Mathf.Sqrt( (float)GetSqrDistance( cell ) ) );
    }

    #region Override System Functions

    /// <summary>
    /// Cells are equal when their coordinates match, whatever their board or items.
    /// </summary>
    public override bool Equals (object obj) {
        if(obj.GetType() != this.GetType()) {
            return false;
        }
        if( (obj as Cell).x != this.x) {
            return false;
        }
        if( (obj as Cell).y != this.y) {
            return false;
        }
        return true;
    }

    public override int GetHashCode ()
    {
        return x * board.width + y;
    }

    #endregion
}
