/*
 * Sends game metrics to the GA analytics API as business and design events. Most notify methods
 * first refresh GA's custom area from the user's last open level. Design event ids come from
 * templates whose placeholders are filled with the pack and level. Restarts, fails, hint uses,
 * invites and posts are sent on every call. Level starts, completions and first hint use per level
 * go through SendUniqueDesignEvent, which records each exact event string in PlayerPrefs so it is
 * sent at most once per install.
 */
using UnityEngine;
using IAP.Base;
using System;

public class GAMetricsService : MetricsServiceBase {
	private static readonly string PURCHASE_HINTS_EVENT = "Business:Hints:Purchase";
	private static readonly string PURCHASE_LEVEL_PACK_EVENT = "Business:LevelPack:Purchase";
	
	/// <summary>
	/// The "_packid" and "_levelid" placeholders in these templates are replaced by
	/// BuildEventString.
	/// </summary>
	private static readonly string LEVEL_START_EVENT = "Design:Level:Start:_packid:_levelid";
	private static readonly string LEVEL_COMPLETE_EVENT = "Design:Level:Complete:_packid:_levelid";
	private static readonly string LEVEL_COMPLETE_3STARS_EVENT = "Design:Level:Complete3Stars:_packid:_levelid";
	private static readonly string LEVEL_FAIL_EVENT = "Design:Level:Fail:_packid:_levelid";
	private static readonly string LEVEL_RESTART_EVENT = "Design:Level:Restart:_packid:_levelid";
	private static readonly string LEVEL_USE_HINT = "Design:Level:UseHint:_packid:_levelid";	
	private static readonly string LEVEL_USER_USED_HINT = "Design:Level:UniqueUseHint:_packid:_levelid";	
	private static readonly string OPEN_INVITE_DIALOG = "Design:Invite:ShowedInviteDialog:_packid:_levelid";
	private static readonly string INVITE_SENT = "Design:Invite:InviteSent:_packid:_levelid";
	private static readonly string POST_FB_PHOTO = "Design:Post:Photo:_packid:_levelid";
	private static readonly string POST_FB_FEED = "Design:Post:Feed:_packid:_levelid";		
	
	
	public override void  Init()
	{
		if (ServerData.debugLog) Debug.Log("GA init - modify settings");
		// The build label joins the server version and the runtime platform name with a colon.
		GA.SettingsGA.Build = ServerData.version + ":" + Application.platform.ToString();
		SetData ();
	}
	
	public override void NotifySessionStart(long sessionId)
	{
		if (ServerData.debugLog) Debug.Log("GA NotifySessionStart");
		
		SendNewUserEvent ();
	}

	public override void NotifySessionEnd()
	{
		if (ServerData.debugLog) Debug.Log("GA NotifySessionEnd - Skip");
    }

	private void SetData()
	{
		// With no User yet, this returns without touching GA, so the custom area keeps its
		// previous value.
		if (User.me == null) return;
		
		// Pads the encoded last level to five digits: pack order 1, level 3 is stored by
		// User.SetLevel as 2003 and sent as "02003".
		GA.SettingsGA.SetCustomArea (User.me.lastOpenlevel.ToString("00000"));
	}
	
	private void SendNewUserEvent() {
		// NewUser is sent once per install, because the PlayerPrefs flag persists across sessions;
		// without a User it waits for a later session start. Any gender other than exactly "male"
		// or "female" is sent as Unknown.
		if (PlayerPrefs.HasKey ("SendNewUserEvent") || User.me == null) return;
		
		SetData ();
		GA_User.Gender gender = GA_User.Gender.Unknown;
		if (User.me.gender == "male") {
			gender = GA_User.Gender.Male;
		} else if (User.me.gender == "female") {
			gender = GA_User.Gender.Female;
		}
		
	
		GA.API.User.NewUser (gender);
		
		if (ServerData.debugLog) Debug.Log("GA SendNewUserEvent");
		PlayerPrefs.SetInt("SendNewUserEvent", 1);
	}	
	
	
	public override void NotifyPurchaseHints(string packId, int numberOfHints, float packPrice, int purchaseNumber)
	{
		SetData ();
		if (ServerData.debugLog) Debug.Log("GA NotifyPurchaseHints " + numberOfHints);
		
		// Only the text after the last dot of the pack id is used; an id without a dot is used
		// whole.
		string [] pids = packId.Split ('.');
		
		// For id "a.b.hints5", price 0.99 and 5 hints, this gives "hints5:$0.99:5:hints".
		string itemAmmo = pids[pids.Length-1] + ":$" + packPrice + ":" + numberOfHints + ":hints";

		// The amount is the price rounded to a whole number, so 0.99 is sent as 1 and 0.4 as 0.
		GA.API.Business.NewEvent (PURCHASE_HINTS_EVENT + ":" + itemAmmo, "USD", Mathf.RoundToInt(packPrice));
	}
	
	public override void NotifyPurchaseLevelPack(LevelPack pack, float packPrice, int purchaseNumber)
	{
		SetData ();
		
		// A 5 by 5 pack with 2 colours becomes "5x5_2C".
		string packSize = pack.width+"x"+pack.height+"_"+pack.numberOfColors+"C";
		
		if (ServerData.debugLog) Debug.Log("GA NotifyPurchaseLevelPack " + packSize);
		
		GA.API.Business.NewEvent (PURCHASE_LEVEL_PACK_EVENT + ":" + packSize, "USD", Mathf.RoundToInt(packPrice));
	}
	
	public override void NotifyShowAd(string agency, string location)
	{
		SetData ();
	}
	
	public override void NotifyClickAd(string agecy, string location)
	{
		SetData ();
	}
	
	public override void NotifyLevelStart(LevelPack pack, int level)
	{
		SetData ();
		
		SendUniqueDesignEvent (BuildEventString(LEVEL_START_EVENT, pack, level));
	}
	
	public override void NotifyLevelCompleted(LevelPack pack, int level, int stars)
	{
		if (ServerData.debugLog) Debug.Log("GA NotifyLevelCompleted " + level);
		SetData ();
		
		// Zero stars sends nothing. Three stars sends both the three-star event and the plain
		// completion event, each once per pack and level.
		if (stars == 0) return;
		if (stars == 3) {
			SendUniqueDesignEvent (BuildEventString(LEVEL_COMPLETE_3STARS_EVENT, pack, level));
			
		}
		
		SendUniqueDesignEvent (BuildEventString(LEVEL_COMPLETE_EVENT, pack, level));
		


	}
	
	public override void NotifyLevelRestart(LevelPack pack, int level)
	{
		if (ServerData.debugLog) Debug.Log("GA NotifyLevelRestart " + level);
		SetData ();
		
		// Restarts are not deduplicated, so every restart is counted.
		GA.API.Design.NewEvent (BuildEventString(LEVEL_RESTART_EVENT, pack, level));	
	}
	
	public override void NotifyLevelFail(LevelPack pack, int level)
	{
		if (ServerData.debugLog) Debug.Log("GA NotifyLevelFail " + level);
		SetData ();
		
		GA.API.Design.NewEvent (BuildEventString(LEVEL_FAIL_EVENT, pack, level));
	}
	
	public override void NotifyLevelUseHint(LevelPack pack, int level)
	{
		if (ServerData.debugLog) Debug.Log("GA NotifyLevelUseHint " + level);
		SetData ();
		
		// Every hint use is sent. The unique variant after it marks only the first hint ever used
		// on this pack and level.
		GA.API.Design.NewEvent (BuildEventString(LEVEL_USE_HINT, pack, level));	
		
		SendUniqueDesignEvent (BuildEventString(LEVEL_USER_USED_HINT, pack, level));
		
	}
	
	public override void NotifyShowedInviteWindow(LevelPack pack, int level)
	{
		if (ServerData.debugLog) Debug.Log("GA NotifyShowedInviteWindow " + (pack.order+1) + "  " + level);
		SetData ();
		
		GA.API.Design.NewEvent (BuildEventString(OPEN_INVITE_DIALOG, pack, level));	
	}	
	public override void NotifyInviteMessageSent(LevelPack pack, int level)
	{
		if (ServerData.debugLog) Debug.Log("GA NotifyInviteMessageSent " + (pack.order+1) + "  " + level);
		SetData ();
		
		GA.API.Design.NewEvent (BuildEventString(INVITE_SENT, pack, level));	
	}
	
	public override void NotifyPostFBPhoto(LevelPack pack, int level)
	{
		if (ServerData.debugLog) Debug.Log("GA NotifyPostFBPhoto " + (pack.order+1) + "  " + level);
		SetData ();
		
		GA.API.Design.NewEvent (BuildEventString(POST_FB_PHOTO, pack, level));	
	}
	
	public override void NotifyPostFBFeed(LevelPack pack, int level)
	{
		if (ServerData.debugLog) Debug.Log("GA NotifyPostFBPhoto " + (pack.order+1) + "  " + level);
		SetData ();
		
		GA.API.Design.NewEvent (BuildEventString(POST_FB_FEED, pack, level));	
	}
	
	private void SendUniqueDesignEvent(string eventString)
	{
			//If the event was not sent yet, remember it in PlayerPrefs and send it
		if (PlayerPrefs.HasKey("GA:"+eventString))
		{
			return;
		}
		else
		{
			// The PlayerPrefs key is "GA:" plus the whole event string, so uniqueness covers the
			// event type, pack and level together.
			PlayerPrefs.SetInt("GA:"+eventString, 1);
			
			if (ServerData.debugLog) Debug.Log("GA " + eventString);
			GA.API.Design.NewEvent(eventString);
		}		
	}
	
	private string BuildEventString(string evt, LevelPack pack, int level)
	{
		// Pack order is shown 1-based with two digits and the level with three: order 0, level 7
		// turns the start template into "Design:Level:Start:01:007".
		return evt.Replace ("_packid", (pack.order+1).ToString("00")).Replace ("_levelid", level.ToString("000"));
	}
}
