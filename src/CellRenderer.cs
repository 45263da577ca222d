/*
 * Places a cell's sprite at its grid corner (x, -y), at z 10 behind the pieces, and names the
 * object once the cell is known.
 */
using UnityEngine;

public class CellRenderer : MonoBehaviour {
	public BoardRenderer boardRenderer;
	public Cell cell;
	private Transform trans;
	private bool nameChanged = false;

	public void Awake () {
		trans = transform;
	}
	
	public void Update () {
		if (cell == null)
			return;
		trans.localPosition = new Vector3 (cell.x, -cell.y, 10);
		if (!nameChanged && cell != null) {
			gameObject.name = "Cell " + cell.x + "_" + cell.y;
			nameChanged = true;
		}
	}
}
