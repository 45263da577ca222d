/*
 * Runs one puzzle level from start to result. NewBoard builds the Board from the json string, from
 * the pack's level, or at random, and in that order. It then creates a renderer and runs the
 * solver to find the minimum move count. Move applies player input and counts moves; when a move
 * solves the board, stars are scored, the pack is updated and the end popup is shown after short
 * delays. The popup's Next path goes through Next, which may show a trial purchase menu, a review
 * request or an ad before loading the following level. The fields board, moves, solved,
 * activeControls and minMovesForLevel are shared by all of these steps, and NewBoard or
 * RestartBoard must reset them before play continues.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Game : MonoBehaviour {
	public static Game anInstance;
	public int width = 3;
	public int height = 3;
	public int numberOfColors = 3;
	public int numberOfBlocks = 4;
	public int numberOfPawns = 3;
	/// <summary>
	/// Floor for the allowed move count, however short the solution is.
	/// </summary>
	public static readonly int minMaxMoves = 8;
	
	// Delegates
	public System.Action<int> onNewBoard;
	public System.Action<int> onMove; // (move count)
	
	/// <summary>
	/// Length of the solver's solution for the fresh board. It serves as "best" for stars, hints
	/// and the review check.
	/// </summary>
	int minMovesForLevel;
	
	public LevelPack pack; // This is needed for next level to know if locked
	
	public int level;
	public int moves;
	public Board board;
	public GameObject boardRendererPrefab;
	public BoardRenderer boardRenderer;
	public Solver solver;
	/// <summary>
	/// When non-empty it overrides both the pack level and random generation.
	/// </summary>
	public string json;
	bool solved;
	
	/// <summary>
	/// Cleared when the board is solved, so no input is taken while the end sequence runs.
	/// </summary>
	public bool activeControls;
	
	int restarts; // Restarts without completing a level
	
	AudioClip successAudioClip;
	AudioClip failAudioClip;
	AudioSource successAudio;
	AudioSource swishInAudio;
	
	/// <summary>
	/// Static, so at most one review request is made per run, even across new Game objects.
	/// </summary>
	static bool showedReviewThisSession;
	
	
	/// <summary>
	/// The audio sources must exist before NewBoard, because NewBoard plays swishInAudio. When
	/// audioMood is neither MAJOR nor MINOR, the success and fail clips stay unloaded.
	/// </summary>
	void Start () {
		anInstance = this;
		InGameScreen.onBack += Clear;
		solver = gameObject.AddComponent<AStarSolver>();
		successAudio = gameObject.AddComponent<AudioSource>();
		successAudio.playOnAwake = false;
		
		/*
		 * Major : C Major
		*/
		if(ServerData.audioMood == "MAJOR"){
			successAudioClip = Resources.Load("Audio/SFX/Major/Success C Maj") as AudioClip;
			failAudioClip = Resources.Load("Audio/SFX/Fail") as AudioClip;
		} else if(ServerData.audioMood == "MINOR"){
			successAudioClip = Resources.Load("Audio/SFX/Minor/Success Min") as AudioClip;
			failAudioClip = Resources.Load("Audio/SFX/Fail") as AudioClip;
		}
		
		swishInAudio = gameObject.AddComponent<AudioSource>();
		swishInAudio.playOnAwake = false;
		swishInAudio.clip = Resources.Load("Audio/SFX/Swoosh") as AudioClip;
		
		NewBoard();
	}
	
	IEnumerator DoFailAudio () {
		yield return new WaitForSeconds(0.5f);
		audio.PlayOneShot(failAudioClip);
	}
	
	/// <summary>
	/// For example, a 3-move solution gives max(8, 7) = 8, and a 6-move solution gives 10.
	/// </summary>
	public int GetMaxMovesForLevel () {
		return Mathf.Max(minMaxMoves, minMovesForLevel + 4); // You can miss at most 4 times
	}
	
	/// <summary>
	/// Only successful moves are counted and reported. solved is recomputed after every attempt,
	/// but BoardSolved fires only when a successful move solves the board. After that, all moves
	/// are refused until RestartBoard or NewBoard clears solved.
	/// </summary>
	public bool Move(Board.Movement movement)
	{
		if (!activeControls) {
			return false;
		}
		
		if (board == null) {
			return false;
		}
		
		if (solved)
		{
			return false;
		}
		
		bool ok = board.Move(movement);
		if (ok)
		{
			moves++;
			if (onMove != null) {
				onMove(moves);
			}
		}
		
		solved = board.IsSolved();
		if (ok && solved)
		{
			// Solved
			BoardSolved ();
		}
		
		return ok;
	}
	
	public void RestartBoard () {
		activeControls = true;
		solved = false;
		moves = 0;
		restarts ++;
		// Fires on the 5th, 10th, 15th… restart. NewBoard resets the count to zero.
		if ( restarts % 5 == 0 ) {
			PromptHints();
		}
		board.Restart();
		boardRenderer.Restart();
		if (onMove != null) {
			onMove(moves);
		}
		MetricsManager.GetInstance().NotifyLevelRestart(pack, level);
	}
	
	/// <summary>
	/// isNewBoard reflects whether loading or generation succeeded, and a renderer is created only
	/// then. The solver still runs on the board either way.
	/// </summary>
	public void NewBoard () {
		swishInAudio.Play();
		solved = false;
		moves = 0;
		bool isNewBoard = true;
		board = new Board(width, height, numberOfPawns, numberOfColors, numberOfBlocks);
		if (string.IsNullOrEmpty(json)) {
			Hashtable item = null;
			if (pack != null) {
				item = pack.GetLevel(level);
				if (item != null) {
					isNewBoard = board.LoadHT(item);
				}
			}
			if (item == null) {
				Debug.Log("Randomize board");
				isNewBoard = board.SetupNewRandom();
			}
		} else {
			Debug.Log("Load board");
			isNewBoard = board.LoadHT(MiniJSON.jsonDecode(json) as Hashtable);
		}
		
		// Setup Views and solver
		
		if (isNewBoard) {
			GameObject go = Instantiate(Resources.Load("GameItems/BoardRenderer")) as GameObject;
			go.transform.parent = transform;
			boardRenderer = go.GetComponent<BoardRenderer>();
			boardRenderer.Setup(board);
			boardRenderer.onNewBoardTransitionEnd += OnNewBoardTransitionEnd;
			
			// Shrinks larger grids to the size of the default 3-wide board. For example, width 4
			// gives a scale of 0.75.
			transform.localScale = Vector3.one * 3f / width;
		} else {
			Debug.LogWarning("I cound'nt create a borad with the current setup");
		}
		
		activeControls = true;
		solver.Solve(board);
		minMovesForLevel = solver.solution.Count;
		restarts = 0;
		
		// The tutorial appears only for levels below 3 of the pack whose order is 0.
		if ( pack != null && pack.order == 0 && level < 3 ) {
			Tutorializer.GetInstance().Show(this);
		}
		
		if (onNewBoard != null) {
			onNewBoard(level);
		}
		
		if (pack != null) {
			User.me.SetLevel(pack, level);
			MetricsManager.GetInstance().NotifyLevelStart(pack, level);
		}
	}
	
	void OnNewBoardTransitionEnd () {
	}
	
	
	/// <summary>
	/// Zero stars means the player went over the move limit, which takes the fail path. Otherwise
	/// the stars are stored and the next level is unlocked before the popup is shown.
	/// </summary>
	public void BoardSolved () {
		int stars = GetStarsForLevel (moves, minMovesForLevel);
		activeControls = false;
		boardRenderer.BoardSolved();
		if ( stars == 0 ) {
			BoardFailed();
		} else {
			pack.SetStarsForLevel(level, stars);
			
			pack.UnlockLevel(level+1);

			StartCoroutine(BoardSolvedPart2(0.8f, true));
		}
	}
	
	/// <summary>
	/// The solved argument, not the field, chooses the success or fail branch. The popup callbacks
	/// are re-set on every call, so they always point at this Game.
	/// </summary>
	IEnumerator BoardSolvedPart2 ( float t, bool solved) {
		
		yield return new WaitForSeconds(0.3f);
		if (solved) {
			successAudio.PlayOneShot(successAudioClip);
			MetricsManager.GetInstance().NotifyLevelCompleted(pack, level, GetStarsForLevel(moves, minMovesForLevel));
		} else {
			
			// I did this because the fail audio was too noisy with the new transition
			StartCoroutine(DoFailAudio());
			
			MetricsManager.GetInstance().NotifyLevelFail(pack, level);
		}
		
		yield return new WaitForSeconds(0.5f);
		
		LevelEndPopup.SetOnAgain(OnButtonAgain);
		LevelEndPopup.SetOnNext(OnButtonNext);
		int stars = GetStarsForLevel(moves, minMovesForLevel);
		LevelEndPopup.GetInstance().Show(solved, moves, minMovesForLevel, GetMaxMovesForLevel(), stars, pack, level);
	}
	
	/// <summary>
	/// The prompt appears only the first time, as recorded in PlayerPrefs; the hint animation plays
	/// every time.
	/// </summary>
	void PromptHints () {
		if (!PlayerPrefs.HasKey("PromptHints")) {
			PlayerPrefs.SetInt("PromptHints", 1);
			HintsPrompt.GetInstance().Show();
		}
		InGameScreen.GetInstance().DoHintAnimation();
	}
	
	void BoardFailed () {
		StartCoroutine(BoardSolvedPart2(0.3f, false));
	}
	
	void OnButtonAgain () {
		RestartBoard();
		if (onNewBoard != null) {
			onNewBoard(level);
		}
	}
	
	void OnButtonNext () {
		if ( this == null ) {
			Debug.LogWarning ("Game has been destroyed");
			return;
		}
		
		StartCoroutine(Next());
	}
	
	/// <summary>
	/// Order matters here. First comes the trial gate, which stops everything else. Then either a
	/// review request, made once per session at level 50 or above when moves equal the best, or an
	/// ad, for packs other than the first or at level 20 or above. Last comes advancing.
	/// </summary>
	IEnumerator Next () {
		
		PlayerPrefs.Save();
		
		if ( pack.IsLocked () && level >= pack.trialLevels ) {
			// Trial levels complete
			string allPacksPrice = string.Empty;
			DorberiaProduct allPacksProduct = ServerData.instance.GetAllPacksProduct();
			if(allPacksProduct != null){
				allPacksPrice = "$" + allPacksProduct.getPrice();
			}
			TrialCompleteMenu.GetInstance().onBuy += OnBuyPack;
			TrialCompleteMenu.GetInstance().onBuyAll += OnBuyAllPacks;
			TrialCompleteMenu.GetInstance().onDismiss += OnDismissTrialComplete;
			TrialCompleteMenu.GetInstance().Show ( pack , "$" + pack.GetPrice()
			                                      , allPacksPrice);
			yield break;
		}
		
		if (!showedReviewThisSession && level >= 50 && GetBestForLevel () == moves) {
			showedReviewThisSession = true;
			if ( ServerData.debugLog ) {
				Debug.Log ("Next ask review");
			}
			RateUsManager.GetInstance().AskForReview();
		} else if ( pack.order != 0 || level >= 20 ) {
			if(AdManager.instance != null){
				AdManager.instance.TryToShowAd();
			}
		}
		
		// A level equal to numberOfLevels is treated as the last one, and the pack-complete menu
		// shows only if that level has stars.
		if (level < pack.numberOfLevels) {
			if (pack.IsLevelLocked(level+1)) {
				NextLevelLockedMenu.GetInstance().Show();
				
				// You cannot go next
			} else {
				board = null;
				boardRenderer.HideBoard();
				level ++;
				NewBoard();
				if (onNewBoard != null) {
					onNewBoard(level);
				}
			}
			yield return true;
		} else {
			// This is the last level; show completed menu...
			// Great if stars are more than zero
			if ( pack.GetStarsForLevel(pack.numberOfLevels) > 0 ) {	
				PackCompletedMenu.SetOnNext(OnEndLevelPackNext);
				PackCompletedMenu.SetOnReplay(OnEndLevelPackReplay);
				PackCompletedMenu.GetInstance().Show();
			}
		}
	}
	
	/// <summary>
	/// Each trip through the trial gate adds handlers, so every exit path removes all three to keep
	/// them from piling up.
	/// </summary>
	private void UnregisterTrialCompleteDelegates(){
		TrialCompleteMenu.GetInstance().onBuy -= OnBuyPack;
		TrialCompleteMenu.GetInstance().onBuyAll -= OnBuyAllPacks;
		TrialCompleteMenu.GetInstance().onDismiss -= OnDismissTrialComplete;
	}
	
	/// <summary>
	/// Purchase result handlers are attached before the purchase starts, and each result handler
	/// detaches both.
	/// </summary>
	private void OnBuyAllPacks () {
		UnregisterTrialCompleteDelegates();
		if(ServerData.ready){
			Purchaser.GetInstance().onPurchaseFailed += OnPurchasePackFailed;
			Purchaser.GetInstance().onPurchaseSuceeded += OnPurchasePackSucceeded;		
			DorberiaProduct product = ServerData.instance.GetAllPacksProduct();	
			Purchaser.GetInstance().PurchaseProduct(product, true);
		} else {
			UVUtil.ShowAlert("Buy Pack", 
			                 "Please connect to the internet to buy a pack", 
			                 "Ok");
		}		
	}
	private void OnBuyPack(LevelPack pack){
		UnregisterTrialCompleteDelegates();
		if(ServerData.ready){
			Dictionary<string, DorberiaProduct> packs = 
				ServerData.instance.GetLevelPacksForSale();
			Purchaser.GetInstance().onPurchaseFailed += OnPurchasePackFailed;
			Purchaser.GetInstance().onPurchaseSuceeded += OnPurchasePackSucceeded;		
			Purchaser.GetInstance().PurchaseProduct(packs[pack.bundleIdentifier], true);
		} else {
			UVUtil.ShowAlert("Buy Pack", 
			                 "Please connect to the internet to buy a pack", 
			                 "Ok");
		}
	}
	
	private void UnregisterPurchaseEvents(){
		Purchaser.GetInstance().onPurchaseFailed -= OnPurchasePackFailed;
		Purchaser.GetInstance().onPurchaseSuceeded -= OnPurchasePackSucceeded;
	}
	
	void OnPurchasePackFailed() {
		UnregisterPurchaseEvents();
	}
	
	/// <summary>
	/// this != null uses Unity's check for destroyed objects. Next runs the trial gate again with
	/// the pack's new lock state.
	/// </summary>
	void OnPurchasePackSucceeded(DorberiaProduct product) {
		UnregisterPurchaseEvents();
		if(this != null){
			NextLevel();			
		}
	}
	
	void OnDismissTrialComplete () {
		UnregisterTrialCompleteDelegates();
		InGameScreen.GetInstance().GoToPackSelect();
	}
		
	public void OnEndLevelPackNext () {
		InGameScreen.GetInstance().GoToPackSelect();
	}
	
	public void OnEndLevelPackReplay () {
		InGameScreen.GetInstance().GoToLevelSelect ( pack , 1 );
	}
	
	/// <summary>
	/// The static onBack event is unsubscribed first so it stops calling a destroyed Game.
	/// </summary>
	public void Clear () {
		InGameScreen.onBack -= Clear;
		Destroy(gameObject);
	}
	
	public int GetBestForLevel () {
		return minMovesForLevel;
	}
	
	/// <summary>
	/// Solves again from the current state. For example, with moves = 5, a 4-step remainder and a
	/// maximum of 8, 9 &gt; 8 shows "Not enough moves left". Otherwise one hint is deducted and its
	/// first step is played through Move, so it counts as a move.
	/// </summary>
	public void UseHint () {
		if (board.IsSolved()) {
			return;
		}
		solver.Solve(board);
		if (solver.solution == null) {
			// StateUnsolvableRestart unsubscribes itself, so each popup triggers at most one
			// restart.
			StateUnsolvablePopup.GetInstance().onRestart += StateUnsolvableRestart;
			StateUnsolvablePopup.GetInstance().Show("Restart the level to try again");
			return;
		} else if (moves + solver.solution.Count > GetMaxMovesForLevel()) {
			StateUnsolvablePopup.GetInstance().onRestart += StateUnsolvableRestart;
			StateUnsolvablePopup.GetInstance().Show("Not enough moves left");
			return;
		}
		if (solver.solution.Count == 0) {
			// No hint to give
			return;
		}
		
		Board.Movement movement = solver.solution[0];
		ServerData.instance.SetHints(ServerData.instance.GetHints() - 1);
		Move(movement);
		MetricsManager.GetInstance().NotifyLevelUseHint(pack, level);
	}
	
	public void NextLevel(){
		StartCoroutine(Next());
	}
	
	/// <summary>
	/// With best = 6 and a maximum of 10: 6 moves give 3 stars, 8 give 2, 9 or 10 give 1, and 11
	/// give 0.
	/// </summary>
	int GetStarsForLevel (int moves, int best) {
		if (moves <= best) {
			return 3;
		}
		if (moves - 2 <= best) {
			return 2;
		}
		if (moves <= GetMaxMovesForLevel()) {
			return 1;
		}
		return 0;
	}
	
	private void StateUnsolvableRestart(){
		StateUnsolvablePopup.GetInstance().onRestart -= StateUnsolvableRestart;
		RestartBoard();
	}
}
