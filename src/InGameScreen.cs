using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//handles the behaviour of the InGame screen
public class InGameScreen : Menu{

	/// <summary>
	/// Invoked from Hide, so every way of leaving this screen also closes the popups subscribed
	/// here.
	/// </summary>
	public static System.Action onBack;

	/// <summary>
	/// Created lazily by GetInstance; stays null if the scene has no object named Screen_InGame.
	/// </summary>
	private static InGameScreen instance;
	
	private int level;
	private int moves;
	private LevelPack pack;
	
	private Game game;

	private Color hintsButtonColor, hintsButtonOffColor;
	
	/// <summary>
	/// Moves value last shown; the pulse plays only when the count changes, and LevelChange sets it
	/// to -1 to force a refresh.
	/// </summary>
	int lastMoves;
	Transform movesTextTransform;
	Vector3 startScaleMoves, endScaleMoves;
	/// <summary>
	/// Each new pulse bumps this so any older pulse coroutine sees a stale serial and stops.
	/// </summary>
	int serialAnimateMoves;
	private string levelJson;

	private GameObject gameGO;

	int serialAnimateHints;
	
	public static InGameScreen GetInstance(){
		if(instance == null){
			instance = MakeInstance();
		}
		return instance;
	}
	
	//this class is placed on a game object instead of being created, so we get it and add the component to it
	private static InGameScreen MakeInstance(){
		GameObject go = GameObject.Find("Screen_InGame");
		if(go == null){
			Debug.LogError("menu not found!");
			return null;
		}
		return go.AddComponent<InGameScreen>();
	}
	
	//we show the screen with a specific pack and level
	public void Show(LevelPack pack, int level){
		this.pack = pack;
		this.levelJson = null;
		this.level = level;
		this.CreateGame();
		
		this.UpdateVisual();
		Show ();
	}

	//sets the variables in the screen to show the current state of affairs
	public void UpdateVisual(){
		mapper.texts["Text_LevelAndNumber"].Text = "Level " + this.level;
		mapper.texts["Text_Best"].Text = "perfect " + game.GetBestForLevel();
		// Shown as "moves current/max", for example "moves 3/12".
		mapper.texts["Text_Current"].Text = "moves " + this.moves + "/" + game.GetMaxMovesForLevel();
		//the first time, keep the moves text transform and the hint button colors
		if(movesTextTransform == null){
			movesTextTransform = mapper.texts["Text_Current"].transform;
			// The pulse grows from 80% of the resting scale back to 100%.
			startScaleMoves = movesTextTransform.localScale * 0.8f;
			endScaleMoves = movesTextTransform.localScale;
			hintsButtonColor = mapper.buttons["Button_Hints"].Color;
			hintsButtonOffColor = new Color(1.0f, 0.76953125f, 0.8359375f, 1.0f);
		}
		
		if(lastMoves != moves){
			// No pulse at zero, so starting or restarting a level does not animate.
			if(moves !=  0){
				StartCoroutine(AnimateMoves());
			}
			// Copied from the game, not from the moves field, so the two can differ if the game
			// counted moves without calling onMove.
			lastMoves = game.moves;
		}
		
		// At 10000 hints or more the count is left out and only the question mark is shown.
		if(ServerData.instance.GetHints() < 10000){
			mapper.texts["Text_PackName"].Text = "[#fe7474]+" + ServerData.instance.GetHints() + "[#ffffff]?";
		}else{
			mapper.texts["Text_PackName"].Text = "[#ffffff]?";
		}
		
	}


	IEnumerator AnimateMoves(){
		
		// Taking a fresh serial cancels any pulse still running.
		int serial = ++serialAnimateMoves;
		
		float amp = 0.8f;
		int frq = 2;
		int decay = 3;
		
		float dur = 0.5f;
		
		float startTime = Time.time;
		
		while(true){
			if(serial != serialAnimateMoves){
				yield break;
			}
			float t = Time.time - startTime;
			
			// The pulse runs for four times dur, 2 seconds in all, then leaves the last scale in
			// place.
			if(t > dur * 4){
				yield break;
			}
			
			Vector3 scale = Mathfx.Overshoot(amp, startScaleMoves, endScaleMoves, t, dur, frq, decay);
			// The overshoot can swing negative, which would mirror the text, so the sign is
			// flipped back.
			if(scale.x < 0)
				scale *= -1;
			
			movesTextTransform.localScale = scale;
			
			yield return true;
		}
		
	}

	//shows the screen with a specific combination of pawns and blocks, or strings to build the board
	public void Show(string levelJson){
		this.pack = null;
		this.levelJson = levelJson;
		this.CreateGame();
		Show ();
	}

	//method invoked after a new level starts in game, auto advance to next level
	private void LevelChange(int level){
		this.level = level;
		lastMoves = -1;
		this.moves = 0;
		this.UpdateVisual();
	}
	//called after each movement
	private void onMove(int moves){
		this.moves = moves;
		this.UpdateVisual();
	}
	
	//creates the game object, and the controls for playing a game
	private void CreateGame(){
		// The game object is made only once and reused for later levels by clearing it.
		if(game == null){
			gameGO = new GameObject("game");
			gameGO.transform.position = mapper.gameObjects["Board"].transform.position;
			gameGO.transform.parent = mapper.gameObjects["Board"].transform;
			game = gameGO.AddComponent<Game>();
		}else{
			game.Clear();
		}
		
		if(pack != null){
			game.width = pack.width;
			game.height = pack.height;
			
			// These subscriptions are added on every pack game that is created, including reuse of
			// the same game object.
			game.onNewBoard += LevelChange;
			game.onMove += onMove;
			
			game.numberOfPawns = pack.numberOfPawns;
			// The block count is random within the pack's range, so the same level can come up
			// with a different block count.
			game.numberOfBlocks = Random.Range(pack.numberOfBlocksMin,pack.numberOfBlocksMax + 1);
			game.numberOfColors = pack.numberOfColors;
			
			game.pack = pack;
			game.level = level;
		}else{
			// With no pack, the board size comes from the JSON, which must hold numeric width and
			// height keys.
			Hashtable levelHash = (Hashtable) MiniJSON.jsonDecode(this.levelJson);
			game.width = (int) UVUtil.ToLong(levelHash["width"]);
			game.height = (int) UVUtil.ToLong(levelHash["height"]);
		}
		
		game.json = levelJson;
		
		
		// Control components are added on every call, including when the game object is reused.
		BoardKeyboardControls keyboardControls = gameGO.AddComponent<BoardKeyboardControls>();
		BoardTouchControls touchControls = gameGO.AddComponent<BoardTouchControls>();
		
		keyboardControls.game = game;
		touchControls.game = game;
	}
	
	public void GoBack(){
		Hide ();
		if(AdManager.instance != null){
			AdManager.instance.TryToShowAd();
		}
		// Uses level - 1 so the level list scrolls to the group of the level just played.
		LevelSelectMenu.GetInstance().Show(pack, level-1);
	}




	#region signal handlers
	private void Button_BackClick(){
		GoBack();
	}

	protected override void OnBack(){
		this.Button_BackClick();
	}

	public override void Hide(){
		// Fired before the base hide so the popups layered on this screen close along with it.
		if(onBack != null)
			onBack();
		base.Hide();
	}
	
	//request the next level, unless the level is already solved
	private void Button_NextLevelClick(){
		// Ignored once the board is solved, so the end of level flow is not interrupted.
		if(game.board.IsSolved())
			return;
		
		game.NextLevel();
	}
	
	//restarts the current level
	private void Button_RefreshClick(){
		if(game.board.IsSolved())
			return;
		
		game.RestartBoard();
		this.UpdateVisual();
	}

	//if there are no hints, peddles to get them, otherwise, uses a hint
	//if the free hints were not received yet, it lets the invites manager handle them
	private void Button_HintsClick(){
		if(game.board.IsSolved())
			return;
		
		int hints = ServerData.instance.GetHints();
		if(hints > 0){
			game.UseHint();
		}else{	
			if(ServerData.ready){
				// In the editor the free hint invite step is skipped and the purchase popup opens
				// directly.
				if(InvitesManager.GetInstance().receivedFreeHints || Application.isEditor){
					GetHintsPopup.GetInstance().Show();
				}else{
					// Both handlers unsubscribe each other, so only one of them runs per invite.
					InvitesManager.GetInstance().onInvited += OnInvited;
					InvitesManager.GetInstance().onCanceled += this.OnDidntInvite;
					InvitesManager.GetInstance().ShowInvitesPopupNew();
				}
			}else{
				UVUtil.ShowAlert("Buy Hints","Please connect to the internet to buy more hints","Ok");
			}
		}
	}

	//when the invite is done, refresh the UI
	private void OnInvited(){
		InvitesManager.GetInstance().onInvited -= OnInvited;
		InvitesManager.GetInstance().onCanceled -= this.OnDidntInvite;
		this.UpdateVisual();
	}

	//didn't get the first time, show screen to give them hints
	private void OnDidntInvite(){
		Debug.Log ("Didnt Invite");
		InvitesManager.GetInstance().onInvited -= OnInvited;
		InvitesManager.GetInstance().onCanceled -= this.OnDidntInvite;
		GetHintsPopup.GetInstance().Show();
	}
	#endregion

	public void DoHintAnimation(){
		StartCoroutine(AnimateHintButton());
	}

	IEnumerator AnimateHintButton(){
		
		// A new flash takes a fresh serial and cancels any flash still running.
		int serial = ++serialAnimateHints;
		
		float startTime = Time.time;
		int iterations = 4;
		
		float rate = 3.0f;
		
		while(true){
			if(serial != serialAnimateHints){
				yield break;
			}
			float t = Time.time - startTime;
			
			// PingPong at rate 3 moves from the normal colour to the off colour and back every 2/3
			// of a second.
			float f = Mathf.PingPong(t * rate, 1.0f);
			
			mapper.buttons["Button_Hints"].SetColor(Color.Lerp(hintsButtonColor, hintsButtonOffColor, f));
			
			// One loop is a full there and back; four loops take about 2.67 seconds.
			float loops = t*rate/2;
			
			if(loops >= iterations)
				break;
			
			yield return true;
		}
		
		// The normal colour is restored only when the flash completes; a cancelled flash leaves
		// this to the newer one.
		mapper.buttons["Button_Hints"].SetColor(hintsButtonColor);
	}

	//go to screen with select pack
	public void GoToPackSelect(){
		Hide ();
		PackSelectMenu.GetInstance().Show();
	}
	//go to select level
	public void GoToLevelSelect(LevelPack pack, int level){
		Hide ();
		LevelSelectMenu.GetInstance().Show(pack, level);
	}
	
	
}
