/*
 * Holds the current player's profile in a static reference set in Awake, with level progress
 * stored in PlayerPrefs. SetLevel encodes a pack and level as one number and raises the stored
 * best whenever it is exceeded.
 */
using UnityEngine;

public class User : MonoBehaviour {
	public static User me;
	
	public string firstName = string.Empty; 
	public string lastName = string.Empty;
	public string gender;
	public string birthday;
	public string source;
	
	public int lastOpenlevel {
		get {
			return PlayerPrefs.GetInt("LastOpenLevel", 0);
		}
		set {
			PlayerPrefs.SetInt("LastOpenLevel", value);
		}
	}
	
	public int mostProgressiveLevel {
		get {
			return PlayerPrefs.GetInt("MostProgressiveLevel", 0);
		}
		set {
			PlayerPrefs.SetInt("MostProgressiveLevel", value);
		}
	}
	
	
	
	void Awake () {
		me = this;
	}
	
	public void SetLevel(LevelPack pack, int level)
	{

		// Pack order 2, level 15 gives 3015. The encoding stays distinct only for levels below
		// 1000.
		lastOpenlevel = (pack.order + 1) * 1000 + level;
		
		if (mostProgressiveLevel < lastOpenlevel)
			mostProgressiveLevel = lastOpenlevel;
		
		if (ServerData.debugLog) Debug.Log("Last Open " + lastOpenlevel + "  Most Porgressive : " + mostProgressiveLevel);
	}
	
}
