/*
 * A goal marker with a colour that serializes that colour and counts as solved only when a pawn of
 * the same colour stands in its cell.
 */
using UnityEngine;
using System.Collections;

public class Goal : Item {

	public int color;

	public Goal() {
		itemType = ItemType.Goal;
	}

	public Goal(Hashtable ht) {
		itemType = ItemType.Goal;
		color = (int)UVUtil.ToLong( ht["color"] );
	}

	public override Hashtable ToHashtable() {
		Hashtable ht = base.ToHashtable();
		ht.Add("color", color);
		return ht;
	}

    public bool IsSolved() {
        // A goal not placed in any cell is never solved.
        if(cell == null) {
            return false;
        }
        Pawn pawn = cell.GetPawn();
        if(pawn == null) {
            return false;
        }
        return pawn.color == color;
    }
}
