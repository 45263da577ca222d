/*
 * Walks through the screens of the scene that Scenes.BuildFirstScene builds. Objects are tapped by
 * hierarchy path, keys are pressed, and World.Run advances time so that loading, pop-ups and
 * animations finish. Most tests start from World.Launch. Start-up tests use World.Fresh and a new
 * first scene, sometimes with arguments passed through Program.Set. Each test checks which panels
 * are shown, the SpriteText labels, and the lines in World.Log. Several end with
 * World.NoExceptions to confirm that nothing was thrown along the way.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 10 to 20: the screens, through the menus as the start program builds them.</summary>
public class ScreenTests {

	[Fact]
	public void TheLoaderShowsTheSplashThenTheMainMenuAndStartsASession() {
		World.Fresh();
		Scenes.BuildFirstScene();
		World.Run(1);
		// After one second the splash is up and its progress slider has moved past 0.
		Assert.True(World.Shown("Splash"));
		Assert.True(GameObject.Find("Splash/Slider").GetComponent<UISlider>().Value > 0);
		World.Run(3);
		// By four seconds the main menu is the only panel shown, and loading has sent the
		// session's user event.
		Assert.Equal(new[] { "Screen_Main" }, View.ShownPanels());
		Assert.Contains("User:Unknown", GA.Events);
		World.NoExceptions();
	}

	[Fact]
	public void StartWithLevelOpensTheFirstLevelOfThePack() {
		World.Fresh();
		// "level=2" selects levelPacks[2], and the game opens that pack's first level.
		Program.Set(Scenes.BuildFirstScene(), new[] { "startWithLevel=true", "level=2" });
		World.Run(5);
		Assert.True(World.Shown("Screen_InGame"));
		Assert.Equal("Level 1", World.Text("Screen_InGame/Text_LevelAndNumber"));
		Assert.Same(PackManager.GetInstance().levelPacks[2], Game.anInstance.pack);
	}

	[Fact]
	public void StartWithABoardAsJsonShowsItWithoutAPack() {
		World.Fresh();
		Board board = new Board(4, 4, 2, 1, 1);
		Assert.True(board.SetupNewRandom());
		string json = MiniJSON.jsonEncode(board.ToHashtable());
		// The board is passed as JSON with no pack, so the game shows exactly this board and has
		// no pack.
		Program.Set(Scenes.BuildFirstScene(), new[] { "startWithLevel=true", "leveJson=" + json });
		World.Run(5);
		Assert.True(World.Shown("Screen_InGame"));
		Assert.Null(Game.anInstance.pack);
		Assert.Equal(board.HashKey(), Game.anInstance.board.HashKey());
		World.NoExceptions();

		// A pack level after the board, and the board again after the pack level.
		LevelPack pack = PackManager.GetInstance().levelPacks[0];
		Board level = new Board();
		// The expected pack level is loaded separately so its key can be compared with the game's
		// board.
		level.LoadHT(pack.GetLevel(3));
		InGameScreen.GetInstance().Hide();
		// One second after Hide passes before each Show, so the previous game has closed first.
		World.Run(1);
		InGameScreen.GetInstance().Show(pack, 3);
		World.Run(2);
		Assert.Equal(level.HashKey(), Game.anInstance.board.HashKey());
		InGameScreen.GetInstance().Hide();
		World.Run(1);
		InGameScreen.GetInstance().Show(json);
		World.Run(2);
		Assert.Equal(board.HashKey(), Game.anInstance.board.HashKey());
		// Showing the JSON board again clears the pack set by the pack level in between.
		Assert.Null(Game.anInstance.pack);
	}

	[Fact]
	public void TheMainMenuLeadsToEachScreen() {
		World.Launch();
		World.Tap("Screen_Main/Sphere_Blue");
		Assert.True(World.Shown("Screen_LevelPacks"));
		World.Tap("Screen_LevelPacks/Button_Back");
		World.Tap("Screen_Main/Button_Settings");
		Assert.True(World.Shown("Screen_Settings"));
		World.Tap("Screen_Settings/Button_Back");
		World.Tap("Screen_Main/Button_Store");
		Assert.True(World.Shown("Screen_Store"));
		World.Tap("Screen_Store/Button_Back");
		World.Tap("Screen_Main/Button_MoreGames");
		Assert.Contains("[OpenURL] http://moregames.example/wp/games", World.Log);
		World.Tap("Screen_Main/Button_InviteFriends");
		Assert.Contains(World.Log, l => l.StartsWith("[Device] Email to : A puzzle game for you"));
		// Escape on the main menu asks the application to quit.
		World.Key(KeyCode.Escape);
		Assert.True(Application.quitRequested);
	}

	[Fact]
	public void TheStoreBeforeTheSettingsArriveIsAnAlert() {
		World.Fresh();
		// Offline from the start, the settings never arrive, so the store button raises an alert
		// instead of opening the store.
		Application.internetReachability = NetworkReachability.NotReachable;
		Scenes.BuildFirstScene();
		World.Run(4);
		World.Tap("Screen_Main/Button_Store");
		Assert.False(World.Shown("Screen_Store"));
		Assert.True(World.Shown("Popup_Generic"));
		Assert.Equal("Please connect to the internet to access the store", World.Text("Popup_Generic/Text_Body"));
		World.Tap("Popup_Generic/Button_1");
		Assert.False(World.Shown("Popup_Generic"));
	}

	[Fact]
	public void PackSelectListsThePacksAndSendsLockedOnesToTheTrialOffer() {
		World.Launch();
		World.Tap("Screen_Main/Button_PlayNow");
		// Every pack button is a clone of the same prefab, so filtering on the parent name
		// "Button_Pack_01(Clone)" finds all twelve.
		SpriteText[] names = Object.FindObjectsOfType(typeof(SpriteText)).Cast<SpriteText>().Where(t => t.name == "Text_PackName" && t.transform.parent.name == "Button_Pack_01(Clone)").ToArray();
		Assert.Equal(12, names.Length);
		Assert.Equal("01.Warm Up", names[0].Text);
		Assert.Equal("12.Grand Finale", names[11].Text);
		// GameObject.Find returns the first such button; with no progress it reads "0/100".
		Assert.Equal("0/100", GameObject.Find("Button_Pack_01(Clone)/Number_Levels").GetComponent<SpriteText>().Text);
		Assert.Equal("Colour Bundle", GameObject.Find("Button_Pack_Sale(Clone)/Text_PackName").GetComponent<SpriteText>().Text);
		// The last argument picks the pack button by its 1-based position, so 3 is levelPacks[2].
		// That pack is locked on a fresh install, so the trial offer opens.
		World.Tap("Button_Pack_01(Clone)/Button", 3);
		Assert.True(World.Shown("Popup_TryPack_01"));
		Assert.Equal("$1.99", World.Text("Popup_TryPack_01/Text_Right"));
		World.Tap("Popup_TryPack_01/Button_Close");
		World.Tap("Screen_LevelPacks/Button_GetMoreLevels");
		Assert.True(World.Shown("Screen_Store"));
		World.Tap("Screen_Store/Button_Back");
		World.Tap("Screen_Main/Button_PlayNow");
		// Position 1 is the open first pack, so its level screen opens.
		World.Tap("Button_Pack_01(Clone)/Button", 1);
		Assert.True(World.Shown("Screen_Pack"));
		World.NoExceptions();
	}

	[Fact]
	public void LevelSelectShowsStarsAndLocksAndStopsAtTheTrial() {
		World.Launch();
		LevelPack pack = PackManager.GetInstance().levelPacks[1];
		pack.SetStarsForLevel(1, 2);
		// Pack index 1 is the second button. Level 1 gets stars and level 11 is unlocked before
		// the screen is built.
		pack.UnlockLevel(11);
		World.Tap("Screen_Main/Button_PlayNow");
		World.Tap("Button_Pack_01(Clone)/Button", 2);
		World.Tap("Popup_TryPack_01/Button_Trial");
		Assert.Equal("02.Trio", World.Text("Screen_Pack/Text_PackName"));
		// The second group's label shows 26-50, though its object keeps the name Text_1-25.
		Assert.Equal("26-50", World.Text("Group_2/Text_1-25"));
		LevelSelectButton[] buttons = Object.FindObjectsOfType(typeof(LevelSelectButton)).Cast<LevelSelectButton>().ToArray();
		Assert.Equal(100, buttons.Length);
		Assert.Equal(2, buttons.Single(b => b.level == 1).stars);
		// Level 1 has stars, so level 2 is open, but level 3 is still locked.
		Assert.True(buttons.Single(b => b.level == 3).isLocked);
		// Level 11 was unlocked, yet it lies past the trial, so the tap offers the pack instead of
		// starting the level.
		World.Tap("Group_1/Button_Level_011");
		Assert.True(World.Shown("Popup_TryPack_02"));
		World.Tap("Popup_TryPack_02/Button_Close");
		World.Tap("Screen_Pack/Button_Back");
		Assert.True(World.Shown("Screen_LevelPacks"));
	}

	[Fact]
	public void TheGameScreenShowsTheLevelAndBackClosesItsPopups() {
		World.Launch();
		Game game = World.Play(0, 6);
		Assert.Equal("Level 6", World.Text("Screen_InGame/Text_LevelAndNumber"));
		Assert.Equal("perfect " + game.GetBestForLevel(), World.Text("Screen_InGame/Text_Best"));
		// This is the hint label as it looks with the starting 10 hints.
		Assert.Equal("[#fe7474]+10[#ffffff]?", World.Text("Screen_InGame/Text_PackName"));
		Transform movesText = GameObject.Find("Screen_InGame/Text_Current").transform;
		// The first direction that moves a clone is pressed, so the press is sure to count as a
		// move.
		Input.PressKey(World.Arrow(new[] { Board.Movement.Left, Board.Movement.Right, Board.Movement.Up, Board.Movement.Down }.First(m => game.board.Clone().Move(m))));
		World.Run(0.2f);
		// At 0.2 seconds the moves label is still animating away from unit scale.
		Assert.NotEqual(Vector3.one, movesText.localScale);
		World.Run(2);
		Assert.Equal("moves 1/" + game.GetMaxMovesForLevel(), World.Text("Screen_InGame/Text_Current"));
		// Level 7 is still locked, so Next shows the locked pop-up.
		World.Tap("Screen_InGame/Button_NextLevel");
		Assert.True(World.Shown("Popup_NextLevelIsLocked"));
		// One Back closes the pop-up and also leaves the game for the level screen.
		World.Tap("Screen_InGame/Button_Back");
		Assert.False(World.Shown("Popup_NextLevelIsLocked"));
		Assert.True(World.Shown("Screen_Pack"));
		// Unity's object test is false here because the Game component has been destroyed.
		Assert.False(game);
	}

	[Fact]
	public void SettingsTogglesAndAccountChangeTheGame() {
		World.Launch();
		World.Tap("Screen_Main/Button_Settings");
		// Without the promo setting, the promo code item is not created.
		Assert.Null(GameObject.Find("Item_PromoCode"));
		World.Tap("Toggle_ColorBlind");
		Assert.True(ServerData.instance.IsColorBlind());
		World.Tap("Toggle_Audio");
		Assert.True(ServerData.instance.IsMute());
		// Muting also pauses the AudioListener.
		Assert.True(AudioListener.pause);
		World.Tap("Toggle_AudioMood");
		Assert.Equal("MINOR", ServerData.audioMood);
		World.Tap("Button_Email");
		Assert.Contains(World.Log, l => l.StartsWith("[Device] Email to support@"));
		World.Tap("Button_LikeUs");
		Assert.Contains("[OpenURL] " + UVBinding.FB_PAGE_URL, World.Log);
		World.Tap("Button_Restore");
		Assert.Equal(Time.time - 1, Purchaser.GetInstance().lastRestoredTransactions, 1);
		World.Tap("Button_FBConnect");
		// Answering the login dialog with a name logs the player in, and the button then offers
		// logout under that name.
		Assert.True(DeviceDialog.Answer("Ada Lovelace"));
		World.Run(1);
		Assert.Equal("Logout Ada Lovelace", World.Text("Button_FBConnect/Text_Body_FBConnect"));
		World.Tap("Button_FBConnect");
		Assert.Equal("Login", World.Text("Button_FBConnect/Text_Body_FBConnect"));
		World.Tap("Screen_Settings/Button_Back");

		// Colour-blind mode is still on from the toggle above, so each pawn shows its colour
		// number as colour + 1.
		Game game = World.Play(2, 1);
		PawnRenderer pawn = (PawnRenderer)Object.FindObjectsOfType(typeof(PawnRenderer)).First();
		SpriteText number = pawn.transform.Find("Text_LevelAndNumber").GetComponent<SpriteText>();
		Assert.False(number.hidden);
		Assert.Equal((pawn.pawn.color + 1).ToString(), number.Text);
		World.NoExceptions();
	}

	[Fact]
	public void TheStoreListsHintPacksButHintpack4AndTheSalePack() {
		World.Launch();
		World.Tap("Screen_Main/Button_Store");
		HintStoreItem[] items = Object.FindObjectsOfType(typeof(HintStoreItem)).Cast<HintStoreItem>().ToArray();
		// Five hint packs are for sale, but only four items are listed.
		Assert.Equal(4, items.Length);
		string[] hints = Object.FindObjectsOfType(typeof(SpriteText)).Cast<SpriteText>().Where(t => t.name == "Number_Hints").Select(t => t.Text).ToArray();
		Assert.Equal(new[] { "10 Hints", "40 Hints", "100 Hints", "Unlimited Hints" }, hints);
		Assert.Equal("$0.99", GameObject.Find("Button_HintsPack_01(Clone)/Number_Price").GetComponent<SpriteText>().Text);
		Assert.NotNull(GameObject.Find("Button_Pack_Sale(Clone)"));
		World.Tap("Screen_Store/Button_Back");
		World.Tap("Screen_Main/Button_PlayNow");
		World.Tap("Screen_LevelPacks/Button_GetMoreLevels");
		// The second hint-pack button buys hintpack2. No PayNextPurchase was called, so billing
		// logs it as not paid, and the sale pack the same way.
		World.Tap("Button_HintsPack_01", 2);
		Assert.Contains("[Billing] hintpack2: not paid", World.Log);
		World.Tap("Button_Pack_Sale(Clone)/Button");
		Assert.Contains("[Billing] sale.colours: not paid", World.Log);
	}

	[Fact]
	public void TheGetHintsPopupSellsHintPacksAndRefreshesTheGameScreen() {
		World.Launch();
		ServerData.instance.SetHints(0);
		// With no hints and the free-hints offer already taken, the Hints button opens the pop-up
		// that sells hint packs.
		InvitesManager.GetInstance().receivedFreeHints = true;
		World.Play(0, 2);
		World.Tap("Screen_InGame/Button_Hints");
		Assert.True(World.Shown("Popup_GetHints"));
		Assert.Equal("40 Hints", World.Text("Button_HintsPack_02/Text_Left"));
		Assert.Equal("Unlimited Hints!", World.Text("Button_HintsPack_04/Text_Left"));
		GoogleIAB.PayNextPurchase();
		World.Tap("Popup_GetHints/Button_HintsPack_01");
		World.Run(1);
		Assert.False(World.Shown("Popup_GetHints"));
		// The first pack's 10 hints arrive, the pop-up closes, and the game's hint label is
		// redrawn with the new count.
		Assert.Equal(10, ServerData.instance.GetHints());
		Assert.Equal("[#fe7474]+10[#ffffff]?", World.Text("Screen_InGame/Text_PackName"));
		World.NoExceptions();
	}

	[Fact]
	public void AnAlertShowsItsTitleBodyAndButtons() {
		World.Launch();
		string answer = null;
		AlertPopup.GetInstance().onButton = b => answer = b;
		AlertPopup.GetInstance().Show("Title", "Body", new[] { "Yes", "No" });
		Assert.Equal("Title", World.Text("Popup_Generic/Text_Title"));
		Assert.Equal("No", World.Text("Button_2/Button_2_Text"));
		// Only two buttons are given, so the third is pushed far back out of view.
		Assert.True(GameObject.Find("Popup_Generic/Button_3").transform.localPosition.z < -1000);
		World.Tap("Popup_Generic/Button_2");
		// The callback receives the tapped button's label.
		Assert.Equal("No", answer);
		UVUtil.ShowAlert("Store", "Alone", "Ok");
		Assert.True(World.Shown("Popup_Generic"));
		// A one-button alert pushes Button_2 back as well.
		Assert.True(GameObject.Find("Popup_Generic/Button_2").transform.localPosition.z < -1000);
	}

	[Fact]
	public void BackIsHandledByTheScreenShownLast() {
		World.Launch();
		World.Tap("Screen_Main/Button_PlayNow");
		World.Tap("Button_Pack_01(Clone)/Button", 1);
		// Escape goes to the screen shown last: the pack's level screen returns to the pack list.
		World.Key(KeyCode.Escape);
		Assert.True(World.Shown("Screen_LevelPacks"));
		World.Tap("Button_Pack_01(Clone)/Button", 2);
		World.Tap("Popup_TryPack_01/Button_Close");
		// Once the trial pop-up is closed, Escape leaves the pack list for the main menu and does
		// not quit.
		World.Key(KeyCode.Escape);
		Assert.True(World.Shown("Screen_Main"));
		Assert.False(Application.quitRequested);
	}

	[Fact]
	public void APressTintsTheButtonAndTheRevealerHidesItsPanel() {
		World.Launch();
		UIButton play = GameObject.Find("Screen_Main/Button_PlayNow").GetComponent<UIButton>();
		play.Press();
		World.Run(4);
		// While held, the button, its label and its sprite are all tinted gray.
		Assert.True(play.color == Color.gray);
		Assert.True(play.transform.Find("Label").GetComponent<SpriteText>().color == Color.gray);
		Assert.True(play.GetComponent<PackedSprite>().color == Color.gray);
		play.Release();
		World.Run(4);
		// Release returns the button tint to white.
		Assert.True(play.color == Color.white);

		World.Fresh();
		Scenes.BuildFirstScene();
		World.Run(0.6f);
		Assert.True(World.Shown("Splash"));
		// Tapping the logo before loading ends dismisses the splash.
		World.Tap("Splash/Logo");
		Assert.False(World.Shown("Splash"));
	}
}
