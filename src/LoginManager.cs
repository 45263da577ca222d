/*
 * Manages Facebook login on Android and remembers across launches whether the user was logged in.
 * A PlayerPrefs flag is set on login and cleared on failure or logout; when it is present, Start
 * logs in again three seconds after launch. On success, OnLogIn requests the user's profile and
 * copies the names into User.me.
 */
using UnityEngine;
using System.Collections;
using Prime31;
using System;

public class LoginManager : MonoBehaviour {
	
	private static LoginManager instance;
	
	public static Action onReceviedUserData;
	
	bool loggedInTest = false;
	
	public Action onLogin;
	public Action onLoginFailed;
	
	void Awake() {
		// A second component only logs an error; instance keeps pointing at the first.
		if(instance != null) {
			Debug.LogError("Singleton violation LoginManager");
			return;
		}
		instance = this;
	}
	
	string[] readPermissions;
	
	static readonly string ATTEMPTED_LOGIN = "AttemptedLogin";
	
	IEnumerator Start() 
	{
		yield return new WaitForSeconds(3);
		
		readPermissions = new string[] { };
		
		// The flag is cleared before logging in and set again by OnLogIn, so a failed attempt does
		// not retry on the next launch.
		if(shouldBeLoggedIn) {
			shouldBeLoggedIn = false;
			FBLogin();
		}
	}
	
	bool shouldBeLoggedIn {
		// Only the key's presence matters; the stored value is never read.
		get { return PlayerPrefs.HasKey("ShouldBeLoggedIn");}
		set {
			if (value) {
				PlayerPrefs.SetInt("ShouldBeLoggedIn", 1);
			}
			else {
				PlayerPrefs.DeleteKey("ShouldBeLoggedIn");
			}
			
		}
	}
	
	public void Login() {
		FBLogin();
	}
	
	public static LoginManager GetInstance()
	{
		if(instance == null) {
			GameObject go = new GameObject("LoginManager");
			go.AddComponent<LoginManager>();
		}
		return instance;
	}
	
	private bool fbInit = false;
	
	public bool IsLoggedIn() {
		// && binds tighter than ||, so the test flag counts only in the editor.
		return FacebookAndroid.isSessionValid() || Application.isEditor && loggedInTest;
	}
	
	void FBLogin()
	{
		if(ServerData.debugLog) Debug.Log("FBLogin");
		
		if (IsLoggedIn()) {
			Debug.Log("Already logged in");
			
			OnLogIn();
		}
		else {
			
			// FacebookAndroid.init runs once per component, on the first login attempt that finds
			// no valid session.
			if (!fbInit) {
				fbInit = true;
				FacebookAndroid.init(true);
			}
			
			if(ServerData.debugLog) Debug.Log("Logging In");
			FacebookManager.sessionOpenedEvent += OnLogIn;
			FacebookManager.loginFailedEvent += OnLoginFailed;
			
			FacebookAndroid.loginWithReadPermissions(readPermissions);
		}
	}
	
	void OnLogIn() {
		if ( PlayerPrefs.HasKey(ATTEMPTED_LOGIN) ) {
			PlayerPrefs.DeleteKey(ATTEMPTED_LOGIN);
		}
		
		if(ServerData.debugLog) Debug.Log("On Log In");
		shouldBeLoggedIn = true;
		FacebookManager.sessionOpenedEvent -= OnLogIn;
		FacebookManager.loginFailedEvent -= OnLoginFailed;
		
		if (onLogin != null) onLogin();
		
		Facebook.instance.getMe(GotMe);
	}
	
	private void GotMe(string error, FacebookMeResult result) {
		if(error != null) {
			Debug.Log("Error: " + error);
			return;
		}
		// Names are copied and onReceviedUserData fires only for a non-null profile result with no
		// error.
		if(result == null) {
			return;
		}
		Debug.Log(result);
		
		if(result != null) {
			User.me.firstName = result.first_name;
			User.me.lastName = result.last_name;
		}
		
		if (onReceviedUserData != null) onReceviedUserData();
	}
	
	void OnLoginFailed(P31Error error) {
		shouldBeLoggedIn = false;
		
		Debug.Log("FBLOGINFailed Message : " + error.message);
		
		if (onLoginFailed != null) onLoginFailed();
	}
	
	public void Logout() {
		shouldBeLoggedIn = false;
		FacebookAndroid.logout();
	}
	
}
