/*
 * A pawn with a colour that serializes that colour along with its type tag.
 */
using System.Collections;

public class Pawn : Item {

	public int color;

    public Pawn() {
        itemType = ItemType.Pawn;
    }

    public Pawn(Hashtable ht) {
        itemType = ItemType.Pawn;
        color = (int)UVUtil.ToLong( ht["color"] );
    }

    public override Hashtable ToHashtable() {
        Hashtable ht = base.ToHashtable();
        ht.Add("color", color);
        return ht;
    }

    /// <summary>
    /// Equality is by colour alone, so pawns of the same colour are interchangeable in board
    /// comparisons; the hash code matches this by returning the colour.
    /// </summary>
    public override bool Equals (object obj) {
        if(obj.GetType() != this.GetType()) {
            return false;
        }
        if( (obj as Pawn).color != this.color) {
            return false;
        }
        return true;
    }

    public override int GetHashCode ()
    {
        return color;
    }

}
