/*
 * Builds and animates the visual board for a Board. Setup finds the camera and background, hooks
 * board.onLoad, scales the board and parks it one board width to the left. LoadPieces then spawns
 * renderers for pawns, goals, blocks and, if a prefab is set, cells, and ShowBoard slides the
 * board to the origin while each piece runs its own entry animation. HideBoard slides it out to
 * the right and destroys it. The remaining methods forward solved and restart events to the pieces
 * and save a screenshot of the background area.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;

public class BoardRenderer : MonoBehaviour {
	
	/// <summary>
	/// Invoked once the board reaches the origin in ShowBoard, before the pawns have finished their
	/// own entry.
	/// </summary>
	public Action onNewBoardTransitionEnd;
	private Board board;

	public GameObject pawnPrefab;
	public GameObject goalPrefab;
	public GameObject blockPrefab;
	public GameObject cellPrefab;
	
	public GameObject background;
	
	/// <summary>
	/// Indexed by the pawn and goal colour numbers to tint their sprites.
	/// </summary>
	public Color[] palette;
	
	private PawnRenderer[] pawnRenderers;
	private GoalRenderer[] goalRenderers;
	private BlockRenderer[] blockRenderers;
	private CellRenderer[] cellRenderers;

	/// <summary>
	/// Set by SetupSize to the board's scaled width along x; Setup negates it to start on the left,
	/// and CloseBoard moves to it on the right.
	/// </summary>
	private Vector3 outOfScreen;

	private float timeForTransition = 0.2f;
	
	private Sinus sine;
	
	public Camera cam;

	/// <summary>
	/// File name only; TakeScreenshot puts it under Application.persistentDataPath.
	/// </summary>
	public static readonly string IMAGE_PATH = "Screenshot.png";

	public void Setup (Board board) {
		cam = GameObject.Find ("Main Camera").GetComponent<Camera>();
		this.board = board;

		// Searches the children of the grandparent; if none is named "Background", the field keeps
		// its assigned value.
		foreach (Transform child in transform.parent.parent) {
			if (child.gameObject.name == "Background") {
				background = child.gameObject;
				break;
			}
		}

		board.onLoad = OnLoad;
		
		SetupSize ();
		// Must follow SetupSize, which computes outOfScreen.
		transform.localPosition = new Vector3 (outOfScreen.x * -1, outOfScreen.y, outOfScreen.z);
		
		StartCoroutine (LoadPieces ());
	}
	
	IEnumerator LoadPieces () {
		yield return new WaitForEndOfFrame();
		pawnRenderers = new PawnRenderer[board.numberOfPawns];
		int i = 0;
		if (board.pawns != null) {
			foreach (Pawn pawn in board.pawns) {
				GameObject go = (GameObject) Instantiate (pawnPrefab, transform.position, Quaternion.identity);
				go.transform.parent = transform;
				go.transform.localScale = Vector3.one * 0.02250022f;
				PawnRenderer pawnRenderer = go.AddComponent<PawnRenderer>();
				pawnRenderer.boardRenderer = this;
				pawnRenderer.pawn = pawn;
				pawnRenderers[i++] = pawnRenderer;
			}
		}
		goalRenderers = new GoalRenderer[board.numberOfPawns];
		i = 0;
		if (board.goals != null) {
			foreach (Goal goal in board.goals) {
				GameObject go = (GameObject) Instantiate (goalPrefab, transform.position, Quaternion.identity);
				go.transform.parent = transform;
				go.transform.localScale = Vector3.one * 0.02250022f;
				GoalRenderer goalRenderer = go.AddComponent<GoalRenderer>();
				goalRenderer.boardRenderer = this;
				goalRenderer.goal = goal;
				goalRenderers[i++] = goalRenderer;
			}
		}
		blockRenderers = new BlockRenderer[board.numberOfBlocks];
		i = 0;
		if (board.blocks != null) {
			foreach (Block block in board.blocks) {
				GameObject go = (GameObject) Instantiate (blockPrefab, transform.position, Quaternion.identity);
				go.transform.parent = transform;
				go.transform.localScale = Vector3.one * 0.02250022f;
				BlockRenderer blockRenderer = go.AddComponent<BlockRenderer>();
				blockRenderer.boardRenderer = this;
				blockRenderer.block = block;
				blockRenderers[i++] = blockRenderer;
			}
		}
		if (cellPrefab != null) {
			// Flattened row by row: on a 4-wide board, cell (1, 2) goes to index 2 * 4 + 1 = 9.
			cellRenderers = new CellRenderer[board.width * board.height];
			for (int x = 0; x < board.width; x++) {
				for (int y = 0; y < board.height; y++) {
					GameObject go = (GameObject) Instantiate (cellPrefab);
					go.transform.parent = transform;
					go.transform.localScale = Vector3.one * 0.02250022f;
					CellRenderer cellRenderer = go.AddComponent<CellRenderer>();
					cellRenderer.boardRenderer = this;
					cellRenderer.cell = board.cells[x,y];
					cellRenderers[y*board.width + x] = cellRenderer;
				}
			}
		}
		// Started only after every array is filled, because ShowBoard iterates them.
		StartCoroutine (ShowBoard ());
	}

	void OnLoad () {
		if (ServerData.debugLog)
		Debug.Log ("Board Renderer on load");
		// Pushes every piece 10 units along negative z.
		foreach (Transform child in gameObject.transform)
			child.localPosition += new Vector3 (0, 0, -10);
	}
	
	public void BoardSolved () {
		// Only pawns and goals react; blocks have no solved state.
		foreach (PawnRenderer pawnRenderer in pawnRenderers) {
			pawnRenderer.Solved ();
		}
		foreach (GoalRenderer goalRenderer in goalRenderers) {
			goalRenderer.Solved ();
		}
	}

	IEnumerator ShowBoard () {
		foreach (PawnRenderer pawnRenderer in pawnRenderers)
			pawnRenderer.ShowBoard ();
		foreach (GoalRenderer goalRenderer in goalRenderers)
			goalRenderer.ShowBoard ();
		foreach (BlockRenderer blockRenderer in blockRenderers)
			blockRenderer.ShowBoard ();
		
		float startTime = Time.time;
		Vector3 startPos = transform.localPosition;
		while (true) {
			// Eases from the parked position to the origin over timeForTransition, 0.2 s.
			transform.localPosition = Mathfx.QuadraticEase (Time.time - startTime, startPos, Vector3.zero - startPos, timeForTransition);
			yield return true;
			// Checked after the yield, then snapped exactly to zero so rounding in the ease leaves
			// no offset.
			if (Time.time - startTime >= timeForTransition) {
				transform.localPosition = Vector3.zero;
				break;
			}
		}

		if (onNewBoardTransitionEnd != null)
			onNewBoardTransitionEnd ();

		// Keeps the coroutine alive until every pawn reports finishedTransition, polling once per
		// frame.
		bool cont = true;
		while (cont) {
			cont = false;
			foreach (PawnRenderer pawnRenderer in pawnRenderers) {
				if (!pawnRenderer.finishedTransition)
					cont = true;
			}
			yield return true;
		}
	}

	public void HideBoard () {
		StartCoroutine (CloseBoard ());
	}

	IEnumerator CloseBoard () {
		float startTime = Time.time;
		Vector3 startPos = transform.localPosition;
		while (true) {
			transform.localPosition = Mathfx.QuadraticEase (Time.time - startTime, startPos, outOfScreen - startPos, timeForTransition);
			yield return true;
			if (Time.time - startTime >= timeForTransition) {
				transform.localPosition = outOfScreen;
				// Stays off-screen for 3 s before the object, and with it every spawned piece, is
				// destroyed.
				yield return new WaitForSeconds(3);
				Destroy(gameObject);
				break;
			}
		}
	}
	
	private void SetupSize () {
		Camera aCam = Camera.main;
		// orthographicSize * 2 is the view height and times aspect the view width, so the board is
		// scaled to a third of the view width, with the aspect capped at 2/3. For size 5 and
		// aspect 0.5625: 10 * 0.5625 * 0.33333 ≈ 1.875.
		float minRatio = Mathf.Min (aCam.aspect, 0.6666667f);
		float newScale = aCam.orthographicSize * 2 * minRatio * 0.33333f;
		transform.localScale = new Vector3 (1, 1, 1) * newScale;
		transform.localPosition = Vector3.zero;
		// With scale 1.875 and a 6-wide board, x is 11.25; y and z are 0 because the position was
		// just reset.
		outOfScreen = new Vector3 (transform.localScale.x * board.width, transform.localPosition.y, transform.localPosition.z);
	}

	public void Restart () {
		foreach (PawnRenderer pawnRenderer in pawnRenderers) {
			pawnRenderer.Restart ();
		}
		foreach (GoalRenderer goalRenderer in goalRenderers) {
			goalRenderer.Restart ();
		}
	}

	/// <summary>
	/// Compares by reference and returns null when no renderer holds that goal.
	/// </summary>
	public GoalRenderer GetGoalRendererForGoal (Goal goal) {
		foreach (GoalRenderer goalRenderer in goalRenderers)
			if (goalRenderer.goal == goal)
				return goalRenderer;
		return null;
	}

	public IEnumerator TakeScreenshotOfInitialPosition () {
		Debug.LogWarning ("Screenshot");
		foreach (PawnRenderer pawnRenderer in pawnRenderers) {
			pawnRenderer.PutInInitPosition ();
		}

		// Lets the frame render with pawns at their start slots before ReadPixels copies it.
		yield return new WaitForEndOfFrame ();

		TakeScreenshot (IMAGE_PATH);
	}

	public void TakeScreenshot (string name) {
		// Converts the background's world bounds to a screen rectangle, trimmed by 2 pixels in
		// height.
		Vector3 minVector = Camera.main.WorldToScreenPoint (background.renderer.bounds.min);
	    Vector3 maxVector = Camera.main.WorldToScreenPoint(background.renderer.bounds.max);
		Rect bounds = new Rect( minVector.x, minVector.y, maxVector.x - minVector.x, maxVector.y - minVector.y - 2);
		Texture2D im = new Texture2D ((int) bounds.width, (int) bounds.height, TextureFormat.RGB24, true);
		// Copies from the active render target into the texture at (0, 0); this needs a finished
		// frame, which the caller's WaitForEndOfFrame provides.
		im.ReadPixels (bounds, 0, 0);
		im.Apply ();

		Texture2D scaled = new Texture2D (im.width / 2, im.height / 2);
		// Mip level 1 is half size in each dimension, matching scaled: a 400x300 capture gives
		// 200x150. It exists because im was created with mipmaps on.
		scaled.SetPixels (im.GetPixels (1));
		scaled.Apply ();

		byte[] imBytes = scaled.EncodeToPNG ();
		Destroy (im);
		Destroy (scaled);

		string path = Application.persistentDataPath + "/" + name;
		
		// Overwrites any file already at that path.
		File.WriteAllBytes(path, imBytes);

		Debug.Log (path);
	}
}
