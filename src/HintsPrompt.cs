/*
 * Shows the Popup_HintsTutorial popup, attached lazily as a singleton, and a coroutine hides it
 * again 2.5 seconds after each Show.
 */
using UnityEngine;
using System.Collections;



public class HintsPrompt : Menu {

    private static HintsPrompt instance;
	
	public static HintsPrompt GetInstance() {
        if (instance == null) {
            instance = MakeInstance();
        }
        return instance;
    }

    
	private static HintsPrompt MakeInstance() {
        GameObject go = GameObject.Find("Popup_HintsTutorial");
        if (!go) {
            Debug.LogError("menu not found!");
            return null;
        }
        return go.AddComponent<HintsPrompt>();
    }
	
	public override void Show() {
		base.Show();
		// Every Show starts its own timer, so showing again within 2.5 seconds lets the earlier
		// timer hide the popup early.
		StartCoroutine(DoHide());
	}
	
	private System.Collections.IEnumerator DoHide() {
		yield return new WaitForSeconds(2.5f);
		Hide();
	}
}
