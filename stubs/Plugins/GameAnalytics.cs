// Stand-in for the GameAnalytics SDK: keeps and prints each event it is sent; nothing leaves the
// machine. GA_ExampleHighScore stands in for the SDK example's score keeper.
using System.Collections.Generic;
using UnityEngine;

public class GA_User {
	public enum Gender { Unknown, Male, Female }
}

public static class GA {
	/// <summary>Every event sent, in order, as "Kind:name".</summary>
	public static List<string> Events = new List<string>();

	static void Send(string kind, string text) {
		Events.Add(kind + ":" + text);
		Engine.Print("[GA] " + kind + " " + text + " (area " + SettingsGA.CustomArea + ", build " + SettingsGA.Build + ")");
	}

	public static class SettingsGA {
		public static string Build = "";
		public static string CustomArea = "";
		public static void SetCustomArea(string customArea) { CustomArea = customArea; }
	}

	public static class API {
		public static class User {
			public static void NewUser(GA_User.Gender gender) { Send("User", gender.ToString()); }
		}

		public static class Business {
			public static void NewEvent(string eventName, string currency, int amount) { Send("Business", eventName + " " + amount + " " + currency); }
		}

		public static class Design {
			public static void NewEvent(string eventName) { Send("Design", eventName); }
		}
	}

	internal static void Clear() { Events.Clear(); }
}

public static class GA_ExampleHighScore {
	public static int Score;

	public static void AddScore(int score, string targetName, Vector3 position) {
		Score += score;
		Engine.Print("[Score] +" + score + " from " + targetName + ": " + Score);
	}

	public static void GameOver(Vector3 position) {
		Engine.Print("[Score] Game over with " + Score + " points");
		GA.API.Design.NewEvent("GameOver:" + Score);
	}

	internal static void Clear() { Score = 0; }
}
