/*
 * Single-instance hub that fans each game metric out to every MetricsServiceBase in its array. On
 * Start it survives scene loads, fills a Device, initialises each service and then starts a
 * session. Every public notify method returns early when ServerData.MetricsOff() is true;
 * otherwise it calls the same method on each service in array order. Session ids combine CRC-32
 * hashes of the device id and the current time.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using IAP.Base;
using System.Security.Cryptography;

public class MetricsManager : MonoBehaviour {
	private static MetricsManager instance;
	private long sessionId;

	public MetricsServiceBase [] metricsServices;

	public Device device;

	public static MetricsManager GetInstance() {
		if (instance == null) {
			GameObject go = new GameObject ("MetricsManager");
			instance = go.AddComponent<MetricsManager> ();
		}
		return instance;
	}
	
	void Awake () {
		// Awake registers this component, so a manager placed in the scene replaces any instance
		// made earlier by GetInstance.
		instance = this;
	}

	// Use this for initialization
	void Start () {
		DontDestroyOnLoad (this.gameObject);

		// The device must be filled before NotifySessionStart, because GetSessionId hashes
		// device.udid.
		device = new Device ();
		device.GetData ();

		// Services are initialised before the first session start reaches them.
		foreach (MetricsServiceBase service in metricsServices) {
			service.Init();
		}

		NotifySessionStart ();
	}

	private long GetSessionId() {
		Crc32 crc32 = new Crc32 ();
		MemoryStream ms = new MemoryStream (Encoding.UTF8.GetBytes (device.udid));
		byte[] udidCrc = crc32.ComputeHash (ms);
		
		// Local time ticks change between calls, so each new session on a device gets a different
		// lower half.
		ms = new MemoryStream (Encoding.UTF8.GetBytes (DateTime.Now.Ticks.ToString ()));
		byte[] ticksCrc = crc32.ComputeHash (ms);
		
		// The first four bytes come from the device-id hash and the last four from the timestamp
		// hash. BitConverter reads them in the machine's byte order.
		byte[] bytes = new  byte[8];
		for (int i = 0; i < 8; i++) {
			bytes [i] = i < 4 ? udidCrc[i] : ticksCrc[i-4];
		}

		sessionId = BitConverter.ToInt64 (bytes, 0);

		if (ServerData.debugLog) Debug.Log ("Metrics : Session Id : " + sessionId);

		return sessionId;

	}

	private void ClearSessionId() {
		// Zero marks that no session is active.
		sessionId = 0;
	}

	public void NotifySessionStart() {
		if (ServerData.MetricsOff ()) {
			Debug.LogWarning("Metrics OFF");
			return;
		}


		if (ServerData.debugLog) Debug.Log ("Metrics : SessionStart");
		long id = GetSessionId();
		foreach (MetricsServiceBase service in metricsServices) {
			service.NotifySessionStart(id);
		}
	}

	public void NotifySessionEnd() {
		if (ServerData.MetricsOff ()) {
			return;
		}
		if (ServerData.debugLog) Debug.Log ("Metrics : SessionEnd");
		foreach (MetricsServiceBase service in metricsServices) {
			service.NotifySessionEnd();
		}
				
		// The id is cleared only after every service has been told the session ended.
		ClearSessionId ();
	}

	private void GenerateNewSession() {
		if (ServerData.MetricsOff ()) {
			return;
		}
		if (ServerData.debugLog) Debug.Log ("Metrics : Generating new session");
		// Clears the old id, then starts a fresh session with a new id.
		ClearSessionId ();
		NotifySessionStart ();
	}

	public void NotifyButtonClick(string buttonName) {
		if (ServerData.MetricsOff ()) {
			return;
		}
		switch (buttonName) {
		case "MoreGames": 
			break;
		case "LikeUs":
			break;
		case "Practice":
			break;
		}
	}
	
	/// <summary>
	/// Like the notify methods below, this passes its arguments unchanged to each service.
	/// </summary>
	public void NotifyPurchaseHints(string packId, int numberOfHints, float packPrice, int purchaseNumber) {
		if (ServerData.MetricsOff ()) {
			return;
		}
		foreach (MetricsServiceBase service in metricsServices) {
			service.NotifyPurchaseHints(packId, numberOfHints, packPrice, purchaseNumber);
		}
	}

	public void NotifyPurchaseLevelPack(LevelPack pack, float packPrice, int purchaseNumber) {
		if (ServerData.MetricsOff ()) {
			return;
		}
		foreach (MetricsServiceBase service in metricsServices) {
			service.NotifyPurchaseLevelPack(pack, packPrice, purchaseNumber);
		}
	}
	
	public void NotifyShowAd(string agency, string location) {
		if (ServerData.MetricsOff ()) {
			return;
		}
		foreach (MetricsServiceBase service in metricsServices) {
			service.NotifyShowAd(agency, location);
		}
	}
	
	public void NotifyClickAd(string agency, string location) {
		if (ServerData.MetricsOff ()) {
			return;
		}
		foreach (MetricsServiceBase service in metricsServices) {
			service.NotifyClickAd(agency, location);
		}
	}
	
	public void NotifyLevelStart(LevelPack pack, int level) {
		if (ServerData.MetricsOff ()) {
			return;
		}
		foreach (MetricsServiceBase service in metricsServices) {
			service.NotifyLevelStart(pack, level);
		}
	}
	public void NotifyLevelCompleted(LevelPack pack, int level, int stars) {
		if (ServerData.MetricsOff ()) {
			return;
		}
		foreach (MetricsServiceBase service in metricsServices) {
			service.NotifyLevelCompleted(pack, level, stars);
		}
	}
	
	public void NotifyLevelFail(LevelPack pack, int level) {
		if (ServerData.MetricsOff ()) {
			return;
		}
		foreach (MetricsServiceBase service in metricsServices) {
			service.NotifyLevelFail(pack, level);
		}
	}
	
	public void NotifyLevelRestart(LevelPack pack, int level) {
		if (ServerData.MetricsOff ()) {
			return;
		}
		foreach (MetricsServiceBase service in metricsServices) {
			service.NotifyLevelRestart(pack, level);
		}
	}
		
	public void NotifyLevelUseHint(LevelPack pack, int level) {
		if (ServerData.MetricsOff ()) {
			return;
		}
		foreach (MetricsServiceBase service in metricsServices) {
			service.NotifyLevelUseHint(pack, level);
		}
	}
	
	public void NotifyShowedInviteWindow(LevelPack pack, int level) {
		if (ServerData.MetricsOff ()) {
			return;
		}
		foreach (MetricsServiceBase service in metricsServices) {
			service.NotifyShowedInviteWindow(pack, level);
		}
	}
	public void NotifyInviteMessageSent(LevelPack pack, int level) {
		if (ServerData.MetricsOff ()) {
			return;
		}
		foreach (MetricsServiceBase service in metricsServices) {
			service.NotifyInviteMessageSent(pack, level);
		}
	}
	
	public void NotifyPostFBPhoto(LevelPack pack, int level) {
		if (ServerData.MetricsOff ()) {
			return;
		}
		foreach (MetricsServiceBase service in metricsServices) {
			service.NotifyPostFBPhoto(pack, level);
		}
	}
	
	public void NotifyPostFBFeed(LevelPack pack, int level) {
		if (ServerData.MetricsOff ()) {
			return;
		}
		foreach (MetricsServiceBase service in metricsServices) {
			service.NotifyPostFBFeed(pack, level);
		}
	}
}
