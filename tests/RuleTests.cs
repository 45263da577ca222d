/*
 * Checks the puzzle rules straight on Board, the A* solver and its open set, and the star, lock,
 * hint, ad, invite, metrics and settings logic behind the screens. Board tests build boards in
 * memory, either from text rows through Load or through SetupNewRandom. The other tests call
 * World.Launch or World.Fresh first, then drive the game with taps, keys and World.Run, and read
 * the results back from PlayerPrefs, ServerData, GA.Events and World.Log. Shortest is a separate
 * breadth-first search that serves as the reference for the solver's path length.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on.</summary>
public class RuleTests {

	/// <summary>A board from rows such as "P.X": P a pawn of colour 0, G its goal, X a block, . empty.</summary>
	static Board Load(params string[] rows) {
		// Cells are nested ArrayLists: rows, then the cells of a row, then the items in a cell.
		// Each item is a Hashtable, and every number is a double, the same form LoadHT gets from
		// the JSON round trip below.
		ArrayList cells = new ArrayList();
		// The counts are taken from the rows themselves, so numberOfPawns and numberOfBlocks
		// always agree with the cells. A 'V' counts as one pawn even though it also adds a goal.
		int pawns = 0, blocks = 0;
		foreach (string row in rows) {
			ArrayList r = new ArrayList();
			foreach (char c in row) {
				ArrayList items = new ArrayList();
				if (c == 'P' || c == 'V') { items.Add(new Hashtable { { "itemType", "Pawn" }, { "color", 0.0 } }); pawns++; }
				if (c == 'G' || c == 'V') items.Add(new Hashtable { { "itemType", "Goal" }, { "color", 0.0 } });
				if (c == 'X') { items.Add(new Hashtable { { "itemType", "Block" } }); blocks++; }
				r.Add(items);
			}
			cells.Add(r);
		}
		Board board = new Board();
		// The width comes from the first row only, so every row must have the same length as
		// rows[0].
		board.LoadHT(new Hashtable { { "width", (double)rows[0].Length }, { "height", (double)rows.Length }, { "numberOfPawns", (double)pawns },
			{ "numberOfColors", 1.0 }, { "numberOfBlocks", (double)blocks }, { "cells", cells } });
		return board;
	}

	[Fact]
	public void BoardMoveSlidesEachPawnOneCellStoppedByBlocksWithFollowers() {
		// First Left: in "..PP" the pawn at column 2 moves into column 1, and the pawn at column 3
		// follows into the cell just freed, giving "_|P|P|_". The row-1 pawn moves from column 2
		// to column 1. On the second Left that pawn stays put because of the X, while row 0 keeps
		// sliding. On Down, the row-1 pawn drops to row 2 and the row-0 pawn above follows it; the
		// column-0 pawn stays because the X is below it.
		Board board = Load("..PP", "X.P.", "....");
		Assert.True(board.Move(Board.Movement.Left));
		Assert.Equal("_|P|P|_\nX|P|_|_\n_|_|_|_\n", board.ToString());
		Assert.True(board.Move(Board.Movement.Left));
		Assert.Equal("P|P|_|_\nX|P|_|_\n_|_|_|_\n", board.ToString());
		Assert.True(board.Move(Board.Movement.Down));
		Assert.Equal("P|_|_|_\nX|P|_|_\n_|P|_|_\n", board.ToString());
		// Nothing can move down any more: column 0 is held by the X, and column 1's bottom pawn is
		// at the edge with another pawn above it. Move returns false, yet moveId reads 4 after the
		// four calls and lastMove still records Down.
		Assert.False(board.Move(Board.Movement.Down));
		Assert.Equal(4, board.moveId);
		Assert.Equal(Board.Movement.Down, board.lastMove);
	}

	[Fact]
	public void ABoardSurvivesItsJsonRoundTrip() {
		// Built with the same argument order as the solver test, where the first four are width,
		// height, pawns and colours. SetupNewRandom returns false when it does not produce a
		// board.
		Board board = new Board(4, 4, 3, 3, 2);
		Assert.True(board.SetupNewRandom());
		Board copy = new Board();
		// The full path is ToHashtable, then jsonEncode, then jsonDecode, then LoadHT. Matching
		// HashKey and both signatures shows that pawns, goals and the key all come through the
		// round trip.
		copy.LoadHT((Hashtable)MiniJSON.jsonDecode(MiniJSON.jsonEncode(board.ToHashtable())));
		Assert.Equal(board.HashKey(), copy.HashKey());
		Assert.Equal(board.ToPawnsSignature(), copy.ToPawnsSignature());
		Assert.Equal(board.ToGoalsSignature(), copy.ToGoalsSignature());
	}

	/// <summary>Breadth-first over Board.Move: the true shortest length.</summary>
	static int Shortest(Board start) {
		// seen holds HashKeys and the start is added before the loop, so a board that another path
		// reaches again is never queued twice.
		Queue<(Board, int)> queue = new Queue<(Board, int)>();
		HashSet<string> seen = new HashSet<string> { start.HashKey() };
		queue.Enqueue((start, 0));
		while (queue.Count > 0) {
			(Board b, int d) = queue.Dequeue();
			// The solved test runs when a board is dequeued, not when it is queued, so a solved
			// start returns 0. Breadth-first order makes the first solved board one with the
			// fewest moves.
			if (b.IsSolved()) return d;
			foreach (Board.Movement m in new[] { Board.Movement.Left, Board.Movement.Right, Board.Movement.Up, Board.Movement.Down }) {
				// Move changes the board it is called on, so each direction is tried on its own
				// Clone.
				Board next = b.Clone();
				// The && stops a move that did nothing (Move returned false) before its key is
				// added to seen.
				if (next.Move(m) && seen.Add(next.HashKey())) queue.Enqueue((next, d + 1));
			}
		}
		// -1 means no solved board was reachable from the start.
		return -1;
	}

	[Fact]
	public void TheSolversLengthIsTheShortest() {
		// The fixed seed makes SetupNewRandom produce the same sixteen boards on every run.
		UnityEngine.Random.seed = 3;
		AStarSolver solver = new GameObject("s").AddComponent<AStarSolver>();
		// Each tuple is board size, pawns and colours, and each one gets four random boards.
		foreach ((int size, int pawns, int colors) in new[] { (3, 3, 1), (3, 3, 3), (4, 3, 2), (4, 4, 4) }) {
			for (int i = 0; i < 4; i++) {
				Board board = new Board(size, size, pawns, colors, 2);
				Assert.True(board.SetupNewRandom());
				solver.Solve(board);
				// The solver's step count must equal the breadth-first depth, so a solution that
				// is valid but longer fails here.
				Assert.Equal(Shortest(board), solver.solution.Count);
			}
		}
		OpenSet open = new OpenSet();
		// The priority goes into both the first and the fourth argument. The nodes are added out
		// of order as 5, 6, 3, and ExtractFirst must return them by ascending minTotalMoves as 3,
		// 5, 6.
		foreach (int priority in new[] { 5, 6, 3 }) open.Add(new SearchNode(priority, null, Board.Movement.Left, priority, 0, null));
		Assert.Equal(new[] { 3, 5, 6 }, new[] { open.ExtractFirst(), open.ExtractFirst(), open.ExtractFirst() }.Select(n => n.minTotalMoves));
	}

	/// <summary>Plays extra moves that neither solve nor undo, then the solver's solution.</summary>
	static int PlayWithDetour(Game game, int extra) {
		// Each pass plays one move through the keyboard path, so it counts in game.moves exactly
		// like a player's move.
		for (int i = 0; i < extra; i++) World.Key(World.Arrow(World.Wander(game.board)));
		World.Solve(game);
		// The result is the extra moves plus the solver's path from the board they left behind.
		return game.moves;
	}

	[Fact]
	public void StarsFollowTheParAndTheMoveLimitFailsTheLevel() {
		World.Launch();
		// Pack index 0, level 30.
		Game game = World.Play(0, 30);
		int par = game.GetBestForLevel();
		// The move limit is par + 4, but never below 8. Par 3 gives 8; par 6 gives 10.
		Assert.Equal(Mathf.Max(8, par + 4), game.GetMaxMovesForLevel());
		int moves = PlayWithDetour(game, 1);
		// The star rule: 3 at or under par, 2 within par + 2, 1 up to the limit, 0 beyond it. For
		// example, with par 6 and limit 10, 8 moves gives 2 stars and 9 moves gives 1.
		int expected = moves <= par ? 3 : moves - 2 <= par ? 2 : moves <= game.GetMaxMovesForLevel() ? 1 : 0;
		Assert.Equal(expected, game.pack.GetStarsForLevel(30));
		Assert.Equal(expected == 3 ? "Perfect!" : "Level Solved!", World.Text("Popup_LevelEnd_02/Text_Title"));
		// Solving level 30, with any star count, opens level 31.
		Assert.False(game.pack.IsLevelLocked(31));

		World.Tap("Popup_LevelEnd_02/Button_Again");
		// The detour alone uses up the whole limit, and Wander never solves, so the solver adds at
		// least one move and the total passes the limit.
		moves = PlayWithDetour(game, game.GetMaxMovesForLevel());
		Assert.True(moves > game.GetMaxMovesForLevel());
		Assert.Equal("Level Failed", World.Text("Popup_LevelEnd_02/Text_Title"));
		Assert.Equal("Solve it in " + game.GetMaxMovesForLevel() + " moves to complete the level", World.Text("Popup_LevelEnd_02/Text_body"));
		// The failed replay leaves the stars from the first solve unchanged.
		Assert.Equal(expected, game.pack.GetStarsForLevel(30));
		// Pack index 0 appears as "01" and level 30 as "030" in the event name.
		Assert.Contains("Design:Design:Level:Fail:01:030", GA.Events);
	}

	[Fact]
	public void LocksOpenLevelByLevelAndPacksByPurchase() {
		World.Launch();
		LevelPack pack = PackManager.GetInstance().levelPacks[4];
		Assert.True(pack.IsLocked());
		Assert.Equal(10, pack.trialLevels);
		Assert.False(pack.IsLevelLocked(1));
		Assert.True(pack.IsLevelLocked(2));
		// Levels open one at a time within the trial: level 1 is open from the start, and level 2
		// stays locked until UnlockLevel(2).
		pack.UnlockLevel(2);
		Assert.False(pack.IsLevelLocked(2));
		pack.Unlock();
		Assert.False(pack.IsLocked());
		// A new LevelPack built from the same order and resource files reads back as unlocked, so
		// Unlock is stored outside the instance.
		Assert.False(new LevelPack(pack.order, (TextAsset)Resources.Load("LevelPacks/pack4.unity"), (TextAsset)Resources.Load("LevelPacks/pack4.meta")).IsLocked());
		LevelPack random = new LevelPack(99, 3, 3, 2, 1, 1, 2, 10);
		// A pack built from numbers instead of files opens the level in memory only and writes no
		// "Random:5Unlocked" key.
		random.UnlockLevel(5);
		Assert.True(random.IsLevelLocked(5) == false && !PlayerPrefs.HasKey("Random:5Unlocked"));
	}

	[Fact]
	public void StarsAndCompletedLevelsKeepTheirBest() {
		World.Launch();
		LevelPack pack = PackManager.GetInstance().levelPacks[0];
		pack.SetStarsForLevel(3, 3);
		// The lower count of 1 does not replace the 3 already stored; the best result is kept.
		pack.SetStarsForLevel(3, 1);
		pack.SetStarsForLevel(2, 2);
		Assert.Equal(3, pack.GetStarsForLevel(3));
		Assert.Equal(3, pack.GetCompletedLevels());
		World.Tap("Screen_Main/Button_PlayNow");
		// The pack button shows the completed count out of the pack's 100 levels.
		Assert.Equal("3/100", GameObject.Find("Button_Pack_01(Clone)/Number_Levels").GetComponent<SpriteText>().Text);
	}

	[Fact]
	public void HintsAreSpentUntilTheyRunOutUnlessUnlimited() {
		World.Launch();
		Game game = World.Play(0, 9);
		// With exactly one hint, the first tap spends it and plays one move.
		ServerData.instance.SetHints(1);
		World.Tap("Screen_InGame/Button_Hints");
		Assert.Equal(0, ServerData.instance.GetHints());
		Assert.Equal(1, game.moves);
		// With no hints left, the tap plays no move and raises the free-hints offer instead.
		World.Tap("Screen_InGame/Button_Hints");
		Assert.Equal(1, game.moves);
		Assert.Contains(World.Log, l => l.StartsWith("[Device] Alert: Free hints"));
		DeviceDialog.Cancel();

		// Without this call the purchase would fail, as the billing test in ServiceTests shows.
		GoogleIAB.PayNextPurchase();
		Purchaser.GetInstance().PurchaseProduct(ServerData.instance.GetHintPacksForSale().Single(p => p.getHints() >= 10000), true);
		World.Run(1);
		Assert.Equal(10000, ServerData.instance.GetHints());
		World.Tap("Screen_InGame/Button_Hints");
		// The unlimited pack makes a hint play a move without lowering the count of 10000.
		Assert.Equal(2, game.moves);
		Assert.Equal(10000, ServerData.instance.GetHints());
		// With unlimited hints the hint label drops the count part it shows when the player has 10
		// hints.
		Assert.Equal("[#ffffff]?", World.Text("Screen_InGame/Text_PackName"));
	}

	[Fact]
	public void AdsWaitTheIntervalAndSkipBuyersAndNoAdsPlayers() {
		World.Launch();
		AdManager ads = AdManager.instance;
		// Two minutes is under the 3-minute ad interval that the settings give, so no ad is shown.
		ads.lastAdDisplay = DateTime.Now.AddMinutes(-2);
		ads.TryToShowAd();
		Assert.False(ads.showingAd);
		ads.lastAdDisplay = DateTime.Now.AddMinutes(-3.1);
		// The interval has passed, but noAds alone blocks the ad.
		ads.noAds = true;
		ads.TryToShowAd();
		Assert.False(ads.showingAd);
		ads.noAds = false;
		// Any recorded purchase also blocks ads.
		PlayerPrefs.SetInt("NumberOfPurchases", 1);
		ads.TryToShowAd();
		Assert.False(ads.showingAd);
		PlayerPrefs.DeleteKey("NumberOfPurchases");
		// With the interval passed, noAds off and no purchases, the ad is shown.
		ads.TryToShowAd();
		Assert.True(ads.showingAd);
		DeviceDialog.Cancel();
		World.Run(1);
		// Dismissing the ad updated lastAdDisplay, so an immediate retry is inside the interval
		// again, and only one ad line appears in the log.
		ads.TryToShowAd();
		Assert.False(ads.showingAd);
		Assert.Single(World.Log, l => l.StartsWith("[Device] Ad:"));
	}

	[Fact]
	public void InvitesRewardOnlyOnceAndTheOfferWaitsTenDays() {
		World.Launch();
		InvitesManager invites = InvitesManager.GetInstance();
		invites.ShowInviteWindow();
		World.Run(2);
		invites.ShowInviteWindow();
		World.Run(2);
		// 20 is the starting 10 plus one reward of 10, so the second invite paid nothing.
		Assert.Equal(20, ServerData.instance.GetHints());
		Assert.Contains(World.Log, l => l.StartsWith("[Device] Alert: Thank you!: Thanks for sharing the game."));

		World.Fresh();
		PlayerPrefs.SetInt("LaunchCount", 9);
		// This is the tenth launch, but the last offer was only nine days ago, so the free-hints
		// alert must not come up.
		PlayerPrefs.SetString("LastPopupShowed", DateTime.Now.AddDays(-9).Ticks.ToString());
		Scenes.BuildFirstScene();
		World.Run(4);
		Assert.DoesNotContain(World.Log, l => l.StartsWith("[Device] Alert: Free hints"));

		// Offline, the invite window gives a no-connection alert instead of opening.
		Application.internetReachability = NetworkReachability.NotReachable;
		InvitesManager.GetInstance().ShowInviteWindow();
		Assert.Contains(World.Log, l => l.StartsWith("[Device] Alert: No connection"));
	}

	[Fact]
	public void UniqueMetricsEventsAreSentOncePerInstall() {
		World.Launch();
		MetricsManager metrics = MetricsManager.GetInstance();
		LevelPack pack = PackManager.GetInstance().levelPacks[2];
		// Pack index 2 appears as "03" and level 4 as "004". Each notification is sent twice or
		// more to test de-duplication.
		metrics.NotifyLevelStart(pack, 4);
		metrics.NotifyLevelStart(pack, 4);
		metrics.NotifyLevelCompleted(pack, 4, 2);
		metrics.NotifyLevelCompleted(pack, 4, 3);
		metrics.NotifyLevelCompleted(pack, 4, 0);
		metrics.NotifyLevelRestart(pack, 4);
		metrics.NotifyLevelRestart(pack, 4);
		metrics.NotifySessionStart();
		Assert.Equal(1, GA.Events.Count(e => e == "Design:Design:Level:Start:03:004"));
		Assert.Equal(1, GA.Events.Count(e => e == "Design:Design:Level:Complete:03:004"));
		// Only the completion with 3 stars sends Complete3Stars. Complete is sent once across all
		// three completions.
		Assert.Equal(1, GA.Events.Count(e => e == "Design:Design:Level:Complete3Stars:03:004"));
		// Restart is not unique, so both calls count.
		Assert.Equal(2, GA.Events.Count(e => e == "Design:Design:Level:Restart:03:004"));
		// World.Launch already started a session, so this call adds no second "User:" event.
		Assert.Equal(1, GA.Events.Count(e => e.StartsWith("User:")));
	}

	[Fact]
	public void ProductsAndSalePacksAreReadFromTheSettings() {
		World.Launch();
		Dictionary<string, DorberiaProduct> forSale = ServerData.instance.GetLevelPacksForSale();
		// The level-pack products are keyed by product id.
		Assert.Equal(13, forSale.Count);
		Assert.Equal(1.99f, forSale["pack1.android"].getFloatPrice());
		// The all-packs product names 11 pack ids.
		Assert.Equal(11, ServerData.instance.GetAllPacksProduct().getPackIds().Length);
		Assert.Equal("Colour Bundle", ServerData.instance.GetSalePacks()["sale.colours"]["name"]);
		// Pack index 7 takes its price from the settings' product list.
		Assert.Equal(1.99f, PackManager.GetInstance().levelPacks[7].GetPrice());
		Assert.Equal(10000, ServerData.instance.GetHintPacksForSale().Single(p => p.getProductIdentifier() == "unlimitedhints").getHints());
	}

	[Fact]
	public void SettingsAreRetriedAndWaitOutMaintenance() {
		// The server directory is unique to this process and is emptied before use, so no settings
		// file from another run is read.
		string server = Path.Combine(Path.GetTempPath(), "game-server-" + Environment.ProcessId);
		string real = Environment.GetEnvironmentVariable("GAME_SERVER_DIR");
		Directory.CreateDirectory(server);
		foreach (string f in Directory.GetFiles(server)) File.Delete(f);
		try {
			Environment.SetEnvironmentVariable("GAME_SERVER_DIR", server);
			World.Fresh();
			Scenes.BuildFirstScene();
			World.Run(4);
			// With an empty server directory the settings never load, yet inviteJSON already holds
			// a default text that differs from the server's.
			Assert.False(ServerData.ready);
			Assert.Contains("A puzzle for you", ServerData.instance.inviteJSON);
			// A settings file that only flags maintenance sets isDownForMaintenance within two
			// seconds.
			File.WriteAllText(Path.Combine(server, "moveSettings107.json"), "{\"DownForMaintenance\": true}");
			World.Run(2);
			Assert.True(ServerData.isDownForMaintenance);
			// The real settings replace the maintenance file.
			File.Copy(Path.Combine(real, "moveSettings107.json"), Path.Combine(server, "moveSettings107.json"), true);
			// The settings are not ready after 30 more seconds but are ready by 61, so the retry
			// after maintenance waits somewhere between those two times.
			World.Run(30);
			Assert.False(ServerData.ready);
			World.Run(31);
			Assert.True(ServerData.ready);
			Assert.False(ServerData.isDownForMaintenance);
		} finally {
			// The original directory is restored even when an assertion fails, so later tests read
			// the real settings.
			Environment.SetEnvironmentVariable("GAME_SERVER_DIR", real);
		}
	}
}
