/*
 * Turns an item Hashtable back into a Block, Pawn or Goal by reading the type name that
 * Item.ToHashtable writes.
 */
using UnityEngine;
using System.Collections;
using System;

public class ItemFactory {

	public ItemFactory () {
	}

    public Item CreateItem(Hashtable ht) {
        // Enum.Parse throws for a name that is not an ItemType member.
        Item.ItemType itemType = (Item.ItemType)Enum.Parse( typeof( Item.ItemType ), ht["itemType"].ToString() );
        Item item = null;
        switch(itemType) {
            case Item.ItemType.Block:
                item = new Block( ht );
                break;
            case Item.ItemType.Pawn:
                item = new Pawn( ht );
                break;
            case Item.ItemType.Goal:
                item = new Goal( ht );
                break;
        }
        return item;
    }

}
