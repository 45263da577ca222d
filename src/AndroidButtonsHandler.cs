/*
 * Polls the Escape key, which Unity reports for the Android back button, on every frame. It calls
 * only the most recently registered back handler, so the static list works as a stack that all
 * callers share.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidButtonsHandler : MonoBehaviour {

	static List<System.Action> onBacks;
	
	
	public static AndroidButtonsHandler instance;
	
	// Use this for initialization
	void Awake () {
		if (instance != null) {
			Debug.LogError("Singleton violation in AndroidButtonsHandler");
		}
		instance = this;
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			OnBack();
		}
	}
	
	static void OnBack() {
		if ((onBacks!=null)&&(onBacks.Count > 0)) {
			onBacks[onBacks.Count -1]();
		}
	}
	
	
	
	
	
	public static void SetOnBack(System.Action onBack) {
		if (onBacks == null) {
			onBacks = new List<Action>();	
		}
		onBacks.Add(onBack);
	}
	
	public static void RemoveOnBack(System.Action action) {
		if (onBacks == null) {
			return;
		}
	
		// Loops because the same delegate may have been added more than once, and List.Remove
		// drops only the first match.
		while (onBacks.Contains(action)) {
			onBacks.Remove(action);
		}
	}
	

	
	public static void OnBackIgnore(System.Action action) {
		RemoveOnBack(action);
		OnBack();
	}
}
