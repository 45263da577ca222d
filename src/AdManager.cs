/*
 * Shows full-screen interstitial ads through the Chartboost Android plugin, as a single object
 * that survives scene loads. Start waits until ServerData is ready, reads which ad systems are
 * enabled, initializes the plugin and starts caching an interstitial. A request flows TryToShowAd
 * → ShowAd → ShouldShowAd → ShowInterstitial. ShouldShowAd blocks ads after any purchase, under
 * the no-ads flags, or until enough minutes have passed since the last dismissal. The dismissal
 * arrives through the plugin's finish event and is the only thing that restarts that interval
 * timer.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class AdManager : MonoBehaviour {

	/// <summary>
	/// One location name is used for both caching and showing, so the cache check in
	/// ShowInterstitial matches what was cached.
	/// </summary>
	public static readonly string AD_NAME = "MoveAD";

	/// <summary>
	/// Assigned in Start only after duplicates have destroyed themselves, and before the wait for
	/// ServerData, so it can be non-null while ad systems are still unread.
	/// </summary>
	public static AdManager instance;

	#region Chartboost
    private string CB_APP_KEY = "YOUR_CHARTBOOST_APP_ID";
    private string CB_SECRET = "YOUR_CHARTBOOST_APP_SIGNATURE";
	#endregion

	public bool showingAd = false;
	/// <summary>
	/// True when NO_ADS exists, or when AppGratisAds exists and the server says not to show those
	/// ads. Setting true stores NO_ADS and drops AppGratisAds; setting false removes only NO_ADS
	/// and leaves AppGratisAds alone.
	/// </summary>
	public bool noAds {
		get {
			Debug.Log("PlayerPrefs.HasKey(AppGratisAds)" + PlayerPrefs.HasKey("AppGratisAds"));
			Debug.Log("!ServerData.GetInstance().shouldShowAppGratisAds()" + !ServerData.GetInstance().shouldShowAppGratisAds());
			Debug.Log("noads : " + (PlayerPrefs.HasKey("NO_ADS") || 
				(PlayerPrefs.HasKey("AppGratisAds") && !ServerData.GetInstance().shouldShowAppGratisAds())));
			return PlayerPrefs.HasKey("NO_ADS") || 
				(PlayerPrefs.HasKey("AppGratisAds") && !ServerData.GetInstance().shouldShowAppGratisAds());
				}
		set{
			if(value){
				PlayerPrefs.SetInt("NO_ADS", 1);
				PlayerPrefs.DeleteKey("AppGratisAds");
			} else {
				PlayerPrefs.DeleteKey("NO_ADS");
			}
		}
	}

	/// <summary>
	/// Starts at 1970, so the first interval check in ShouldShowAd always passes. Only
	/// DismissedInterstitial moves it forward.
	/// </summary>
	public DateTime lastAdDisplay;
	private bool useChartboost = false;
	private bool useTaptica = false;

	private IEnumerator Start () {
		lastAdDisplay = new DateTime(1970,1,1,0,0,0,0);
		if ( instance != null ) {
			Destroy ( gameObject );
			yield break;
		} else {
			DontDestroyOnLoad ( gameObject );
		}

		if ( ServerData.debugLog ) {
			Debug.Log ("init Ad Manager ChartBoost");
		}
		instance = this;

		// Polls once per frame; the ad-system flags below stay false until the server data has
		// arrived.
		while ( !ServerData.ready )  {
			yield return true;
		}

		useChartboost = (ServerData.GetInstance().getAdSystems().Contains(AdSystem.Chartboost));
		useTaptica = (ServerData.GetInstance().getAdSystems().Contains(AdSystem.Taptica));

		if(useChartboost){
    		ChartboostAndroid.init(CB_APP_KEY, CB_SECRET, true);
			// Subscribing here routes dismiss, close and click results to FinishedInterstitial.
			ChartboostAndroidManager.didFinishInterstitialEvent += FinishedInterstitial;
		}

		StartCoroutine(CacheInterstitial());
		StartCoroutine(CacheMoreGames());
    }

	IEnumerator CacheInterstitial() {
		yield return new WaitForSeconds(0.2f);
		if(useChartboost){
        	ChartboostAndroid.cacheInterstitial(AD_NAME);
    	}
	}

	IEnumerator CacheMoreGames() {
		yield return new WaitForSeconds(0.2f);
	}

	public void ShowInterstitial () {
		// When nothing is cached, this call only starts a new cache request and shows nothing; a
		// later call may succeed.
		if ( !ChartboostAndroid.hasCachedInterstitial (AD_NAME)) {
			if(ServerData.debugLog){
				Debug.Log("No Ad in Cache");
			}
			StartCoroutine(CacheInterstitial());
			return;
		}

		bool showChartboost = useChartboost;
		bool showTaptica = useTaptica;

		// With both systems enabled, each call picks one at random. For example, r = 0.7 turns
		// Chartboost off and Taptica on, while r = 0.3 keeps Chartboost.
		if(useChartboost && useTaptica){
			float r = UnityEngine.Random.Range(0.0f,1.0f);
			if(r > 0.5f){
				showChartboost = false;	
			}
			showTaptica = !showChartboost;
		} else {
			showChartboost = useChartboost;
			showTaptica = useTaptica;
		}
		if(showChartboost){
			showingAd = true;
			if(ServerData.debugLog){
				Debug.Log("ChartBoost Interstitial show");
			}
			ChartboostAndroid.showInterstitial(AD_NAME);
			// Re-caches right after showing, so the next request is likely to find an ad ready.
			StartCoroutine(CacheInterstitial());	
		} else if(showTaptica){
		}
	}

	void FailedToLoad(String location) {
		showingAd = false;
	}

	public void TryToShowAd() {
		StartCoroutine(ShowAd());
	}

	IEnumerator ShowAd(){

		if ( !ShouldShowAd () ) {
			if ( ServerData.debugLog ) {
				Debug.Log ("Not showing Ad");
			}
			yield break;
		}

		if ( ServerData.debugLog ) {
			Debug.Log ("Show Ad");
		}
		ShowInterstitial();
		yield return new WaitForSeconds(0.5f);
		
	}

	/// <summary>
	/// Checks run in order: purchases, then noAds, then elapsed time. For example, if GetAdMinutes
	/// returns 3 and the last dismissal was 2.5 minutes ago, the result is false; at 3 minutes or
	/// more it is true.
	/// </summary>
	bool ShouldShowAd() {

		if ( Purchaser.HasPurchasedSomething () ) {
			if ( ServerData.debugLog ) {
				Debug.Log ("Player has purchases something so no ads shown");
			}
			return false;
		}
		if (noAds) {
			return false;	
		}

		TimeSpan ts = DateTime.Now - lastAdDisplay;
		if ( ts.TotalMinutes >= ServerData.instance.GetAdMinutes() ) {
			return true;
		} else {
			if ( ServerData.debugLog ) {
				Debug.Log ("Should not show ad since " + ts.Minutes + " has passed from " + lastAdDisplay.ToString()
				           + "  to  " + DateTime.Now.ToString() );
			}
			return false;
		}
	}

	#region Chartboost ad events
	/// <summary>
	/// Reasons other than these three strings are ignored.
	/// </summary>
	void FinishedInterstitial(string reason) {
		switch(reason){
		case "dismiss":
			DismissedInterstitial();
			break;
		case "close":
			ClosedInterstitial();
			break;
		case "click":
			ClickedInterstitial();
			break;
		}
	}
	void ClosedInterstitial() {
	
	}

	/// <summary>
	/// Only a dismissal clears showingAd and restarts the interval measured in ShouldShowAd.
	/// </summary>
	void DismissedInterstitial() {
		showingAd = false;
		lastAdDisplay = DateTime.Now;
	}

	void ClickedInterstitial() {
		MetricsManager.GetInstance().NotifyClickAd("ChartBoost", "WaitingForOtherUser");
	}

	void ShowedInterstitial(String ad) {
		MetricsManager.GetInstance().NotifyShowAd("ChartBoost", "WaitingForOtherUser");
	}

	#endregion
	public void ShowMoreGames(){
		Application.OpenURL("http://moregames.example/wp/games");
	}

	/// <summary>
	/// Returns early when offline or after any purchase.
	/// </summary>
	public void ShowBottomBanner () {
		if ( Application.internetReachability == NetworkReachability.NotReachable ) {
			return;
		}

		if ( Purchaser.HasPurchasedSomething () ) {
			if ( ServerData.debugLog ) {
				Debug.Log ("Player has purchases something so no ads shown");
			}
			return;
		}
	}

	public void HideBanner () {

	}

	/// <summary>
	/// Sets the flag that noAds combines with the server's shouldShowAppGratisAds answer.
	/// </summary>
	public void AppGratisAds () {
		if ( ServerData.debugLog ) {
			Debug.Log ("AppGratis");
		}

		PlayerPrefs.SetInt("AppGratisAds",1);
	}

}
