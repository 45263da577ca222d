using UnityEngine;

//handles the feedback for not showing the next level
public class NextLevelLockedMenu : Menu {

	private static NextLevelLockedMenu instance;
	
	public static NextLevelLockedMenu GetInstance(){
		if(instance == null){
			instance = MakeInstance();
		}
		return instance;
	}
	
	private static NextLevelLockedMenu MakeInstance(){
		GameObject go = GameObject.Find("Popup_NextLevelIsLocked");
		if(go == null){
			Debug.LogError("menu not found!");
			return null;
		}
		return go.AddComponent<NextLevelLockedMenu>();
	}

	//register to the close of the game screen, to hide this one also
	public override void Show(){
		// Subscribes to the game screen's hide, so closing the game also closes this notice; Hide
		// removes it so it is not added twice.
		InGameScreen.onBack += this.Hide;
		base.Show();
	}
	
	public override void Hide(){
		InGameScreen.onBack -= this.Hide;
		base.Hide();
	}

	#region handlers
	private void Button_OKClick(){
		this.Hide();
	}
	#endregion

	protected override void OnBack(){
		this.Button_OKClick();
	}
}
