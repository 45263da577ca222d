/*
 * Holds app-wide settings and player preferences. It downloads a JSON settings table into static
 * state, retrying until it loads, and offers accessors that read products, ad options, promos and
 * flags from that table, with defaults when a key is missing. Awake registers the instance,
 * increments the stored launch count, starts both downloads and applies the mute preference.
 * Product lists are parsed from the settings and then cached in static fields. Hints, mute and
 * colour-blind mode are kept in PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ServerData : MonoBehaviour {

	/// <summary>
	/// When false, most diagnostic logging below is skipped.
	/// </summary>
	public static readonly bool debugLog = false;
	public static readonly string FACEBOOK_APP_ID = "YOUR_FACEBOOK_APP_ID";
	public static readonly string FACEBOOK_APP_SECRET = "YOUR_FACEBOOK_APP_SECRET";
	public static readonly string FACEBOOK_REDIRECT_URL = "http://www.studio.example/projects/move/";
	/// <summary>
	/// Hint balance returned when nothing has been saved under the Hints key yet.
	/// </summary>
	public static readonly int HINTS_AT_START = 10;
	
	public static string version = "1.0.11";
	public static readonly string settingsURL = "https://storage.example/moveSettings107.json";
	public static readonly string inviteTextsURL = "https://storage.example/inviteTexts.txt";
	
	private static readonly string HINT_PACK_KEY = "HintPacksAndroid";
	private static readonly string LEVEL_PACKS_PRODUCT_KEY = "LevelPacksAndroid";
	private static readonly string SPECIAL_SALE_KEY = "SaleAndroid";
	private static readonly string ALL_PACKS_KEY = "com.dorberia.move.android.allpacks";
	
	/// <summary>
	/// Called once a settings download succeeds outside maintenance.
	/// </summary>
	public static System.Action onReceiveSettings;
	
	public static ServerData instance;
	/// <summary>
	/// Decoded settings JSON; it stays null until a download succeeds, which is why many accessors
	/// check for null.
	/// </summary>
	public static Hashtable settings;
	public static bool ready = false;
	public static bool isDownForMaintenance = false;
	
	/// <summary>
	/// Built on the first successful lookup and reused from then on.
	/// </summary>
	private static Dictionary<string, DorberiaProduct> levelPacksForSale;
	private static DorberiaProduct[] hintPacksForSale;
	
	private static Dictionary<string, Hashtable> salePacks; 
	
	public static bool allPacksUnlocked = false;
	public static bool testInApp = false;
	
	private string _inviteJSON = null;
	
	/// <summary>
	/// Counts settings download attempts; each attempt keeps its own serial so it can tell whether
	/// a newer attempt began while it waited.
	/// </summary>
	private int settingsAttempt;
	
	
	public static string audioMood {
		get {
			return PlayerPrefs.GetString("AudioMood", "MAJOR");
		}
		set {
			PlayerPrefs.SetString("AudioMood", value);
		}
	}
	
	public int launchCount {
		get {
			return PlayerPrefs.GetInt("LaunchCount", 0);
		}
		set {
			PlayerPrefs.SetInt("LaunchCount", value);
		}
	}
	
	
	/// <summary>
	/// Stores DateTime ticks as a string, because PlayerPrefs has no 64-bit integer type; the
	/// getter records the current time the first time it is read.
	/// </summary>
	public System.DateTime firstInstall {
		get {
			if (!PlayerPrefs.HasKey("FirstInstall")) {
				PlayerPrefs.SetString("FirstInstall", System.DateTime.Now.Ticks.ToString());
			}
			return new System.DateTime(long.Parse(PlayerPrefs.GetString("FirstInstall", "0")));
		}
		set {
			PlayerPrefs.SetString("FirstInstall", value.Ticks.ToString());
		}	
	}
	
	/// <summary>
	/// Falls back to the bundled Texts/inviteTexts resource whenever nothing was downloaded or the
	/// download was empty.
	/// </summary>
	public string inviteJSON {
		get {
			if (string.IsNullOrEmpty(_inviteJSON)) {
				TextAsset jsonTextAsset = (TextAsset) Resources.Load("Texts/inviteTexts");	
				_inviteJSON = jsonTextAsset.text;	
			}
			return _inviteJSON;
		} private set {
			_inviteJSON = value;
		}
	}
	
	
	public static ServerData GetInstance() {
		if (instance == null) {
			Debug.LogError("Server Data not active");
		}
		return instance;
	}
	
	void Awake() {
		
		// Only logs, then replaces the earlier instance anyway.
		if (instance != null) {
			Debug.LogError("Server Data should be a singleton");
		}
		
		// Each Awake increments the launch count stored in PlayerPrefs.
		launchCount++;
		if (debugLog) {
			Debug.Log("Launch Count: "+launchCount);
		}
		
		instance = this;

		// Settings is static and survives a new instance, so it is not downloaded again once
		// loaded.
		if (settings == null) {
			StartCoroutine(GetSettings());
		}
		StartCoroutine(GetInviteTexts());
		
		if (allPacksUnlocked) {
			Debug.LogWarning("ALL PACKS UNLOCKED!");
		}
		
		if (!PlayerPrefs.HasKey("FirstInstall")) {
			firstInstall = System.DateTime.Now;
		}

		UpdateMute();
		
	}
	
	/// <summary>
	/// When the UnlimitedHints key exists, 10000 is returned instead of the stored count, whatever
	/// the key's value.
	/// </summary>
	public int GetHints() {
		if (PlayerPrefs.HasKey("UnlimitedHints")) {
			return 10000;	
		}
		return PlayerPrefs.GetInt("Hints", HINTS_AT_START);
	}
	public void SetHints(int num) {
		PlayerPrefs.SetInt("Hints", num);
	}
	
	public void SetHintsUnlimited() {
		PlayerPrefs.SetInt("UnlimitedHints", 1);	
	}
	
	
	/// <summary>
	/// After the first build it returns the static cache. Otherwise it turns each HintPacksAndroid
	/// entry into a product, in list order. Returns null while the key is absent, and tries again
	/// on later calls.
	/// </summary>
	public DorberiaProduct[] GetHintPacksForSale() {
		// we have already fetched
		if (hintPacksForSale != null) {
			return hintPacksForSale;
		}
		// we may not have fetched. Get it if we can
		if (settings.ContainsKey(HINT_PACK_KEY)) {
			ArrayList hintPacksAL = (ArrayList)settings[HINT_PACK_KEY];
			hintPacksForSale = new DorberiaProduct[hintPacksAL.Count];
			int count = 0;
			foreach (Hashtable packHT in hintPacksAL) {
				DorberiaProduct product = new DorberiaProduct(packHT);
				hintPacksForSale[count++] = product;
			}
			if (debugLog) {
			Debug.Log(hintPacksForSale.Length + " Hint Packs found");
			}
			return hintPacksForSale;
		} 
		if (debugLog) {
		Debug.LogWarning("NO Hint Packs found");
		}
		return null;
		
	}
	
	/// <summary>
	/// Merges regular level packs and special-sale items into one dictionary keyed by product
	/// identifier; Dictionary.Add throws if an identifier appears in both lists or twice in one.
	/// </summary>
	public Dictionary<string, DorberiaProduct> GetLevelPacksForSale() {
		// we have already fetched
		if (levelPacksForSale != null) {
			return levelPacksForSale;
		}
		// we may not have fetched. Get it if we can
		if (settings == null) {
			Debug.Log("Null settings");
			return null;
		}
		levelPacksForSale = new Dictionary<string, DorberiaProduct>();
		
		if (settings.ContainsKey(LEVEL_PACKS_PRODUCT_KEY)) {
			ArrayList levelPacksArrayList = (ArrayList)settings[LEVEL_PACKS_PRODUCT_KEY];
			foreach (Hashtable packHT in levelPacksArrayList) {
				
				DorberiaProduct product = new DorberiaProduct(packHT);
				levelPacksForSale.Add(product.getProductIdentifier(), product);
				
			}
			if (debugLog) {
			Debug.Log(levelPacksForSale.Count + " Level Packs found");
			}
		} if (settings.ContainsKey(SPECIAL_SALE_KEY)) {
			ArrayList specialSaleArrayList = (ArrayList)settings[SPECIAL_SALE_KEY];
			foreach (Hashtable packHT in specialSaleArrayList) {
				DorberiaProduct product = new DorberiaProduct(packHT);				
				levelPacksForSale.Add(product.getProductIdentifier(), product);
			}
			if (debugLog) {
			Debug.Log(levelPacksForSale.Count + " Level Packs found");
			}
		} if (levelPacksForSale.Count > 0) {
			return levelPacksForSale;
		}
		return null;
	}
	
	/// <summary>
	/// Keeps the raw settings table for each sale entry, keyed by its id field; a repeated id makes
	/// Add throw.
	/// </summary>
	public Dictionary<string, Hashtable> GetSalePacks() {
		// we have already fetched
		if (salePacks != null) {
			return salePacks;
		}
		// we may not have fetched. Get it if we can
		if (settings == null) {
			Debug.Log("Null settings");
			return null;
		}
		if (settings.ContainsKey(SPECIAL_SALE_KEY)) {
			ArrayList specialSaleArrayList = (ArrayList)settings[SPECIAL_SALE_KEY];
			salePacks = new Dictionary<string, Hashtable>();
			foreach (Hashtable packHT in specialSaleArrayList) {
				salePacks.Add(packHT["id"].ToString(), packHT);
			}
			if (debugLog) {
			Debug.Log(salePacks.Count + " Special Sale Items found");
			}
			return salePacks;
		} 
		return null;
	}
	
	/// <summary>
	/// Searches the merged level-pack dictionary, so the all-packs product is found whether it is
	/// listed as a regular pack or a sale item.
	/// </summary>
	public DorberiaProduct GetAllPacksProduct() {
		Dictionary<string, DorberiaProduct> packs = GetLevelPacksForSale();
		if ((packs != null) && (packs.ContainsKey(ALL_PACKS_KEY))) {
			return packs[ALL_PACKS_KEY];
		}
		return null;
	}
	


	
	/// <summary>
	/// Repeats until a usable settings file arrives. It waits while offline, retries one second
	/// after a failed or unparseable download, and checks again after 60 seconds while the file
	/// reports maintenance.
	/// </summary>
	private IEnumerator GetSettings() {
		while (true) {
			while (Application.internetReachability == NetworkReachability.NotReachable) {
				yield return true;
			}
			if (debugLog) {
			Debug.Log(Time.time+"Getting settings file "+settingsURL+"       attempt : "+settingsAttempt);
			}
			
			// This attempt's serial, compared again after the maintenance wait.
			int serial = ++settingsAttempt;
			
			WWW www = new WWW(settingsURL);
			yield return www;
			
			if (!string.IsNullOrEmpty(www.error)) {
				if (debugLog) {
					Debug.Log(Time.time+" Error getting settings file "+www.error);
				}

			} else {
				
				settings = (Hashtable)MiniJSON.jsonDecode(www.text);
				
				if (settings == null) {
					if (debugLog) {
						Debug.Log("Error getting settings");
					}
				} else {
					if (settings.ContainsKey("DownForMaintenance")) {
						isDownForMaintenance = true;
						yield return new WaitForSeconds(60);
						// If a newer attempt began during the wait, this coroutine stops and
						// leaves the retrying to it.
						if (settingsAttempt != serial) {
							// someone has already attempted to redo this and succeeded.
							yield break;
						} else {
							continue;
						}
					}
					isDownForMaintenance = false;
					// ready is set before onReceiveSettings runs, so handlers already see it as
					// true.
					ready = true;
					if (debugLog) {
					Debug.Log("Settings loaded");
					}
					if (onReceiveSettings != null) {
						onReceiveSettings();
					}
					yield break;
				}
			}
			yield return new WaitForSeconds(1);
		}
	}


	
	public bool IsColorBlind() {
		return PlayerPrefs.GetInt("ColorBlind",0) == 1;
	}
	
	public void SetColorBlind(bool colorBlind) {
		PlayerPrefs.SetInt("ColorBlind", colorBlind ? 1 : 0);
	}
	
	public bool IsMute() {
		return PlayerPrefs.GetInt("Mute",0) == 1;
	}
	
	public void SetMute(bool mute) {
		PlayerPrefs.SetInt("Mute", mute ? 1 : 0);
		UpdateMute();
	}
	
	/// <summary>
	/// While muted it both pauses the listener and sets its volume to zero.
	/// </summary>
	private void UpdateMute() {
		AudioListener.pause = IsMute();
		AudioListener.volume = IsMute() ? 0 : 1;
	}
	
	

	
	
	/// <summary>
	/// Returns 5 until settings load, or whenever AdMinAndroid is missing.
	/// </summary>
	public float GetAdMinutes() {
		if (settings == null) {
			return 5;
		} 
		if (!settings.ContainsKey("AdMinAndroid")) {
			return 5;
		} 
		return (float)UVUtil.ToDouble(settings["AdMinAndroid"]);
		
	}
	
	/// <summary>
	/// Only the key's presence counts; its value is ignored.
	/// </summary>
	public bool GetPack1Unlock() {
		if (!settings.ContainsKey("P1UL")) {
			return false;
		} 
		return true;
	}
	
	
	public bool GetPack2Unlock() {
		if (!settings.ContainsKey("P2UL")) {
			return false;
		} 
		return true;
	}
	
	
	
	
	
	
	
	/// <summary>
	/// Returns null before settings load; once they are loaded but have no AndroidAds key, it
	/// returns a single default entry. Each listed string must exactly match an AdSystem member, or
	/// Enum.Parse throws.
	/// </summary>
	public List<AdSystem> getAdSystems() {
		
		//defaults to chartboost
		if (settings == null) {
			return null;
		}
		string adKey = "AndroidAds";
		List<AdSystem> adList = new List<AdSystem>();
		if (!settings.ContainsKey(adKey)) {
			adList.Add(AdSystem.Chartboost);
		} else {
			ArrayList adArrayList = (ArrayList)settings[adKey];
			foreach (string ad in adArrayList) {
				adList.Add((AdSystem)System.Enum.Parse(typeof(AdSystem), ad));
			}
		}
		return adList;
	}
	
	
	public static bool MetricsOff() {
		return false;
	}
	
	public string getPromo() {
		if (settings == null) {
			return null;
		}
		string promoKey = "PromoAndroid";
		if (!settings.ContainsKey(promoKey)) {
			return null;
		}
		return settings[promoKey].ToString();
	}
	
	public string getPromoCode() {
		if (settings == null) {
			return null;
		}
		string promoKey = "PromoCodeAndroid";
		if (!settings.ContainsKey(promoKey)) {
			return null;
		}
		return settings[promoKey].ToString();
	}
	
	/// <summary>
	/// Ads are on by default; once the key exists, only a numeric value of 1 turns them on.
	/// </summary>
	public bool shouldShowAppGratisAds() {
		if (settings == null) {
			return true;
		}
		string adsKey = "AppGratisAds";
		if (!settings.ContainsKey(adsKey)) {
			return true;
		}
		if (debugLog) {
			Debug.Log("settings[key] "+settings[adsKey]);
		}
		return UVUtil.ToLong(settings[adsKey]) == 1;
	}
	
	
	/// <summary>
	/// Applies the stored mute preference again on both pause and resume.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		UpdateMute();
	}
	
	
	/// <summary>
	/// Makes up to ten download attempts, one second apart after errors; waiting while offline does
	/// not count as an attempt. A successful download is stored even if empty, in which case
	/// inviteJSON falls back to the bundled resource.
	/// </summary>
	private IEnumerator GetInviteTexts() {
		int getInvitesAttempts = 0;

		while (getInvitesAttempts++ < 10) {
			while (Application.internetReachability == NetworkReachability.NotReachable) {
				yield return true;
			}
			if (debugLog) {
			Debug.Log(Time.time+"Getting invite texts file "+inviteTextsURL+"       attempt : "+getInvitesAttempts);
			}


			WWW www = new WWW(inviteTextsURL);
			yield return www;
			
			if (!string.IsNullOrEmpty(www.error)) {

				Debug.Log(Time.time+" Error getting invite texts file "+www.error);
				
			} else {

				inviteJSON = www.text;
				if (debugLog) {
				Debug.Log("Received invite JSON : "+inviteJSON);
				}
				if (string.IsNullOrEmpty(inviteJSON)) {
					Debug.Log("Error getting inviteJSON");
				}
				yield break;

			}
			yield return new WaitForSeconds(1);
		}
	}
	
	
	
	
	/// <summary>
	/// Returns the AndroidPost table as stored, or null before settings load or when the key is
	/// missing.
	/// </summary>
	public Hashtable GetFBPostHT() {
		string postKey = "AndroidPost";
		if (settings == null) {
			return null;
		}
		if (!settings.ContainsKey(postKey)) {
			return null;
		}
			
		return (Hashtable)settings[postKey];
		
	}	
}
