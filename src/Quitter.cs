/*
 * Ends the application through Application.Quit.
 */
using UnityEngine;

public static class Quitter {

	public static void Quit() {
		Application.Quit();
	}
}
