using UnityEngine;

//this is the logic of the main menu of the game
public class MainMenu : Menu {

	private static MainMenu instance;

	public static bool showing = false;

	//this class is placed on a game object instead of being created, so we get it and add the component to it
	public static MainMenu GetInstance(){
		if(instance == null){
			instance = MakeInstance();
		}
		return instance;
	}
	
	private static MainMenu MakeInstance(){

		string name = "Screen_Main";

		GameObject go = GameObject.Find(name);
		if(go == null){
			Debug.LogError("menu not found! " + name);
			return null;
		}
		return go.AddComponent<MainMenu>();
	}

	#region handlers for the buttons
	//go to the screen to select a pack
	private void Button_PlayNowClick(){
		// Each button checks showing, so clicks while the menu hides are ignored.
		if(!showing)
			return;
		this.Hide();
		PackSelectMenu.GetInstance().Show();
	}

	//go to the settings screen
	private void Button_SettingsClick(){
		if(!showing)
			return;
		this.Hide();
		SettingsMenu.GetInstance().Show();
	}
	#endregion
	
	#region overriden lifecycle methods
	public override void Show(){
		showing = true;
		base.Show();
	}
	public override void Hide(){
		showing = false;
		base.Hide();
	}
	#endregion

	#region more handlers
	//go to the store if things are loaded, if not show error feedback
	private void Button_StoreClick(){
		if(!showing)
			return;

		if(ServerData.ready){
			this.Hide();
			Store.GetInstance().Show();
		}else{
			if(ServerData.debugLog){
				Debug.Log("Settings not loaded");
			}
			UVUtil.ShowAlert("Store","Please connect to the internet to access the store","Ok");
		}
	}
	//same as invite
	private void Button_InviteFriendsClick() {
		Button_InviteClick();
	}

	//go to Dorberia games
	private void Button_MoreGamesClick() {
		if(AdManager.instance != null){
			AdManager.instance.ShowMoreGames();
		}else{
			Application.OpenURL("http://dorberia.com");
		}
	}

	//show the invite pop up window
	private void Button_InviteClick() {
		Debug.Log ("Invite Clicked");
		InvitesManager.GetInstance().ShowInviteWindow();
	}

	//same as playNow
	private void Sphere_BlueClick(){
		Button_PlayNowClick();
	}

	#endregion
	
	#region Android interactions
	protected override void OnBack(){
		// Back on the main menu quits the app, not just a screen.
		Quitter.Quit();
	}
	#endregion


}
