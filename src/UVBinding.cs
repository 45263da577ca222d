/*
 * Opens the page at FB_PAGE_URL through Application.OpenURL.
 */
using UnityEngine;

public static class UVBinding {

	public static readonly string FB_PAGE_URL = "https://m.facebook.com/studio.example";

	public static void openDorberiaFBPage() {
		Application.OpenURL(FB_PAGE_URL);
	}
}
