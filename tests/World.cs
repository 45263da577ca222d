using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh game world for each test: the engine emptied, the game's statics as at launch, empty
/// PlayerPrefs, the settings server's replacement in stubs/server; then the start program's scenes.
/// </summary>
public static class World {
	static Dictionary<FieldInfo, object> launchStatics;
	public static List<string> Log = new List<string>();

	static World() {
		string dir = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "stubs", "server"))) dir = Path.GetDirectoryName(dir);
		Environment.SetEnvironmentVariable("GAME_SERVER_DIR", Path.Combine(dir, "stubs", "server"));
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId));
		Engine.Output = line => Log.Add(line);
		launchStatics = typeof(Game).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
			.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			.Where(f => !f.IsInitOnly && !f.IsLiteral).ToDictionary(f => f, f => f.GetValue(null));
	}

	/// <summary>An empty world: no objects, launch statics, no saved options.</summary>
	public static void Fresh() {
		foreach (KeyValuePair<FieldInfo, object> pair in launchStatics) pair.Key.SetValue(null, pair.Value);
		Engine.Reset();
		PlayerPrefs.DeleteAll();
		Log.Clear();
		UnityEngine.Random.seed = 7;
	}

	/// <summary>The game launched from the start program's first scene, on its main menu.</summary>
	public static void Launch() {
		Fresh();
		Scenes.BuildFirstScene();
		Run(4);
		Assert.Contains("Screen_Main", View.ShownPanels());
	}

	public static void Run(float seconds) { Program.Advance(seconds); }

	public static void Tap(string path, int n = 1) {
		Assert.True(Program.Tap(path, n), "tap " + path);
		Run(1);
	}

	public static void Key(KeyCode key) {
		Input.PressKey(key);
		Run(1);
	}

	public static bool Shown(string panel) { return View.ShownPanels().Contains(panel); }

	public static string Text(string path) { return GameObject.Find(path).GetComponent<SpriteText>().Text; }

	/// <summary>Plays level n of pack p (p from 0) from the main menu, past the board's slide-in.</summary>
	public static Game Play(int pack, int level) {
		PackManager.GetInstance().levelPacks[pack].UnlockLevel(level);
		Tap("Screen_Main/Button_PlayNow");
		Tap("Button_Pack_01(Clone)/Button", pack + 1);
		if (Shown("Popup_TryPack_01")) Tap("Popup_TryPack_01/Button_Trial");
		Tap("Group_" + ((level - 1) / 25 + 1) + "/Button_Level_" + ((level - 1) % 25 + 1).ToString("000"));
		Run(1);
		Assert.Equal(level, Game.anInstance.level);
		return Game.anInstance;
	}

	/// <summary>Plays the solver's shortest solution of the current board with the arrow keys.</summary>
	public static void Solve(Game game) {
		AStarSolver solver = new GameObject("solver").AddComponent<AStarSolver>();
		solver.Solve(game.board);
		foreach (Board.Movement m in solver.solution) Key(Arrow(m));
		Run(1);
	}

	/// <summary>A move that moves a pawn without solving the board.</summary>
	public static Board.Movement Wander(Board board) {
		return new[] { Board.Movement.Left, Board.Movement.Right, Board.Movement.Up, Board.Movement.Down }.First(m => {
			Board b = board.Clone();
			return b.Move(m) && !b.IsSolved();
		});
	}

	public static KeyCode Arrow(Board.Movement m) {
		return m == Board.Movement.Left ? KeyCode.LeftArrow : m == Board.Movement.Right ? KeyCode.RightArrow
			: m == Board.Movement.Up ? KeyCode.UpArrow : KeyCode.DownArrow;
	}

	public static void NoExceptions() { Assert.Empty(Engine.Exceptions); }
}
