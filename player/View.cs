/*
 * Turns the state of the UI components into printed text: the shown top-level panels with their
 * texts, buttons, stars and locks, plus a board grid for Screen_InGame. Describe walks a panel's
 * children once, building the printed lines and collecting the listed buttons in the same pass.
 * ShownButtons therefore returns buttons in the order Show prints them, which is how Program.Tap
 * picks the nth match. Board cells are read back from piece positions, and their digits from the
 * palette colour nearest each sprite's colour.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// What the screen would show: the panels that are shown with their texts and buttons, and the
/// board drawn from where the pawn, goal and block renderers stand.
/// </summary>
public static class View {

	public static string PathOf(Transform t) {
		// Full name from the top root down, such as Screen_Main/Button_PlayNow, which Tap matches
		// by its ending.
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}

	/// <summary>The top panels that are shown.</summary>
	static List<UIPanelBase> RootPanels() {
		// Only panels marked as showing and having no parent count; a dismissed panel stays active
		// but is left out.
		return UnityEngine.Object.FindObjectsOfType(typeof(UIPanelBase)).Cast<UIPanelBase>()
			.Where(p => p.IsShowing && p.transform.parent == null).ToList();
	}

	public static List<string> ShownPanels() {
		return RootPanels().Select(p => p.name).ToList();
	}

	public static void Show() {
		foreach (UIPanelBase panel in RootPanels()) {
			Engine.Print("== " + panel.name);
			foreach (string line in Describe(panel.transform, "", new Dictionary<string, int>(), new List<AutoSpriteControlBase>())) Engine.Print("  " + line);
			if (panel.name == "Screen_InGame") Engine.Print(DrawBoard());
		}
		// Only the example scene has a Floor, so object positions and the score print only there.
		if (GameObject.Find("Floor") == null) return;
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>().Where(t => t.name != "Main Camera")) {
			Engine.Print(t.name + " at " + t.position + (t.renderer == null ? "" : ", " + t.renderer.material.color));
		}
		Engine.Print("Score: " + GA_ExampleHighScore.Score);
	}

	/// <summary>The buttons of the panels on screen, in the order that show prints them.</summary>
	public static List<AutoSpriteControlBase> ShownButtons() {
		List<AutoSpriteControlBase> buttons = new List<AutoSpriteControlBase>();
		foreach (UIPanelBase panel in RootPanels()) Describe(panel.transform, "", new Dictionary<string, int>(), buttons);
		return buttons;
	}

	/// <summary>Buttons are shown by the path that taps them, with a number where the path repeats; they are added to buttons in that order.</summary>
	static List<string> Describe(Transform t, string path, Dictionary<string, int> seen, List<AutoSpriteControlBase> buttons) {
		List<string> lines = new List<string>();
		foreach (Transform child in t) {
			string childPath = path + child.name;
			AutoSpriteControlBase control = child.GetComponent<AutoSpriteControlBase>();
			SpriteText text = child.GetComponent<SpriteText>();
			if (control != null) {
				// Controls at a local z of 100 or more in either direction are neither printed nor
				// collected, so Tap cannot reach them.
				if (Mathf.Abs(child.localPosition.z) >= 100) continue;
				buttons.Add(control);
				string summary = Summary(child);
				UIStateToggleBtn toggle = control as UIStateToggleBtn;
				// Counts are kept per path within one panel, so a second button with the same path
				// prints as [path 2] while the first has no number.
				seen[childPath] = seen.TryGetValue(childPath, out int n) ? n + 1 : 1;
				lines.Add("[" + childPath + (seen[childPath] > 1 ? " " + seen[childPath] : "") + "]" + (toggle != null ? " state " + toggle.StateNum : "") + (summary.Length > 0 ? " " + summary : ""));
			} else if (text != null) {
				if (!text.hidden && text.Text.Length > 0) lines.Add(child.name + ": " + text.Text);
			} else if (child.GetComponent<UIListItemContainer>() != null) {
				// A list item becomes one line, its parts joined by "; ", with paths restarting
				// from the item's own name.
				lines.Add("- " + string.Join("; ", Describe(child, child.name + "/", seen, buttons)));
			} else if (child.name == "Stars") {
				lines.Add("Stars: " + StarsOf(child));
			} else if (child.name == "Lock") {
				if (Visible(child.GetComponent<PackedSprite>())) lines.Add("(locked)");
			} else {
				lines.AddRange(Describe(child, childPath + "/", seen, buttons));
			}
		}
		return lines;
	}

	/// <summary>A button's own texts, lit stars as * and unlit ones as -, and its lock when shown.</summary>
	static string Summary(Transform t) {
		List<string> parts = new List<string>();
		foreach (Transform child in t) {
			SpriteText text = child.GetComponent<SpriteText>();
			if (text != null && !text.hidden && text.Text.Length > 0) parts.Add(text.Text);
			if (child.name == "Stars" && StarsOf(child).Length > 0) parts.Add(StarsOf(child));
			if (child.name == "Lock" && Visible(child.GetComponent<PackedSprite>())) parts.Add("(locked)");
		}
		return string.Join(" ", parts);
	}

	static string StarsOf(Transform stars) {
		// A visible star prints - when its colour is grey (white included, r = g = b) and *
		// otherwise; a yellow star gives *.
		return string.Concat(stars.GetComponentsInChildren<PackedSprite>().Where(Visible)
			.Select(s => s.color.r == s.color.g && s.color.g == s.color.b ? "-" : "*"));
	}

	static bool Visible(PackedSprite sprite) {
		// A sprite with a nonzero offset or a disabled renderer counts as hidden.
		return sprite != null && sprite.offset == Vector3.zero && (sprite.renderer == null || sprite.renderer.enabled);
	}

	static IEnumerable<T> GetComponentsInChildren<T>(this Transform t) where T : Component {
		foreach (Transform child in t) {
			T c = child.GetComponent<T>();
			if (c != null) yield return c;
		}
	}

	/// <summary>The newest board, each cell as its goal's colour then its pawn's (1 to 4, . for none), ## a block.</summary>
	public static string DrawBoard() {
		// With several boards, the last one found is drawn; a missing board or game prints (no
		// board).
		BoardRenderer board = UnityEngine.Object.FindObjectsOfType(typeof(BoardRenderer)).Cast<BoardRenderer>().LastOrDefault();
		if (board == null || Game.anInstance == null) return "(no board)";
		int width = Game.anInstance.width, height = Game.anInstance.height;
		char[,] goals = new char[width, height], pawns = new char[width, height];
		bool[,] blocks = new bool[width, height];
		foreach (Transform piece in board.transform) {
			// Piece centres sit at cell + 0.5 with y going negative downward, so localPosition
			// (2.5, -1.5) gives cell x = 2, y = 1; pieces outside the game's width and height are
			// skipped.
			int x = Mathf.RoundToInt(piece.localPosition.x - 0.5f), y = Mathf.RoundToInt(-piece.localPosition.y - 0.5f);
			if (x < 0 || y < 0 || x >= width || y >= height) continue;
			if (piece.GetComponent<BlockRenderer>() != null) blocks[x, y] = true;
			if (piece.GetComponent<GoalRenderer>() != null) goals[x, y] = Digit(piece.GetComponent<PackedSprite>().color);
			if (piece.GetComponent<PawnRenderer>() != null) pawns[x, y] = Digit(piece.GetComponent<PackedSprite>().color);
		}
		List<string> rows = new List<string>();
		for (int y = 0; y < height; y++) {
			string row = "";
			for (int x = 0; x < width; x++) {
				// Each cell is a space and two characters: the goal digit, then the pawn digit,
				// with '.' for an unset cell (char 0), or ## for a block. A goal of colour 2 with
				// no pawn gives 2.
				row += " " + (blocks[x, y] ? "##" : (goals[x, y] == 0 ? '.' : goals[x, y]) + "" + (pawns[x, y] == 0 ? '.' : pawns[x, y]));
			}
			rows.Add(row);
		}
		return string.Join("\n", rows);
	}

	static char Digit(Color c) {
		int best = 0;
		for (int i = 1; i < Scenes.Palette.Length; i++) {
			// Picks the nearest palette colour by summed channel difference; ties keep the lower
			// index, and index 0 prints as '1'.
			if (Distance(Scenes.Palette[i], c) < Distance(Scenes.Palette[best], c)) best = i;
		}
		return (char)('1' + best);
	}

	static float Distance(Color a, Color b) {
		return Mathf.Abs(a.r - b.r) + Mathf.Abs(a.g - b.g) + Mathf.Abs(a.b - b.b);
	}
}
