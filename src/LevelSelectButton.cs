using UnityEngine;

//the logic for the button on the level select that represents a level
public class LevelSelectButton : MonoBehaviour {

	//to relay the message up than we were clicked
	public System.Action<int> onClick;
	
	public int level;
	public int stars;
	
	private SpriteText number;
	private Stars starsShow;
	private PackedSprite lockSprite;
	public bool isLocked;
	
	#region start sequence
	//dummy method to call Setup later if it wasn't called already
	public void Awake(){
		this.Setup();
	}
	/// <summary>
	/// Guards Setup so it runs once, whichever of Awake or Refresh reaches it first.
	/// </summary>
	private bool ready = false;
	//extract the children objects for showing data, setup the variables and assignments
	public void Setup(){
		if(ready)
			return;
		
		ready = true;
		
		UIButton button = base.gameObject.GetComponent<UIButton>();
		
		button.scriptWithMethodToInvoke = this;
		button.methodToInvoke = "Clicked";
		
		foreach(Transform child in this.transform){
			if(child.name == "Number"){
				number = child.GetComponent<SpriteText>();
			}else if(child.name == "Stars"){
				starsShow = child.gameObject.AddComponent<Stars>();
			}else if(child.name == "Lock"){
				lockSprite = child.GetComponent<PackedSprite>();
			}
		}
		
		this.Refresh();
	}
	#endregion
	
	//refresh the visual aspect of this button with the information of the level
	public void Refresh(){
		// The first Refresh before Setup returns right after it; Setup refreshes on its own.
		if(!ready){
			Setup ();
			return;
		}
		
		// Nothing is drawn until a pack has been picked on the level select menu.
		if(LevelSelectMenu.pack == null){
			return;
		}
		
		number.Text = level.ToString();
		
		if(!isLocked){
			starsShow.ShowStars(stars,
				new Color(0.90234375f, 0.19921875f, 0.40234375f),new Color(0.6f,0.6f,0.6f), false);
		}else{
			starsShow.stars = 0;
			starsShow.HideStars();
		}
		
		lockSprite.gameObject.renderer.enabled = isLocked;
		// The lock is hidden by disabling its renderer and by moving it 20000 units away.
		lockSprite.SetOffset(new Vector3(0, isLocked?0:20000, 0));
	}


	public void Clicked(){
		// Clicks on locked levels are ignored and never reach the menu.
		if(isLocked)
			return;
		if(onClick != null)
			onClick(this.level);
	}
	
}
