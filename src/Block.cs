using System.Collections;

/// <summary>
/// A wall piece; a cell holding one takes no pawn, goal or other block.
/// </summary>
public class Block : Item {

	public Block() {
		itemType = ItemType.Block;
	}

	public Block(Hashtable ht) {
		itemType = ItemType.Block;
	}
}
