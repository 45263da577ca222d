/*
 * Drives the level-result popup, a single component attached on demand to the scene object
 * "Popup_LevelEnd_02". Awake maps the children, records where the Next and Again buttons start,
 * and adds a Stars component. Show with results sets the texts, stars and button layout, stores
 * the results, then calls the plain Show to bring the panel in. The Again and Next buttons hide
 * the popup and then run the static callbacks set through SetOnAgain and SetOnNext. The Facebook
 * post button logs in when needed, builds a caption from server data, and posts either a local
 * screenshot or a board URL.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//handles the level end popup, if the level is full, or perfect, from all the info it receives
public class LevelEndPopup : MonoBehaviour {

	private static LevelEndPopup instance;

	//things to do after this popup finalizes
	private static System.Action onAgain;
	/// <summary>
	/// Each setter replaces its single callback rather than adding to it, and being static the
	/// callbacks outlive any one popup instance.
	/// </summary>
	private static System.Action onNext;

	private Stars starsComponent;
	private ObjectMapper mapper;

	/// <summary>
	/// Recorded once in Awake so every Show can put both buttons back after the failed-level layout
	/// has moved them.
	/// </summary>
	private Vector3 nextButtonPosition, againButtonPosition;

	private int stars;
	private int moves;
	private int best;
	private int level;

	private LevelPack pack;

	/// <summary>
	/// True from the plain Show until Hide; other code can read it without holding the instance.
	/// </summary>
	public static bool isShowing = false;

	public static void SetOnAgain(System.Action _onAgain){
		onAgain = _onAgain;
	}
	public static void SetOnNext(System.Action _onNext){
		onNext = _onNext;
	}

	void Awake() {
		mapper = new ObjectMapper();
		mapper.MapAll(this.gameObject);
		mapper.MapButtonsToScript(this);

		nextButtonPosition = mapper.buttons["Button_Next"].transform.localPosition;
		againButtonPosition = mapper.buttons["Button_Again"].transform.localPosition;

		starsComponent = mapper.gameObjects["Stars"].AddComponent<Stars>();
	}

	public static LevelEndPopup GetInstance(){
		if(instance == null){
			instance = MakeInstance();
		}
		return instance;
	}
	
	//finds the game object in the scene, and adds the component to it
	private static LevelEndPopup MakeInstance(){
		GameObject go = GameObject.Find("Popup_LevelEnd_02");
		if(go == null){
			Debug.LogError("menu not found!");
			return null;
		}
		return go.AddComponent<LevelEndPopup>();
	}

	//handlers for signal events
	#region signal handlers
	private void Button_AgainClick(){
		// Hiding runs first, so a callback that shows another screen or this popup again acts on a
		// popup already dismissed.
		this.Hide();
		if(onAgain != null)
			onAgain();
	}

	private void Button_NextClick(){
		this.Hide();
		if(onNext != null)
			onNext();
	}
	#endregion



	//show the descriptive text, and how many stars for this solution
	public void Show(bool solved, int moves, int best, int maxMoves, int stars, LevelPack pack, int level){

		// Three layouts: three stars gives "Perfect!", solved with fewer stars asks for the best
		// count, and unsolved asks for maxMoves.
		if(solved){
			if(stars == 3){
				mapper.texts["Text_Title"].Text = "Perfect!";
				mapper.texts["Text_body"].Text = "Well played! You completed the level in " + moves + " moves";
				mapper.texts["Text_Body_FBConnect"].Text = "Post on facebook";
				mapper.buttons["Button_Next"].transform.localPosition = nextButtonPosition;
				mapper.buttons["Button_Again"].transform.localPosition = againButtonPosition;
			}else{
				mapper.texts["Text_Title"].Text = "Level Solved!";
				mapper.texts["Text_body"].Text = "You solved it in " + moves + " moves. Solve it in " + best + " moves for a perfect score";
				mapper.texts["Text_Body_FBConnect"].Text = "Ask for help on facebook";
				mapper.buttons["Button_Next"].transform.localPosition = nextButtonPosition;
				mapper.buttons["Button_Again"].transform.localPosition = againButtonPosition;
			}
		}else{
			// Forcing zero here also reaches the stored stars field, so a later Facebook post of a
			// failed level uses the no-stars caption.
			stars = 0;
			mapper.texts["Text_Title"].Text = "Level Failed";
			mapper.texts["Text_body"].Text = "Solve it in " + maxMoves + " moves to complete the level";
			mapper.texts["Text_Body_FBConnect"].Text = "Ask for help on facebook";
			// Next is pushed 100 units along z from its recorded spot, and Again is centred
			// halfway between the two recorded button positions.
			mapper.buttons["Button_Next"].transform.localPosition = nextButtonPosition + Vector3.forward * 100.0f;
			mapper.buttons["Button_Again"].transform.localPosition = Vector3.Lerp(nextButtonPosition, againButtonPosition, 0.5f);
		}

		starsComponent.ShowStars(stars,new Color(0.765625f, 0.796875f, 0.12890625f),new Color(0.4f,0.4f,0.4f), true);
		
		this.stars = stars;
		this.moves = moves;
		this.best = best;
		this.level = level;
		
		this.pack = pack;
		
		this.Show();
	}

	//Shows the panel with the result messages
	public void Show(){
		foreach(EZScreenPlacement placement in mapper.placements.Values)
			placement.PositionOnScreen();
		
		mapper.popupPanel.BringIn();		
		
		//do the in animations
		foreach(AnimationState state in gameObject.animation){
			if(state.name.ToUpper().Contains("_IN")){
				animation.Play(state.name);
			}
		}
		AdManager.instance.ShowBottomBanner();
		
		// While the popup shows, leaving the game screen also hides it; Hide removes this
		// subscription.
		InGameScreen.onBack += Hide;
		
		isShowing = true;
	}
	//hides this panel
	public void Hide(){
		// Guards against Hide running before Awake has built the mapper.
		if(mapper != null)
			mapper.popupPanel.Dismiss();

		foreach(AnimationState state in gameObject.animation){
			if(state.name.ToUpper().Contains("_OUT")){
				animation.Play(state.name);
			}
		}

		InGameScreen.onBack -= Hide;

		AdManager.instance.HideBanner();
		
		isShowing = false;
	}

	//post to FB the state of play when the level was completed
	private void Button_PostFbClick(){
		if(!LoginManager.GetInstance().IsLoggedIn()){
			LoginManager.GetInstance().onLogin += OnFBLogin;
			LoginManager.GetInstance().onLoginFailed += OnLoginFailed;
			LoginManager.GetInstance().Login();
		}else{
			OnFBLogin();
		}	
	}
	//once logged into fb, then send the share
	private void OnFBLogin(){
		// Both handlers are removed on either login outcome, so one attempt is handled at most
		// once.
		LoginManager.GetInstance().onLogin -= OnFBLogin;
		LoginManager.GetInstance().onLoginFailed -= OnLoginFailed;
		StartCoroutine(this.ScreenshotPost());
	}

	//wait for the screenshot to finish to send
	private IEnumerator ScreenshotPost(){

		Hashtable hash = ServerData.instance.GetFBPostHT();

		string caption = string.Empty;
		// With stars 2, level 7 and pack.order 0, the caption1or2Stars text gets "%LEVEL" set to
		// "7" and "%PACK" to "1", since the pack number is order plus one.
		if(stars == 0){
			caption = hash["captionNoStars"].ToString();
		}else if(stars < 3){
			caption = hash["caption1or2Stars"].ToString();
		}else{
			caption = hash["caption3Stars"].ToString();
		}
		caption = caption.Replace("%LEVEL", level.ToString()).Replace("%PACK",(pack.order+1).ToString()).Replace("%MOVES",moves.ToString()).Replace("%BEST",best.ToString());

		hash["caption"] = caption;

		// Any other postMethod value posts nothing.
		if(hash["postMethod"].ToString() == "postPhoto"){
			//do a local screenshot
			StartCoroutine(LocalScreenshot(caption));
		}else if(hash["postMethod"].ToString() == "postToFeed"){
			//do a remote screenshot
			RemoteScreenshot(hash);
		}

		yield break;
	}

	private void RemoteScreenshot(Hashtable ht){

		// The shared board is restarted before its URL is built, so the link is made from the
		// restarted board.
		Game.anInstance.board.Restart();

		// The handler removes itself when the post finishes, so each post is reported to metrics
		// at most once, and only on success.
		FacebookUtil.onPostFeedFinished += this.OnPostFeedFinished;
		FacebookUtil.showPostToFeed(ht, ScreenshotsMaker.GetURLForBoard(Game.anInstance.board));
	}

	//post to feed finished, get the callback
	private void OnPostFeedFinished(bool success){
		FacebookUtil.onPostFeedFinished -= this.OnPostFeedFinished;
		if(success){
			Debug.Log("Post to feed completed successfully");
			MetricsManager.GetInstance().NotifyPostFBFeed(pack,level);
		}
	}

	//post photo finished, get the callback
	private void OnPostPhotoFinished(bool success){
		FacebookUtil.onPostPhotoFinished -= this.OnPostPhotoFinished;
		if(success){
			Debug.Log("Post Photo completed successfully");
			MetricsManager.GetInstance().NotifyPostFBPhoto(pack,level);
		}
	}

	//get the screenshot locally and send it
	private IEnumerator LocalScreenshot(string text){
		// The popup is hidden and given 0.1 seconds before the screenshot coroutine runs, then
		// posted and shown again 0.2 seconds later.
		this.Hide ();

		yield return new WaitForSeconds(0.1f);
		yield return StartCoroutine(Game.anInstance.boardRenderer.TakeScreenshotOfInitialPosition());

		Debug.Log("ScreenshotPost");

		string imagePath = BoardRenderer.IMAGE_PATH;

		FacebookUtil.onPostPhotoFinished += this.OnPostPhotoFinished;
		
		FacebookUtil.showPostImage(text, imagePath, ServerData.instance.GetFBPostHT()["link"].ToString());

		yield return new WaitForSeconds(0.2f);
		this.Show ();
	}
	
	//login was cancelled or problem
	private void OnLoginFailed(){
		LoginManager.GetInstance().onLogin -= OnFBLogin;
		LoginManager.GetInstance().onLoginFailed -= OnLoginFailed;
	}

}
