/*
 * Gathers device identity from Unity's SystemInfo, plus a token kept in PlayerPrefs under "token",
 * for use by the metrics code. GetToken raises onTokenRequestComplete(true) at once when that key
 * already exists. The private registration callbacks store a received token in PlayerPrefs and in
 * the field, then raise the event with true on success or false on failure.
 */
using UnityEngine;
using System;
using System.Text;

using System.Security.Cryptography;

public class Device {
	public string udid; 	        // Unique device identifier (UDID)
	public string deviceGroup;	    // Name of device group
	public string deviceName;	    // Name and model of device
	public string token;		    // Token (same as device token)
	public string osVersion; 	    // Version of OS
	
	public delegate void APNSRequestHandler(bool suceeded); 
	public event APNSRequestHandler onTokenRequestComplete;
	
	public void GetData()
	{
		udid = SystemInfo.deviceUniqueIdentifier;
		deviceGroup = "Android";
		deviceName = "Name:" + SystemInfo.deviceName 
					 + "    Model:" + SystemInfo.deviceModel;
		osVersion = SystemInfo.operatingSystem;	
		// Falls back to an empty token when no "token" key has been stored yet.
		token = PlayerPrefs.GetString("token", string.Empty);
	}


	/// <summary>
	/// Checks only that the key exists, so a stored empty string still counts as having a token.
	/// </summary>
	public static bool HasToken() {
		return PlayerPrefs.HasKey("token");
	}
	
	public void GetToken()
	{
		if (HasToken()) {
			Debug.Log("Already recieved token");
			if (onTokenRequestComplete != null) {
				onTokenRequestComplete(true);
			}
			return;
		}

		if (ServerData.debugLog) Debug.Log("asking for token");
		if (ServerData.debugLog) Debug.Log("asking for token completed call");
	}
	
	private void remoteRegistrationSucceeded(string deviceToken) {
		FreeDelegates();
		
		Debug.Log( "remoteRegistrationSucceeded with deviceToken: " + deviceToken );
		PlayerPrefs.SetString("token", deviceToken);
		token = deviceToken;
		if (onTokenRequestComplete != null) {
			onTokenRequestComplete(true);
		}
	}
	
	private void remoteRegistrationFailed(string error) {
		FreeDelegates();
		Debug.Log( "remoteRegistrationFailed : " + error );
		if (onTokenRequestComplete != null) {
			onTokenRequestComplete(false);
		}
	}
	
	private void FreeDelegates() {
		
	
	}
	
}
