using UnityEngine;

public static class UVUtil {

	/// <summary>
	/// MiniJSON gives numbers as double; boards written in memory hold int.
	/// </summary>
	public static long ToLong(object o) {
		return System.Convert.ToInt64(o);
	}

	public static double ToDouble(object o) {
		return System.Convert.ToDouble(o);
	}

	/// <summary>
	/// Shows Popup_Generic with one button.
	/// </summary>
	public static void ShowAlert(string title, string body, string button) {
		AlertPopup.GetInstance().Show(title, body, new string[] { button });
	}
}
