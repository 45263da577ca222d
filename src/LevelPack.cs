/*
 * Holds one level pack: board settings and levels parsed from JSON, optional store metadata, and
 * per-level progress stored in PlayerPrefs under keys built from id. A pack with id "Random" skips
 * unlock bookkeeping and never reports a level as locked. The lock state combines the meta
 * "locked" flag with a saved id+"Unlocked" key. GetPrice finds the pack in the server's sale list
 * by bundleIdentifier.
 */
using UnityEngine;
using System.Collections;

public class LevelPack {
		
	public string id = "Random";
	public int width = 3;
	public int height = 3;
	public int numberOfColors = 3;
	public int numberOfBlocksMax = 4;
	public int numberOfBlocksMin = 2;
	public int numberOfPawns = 3;
	public int numberOfLevels;
	public string name = "Regular Pack";
	public string bottomText = string.Empty;
	public int trialLevels = 10;
	private bool locked;
	public string bundleIdentifier;
	public int order;
	
	private System.Collections.ArrayList packAL;
	
	//Base Pack

	public LevelPack( int id, int width, int height, int numberOfPawns, int numberOfColors, int numberOfBlocksMin, int numberOfBlocksMax, int numberOfLevels ){
	
		// The int id argument is not assigned, so id stays "Random". packAL stays null, so
		// GetLevel returns null.
		this.width = width;
		this.height = height;
		this.numberOfPawns = numberOfPawns;
		this.numberOfColors = numberOfColors;
		this.numberOfBlocksMin = numberOfBlocksMin;
		this.numberOfBlocksMax = numberOfBlocksMax;
		this.numberOfLevels = numberOfLevels;

	}
	
	//Custom Pack
	public LevelPack( string json ){
		LoadJson(json);
	} 
	
	public LevelPack( int order, TextAsset jsonTA ){
		this.order = order;
		LoadJson(jsonTA);
	} 
	
	public LevelPack( int order, TextAsset jsonTA , TextAsset meta){
		this.order = order;
		LoadJson(jsonTA);
		Hashtable metaHashtable;
		
		// The meta JSON must hold "name", "bottomText" and a JSON boolean "locked". A missing key
		// or a non-boolean "locked" throws here.
		metaHashtable = (Hashtable)MiniJSON.jsonDecode(meta.ToString()) ;
		
		name = metaHashtable["name"].ToString();
		bottomText = metaHashtable["bottomText"].ToString();
		 locked = (bool)metaHashtable["locked"];
		if(metaHashtable.ContainsKey("androidProductId")){
			bundleIdentifier = metaHashtable["androidProductId"].ToString();
		}
		
		
		// A pack marked locked in meta is still treated as unlocked if an id+"Unlocked" key was
		// saved earlier.
		if(locked){
			locked = IsLocked();
		}
		
	}
	
	private void LoadJson( string json ){
		packAL = (System.Collections.ArrayList)MiniJSON.jsonDecode(json) ;

		// The JSON must be a non-empty array of level objects. Board size, pawns and colors come
		// only from the first level.
		Hashtable first = (Hashtable) packAL[0];

		width = (int)UVUtil.ToLong(first["width"]);
		height = (int)UVUtil.ToLong(first["height"]); 
		numberOfPawns = (int)UVUtil.ToLong(first["numberOfPawns"]);
		numberOfColors = (int)UVUtil.ToLong(first["numberOfColors"]);
		numberOfLevels = packAL.Count;
	}
	
	private void LoadJson( TextAsset jsonTA ){
		LoadJson(jsonTA.ToString());
		id = jsonTA.name;
	}
	
	public Hashtable GetLevel( int level ){
		if(packAL == null){
			return null;
		}
		// Levels are 1-based: level 1 reads packAL[0], and a level above numberOfLevels throws.
		return (Hashtable)packAL[level-1];
	}
	
	public void Unlock(){
		if(id == "Random"){
			return;
		}
		PlayerPrefs.SetInt(id+"Unlocked", 1);
		locked = false;
	}
	
	public bool IsLocked(){
		if(locked == false){
			return false;
		}else{
			return !PlayerPrefs.HasKey(id+"Unlocked");
		}
	}
	
	public void UnlockLevel( int level ){
		if(id == "Random"){
			return;
		}
		PlayerPrefs.SetInt(id+":"+level+"Unlocked", 1);
	}
	
	public int GetStarsForLevel( int level ){
		return PlayerPrefs.GetInt(id+":"+level+"Stars", 0);
	}
	
	public void SetStarsForLevel( int level, int stars ){
		string key = id+":"+level+"Stars";
		// Stars only rise: with 2 stored, saving 1 keeps 2. CompletedLevels likewise keeps the
		// highest level number passed in.
		PlayerPrefs.SetInt(key, Mathf.Max(stars, GetStarsForLevel(level)));
		
		PlayerPrefs.SetInt(id+"CompletedLevels", Mathf.Max(GetCompletedLevels(), level));
	}
	
	public int GetCompletedLevels(){
		return PlayerPrefs.GetInt(id+"CompletedLevels");
	}
	
	public bool IsLevelLocked( int level ){
		if(id == "Random"){
			return false;
		}
		
		if( level == 1 ){
			return false;
		}
		
		if(PlayerPrefs.HasKey(id+":"+level+"Unlocked")){
			return false;
		}else{
			return true;
		}
		
	}
	
	public float GetPrice(){
		if(ServerData.instance.GetLevelPacksForSale() == null){
			// -1 means there is no price, either because no sale list exists yet or because it has
			// no entry for bundleIdentifier.
			return -1;
		}
		if(ServerData.instance.GetLevelPacksForSale().ContainsKey(bundleIdentifier)){
			return ServerData.instance.GetLevelPacksForSale()[bundleIdentifier].getFloatPrice();
		}else{
			return -1;
		}
	}
	
}
