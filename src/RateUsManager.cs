/*
 * Decides when to show a store review prompt and shows it through EtceteraAndroid. Flags are kept
 * as the presence of PlayerPrefs keys and the last ask time as a tick string, so the schedule
 * survives restarts. The first prompt comes 2 hours after ServerData.firstInstall, then one every
 * 4 hours after the last ask, until reviewed is set.
 */
using UnityEngine;
using System;

public class RateUsManager : MonoBehaviour {
	
	private static RateUsManager instance;
	public static RateUsManager GetInstance(){
		if(instance == null){
			GameObject go = new GameObject("RateUsManager");
			go.AddComponent<RateUsManager>();
		}
		return instance;
	}
	
	
	
	public static int hoursBeforeFirstShow = 2;
	public static int hoursBetweenShows = 4;
	
	public RateUsManager(){
	}
	
	private bool reviewed{
		get{
			return PlayerPrefs.HasKey("reviewed");
		}set{
			if(value){
				PlayerPrefs.SetInt("reviewed", 1);
			}else{
				PlayerPrefs.DeleteKey("reviewed");
			}
		}
	}

	private bool showedAskForReview{
		get{
			return PlayerPrefs.HasKey("showedAskForReview");
		}set{
			if(value){
				PlayerPrefs.SetInt("showedAskForReview", 1);
			}else{
				PlayerPrefs.DeleteKey("showedAskForReview");
			}
		}
	}
	
	private DateTime lastTimeAskedForReview{
		get{
			// With no saved value this gives a DateTime of 0 ticks, far in the past.
			return new DateTime(long.Parse(PlayerPrefs.GetString("RateUsLastTime", "0")));
		}
		set{
			// Stores DateTime.Now at the moment of assignment, whatever value is passed.
			PlayerPrefs.SetString("RateUsLastTime", DateTime.Now.Ticks.ToString());
		}
	}
	
	void Awake(){
		instance = this;
	}
	
	public bool ShouldShowRateUs(){
		if(reviewed){
			return false;
		}
		
		if(!showedAskForReview){
			TimeSpan time = DateTime.Now.Subtract(ServerData.instance.firstInstall);
			if(time.TotalHours >= hoursBeforeFirstShow){
				return true;
			}
		}else{
			TimeSpan time = DateTime.Now.Subtract(lastTimeAskedForReview);
			if(time.TotalHours >= hoursBetweenShows){
				return true;
			}
		}
		return false;
	}
	
	
	
	public void AskForReview(){
		
		if(ServerData.debugLog) Debug.Log("Ask for review");
				
		if(ServerData.debugLog) Debug.Log("Rate Us?");
		
		EtceteraAndroid.askForReview( 2, 2, 12, "Show Some Love", "Love the game? Support it by rating us on the store", false );
		showedAskForReview = true;
		lastTimeAskedForReview = DateTime.Now;
		
	}
}
