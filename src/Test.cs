/*
 * Logs 0, 1, 1, 2 on start, showing that postfix increment returns the old value.
 */
using UnityEngine;


public class Test : MonoBehaviour {
	void Start() {
		int test = 0;
		Debug.Log(test++);
		Debug.Log(test);
		int test2 = test++;
		Debug.Log(test2);
		Debug.Log(test);
	}
	
	void Update() {
	}
}
