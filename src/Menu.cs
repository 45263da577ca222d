using UnityEngine;

//logic for all the basic stuff of a screen, with child nodes extracted through the mapper
public class Menu : MonoBehaviour {

	protected ObjectMapper mapper;

	//Mapp all the ui children to the logic scripts
	private void Awake(){
		mapper = new ObjectMapper();
		mapper.MapAll(this.gameObject);
		mapper.MapButtonsToScript(this);
	}
	
	//Shows this panel, by playing the correct animations and sounds, as well as assigning the method for Android Back button events
	public virtual void Show(){
		//need this for the placements to pop-up in the correct place
		foreach(EZScreenPlacement placement in mapper.placements.Values)
			placement.PositionOnScreen();
		
		mapper.popupPanel.BringIn();		
		
		//do the in animations
		if(animation != null)
			foreach(AnimationState state in animation){
				if(state.name.ToUpper().Contains("_IN")){
					animation.Play(state.name);
				}
			}

		// The screen showing last owns the Android back button until it hides.
		AndroidButtonsHandler.SetOnBack(OnBack);

		if(audio != null)
			audio.Play();
	}
	//hides the screen and detaches the logic for androids buttons
	public virtual void Hide(){

		AndroidButtonsHandler.RemoveOnBack(OnBack);

		mapper.popupPanel.Dismiss();
		//do the out animations
		if(animation != null)
		foreach(AnimationState state in animation){
			if(state.name.ToUpper().Contains("_OUT")){
				animation.Play(state.name);
			}
		}
	}
	//to override by the screens
	protected virtual void OnBack(){
		if(ServerData.debugLog){
			Debug.Log("Abstract on Back");
		}
		// Screens that do not override OnBack pass the event to the ignore handler.
		AndroidButtonsHandler.OnBackIgnore(OnBack);
	}
}
