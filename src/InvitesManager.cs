/*
 * Offers free hints in return for sending an invite email. The manager is a lazily created
 * singleton whose state lives in PlayerPrefs keys. Start waits for ServerData and first grants any
 * reward left pending from an earlier run. After three seconds it shows the invite popup, provided
 * no hints were received yet, there have been at least 4 launches and at least ten days have
 * passed since the last popup. An "Invite" click opens the email composer and schedules
 * AfterInvite, which grants the hints after a fixed delay. All window texts come from the server's
 * invite JSON, with placeholders filled by FormatText.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InvitesManager : MonoBehaviour {
	static InvitesManager instance;
	
	static readonly int NUMBER_OF_INVITEES = 10;
	static readonly int NUMBER_OF_HINTS = 10;
	
	Hashtable inviteTexts;
	
	public System.Action onInvited;
	public System.Action onCanceled;
	
	/// <summary>
	/// In this class it is only read, to fill the placeholders.
	/// </summary>
	int invitesSent {
		get {
			return PlayerPrefs.GetInt("InvitesSent", 0);
		}
		set {
			PlayerPrefs.SetInt("InvitesSent", value);
		}
	}
	
	/// <summary>
	/// Once true, AfterInvite grants no more hints and HandleInvitesPopup stops showing the popup.
	/// </summary>
	public bool receivedFreeHints {
		get {
			return PlayerPrefs.HasKey("ReceivedHints");
		}
		set {
			if (value) {
				PlayerPrefs.SetInt("ReceivedHints", 1);
			} else {
				PlayerPrefs.DeleteKey("ReceivedHints");
			}
		}
	}
	
	/// <summary>
	/// Set just before the composer opens, so a reward interrupted by leaving the app is granted by
	/// the next Start.
	/// </summary>
	bool shouldGetReward {
		get {
			return PlayerPrefs.HasKey("ShouldGetHintsReward");
		}
		set {
			if (value) {
				PlayerPrefs.SetInt("ShouldGetHintsReward", 1);
			} else {
				Debug.Log ("Clearing reward");
				PlayerPrefs.DeleteKey("ShouldGetHintsReward");
			}
		}
	}
	
	/// <summary>
	/// AddComponent runs Awake right away, and Awake assigns instance, so the returned value is
	/// set.
	/// </summary>
	public static InvitesManager GetInstance()
	{
		if (instance == null)
		{
			GameObject go = new GameObject("InvitesManager");
			go.AddComponent<InvitesManager>();
		}
		return instance;
	}
	
	/// <summary>
	/// A second instance only logs; it stays alive and leaves instance pointing at the first one.
	/// </summary>
	void Awake()
	{
		if (instance != null)
		{
			Debug.LogError("Singleton violation InvitesManager");
			return;
		}
		instance = this;
	}
	
	/// <summary>
	/// Stored as a string because PlayerPrefs holds no long values. The default "0" makes the
	/// ten-day check pass on first use.
	/// </summary>
	long lastPopupShowed { // ticks
		get {
			return long.Parse( PlayerPrefs.GetString("LastPopupShowed", "0") );
		}
		set {
			PlayerPrefs.SetString("LastPopupShowed", value.ToString());
		}
	}
	
	IEnumerator Start () {
		while (ServerData.instance == null) {
			yield return true;
		}
		if ( ServerData.debugLog ) {
			Debug.Log ("shouldGetReward Start" + shouldGetReward );
		}
		if (shouldGetReward) {
			StartCoroutine(AfterInviteWindowClosed(3f));
		}
		yield return new WaitForSeconds(3f);
		if (!receivedFreeHints && ServerData.instance.launchCount >= 4) {
			// For example, a popup shown 9 days ago still makes the sum exceed now, so it is
			// skipped; after 10 days it shows again.
			if ( lastPopupShowed + System.TimeSpan.TicksPerDay * 10 > System.DateTime.Now.Ticks) {
				if ( ServerData.debugLog ) {
					Debug.Log ("Showed today " + lastPopupShowed + "+" + System.TimeSpan.TicksPerDay * 10 + " > " + System.DateTime.Now.Ticks);
				}
			} else {
				if ( ServerData.debugLog ) {
					Debug.Log ("Should Show invite popup");
				}
				HandleInvitesPopup();
			}
		}
	}
	
	public void HandleInvitesPopup () {
		if (receivedFreeHints) {
			Debug.Log ("Received Hints");
			return;
		}	
		ShowInvitesPopupNew();
	}
	
	/// <summary>
	/// Parses the JSON again on each call and looks the window up by id. Only the first two buttons
	/// are passed to the alert.
	/// </summary>
	void ShowWindow(string id) {
		inviteTexts = MiniJSON.jsonDecode(ServerData.instance.inviteJSON) as Hashtable;
		Hashtable aw = inviteTexts[id] as Hashtable;
		string title = FormatText(aw["Title"].ToString());
		string message = FormatText(aw["Body"].ToString());
		ArrayList awButtons = aw["Buttons"] as ArrayList;
		string[] buttons = new string[awButtons.Count];
		int i = 0;
		foreach (string button in awButtons) {
			buttons[i++] = FormatText(button);
		}
		if (buttons.Length > 1) {
			EtceteraAndroid.showAlert(title, message, buttons[0], buttons[1]);
		} else {
			EtceteraAndroid.showAlert(title, message, buttons[0]);
		}
	}
	
	public void ShowInvitesPopupNew () {
		lastPopupShowed = System.DateTime.Now.Ticks;
		// InvitePopupClick unsubscribes on its first call, so each popup handles exactly one
		// click.
		EtceteraAndroidManager.alertButtonClickedEvent += InvitePopupClick;
		ShowWindow("InvitePopupNew");

	}
	
	void ShowInvitesPopupPartial () {
	}
	
	void ShowSuccessWindow (bool reward) {
		if (reward) {
			ShowWindow("SuccessPopup");
		} else {
			ShowWindow("SuccessPopupNoReward");
		}
		if (onInvited != null) {
			onInvited();
		}
	}
	
	void InvitePopupClick (string button) {
		EtceteraAndroidManager.alertButtonClickedEvent -= InvitePopupClick;

			// The clicked label is compared with literal strings, so the server's button texts
			// must match them after formatting. Any other label does nothing.
			if (button == "Later" || button == "No Thanks" || button == "Close") {
				if (onCanceled != null) {
					onCanceled();
				}
			} else if (button == "Invite") {
				ShowInviteWindow();
			}

	}
	
	/// <summary>
	/// The reward is scheduled one second after the composer opens, whatever the user does in it.
	/// </summary>
	public void ShowInviteWindow () {
		inviteTexts = MiniJSON.jsonDecode( ServerData.instance.inviteJSON ) as Hashtable;
		if ( ServerData.debugLog ) {
			Debug.Log ("ShowInviteWindow");
		}
		if ( Application.internetReachability  == NetworkReachability.NotReachable ) {
			ShowNoInternetConnectionWindow();
		} else {
			StartCoroutine(AfterInviteWindowClosed(1f));
			if (!receivedFreeHints) {
				shouldGetReward = true;
			}
			EtceteraAndroid.showEmailComposer(null, inviteTexts["EmailTitle"].ToString(), inviteTexts["EmailBody"].ToString(), false);
		}
	}
	
	void ShowNoInternetConnectionWindow () {
		ShowWindow("NoInternetConnection");
	}
	
	IEnumerator AfterInviteWindowClosed ( float delay ) {
		yield return new WaitForSeconds(delay);
		AfterInvite("Sent");
	}
	
	/// <summary>
	/// Only "Sent" acts. The first time it adds NUMBER_OF_HINTS and records receivedFreeHints;
	/// later it only clears the pending flag and shows the no-reward window.
	/// </summary>
	void AfterInvite (string message) {
		if ( ServerData.debugLog ) {
			Debug.Log ("AfterInvite " + message);
		}
		if (message == "Sent") {
			if (!receivedFreeHints) {
				ServerData.instance.SetHints(ServerData.instance.GetHints() + NUMBER_OF_HINTS);
				shouldGetReward = false;
				if ( ServerData.debugLog ) {
					Debug.Log ("shouldGetReward " + shouldGetReward );
				}
				receivedFreeHints = true;
				ShowSuccessWindow(true);
			} else {
				shouldGetReward = false;
				ShowSuccessWindow(false);
			}
		}
	}
	
	/// <summary>
	/// For example, with invitesSent = 3, %needsToBeInvited becomes 7; with 12 it is clamped to 0.
	/// </summary>
	string FormatText (string original) {
		return original
			.Replace("%numFriends", NUMBER_OF_INVITEES.ToString())
				.Replace("%numFreeHints", NUMBER_OF_HINTS.ToString())
				.Replace("%invited", invitesSent.ToString())
				.Replace("%needsToBeInvited", Mathf.Max(NUMBER_OF_INVITEES - invitesSent, 0).ToString());
	}
	
	public Hashtable GetPostLevelEndHT () {
		return null;
	}
}
