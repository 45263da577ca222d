/*
 * Exercises the services behind the game: settings download, billing, ads, invites, review
 * requests, login and posting, promo codes, metrics and the pack unlock flags. Each test drives
 * them through World, answers to DeviceDialog, and GoogleIAB.PayNextPurchase, then checks
 * ServerData, PlayerPrefs, GA.Events and World.Log. The last tests run the Test and AStarTest
 * components and the example ball scene.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>Jobs 21 to 32: the services through their stand-ins, and the debug and example components.</summary>
public class ServiceTests {

	[Fact]
	public void TheSettingsArriveWithProductsAdsPostAndInviteTexts() {
		World.Launch();
		Assert.True(ServerData.ready);
		Assert.Equal(5, ServerData.instance.GetHintPacksForSale().Length);
		Assert.Equal(new[] { AdSystem.Chartboost }, ServerData.instance.getAdSystems());
		Assert.Equal(3, ServerData.instance.GetAdMinutes());
		Assert.Equal("postToFeed", ServerData.instance.GetFBPostHT()["postMethod"]);
		Assert.Contains("A puzzle game for you", ServerData.instance.inviteJSON);
		// A new install starts with 10 hints on its first launch and records FirstInstall.
		Assert.Equal(10, ServerData.instance.GetHints());
		Assert.Equal(1, ServerData.instance.launchCount);
		Assert.True(PlayerPrefs.HasKey("FirstInstall"));
	}

	[Fact]
	public void ABillingPurchaseUnlocksThePacksAndAnUnpaidOneFails() {
		World.Launch();
		Purchaser purchaser = Purchaser.GetInstance();
		int failed = 0;
		purchaser.onPurchaseFailed += () => failed++;
		// No PayNextPurchase came first, so this purchase fails once and pack index 5 stays
		// locked.
		purchaser.PurchaseProduct(ServerData.instance.GetAllPacksProduct(), true);
		World.Run(1);
		Assert.Equal(1, failed);
		Assert.True(PackManager.GetInstance().levelPacks[5].IsLocked());

		GoogleIAB.PayNextPurchase();
		purchaser.PurchaseProduct(ServerData.instance.GetAllPacksProduct(), true);
		World.Run(1);
		// Once paid, the all-packs product unlocks every pack and counts as one purchase.
		Assert.True(PackManager.GetInstance().levelPacks.All(p => !p.IsLocked()));
		Assert.True(purchaser.HasPurchased("com.dorberia.move.android.allpacks"));
		Assert.Equal(1, Purchaser.GetNumberOfPurchases());

		Application.internetReachability = NetworkReachability.NotReachable;
		// Offline, the purchase stops at an alert before reaching billing.
		purchaser.PurchaseProduct(ServerData.instance.GetHintPacksForSale()[0], true);
		Assert.True(World.Shown("Popup_Generic"));
		Assert.Equal("Please connect to the internet to purchase an item", World.Text("Popup_Generic/Text_Body"));
		World.NoExceptions();
	}

	[Fact]
	public void BillingStartConsumesAHintPackLeftOwned() {
		World.Fresh();
		GoogleIAB.PayNextPurchase();
		// This purchase is made before the game starts and is left owned.
		GoogleIAB.purchaseProduct("hintpack2");
		Scenes.BuildFirstScene();
		World.Run(4);
		Assert.Contains("1 Purchases Pending Consumption", World.Log);
		// At start, billing consumes it: 10 starting hints + 40 from hintpack2 = 50.
		Assert.Equal(50, ServerData.instance.GetHints());
	}

	[Fact]
	public void AnInterstitialFollowsLevelTwentyUntilDismissed() {
		World.Launch();
		Game game = World.Play(0, 20);
		World.Solve(game);
		// Moving on after level 20 triggers the interstitial.
		World.Tap("Popup_LevelEnd_02/Button_Next");
		Assert.Contains("[Device] Ad: interstitial MoveAD", World.Log);
		Assert.True(AdManager.instance.showingAd);
		Assert.True(DeviceDialog.Cancel());
		World.Run(1);
		Assert.False(AdManager.instance.showingAd);
		// Dismissing the ad sets lastAdDisplay to the present.
		Assert.True((DateTime.Now - AdManager.instance.lastAdDisplay).TotalMinutes < 1);
	}

	[Fact]
	public void TheInviteOfferComesOnTheFourthLaunchAndRewardsTheInvite() {
		World.Fresh();
		// With three launches stored, this launch is the fourth, which brings the invite offer.
		PlayerPrefs.SetInt("LaunchCount", 3);
		Scenes.BuildFirstScene();
		World.Run(4);
		Assert.Contains(World.Log, l => l.StartsWith("[Device] Alert: Free hints: Invite 10 friends by email and get 10 free hints!"));
		Assert.True(DeviceDialog.Answer("Invite"));
		World.Run(3);
		Assert.Contains(World.Log, l => l.StartsWith("[Device] Email to : A puzzle game for you"));
		Assert.Contains(World.Log, l => l.StartsWith("[Device] Alert: Thank you!: You got 10 free hints."));
		// The invite reward adds 10 to the starting 10.
		Assert.Equal(20, ServerData.instance.GetHints());
		Assert.True(InvitesManager.GetInstance().receivedFreeHints);
	}

	[Fact]
	public void AReviewIsAskedOnceASessionForAPerfectLevelFromFifty() {
		World.Launch();
		Game game = World.Play(0, 49);
		World.Solve(game);
		// Moving on from level 49 asks for no review.
		World.Tap("Popup_LevelEnd_02/Button_Next");
		Assert.DoesNotContain(World.Log, l => l.StartsWith("[Device] Review"));
		DeviceDialog.Cancel();
		World.Solve(game);
		World.Tap("Popup_LevelEnd_02/Button_Next");
		// Solving level 50 brings exactly one review request.
		Assert.Single(World.Log, l => l.StartsWith("[Device] Review: Show Some Love"));
		DeviceDialog.Cancel();
		World.Key(KeyCode.Escape);
		World.Tap("Group_2/Button_Level_025");
		World.Solve(Game.anInstance);
		World.Tap("Popup_LevelEnd_02/Button_Next");
		// A further solve in the same session adds no second request.
		Assert.Single(World.Log, l => l.StartsWith("[Device] Review: Show Some Love"));
	}

	[Fact]
	public void FacebookPostsTheLevelResultAfterLogin() {
		World.Launch();
		Game game = World.Play(0, 4);
		World.Solve(game);
		World.Tap("Popup_LevelEnd_02/Button_PostFb");
		Assert.Contains("[Device] Facebook: log in", World.Log);
		// Answering the login dialog with a full name stores it split into first and last name.
		Assert.True(DeviceDialog.Answer("Ada Lovelace"));
		World.Run(1);
		Assert.Equal("Ada", User.me.firstName);
		Assert.Equal("Lovelace", User.me.lastName);
		string post = World.Log.Single(l => l.StartsWith("[Device] Facebook stream.publish"));
		// The caption includes the move count, and the post goes through the stream.publish call.
		Assert.Contains("caption=I solved level 4 of pack 1 perfectly in " + game.moves + " moves!", post);
		Assert.Contains("picture=" + ServerData.FACEBOOK_REDIRECT_URL, post);
		Assert.True(DeviceDialog.Answer("Post"));
		World.Run(1);
		// The post event names pack 01 and level 004.
		Assert.Contains("Design:Design:Post:Feed:01:004", GA.Events);
		LoginManager.GetInstance().Logout();
		Assert.False(LoginManager.GetInstance().IsLoggedIn());
	}

	[Fact]
	public void FacebookPostsTheBoardAsAPhotoWhenTheSettingsSaySo() {
		World.Launch();
		ServerData.instance.GetFBPostHT()["postMethod"] = "postPhoto";
		string image = Path.Combine(Application.persistentDataPath, BoardRenderer.IMAGE_PATH);
		// The image is deleted first, so its existence afterwards shows that it was written during
		// this post.
		File.Delete(image);
		Game game = World.Play(0, 1);
		World.Solve(game);
		World.Tap("Popup_LevelEnd_02/Button_PostFb");
		Assert.True(DeviceDialog.Answer("Ada Lovelace"));
		World.Run(1);
		Assert.True(File.Exists(image));
		Assert.Contains(World.Log, l => l.StartsWith("[Device] Facebook post: I solved level 1 of pack 1 perfectly in 1 moves!") && l.Contains(image));
		Assert.True(DeviceDialog.Cancel());
		World.Run(1);
		// A cancelled photo post sends no event.
		Assert.DoesNotContain("Design:Design:Post:Photo:01:001", GA.Events);
		// The player is already logged in, so the second post goes straight to its dialog.
		World.Tap("Popup_LevelEnd_02/Button_PostFb");
		Assert.True(DeviceDialog.Answer("Post"));
		World.Run(1);
		Assert.Contains("Design:Design:Post:Photo:01:001", GA.Events);
	}

	[Fact]
	public void APromoCodeIsCheckedAgainstTheServersCode() {
		World.Launch();
		PromoManager.GetInstance().GetPromoCode();
		DeviceDialog.Answer("FREE");
		World.Run(1);
		// No promo code is in the settings yet, so checking any code reports a connection error.
		Assert.Equal("Error Connecting", World.Text("Popup_Generic/Text_Title"));
		ServerData.settings["PromoCodeAndroid"] = "SPRING";
		PromoManager.GetInstance().GetPromoCode();
		DeviceDialog.Answer("FREE");
		World.Run(1);
		Assert.Equal("Invalid Promo Code", World.Text("Popup_Generic/Text_Title"));
		// A wrong code unlocks nothing.
		Assert.True(PackManager.GetInstance().levelPacks[3].IsLocked());
		PromoManager.GetInstance().GetPromoCode();
		DeviceDialog.Answer("SPRING");
		World.Run(1);
		Assert.Equal("All Packs Unlocked!", World.Text("Popup_Generic/Text_Title"));
		// The matching code unlocks every pack.
		Assert.True(PackManager.GetInstance().levelPacks.All(p => !p.IsLocked()));
		Application.internetReachability = NetworkReachability.NotReachable;
		PromoManager.GetInstance().GetPromoCode();
		DeviceDialog.Answer("SPRING");
		World.Run(1);
		// Offline, the check fails with a no-connection title even for the right code.
		Assert.Equal("No internet connection", World.Text("Popup_Generic/Text_Title"));
	}

	[Fact]
	public void MetricsReportTheLevelsEventsAndPurchases() {
		World.Launch();
		Game game = World.Play(0, 7);
		// R restarts the level, and a hint is then used before solving.
		World.Key(KeyCode.R);
		World.Tap("Screen_InGame/Button_Hints");
		World.Solve(game);
		GoogleIAB.PayNextPurchase();
		Purchaser.GetInstance().PurchaseProduct(ServerData.instance.GetHintPacksForSale()[0], true);
		World.Run(1);
		Assert.Contains("Design:Design:Level:Start:01:007", GA.Events);
		Assert.Contains("Design:Design:Level:Restart:01:007", GA.Events);
		Assert.Contains("Design:Design:Level:UseHint:01:007", GA.Events);
		Assert.Contains("Design:Design:Level:UniqueUseHint:01:007", GA.Events);
		// Solving after using a hint still sends Complete3Stars.
		Assert.Contains("Design:Design:Level:Complete3Stars:01:007", GA.Events);
		Assert.Contains("Design:Design:Level:Complete:01:007", GA.Events);
		Assert.Contains("Business:Business:Hints:Purchase:hintpack1:$0.99:10:hints 1 USD", GA.Events);
	}

	[Fact]
	public void TheSessionIdStartsWithTheCrcOfTheDevice() {
		World.Launch();
		MetricsManager metrics = MetricsManager.GetInstance();
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, metrics.device.udid);
		Assert.Equal("Android", metrics.device.deviceGroup);
		// sessionId is private, so it is read by reflection.
		long id = (long)typeof(MetricsManager).GetField("sessionId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(metrics);
		byte[] crc = System.IO.Hashing.Crc32.Hash(Encoding.UTF8.GetBytes(metrics.device.udid));
		// The session id's first four bytes, in BitConverter's byte order, equal the CRC-32 of the
		// device id's UTF-8 bytes.
		Assert.Equal(crc, BitConverter.GetBytes(id).Take(4).ToArray());

		// A session that starts before the user is loaded sends NewUser at the next start.
		User user = User.me;
		// With no user loaded and the SendNewUserEvent key deleted, the session start sends
		// nothing.
		User.me = null;
		PlayerPrefs.DeleteKey("SendNewUserEvent");
		GA.Events.Clear();
		metrics.NotifySessionStart();
		Assert.Empty(GA.Events);
		User.me = user;
		metrics.NotifySessionStart();
		// Once the user is back, the next session start sends the user event.
		Assert.Equal(new[] { "User:Unknown" }, GA.Events);
	}

	[Fact]
	public void PacksOneAndTwoOpenOnceForPlayersWhoHadProgress() {
		World.Fresh();
		// A stored MostProgressiveLevel opens pack indexes 1 and 2, leaves index 3 locked, and
		// records NewLocks as 1 so this happens only once.
		PlayerPrefs.SetInt("MostProgressiveLevel", 1012);
		Scenes.BuildFirstScene();
		World.Run(4);
		Assert.False(PackManager.GetInstance().levelPacks[1].IsLocked());
		Assert.False(PackManager.GetInstance().levelPacks[2].IsLocked());
		Assert.True(PackManager.GetInstance().levelPacks[3].IsLocked());
		Assert.Equal(1, PlayerPrefs.GetInt("NewLocks"));
	}

	[Fact]
	public void TheServersPackFlagsUnlockPacksOneAndTwo() {
		World.Fresh();
		Scenes.BuildFirstScene();
		World.Run(0.1f);
		Assert.True(ServerData.ready);
		// P2UL is set after the settings are ready. With this flag, index 2 opens while index 1
		// stays locked.
		ServerData.settings["P2UL"] = 1;
		PackManager.GetInstance();
		Assert.True(PackManager.GetInstance().levelPacks[1].IsLocked());
		Assert.False(PackManager.GetInstance().levelPacks[2].IsLocked());
	}

	[Fact]
	public void TheDebugComponentsLogTheirFigures() {
		World.Fresh();
		Program.Start<Test>(new string[0]);
		Program.Start<AStarTest>(new string[0]);
		World.Run(0.1f);
		// The first four log lines are the Test component's output; AStarTest adds timing lines.
		Assert.Equal(new[] { "0", "1", "1", "2" }, World.Log.Take(4).ToArray());
		Assert.Contains(World.Log, l => l.StartsWith("Total time: "));
		Assert.Contains(World.Log, l => l.StartsWith("Max: "));
	}

	[Fact]
	public void TheExampleBallScoresOnTheTargetAndEndsOnTheFloor() {
		World.Fresh();
		GameObject ball = Scenes.BuildExampleScene();
		World.Run(0.1f);
		// At the start the target is yellow.
		Assert.True(GameObject.Find("Target").renderer.material.color == Color.yellow);
		ball.transform.position = new Vector3(0, 3.8f, 0);
		// The ball is placed at height 3.8 moving up, and within ten steps it hits the target,
		// which scores 10 and turns green.
		ball.GetComponent<Rigidbody>().velocity = Vector3.up;
		for (int i = 0; i < 10; i++) { Engine.Step(); Scenes.Collide(ball); }
		Assert.Equal(10, GA_ExampleHighScore.Score);
		Assert.True(GameObject.Find("Target").renderer.material.color == Color.green);
		// The horizontal axis held at 1 moves the paddle right. Its follower stays within 0.2 of a
		// point 0.5 above it.
		Input.SetAxis("Horizontal", 1);
		for (int i = 0; i < 300 && ball; i++) { Engine.Step(); Scenes.Collide(ball); }
		Assert.True(GameObject.Find("Paddle").transform.position.x > 0);
		Assert.True(Vector3.Distance(GameObject.Find("Paddle").transform.position + new Vector3(0, 0.5f, 0), GameObject.Find("Follower").transform.position) < 0.2f);
		// The ball has been destroyed by the floor, and the game-over event carries the score of
		// 10.
		Assert.False(ball);
		Assert.Contains("Design:GameOver:10", GA.Events);
	}
}
