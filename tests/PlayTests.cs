/*
 * xUnit tests that play the game through its own scenes: most start with World.Launch and
 * World.Play on a pack and level, then feed keys, taps and swipes and check the board, the
 * on-screen texts, the shown popups and the saved stars. Board states are compared through
 * ToPawnsSignature, or through Expected, which redraws a Board as the text that View.DrawBoard
 * gives. Several tests use an AStarSolver, added as a component of a throwaway GameObject, as the
 * reference, and replay its solution list with Board.Move. The tool tests start PackMaker or
 * LevelSwitcher with name=value fields, call World.Run(0.1f) up to 600 times until the log shows
 * the awaited line, and decode the logged JSON array with MiniJSON.
 */
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 1 to 9: playing a board, from the start program's scenes.</summary>
public class PlayTests {

	/// <summary>The board as the game holds it, in the start program's drawing.</summary>
	static string Expected(Board board) {
		// Each row y is the cells x = 0 to width-1 joined, and rows are joined by newlines; a
		// blocked cell gives " ##", any other gives a space, the goal's colour plus one or ".",
		// then the pawn's colour plus one or ".". For example, a goal of colour 0 under a pawn of
		// colour 1 gives " 12", and an empty cell gives " ..".
		return string.Join("\n", Enumerable.Range(0, board.height).Select(y => string.Concat(Enumerable.Range(0, board.width).Select(x => {
			Cell c = board.cells[x, y];
			if (c.IsBlocked()) return " ##";
			return " " + (c.GetGoal() == null ? "." : (c.GetGoal().color + 1).ToString()) + (c.GetPawn() == null ? "." : (c.GetPawn().color + 1).ToString());
		}))));
	}

	[Fact]
	public void PlayingALevelToPerfectSavesItsStarsAndUnlocksTheNext() {
		World.Launch();
		Game game = World.Play(0, 1);
		// The view's drawing must match the game's board both before and after the solution is
		// played.
		Assert.Equal(Expected(game.board), View.DrawBoard());
		World.Solve(game);
		Assert.Equal(Expected(game.board), View.DrawBoard());
		Assert.True(game.board.IsSolved());
		// The assertions expect level 1 of pack 0 to be solved in one move out of 8, which earns
		// three stars, the "Perfect!" title and an unlocked level 2.
		Assert.Equal("moves 1/8", World.Text("Screen_InGame/Text_Current"));
		Assert.True(World.Shown("Popup_LevelEnd_02"));
		Assert.Equal("Perfect!", World.Text("Popup_LevelEnd_02/Text_Title"));
		Assert.Equal(3, game.pack.GetStarsForLevel(1));
		Assert.False(game.pack.IsLevelLocked(2));
		World.NoExceptions();
	}

	[Fact]
	public void ASwipePlaysTheMoveOfItsLongerAxis() {
		World.Launch();
		Game game = World.Play(0, 1);
		string before = game.board.ToPawnsSignature();
		Board expected = game.board.Clone();
		expected.Move(Board.Movement.Right);
		// The swipe's horizontal part (200) is longer than its vertical part (30), so it must play
		// the same move as the clone moved Right, and count as one move.
		Program.Swipe(200, -30);
		World.Run(1);
		Assert.NotEqual(before, game.board.ToPawnsSignature());
		Assert.Equal(expected.ToPawnsSignature(), game.board.ToPawnsSignature());
		Assert.Equal(1, game.moves);
	}

	[Fact]
	public void RestartPutsThePawnsBackAndEveryFifthPromptsHintsOnce() {
		World.Launch();
		Game game = World.Play(0, 3);
		string start = game.board.ToPawnsSignature();
		Assert.True(game.board.InInitialState());
		// Two moves, the second picked by World.Wander, so that the board has left its initial
		// state before the restart.
		World.Key(KeyCode.LeftArrow);
		World.Key(World.Arrow(World.Wander(game.board)));
		Assert.False(game.board.InInitialState());
		World.Key(KeyCode.R);
		Assert.Equal(start, game.board.ToPawnsSignature());
		Assert.True(game.board.InInitialState());
		Assert.Equal(0, game.moves);
		Assert.Equal("moves 0/" + game.GetMaxMovesForLevel(), World.Text("Screen_InGame/Text_Current"));
		// The R above was the first restart and these taps are the second to fourth, so the next R
		// is the fifth and must bring up the hints tutorial.
		for (int i = 0; i < 3; i++) World.Tap("Screen_InGame/Button_Refresh");
		Assert.False(World.Shown("Popup_HintsTutorial"));
		World.Key(KeyCode.R);
		Assert.True(World.Shown("Popup_HintsTutorial"));
		// After World.Run(3) the tutorial popup is expected to have closed by itself.
		World.Run(3);
		Assert.False(World.Shown("Popup_HintsTutorial"));
		// Restarts six to ten: the tenth is again a multiple of five, yet the popup stays hidden,
		// as it is offered once.
		for (int i = 0; i < 5; i++) World.Key(KeyCode.R);
		Assert.False(World.Shown("Popup_HintsTutorial"));
		World.NoExceptions();
	}

	[Fact]
	public void AgainOnTheLevelEndPopupRestartsTheBoard() {
		World.Launch();
		Game game = World.Play(0, 3);
		World.Solve(game);
		World.Tap("Popup_LevelEnd_02/Button_Again");
		Assert.False(game.board.IsSolved());
		Assert.Equal(0, game.moves);
		Assert.True(game.activeControls);
	}

	[Fact]
	public void AHintPlaysTheSolversFirstMoveAndSpendsOne() {
		World.Launch();
		Game game = World.Play(0, 5);
		// The solver's first move on the untouched board is what the hint button must play; the
		// hint count then reads 9, one fewer than the 10 that the unsolvable case below keeps.
		AStarSolver solver = new GameObject("s").AddComponent<AStarSolver>();
		solver.Solve(game.board);
		Board expected = game.board.Clone();
		expected.Move(solver.solution[0]);
		World.Tap("Screen_InGame/Button_Hints");
		Assert.Equal(expected.ToPawnsSignature(), game.board.ToPawnsSignature());
		Assert.Equal(9, ServerData.instance.GetHints());
		// The pack-name text is expected to carry the remaining hint count, 9, inside colour
		// markup.
		Assert.Equal("[#fe7474]+9[#ffffff]?", World.Text("Screen_InGame/Text_PackName"));
		World.NoExceptions();
	}

	[Fact]
	public void AHintWithTooFewMovesLeftOffersARestart() {
		World.Launch();
		Game game = World.Play(0, 5);
		while (game.moves < game.GetMaxMovesForLevel()) World.Key(World.Arrow(World.Wander(game.board)));
		World.Tap("Screen_InGame/Button_Hints");
		Assert.True(World.Shown("Popup_StateUnsolvable"));
		Assert.Equal("Not enough moves left", World.Text("Popup_StateUnsolvable/Text_Body"));
		World.Tap("Popup_StateUnsolvable/Button_OK");
		// OK restarts the board, and no hint is spent on the unsolvable state.
		Assert.Equal(0, game.moves);
		Assert.Equal(10, ServerData.instance.GetHints());
	}

	[Fact]
	public void WithoutHintsTheInviteOfferComesFirstThenTheHintStore() {
		World.Launch();
		// With no hints, the first tap goes to a device alert about free hints; answering "Later"
		// and running a frame leads on to the hint store.
		ServerData.instance.SetHints(0);
		World.Play(0, 2);
		World.Tap("Screen_InGame/Button_Hints");
		Assert.Contains(World.Log, l => l.StartsWith("[Device] Alert: Free hints"));
		Assert.True(DeviceDialog.Answer("Later"));
		World.Run(1);
		Assert.True(World.Shown("Popup_GetHints"));
		World.Tap("Popup_GetHints/Button_Close");
		// Once free hints have been received, the invite offer is skipped and the tap opens the
		// hint store at once.
		InvitesManager.GetInstance().receivedFreeHints = true;
		World.Tap("Screen_InGame/Button_Hints");
		Assert.True(World.Shown("Popup_GetHints"));
	}

	[Fact]
	public void NextGoesOnOrStopsAtALockedLevelTheTrialOrThePackEnd() {
		World.Launch();
		Game game = World.Play(0, 1);
		// Level 2 is still locked before level 1 is solved, so Next first shows the locked popup;
		// after solving, Next moves on to level 2.
		World.Tap("Screen_InGame/Button_NextLevel");
		Assert.True(World.Shown("Popup_NextLevelIsLocked"));
		World.Tap("Popup_NextLevelIsLocked/Button_OK");
		World.Solve(game);
		World.Tap("Popup_LevelEnd_02/Button_Next");
		Assert.Equal(2, game.level);
		Assert.Equal("Level 2", World.Text("Screen_InGame/Text_LevelAndNumber"));
	}

	[Fact]
	public void ThePacksThatOpenWithoutAPurchaseHoldAHundredLevels() {
		World.Fresh();
		// Stored before the first scene is built, so the game reads this progress value when it
		// starts.
		PlayerPrefs.SetInt("MostProgressiveLevel", 1012);
		Scenes.BuildFirstScene();
		World.Run(4);
		foreach (int[] packAndLevel in new[] { new[] { 0, 51 }, new[] { 1, 11 } }) {
			Game game = World.Play(packAndLevel[0], packAndLevel[1]);
			Assert.Equal(Expected(game.board), View.DrawBoard());
			World.Solve(game);
			Assert.True(game.board.IsSolved());
			// Escape and the two Back taps return to the pack list before the next pack and level
			// are played.
			World.Key(KeyCode.Escape);
			World.Tap("Screen_Pack/Button_Back");
			World.Tap("Screen_LevelPacks/Button_Back");
		}
		// Next after level 100 of pack 0 shows the pack-end popup instead of a level, and its
		// replay button goes back to the pack screen.
		World.Solve(World.Play(0, 100));
		World.Tap("Popup_LevelEnd_02/Button_Next");
		Assert.True(World.Shown("Popup_PackEnd"));
		World.Tap("Popup_PackEnd/Button_ReplayPack");
		Assert.True(World.Shown("Screen_Pack"));
		World.NoExceptions();
	}

	[Fact]
	public void ALockedPackOffersThePurchaseAfterItsTrialLevels() {
		World.Launch();
		LevelPack pack = PackManager.GetInstance().levelPacks[1];
		// Level 10 of pack 1 is unlocked by hand; after solving it, Next is expected to offer the
		// purchase popup with both prices instead of level 11.
		pack.UnlockLevel(10);
		Game game = World.Play(1, 10);
		World.Solve(game);
		World.Tap("Popup_LevelEnd_02/Button_Next");
		Assert.True(World.Shown("Popup_TryPack_02"));
		Assert.Equal("$1.99", World.Text("Popup_TryPack_02/Text_Right"));
		Assert.Equal("$9.99", World.Text("Popup_TryPack_02/Text_Right_All"));
		World.Tap("Popup_TryPack_02/Button_Close");
		Assert.True(World.Shown("Screen_LevelPacks"));
		World.NoExceptions();
	}

	[Fact]
	public void TheSolverFindsAShortestSolution() {
		Board board = new Board();
		// The tenth entry (index 9) of pack3's level list must take 12 moves, and replaying them
		// must solve the board.
		board.LoadHT((Hashtable)((ArrayList)MiniJSON.jsonDecode(File.ReadAllText(Path.Combine(Resources.Folder, "LevelPacks/pack3.unity.txt"))))[9]);
		AStarSolver solver = new GameObject("s").AddComponent<AStarSolver>();
		solver.Solve(board);
		Assert.Equal(12, solver.solution.Count);
		foreach (Board.Movement m in solver.solution) board.Move(m);
		Assert.True(board.IsSolved());
	}

	[Fact]
	public void TheTutorialFollowsTheFirstMovesOfLevelsOneAndTwo() {
		World.Launch();
		Game game = World.Play(0, 1);
		Assert.True(World.Shown("Popup_Tutorial_01"));
		// The one Right move solves level 1, so the level-end popup's Next can be tapped and leads
		// to level 2 and its tutorial.
		World.Key(KeyCode.RightArrow);
		Assert.True(World.Shown("Popup_Tutorial_02"));
		Assert.False(World.Shown("Popup_Tutorial_01"));
		World.Tap("Popup_LevelEnd_02/Button_Next");
		Assert.True(World.Shown("Popup_Tutorial_03"));
		World.Key(KeyCode.DownArrow);
		Assert.True(World.Shown("Popup_Tutorial_04"));
		Assert.False(World.Shown("Popup_Tutorial_03"));
	}

	[Fact]
	public void RandomBoardsAreSolvableAndNotSolvedAtTheStart() {
		Board board = new Board(4, 4, 3, 3, 2);
		// SetupNewRandom must report success and leave an unsolved board that the solver's moves
		// then solve.
		Assert.True(board.SetupNewRandom());
		Assert.False(board.IsSolved());
		AStarSolver solver = new GameObject("s").AddComponent<AStarSolver>();
		solver.Solve(board);
		foreach (Board.Movement m in solver.solution) board.Move(m);
		Assert.True(board.IsSolved());
	}

	[Fact]
	public void PackMakerLogsBoardsOfTheAskedSolutionLengths() {
		World.Fresh();
		// moves=2,5 asks for two boards, whose solver solutions must be 2 and 5 moves long, in
		// that order.
		Program.Start<PackMaker>(new[] { "width=3", "height=3", "numberOfPawns=3", "numberOfColors=2", "minMoves=1", "moves=2,5", "loadFormMovesArray=true" });
		for (int i = 0; i < 600 && !World.Log.Contains("Generated 2 boards"); i++) World.Run(0.1f);
		ArrayList boards = (ArrayList)MiniJSON.jsonDecode(World.Log.Single(l => l.StartsWith("[{")));
		Assert.Equal(2, boards.Count);
		Assert.Contains("Generated 2 boards", World.Log);
		AStarSolver solver = new GameObject("s").AddComponent<AStarSolver>();
		int[] lengths = boards.Cast<Hashtable>().Select(ht => { Board b = new Board(); b.LoadHT(ht); solver.Solve(b); return solver.solution.Count; }).ToArray();
		Assert.Equal(new[] { 2, 5 }, lengths);
	}

	[Fact]
	public void LevelSwitcherSwapsTwoLevelsOrReplacesOneWithABoardOfTheAskedMoves() {
		ArrayList pack = (ArrayList)MiniJSON.jsonDecode(((TextAsset)Resources.Load("LevelPacks/pack0.unity")).text);
		// Level numbers count from 1, so levels 2 and 5 are the list's indices 1 and 4, which must
		// swap places.
		ArrayList swapped = Switched("switchLevel=2", "withLevel=5");
		Assert.Equal(Loaded(pack[4]).HashKey(), Loaded(swapped[1]).HashKey());
		Assert.Equal(Loaded(pack[1]).HashKey(), Loaded(swapped[4]).HashKey());
		// switchLevel=3 with moves=5 replaces index 2 by a new board that the solver solves in 5
		// moves.
		Board board = Loaded(Switched("switchLevel=3", "moves=5")[2]);
		AStarSolver solver = new GameObject("s").AddComponent<AStarSolver>();
		solver.Solve(board);
		Assert.Equal(5, solver.solution.Count);
	}

	/// <summary>
	/// Starts LevelSwitcher on pack0 in a fresh world and waits for the logged JSON array; Single
	/// fails if no such line or more than one is logged.
	/// </summary>
	static ArrayList Switched(params string[] fields) {
		World.Fresh();
		Program.Start<LevelSwitcher>(fields.Append("originalPack=LevelPacks/pack0.unity"));
		for (int i = 0; i < 600 && !World.Log.Any(l => l.StartsWith("[{")); i++) World.Run(0.1f);
		return (ArrayList)MiniJSON.jsonDecode(World.Log.Single(l => l.StartsWith("[{")));
	}

	static Board Loaded(object level) {
		Board board = new Board();
		board.LoadHT((Hashtable)level);
		return board;
	}

	[Fact]
	public void TheScreenshotOfTheStartPositionIsAPng() {
		World.Launch();
		Game game = World.Play(0, 4);
		World.Key(KeyCode.LeftArrow);
		// The screenshot is taken after one move; the file's first four bytes are compared, and
		// the log must name the file's full path.
		game.StartCoroutine(game.boardRenderer.TakeScreenshotOfInitialPosition());
		World.Run(0.1f);
		byte[] png = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, BoardRenderer.IMAGE_PATH));
		Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4).ToArray());
		Assert.Contains(Application.persistentDataPath + "/Screenshot.png", World.Log);
	}
}
