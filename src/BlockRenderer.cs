/*
 * Positions a block's sprite on the board grid and removes its edge pieces on sides where the
 * neighbouring cell is blocked. BoardRenderer creates it, assigns block and calls ShowBoard, which
 * slides the block in from one board width to the left. Update trims the walls once, as soon as
 * block is set, but only places the block each frame after that slide has finished.
 */
using UnityEngine;
using System.Collections;

public class BlockRenderer : MonoBehaviour {
	public BoardRenderer boardRenderer;
	/// <summary>
	/// Assigned by BoardRenderer right after AddComponent, so Update and DoShowBoard both wait
	/// while it is still null.
	/// </summary>
	public Block block;
	private Transform trans;
	private bool nameChanged = false;
	/// <summary>
	/// Indexes this object's children by name; UpdateWalls looks up the pieces named "Up", "Down",
	/// "Left" and "Right" in it.
	/// </summary>
	private ObjectMapper mapper;
	private bool isShowing;
	private bool wallsHandled = false;

	public void Awake () {
		trans = transform;
		mapper = new ObjectMapper ();
		mapper.MapAll (gameObject);
	}
	
	public void Update () {
		if (block == null)
			return;

		// Runs before the isShowing check, so the walls are trimmed on the first frame that block
		// is set, even during the slide-in.
		UpdateWalls ();

		if (!isShowing)
			return;
		// Maps cell (x, y) to the centre of its unit square, with rows growing downward as
		// negative y; cell (2, 3) lands at (2.5, -3.5, -1.4).
		trans.localPosition = new Vector3 (block.cell.x + 0.5f, -block.cell.y - 0.5f, -1.4f);
		if (!nameChanged && block != null && block.cell != null) {
			gameObject.name = "Block " + block.cell.x + "_" + block.cell.y;
			nameChanged = true;
		}
	}

	private void UpdateWalls() {
		if (wallsHandled)
			return;
		// Set before any work, so the neighbour checks run once per renderer.
		wallsHandled = true;

		Cell cellUp = block.cell.board.GetNeighbourUp (block.cell);
		if (cellUp != null && cellUp.IsBlocked ()) {
			// A null neighbour keeps its wall; only a neighbour that reports IsBlocked loses the
			// shared side.
			Destroy(mapper.gameObjects["Up"]);
		}

		Cell cellDown = block.cell.board.GetNeighbourDown (block.cell);
		if (cellDown != null && cellDown.IsBlocked ()) {
			Destroy(mapper.gameObjects["Down"]);
		}

		Cell cellLeft = block.cell.board.GetNeighbourLeft (block.cell);
		if (cellLeft != null && cellLeft.IsBlocked ()) {
			Destroy(mapper.gameObjects["Left"]);
		}

		Cell cellRight = block.cell.board.GetNeighbourRight (block.cell);
		if (cellRight != null && cellRight.IsBlocked ()) {
			Destroy(mapper.gameObjects["Right"]);
		}
	}
	
	public void ShowBoard () {
		StartCoroutine (DoShowBoard ());	
	}

	IEnumerator DoShowBoard () {
		while (block == null)
			yield return true;
		// Starts one board width left of its cell; on a 6-wide board, cell x 2 starts at x -3.5.
		trans.localPosition = new Vector3 (block.cell.x + 0.5f - block.cell.board.width, -block.cell.y - 0.5f, -1.4f);
		Vector3 goalPosition = new Vector3 (block.cell.x + 0.5f, -block.cell.y - 0.5f, -1.4f);
		while (true) {
			// Each frame covers a fraction, deltaTime * 20, of the remaining gap; the loop ends
			// once Unity's approximate Vector3 equality holds.
			trans.localPosition = Vector3.Lerp(trans.localPosition, goalPosition, Time.deltaTime * 20f);
			if (trans.localPosition == goalPosition)
				break;
			yield return new WaitForEndOfFrame();
		}
		isShowing = true;
	}
}
