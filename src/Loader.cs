/*
 * Runs startup. It shows the splash popup, sizes every camera, and loads the menu scene additively
 * while a slider tracks progress. It then creates the store and menu singletons in turn and opens
 * either a chosen level or the main menu. Start runs as a coroutine, and Update only eases the
 * slider until Start disables the component.
 */
using UnityEngine;
using System.Collections;

public class Loader : MonoBehaviour {
	
	public GameObject graphics;
	public string menuScene;
	public GameObject splashScreen;
	
	public bool startWithLevel = false;
	public int level = 0;
	
	private ObjectMapper mapper;
	public string leveJson;
	public int hintsAtStartInEditor;
	
	private IEnumerator Start() {
			
		Application.targetFrameRate = 60;
		
		mapper = new ObjectMapper();
		mapper.MapAll(splashScreen);
		
		slider = mapper.sliders["Slider"];
		
		SetupSize();
		
		yield return new WaitForSeconds(0.2f);
		
		mapper.popupPanel.BringIn();
		
		yield return new WaitForSeconds(0.3f);
		
		progress = 0;
		AsyncOperation async = Application.LoadLevelAdditiveAsync(menuScene);
		
		while(async.isDone == false){
			// Scene loading fills the bar only up to 0.6. The later singleton steps push it to
			// 0.7, 0.8 and 1.
			progress = async.progress * 0.6f;
			yield return true;
		}
		yield return new WaitForSeconds(0.2f);
		
		yield return true;
		
		InAppPurchasesManagerAndroid.GetInstance();
		progress = 0.7f;
		yield return true;
		LevelSelectMenu.GetInstance();
		progress = 0.8f;
		yield return true;
		PackSelectMenu.GetInstance();
		progress = 1;
		UpdateCameras();
		yield return new WaitForSeconds(2);
		
		if(startWithLevel){
			if(string.IsNullOrEmpty(leveJson)){
				InGameScreen.GetInstance().Show(PackManager.GetInstance().levelPacks[level], 1 );
			}else{
				mapper.popupPanel.Dismiss();
				InGameScreen.GetInstance().Show(leveJson);
			}
		}else{
			mapper.popupPanel.Dismiss();
			MainMenu.GetInstance().Show();
		}
		
		
		MetricsManager.GetInstance().NotifySessionStart();
		
		this.enabled = false;
		
	}
	
	private float progress;
	private UISlider slider;
	private float orthographicSize;
	private void SetupSize(){
		orthographicSize = 100;
		float realAspect = orthographicSize * 2 / 3;
		
		float newAspect = orthographicSize * Camera.main.aspect;
		float toAdd = realAspect - newAspect;
		
		// This reduces to max(66.67 / aspect, 100). An aspect of 0.5 gives 133.3, keeping a
		// visible width of 133.3 units. An aspect of 0.75 gives 88.9, which is raised to 100.
		orthographicSize = Mathf.Max( ( newAspect + toAdd ) / Camera.main.aspect, 100 );
		
		if(ServerData.debugLog) Debug.Log("Camera aspect : " + Camera.main.aspect);
		
		
		
		UpdateCameras();
	}
	
	private void UpdateCameras(){
		// Align graphics
		Object[] cams = FindObjectsOfType(typeof(Camera));
		foreach( Camera cam in cams ){
			cam.orthographicSize = orthographicSize;
		}
	}
	
	private void Update(){
		if(!slider){
			return;
		}
		
		
		
		// With Time.deltaTime as the factor, the bar covers a small part of the gap each frame, so
		// it trails progress instead of jumping.
		slider.Value = Mathf.Lerp(slider.Value, progress, Time.deltaTime);

	}
	
}
