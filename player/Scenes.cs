/*
 * Builds, in code, the game's two scenes, its prefabs and the example scene, as named objects
 * carrying the components the game's scripts look up. Each Build method starts a fresh roots list.
 * Root adds top-level objects to that list, kept inactive, and Child hangs objects under a parent.
 * Activate switches the roots on only after every field and child is in place. Prefabs are plain
 * objects registered under resource paths by Asset. Collide runs after each frame of the example
 * scene and bounces the ball off whatever it overlaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The engine's part of loading: the game's two scenes, its prefabs and the example scene, built
/// in code with the objects, names and components that the game looks up (shared/scene.md).
/// </summary>
public static class Scenes {
	/// <summary>
	/// One name serves both Application.RegisterScene and the Loader's menuScene field, so the
	/// scene the Loader asks for is the one registered here.
	/// </summary>
	public const string MenuScene = "Menu";

	/// <summary>One colour per pawn colour; the board is printed with their numbers, from 1.</summary>
	public static readonly Color[] Palette = {
		new Color(0.95f, 0.3f, 0.35f), new Color(0.25f, 0.55f, 0.95f), new Color(0.3f, 0.8f, 0.4f), new Color(0.95f, 0.8f, 0.2f)
	};

	/// <summary>
	/// Top-level objects of the scene being built; each Build method replaces the list, and
	/// Activate turns on only what the current list holds.
	/// </summary>
	static List<GameObject> roots;
	/// <summary>
	/// Objects whose bounds overlapped the ball on the previous Collide call, so a contact lasting
	/// several frames bounces and reports only on its first frame.
	/// </summary>
	static HashSet<GameObject> touching = new HashSet<GameObject>();

	/// <summary>Builds the first scene with the prefabs, and registers the second; the game starts from Loader.Start.</summary>
	public static Loader BuildFirstScene() {
		RegisterPrefabs();
		// The menu scene is not built now; BuildMenuScene is handed over to run when that scene
		// name is loaded, and it starts its own roots list.
		Application.RegisterScene(MenuScene, BuildMenuScene);
		roots = new List<GameObject>();
		Root("Main Camera").AddComponent<Camera>();
		GameObject splash = Root("Splash");
		splash.AddComponent<UIBistateInteractivePanel>();
		Child(splash, "Slider").AddComponent<UISlider>();
		// Tapping Logo runs RevealAndHidePanels.Do by name through the UIButton on the same
		// object, with the splash panel as the panel to hide.
		RevealAndHidePanels skip = Child(splash, "Logo").AddComponent<RevealAndHidePanels>();
		skip.panelToHide = splash.GetComponent<UIBistateInteractivePanel>();
		UIButton logo = skip.gameObject.AddComponent<UIButton>();
		logo.scriptWithMethodToInvoke = skip;
		logo.methodToInvoke = "Do";
		Loader loader = Root("Loader").AddComponent<Loader>();
		loader.splashScreen = splash;
		loader.menuScene = MenuScene;
		Root("ServerData").AddComponent<ServerData>();
		Root("User").AddComponent<User>();
		GameObject metrics = Root("MetricsManager");
		metrics.AddComponent<MetricsManager>().metricsServices = new MetricsServiceBase[] { metrics.AddComponent<GAMetricsService>() };
		Root("AdManager").AddComponent<AdManager>();
		Root("AndroidButtonsHandler").AddComponent<AndroidButtonsHandler>();
		Root("PromoManager").AddComponent<PromoManager>();
		Root("LoginManager").AddComponent<LoginManager>();
		Root("InvitesManager").AddComponent<InvitesManager>();
		Activate();
		return loader;
	}

	/// <summary>The second scene: the screens and popups, shown and hidden by the game's menus.</summary>
	public static void BuildMenuScene() {
		roots = new List<GameObject>();
		GameObject main = Panel("Screen_Main");
		foreach (string b in new[] { "Button_PlayNow", "Button_Settings", "Button_Store", "Button_InviteFriends", "Button_MoreGames", "Button_Invite", "Sphere_Blue" }) {
			Tinted(Button(main, b));
		}

		GameObject packs = Panel("Screen_LevelPacks");
		Child(packs, "List").AddComponent<UIScrollList>();
		Buttons(packs, "Button_GetMoreHints", "Button_GetMoreLevels", "Button_Back");

		GameObject pack = Panel("Screen_Pack");
		Text(pack, "Text_PackName");
		Button(pack, "Button_Back");
		GameObject levels = Child(pack, "List");
		levels.AddComponent<UIScrollList>();
		// Four groups, each a list item with a Text_1-25 label and 25 level buttons; the format
		// gives three digits, so level 7 is Button_Level_007, and the same names recur in every
		// group, only the parent group telling them apart.
		for (int group = 0; group < 4; group++) {
			GameObject item = Child(levels, "Group_" + (group + 1));
			item.AddComponent<UIListItemContainer>();
			Text(item, "Text_1-25");
			for (int i = 1; i <= 25; i++) {
				GameObject level = Button(item, "Button_Level_" + i.ToString("000")).gameObject;
				Text(level, "Number");
				Stars(level);
				Sprite(level, "Lock");
			}
		}

		GameObject inGame = Panel("Screen_InGame");
		Texts(inGame, "Text_LevelAndNumber", "Text_Best", "Text_Current", "Text_PackName");
		Buttons(inGame, "Button_Hints", "Button_Back", "Button_NextLevel", "Button_Refresh");
		GameObject background = Child(Child(inGame, "Board"), "Background");
		background.AddComponent<Renderer>();
		background.transform.localScale = new Vector3(133, 133, 1);

		GameObject settings = Panel("Screen_Settings");
		Button(settings, "Button_Back");
		GameObject options = Child(settings, "List");
		options.AddComponent<UIScrollList>();
		// Item_Options is a list item, so View prints its toggles and buttons together on one line
		// rather than one line per control.
		GameObject toggles = Item(options, "Item_Options");
		Toggle(toggles, "Toggle_ColorBlind");
		Toggle(toggles, "Toggle_Audio");
		Toggle(toggles, "Toggle_AudioMood").soundToPlay = toggles.AddComponent<AudioSource>();
		Buttons(toggles, "Button_Restore", "Button_Email", "Button_Facebook", "Button_LikeUs");
		GameObject facebook = Item(options, "Item_Facebook");
		Text(Button(facebook, "Button_FBConnect").gameObject, "Text_Body_FBConnect");
		Button(Item(options, "Item_PromoCode"), "Button_Promo");

		GameObject store = Panel("Screen_Store");
		Child(store, "List").AddComponent<UIScrollList>();
		Button(store, "Button_Back");

		GameObject levelEnd = Panel("Popup_LevelEnd_02");
		levelEnd.AddComponent<Animation>();
		Texts(levelEnd, "Text_Title", "Text_body");
		Buttons(levelEnd, "Button_Next", "Button_Again");
		Text(Button(levelEnd, "Button_PostFb").gameObject, "Text_Body_FBConnect");
		Stars(levelEnd);

		GameObject generic = Panel("Popup_Generic");
		Texts(generic, "Text_Title", "Text_Body");
		for (int i = 1; i <= 3; i++) Text(Button(generic, "Button_" + i).gameObject, "Button_" + i + "_Text");
		Button(generic, "Button_Close");
		generic.transform.Find("Button_1").localPosition = new Vector3(-60, 0, 0);
		generic.transform.Find("Button_3").localPosition = new Vector3(60, 0, 0);

		GameObject getHints = Panel("Popup_GetHints");
		for (int i = 1; i <= 4; i++) Texts(Button(getHints, "Button_HintsPack_0" + i).gameObject, "Text_Left", "Text_Right");
		Button(getHints, "Button_Close");

		Panel("Popup_HintsTutorial");
		for (int i = 1; i <= 4; i++) Panel("Popup_Tutorial_0" + i);
		Button(Panel("Popup_NextLevelIsLocked"), "Button_OK");
		Buttons(Panel("Popup_PackEnd"), "Button_NextPack", "Button_ReplayPack");
		GameObject unsolvable = Panel("Popup_StateUnsolvable");
		Text(unsolvable, "Text_Body");
		Button(unsolvable, "Button_OK");
		GameObject try1 = Panel("Popup_TryPack_01");
		Texts(try1, "Text_Body", "Text_Right");
		Buttons(try1, "Button_Buy", "Button_Trial", "Button_Close");
		GameObject try2 = Panel("Popup_TryPack_02");
		Texts(try2, "Text_Right", "Text_Right_All");
		Buttons(try2, "Button_Buy", "Button_Buy_All", "Button_Close");
		Activate();
	}

	static void RegisterPrefabs() {
		// Pawn and goal prefabs carry a sprite with a renderer and a Text_LevelAndNumber text; the
		// block gets only four empty children named after its sides.
		GameObject pawn = Asset("GameItems/Pawn");
		pawn.AddComponent<AudioSource>();
		Sprite(pawn);
		Text(pawn, "Text_LevelAndNumber");
		GameObject goal = Asset("GameItems/Goal");
		Sprite(goal);
		Text(goal, "Text_LevelAndNumber");
		GameObject block = Asset("GameItems/Block");
		foreach (string side in new[] { "Up", "Down", "Left", "Right" }) Child(block, side);
		BoardRenderer boardRenderer = Asset("GameItems/BoardRenderer").AddComponent<BoardRenderer>();
		// BoardRenderer gets its own copy of the palette, so a change to its array leaves
		// Scenes.Palette, which View.Digit matches colours against, as it was.
		boardRenderer.palette = (Color[])Palette.Clone();
		boardRenderer.pawnPrefab = pawn;
		boardRenderer.goalPrefab = goal;
		boardRenderer.blockPrefab = block;

		PawnSolvedEffect effect = Asset("GameItems/PawnSolvedEffect").AddComponent<PawnSolvedEffect>();
		effect.scaleUp = Child(effect.gameObject, "ScaleUp").AddComponent<ParticleSystem>();
		effect.scaleDown = Child(effect.gameObject, "ScaleDown").AddComponent<ParticleSystem>();

		// Pack and hints prefabs already carry a list item container, so a copy made by
		// UIScrollList.CreateItem keeps that one instead of getting a new one.
		GameObject packItem = Asset("MenuItems/Button_Pack_01");
		packItem.AddComponent<UIListItemContainer>();
		Texts(packItem, "Text_PackName", "Text_PackDescription", "Number_Levels");
		Button(packItem, "Button");
		Sprite(packItem, "Lock");
		GameObject saleItem = Asset("MenuItems/Button_Pack_Sale");
		saleItem.AddComponent<UIListItemContainer>();
		Texts(saleItem, "Text_PackName", "Text_PackDescription", "Number_Levels");
		Button(saleItem, "Button");
		GameObject hintsItem = Asset("MenuItems/Button_HintsPack_01");
		hintsItem.AddComponent<UIListItemContainer>();
		Texts(hintsItem, "Number_Hints", "Text_Description", "Number_Price");
		Button(hintsItem, "Button_HintsPack_01");
	}

	/// <summary>The analytics SDK's example: a ball bounced by a paddle on the Horizontal axis, a spinning target and a floor that ends the game.</summary>
	public static GameObject BuildExampleScene() {
		roots = new List<GameObject>();
		Root("Main Camera").AddComponent<Camera>();
		GameObject ball = Body("Ball", 0, 3, 0.3f, 0.3f);
		ball.AddComponent<GA_ExampleBall>().Speed = 4;
		GameObject paddle = Body("Paddle", 0, -3.5f, 1.6f, 0.3f);
		paddle.AddComponent<GA_ExampleController>().Speed = 5;
		Body("Target", 0, 4.5f, 1, 0.4f).AddComponent<GA_ExampleTarget>();
		Body("Floor", 0, -5.2f, 8, 0.4f).AddComponent<GA_ExampleFloor>();
		Body("Wall_Left", -3.5f, 0, 0.4f, 12).AddComponent<GA_ExampleWall>();
		Body("Wall_Right", 3.5f, 0, 0.4f, 12).AddComponent<GA_ExampleWall>();
		Body("Wall_Top", 0, 5.5f, 8, 0.4f).AddComponent<GA_ExampleWall>();
		Root("Follower").AddComponent<GA_ExampleMoveWithPlayer>().Player = paddle;
		Activate();
		return ball;
	}

	/// <summary>
	/// A root with a renderer and a rigidbody, centred at (x, y) and scaled to w by h; Wall_Left,
	/// for example, is 0.4 wide and 12 high at x = -3.5.
	/// </summary>
	static GameObject Body(string name, float x, float y, float w, float h) {
		GameObject go = Root(name);
		go.transform.localPosition = new Vector3(x, y, 0);
		go.transform.localScale = new Vector3(w, h, 1);
		go.AddComponent<Renderer>();
		go.AddComponent<Rigidbody>();
		return go;
	}

	/// <summary>The physics the engine leaves out: the ball bounces off what it touches, which gets OnCollisionEnter.</summary>
	public static void Collide(GameObject ball) {
		// Does nothing once the ball reference tests false, such as when it is null.
		if (!ball) return;
		Bounds b = ball.renderer.bounds;
		Rigidbody body = ball.GetComponent<Rigidbody>();
		// The previous frame's set is kept aside and a new one filled, so after the loop touching
		// holds exactly this frame's overlaps.
		HashSet<GameObject> wasTouching = touching;
		touching = new HashSet<GameObject>();
		foreach (Renderer other in UnityEngine.Object.FindObjectsOfType(typeof(Renderer)).Cast<Renderer>()) {
			if (other.gameObject == ball || !b.Intersects(other.bounds)) continue;
			touching.Add(other.gameObject);
			// Still touching from the last frame: recorded for next time, but neither bounced nor
			// told again.
			if (wasTouching.Contains(other.gameObject)) continue;
			Vector3 d = ball.transform.position - other.transform.position;
			float overlapX = (b.size.x + other.bounds.size.x) / 2 - Mathf.Abs(d.x);
			float overlapY = (b.size.y + other.bounds.size.y) / 2 - Mathf.Abs(d.y);
			// The axis with the smaller overlap is taken as the side that was hit, and only that
			// velocity component is turned to point away from the other object. For a ball with
			// bounds 0.3 wide centred 0.3 right of a wall with bounds 0.4 by 12, overlapX = 0.35 -
			// 0.3 = 0.05 and overlapY = 6.15, so vx becomes +|vx|.
			if (overlapX < overlapY) {
				body.velocity = new Vector3(Mathf.Abs(body.velocity.x) * Mathf.Sign(d.x), body.velocity.y, 0);
			} else {
				body.velocity = new Vector3(body.velocity.x, Mathf.Abs(body.velocity.y) * Mathf.Sign(d.y), 0);
			}
			// The touched object gets OnCollisionEnter with a Collision made from the ball, after
			// the bounce has been applied.
			other.gameObject.SendMessage("OnCollisionEnter", new Collision(ball));
		}
	}

	static GameObject Root(string name) {
		GameObject go = new GameObject(name);
		go.SetActive(false);
		roots.Add(go);
		return go;
	}

	static void Activate() {
		foreach (GameObject go in roots) go.SetActive(true);
	}

	static GameObject Asset(string path) {
		// The object is named after the last path segment, so GameItems/Pawn gives Pawn; a path
		// with no slash gives the whole path, since LastIndexOf returns -1.
		GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
		Resources.Register(path, go);
		return go;
	}

	static GameObject Panel(string name) {
		GameObject go = Root(name);
		go.AddComponent<UIBistateInteractivePanel>();
		return go;
	}

	static GameObject Child(GameObject parent, string name) {
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	static GameObject Item(GameObject list, string name) {
		GameObject go = Child(list, name);
		go.AddComponent<UIListItemContainer>();
		return go;
	}

	static UIButton Button(GameObject parent, string name) { return Child(parent, name).AddComponent<UIButton>(); }

	static void Buttons(GameObject parent, params string[] names) { foreach (string n in names) Button(parent, n); }

	static SpriteText Text(GameObject parent, string name) { return Child(parent, name).AddComponent<SpriteText>(); }

	static void Texts(GameObject parent, params string[] names) { foreach (string n in names) Text(parent, n); }

	static UIStateToggleBtn Toggle(GameObject parent, string name) { return Child(parent, name).AddComponent<UIStateToggleBtn>(); }

	/// <summary>
	/// The renderer is added with the sprite because View.Visible treats a sprite as hidden when
	/// its renderer is disabled.
	/// </summary>
	static PackedSprite Sprite(GameObject go) {
		go.AddComponent<Renderer>();
		return go.AddComponent<PackedSprite>();
	}

	static PackedSprite Sprite(GameObject parent, string name) { return Sprite(Child(parent, name)); }

	/// <summary>
	/// View reads these three sprites, Star_01 to Star_03, as lit or unlit by their colour.
	/// </summary>
	static void Stars(GameObject parent) {
		GameObject stars = Child(parent, "Stars");
		for (int i = 1; i <= 3; i++) Sprite(stars, "Star_0" + i);
	}

	/// <summary>A button that fades its own colour, its label's and its sprite's while pressed.</summary>
	static void Tinted(UIButton button) {
		// The label goes on a child and the sprite on the button itself; each tween is given its
		// target, and all three get gray as the pressed colour.
		SpriteText label = Text(button.gameObject, "Label");
		PackedSprite sprite = Sprite(button.gameObject);
		button.gameObject.AddComponent<TextColorTween>().label = label;
		button.gameObject.AddComponent<SpriteColorTween>().sprite = sprite;
		button.gameObject.GetComponent<TextColorTween>().clickedColor = Color.gray;
		button.gameObject.GetComponent<SpriteColorTween>().clickedColor = Color.gray;
		button.gameObject.AddComponent<ButtonColorTween>().clickedColor = Color.gray;
	}
}
