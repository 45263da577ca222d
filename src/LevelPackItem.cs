using UnityEngine;

//handles how to display a level pack button
public class LevelPackItem : MonoBehaviour {

	public System.Action<LevelPack> onClick;
	
	public LevelPack pack;

	private ObjectMapper mapper;

	//hash key used to avoid unnecessary refreshing
	string hash;
	
	//making sure the object mapper is correct, and then loads the needed data
	public void LoadPack(LevelPack pack){
		this.mapper = new ObjectMapper();
		this.mapper.MapAll(this.gameObject);
		if(pack == null){
			Debug.Log("null pack");
		}
		this.pack = pack;
		
		this.UpdateValues();
	}

	//when clicked, relay the information up to the controller
	private void Click(){
		if(onClick != null)
			onClick(this.pack);
	}
	
	//refresh the text, button assignement, and if locked
	public void UpdateValues(){
		// The key includes the label text, which UpdateValues rewrites to "Try it" for locked
		// packs, so the next call makes a different key once.
		if(this.GetHashKey() == hash)
			return;
		
		hash = this.GetHashKey();
		
		// The pack number is one-based with two digits, so order 0 reads "01".
		mapper.texts["Text_PackName"].Text = (pack.order + 1).ToString("00") + "." + pack.name;
		if(string.IsNullOrEmpty(pack.bottomText)){
			mapper.texts["Text_PackDescription"].Text = (pack.width + "x" + pack.height + " board, " + pack.numberOfPawns + " pawns, " + pack.numberOfColors + (pack.numberOfColors > 1 ? " colors" : " color"));
		}else{
			mapper.texts["Text_PackDescription"].Text = pack.bottomText;
		}
		mapper.texts["Number_Levels"].Text = pack.GetCompletedLevels() + "/" + pack.numberOfLevels;
		
		mapper.buttons["Button"].scriptWithMethodToInvoke = this;
		mapper.buttons["Button"].methodToInvoke = "Click";
		
		// The lock sprite is pushed 50 units along z when the pack is unlocked, instead of being
		// disabled.
		mapper.sprites["Lock"].offset.z = pack.IsLocked() ? 0 : 50;
		mapper.sprites["Lock"].SetOffset(mapper.sprites["Lock"].offset);
		
		if(pack.IsLocked()){
			mapper.texts["Number_Levels"].Text = "Try it";
		}
	}
	
	//hash key for comparing values
	private string GetHashKey(){
		string hash = pack.name + ":";
		hash += pack.IsLocked() ? "L" : "U";
		hash += pack.GetCompletedLevels();
		hash += mapper.texts["Number_Levels"].Text;
		return hash;
	}
	
}
