/*
 * Base for items on a cell; it stores the type tag and the owning cell, and writes the type name
 * that ItemFactory parses back.
 */
using UnityEngine;
using System.Collections;

public class Item {

	public enum ItemType {
		Pawn,
		Block,
        Goal
	}

    public Cell cell;

	public ItemType itemType;

    public Item() {

    }

    public virtual Hashtable ToHashtable() {
        Hashtable ht = new Hashtable();
        ht.Add("itemType", itemType.ToString());
        return ht;
    }
}
