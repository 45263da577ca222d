/*
 * Shows an Android text prompt for a promo code and compares the entry with the code from
 * ServerData. A match unlocks every pack and calls AdManager.AppGratisAds. Both prompt handlers
 * are attached per request and each one detaches both, so repeated requests do not stack handlers.
 * Only Awake sets the instance; GetInstance never creates one and returns null before then.
 */
using UnityEngine;

public class PromoManager : MonoBehaviour {
	
	private static PromoManager instance;
	public static PromoManager GetInstance(){
		return instance;
	}
	
	public PromoManager(){
	}
	
	void Awake(){
		if(instance != null) {
			Debug.LogError("Singleton violation");
		} else {
			instance = this;
		}
	}
	
	public void GetPromoCode(){
		EtceteraAndroidManager.promptCancelledEvent += OnPromptCancelled;
		EtceteraAndroidManager.promptFinishedWithTextEvent += OnPromptFnishedWithText;
		EtceteraAndroid.showAlertPrompt( "Promo Code", "Please enter a valid promo code", "promo code", string.Empty, "OK", "Cancel" );
	}
	
	// Event handlers for alert prompts
	private void OnPromptCancelled()
	{
		EtceteraAndroidManager.promptCancelledEvent -= OnPromptCancelled;
		EtceteraAndroidManager.promptFinishedWithTextEvent -= OnPromptFnishedWithText;
		Debug.Log( "Canceled" );
	}
	
	
	private void OnPromptFnishedWithText( string userCode )
	{
		EtceteraAndroidManager.promptCancelledEvent -= OnPromptCancelled;
		EtceteraAndroidManager.promptFinishedWithTextEvent -= OnPromptFnishedWithText;
		
		string serverCode = ServerData.instance.getPromoCode();
		
		// The checks run in order: no connection, server not ready, then empty server code. Each
		// shows its alert and returns before any comparison.
		if(Application.internetReachability == NetworkReachability.NotReachable){
			UVUtil.ShowAlert("No internet connection", "Please connect to the internet and try again", "Ok");
			return;
		}
		if(!ServerData.ready){
			UVUtil.ShowAlert("Invalid Promo Code", "The promo code you entered is either invalid or expired", "Ok");
			return;
		}
		
		if(string.IsNullOrEmpty(serverCode)){
			UVUtil.ShowAlert("Error Connecting", "Something went wrong reading the server, please restart the app and try again", "Ok");
			return;
		}
		
		// The comparison is exact and case-sensitive, so "ABC" and "abc" do not match.
		if(serverCode == userCode){
			UnlockAllPacks();
			AdManager.instance.AppGratisAds();
			UVUtil.ShowAlert("All Packs Unlocked!", "Congrats, you unlocked the premium level packs thanks to AppGratis!", "Yay!");
		}else{
			UVUtil.ShowAlert("Invalid Promo Code", "The promo code you entered is either invalid or expired :(", "Ok");
		}
	}

	private void UnlockAllPacks(){
		PackManager.GetInstance().UnlockAllPacks();
	}
	
	private void RemoveAds(){
		AdManager.instance.noAds = true;
	}
	
}
