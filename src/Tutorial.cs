/*
 * Tutorial popup bound to a named scene object that closes on back navigation. Show hooks Hide to
 * InGameScreen.onBack and sets the static isShowing flag. Hide unhooks it and clears the flag, and
 * HideDelay does the same after a wait.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Tutorial : Menu
{
	public static bool isShowing = false;
	public static Tutorial MakeInstance (string tutorial)
	{
		GameObject menuGO = GameObject.Find (tutorial);
		if (menuGO == null)
		{
			Debug.LogError("menu not found!");
			return null;
		}
		Tutorial menu =  menuGO.AddComponent<Tutorial>();
		
		return menu;	
	}
	
	public override void Show ()
	{
		// Removing before adding keeps a single subscription when Show is called repeatedly.
		InGameScreen.onBack -= Hide;
		InGameScreen.onBack += Hide;
		base.Show ();
		isShowing = true;
	}
	
	public override void Hide ()
	{
		InGameScreen.onBack -= Hide;
		base.Hide ();
		isShowing = false;
	}
		
	public void HideDelay(float delay)
	{	
		StartCoroutine(DelayAndHide(delay));
	}	
	IEnumerator DelayAndHide(float delay)
	{
		yield return new WaitForSeconds(delay);
		Hide();
	}
}
