using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The start: builds the scenes, steps frames and takes one command a line from standard input.
///   player [play [field=value ...]]       the game, from the splash screen, with the Loader's inspector fields
///   player packmaker field=value ...      the PackMaker tool with its inspector fields
///   player levelswitcher field=value ...  the LevelSwitcher tool likewise
///   player test | astartest               the debug components
///   player gaexample                      the analytics example scene
/// </summary>
public static class Program {
	static Action afterFrame;

	public static int Main(string[] args) {
		string mode = args.Length > 0 ? args[0] : "play";
		switch (mode) {
			case "play":
				Set(Scenes.BuildFirstScene(), args.Skip(1));
				Advance(4);
				break;
			case "packmaker":
				PackMaker maker = Start<PackMaker>(args.Skip(1));
				bool done = false;
				Engine.Output += line => done |= line.StartsWith("Generated ");
				while (!done && Engine.Exceptions.Count == 0) Engine.Step();
				return Engine.Exceptions.Count;
			case "levelswitcher":
				Start<LevelSwitcher>(args.Skip(1));
				do Engine.Step(); while (Engine.RunningCoroutines > 0);
				return Engine.Exceptions.Count;
			case "test":
				Start<Test>(args.Skip(1));
				Advance(0.1f);
				return 0;
			case "astartest":
				Start<AStarTest>(args.Skip(1));
				Advance(0.1f);
				return 0;
			case "gaexample":
				GameObject ball = Scenes.BuildExampleScene();
				afterFrame = () => Scenes.Collide(ball);
				break;
			default:
				Console.Error.WriteLine("usage: player [play [field=value ...] | packmaker field=value ... | levelswitcher field=value ... | test | astartest | gaexample]");
				return 2;
		}
		string line;
		while (!Application.quitRequested && (line = Console.ReadLine()) != null) {
			if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
			Engine.Print("> " + line.Trim());
			Execute(line.Trim());
		}
		return 0;
	}

	/// <summary>A component on its own object, its inspector fields set from "name=value" (arrays as 1,2,3).</summary>
	public static T Start<T>(IEnumerable<string> fields) where T : MonoBehaviour {
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		T component = Set(go.AddComponent<T>(), fields);
		go.SetActive(true);
		return component;
	}

	/// <summary>Sets a component's inspector fields from "name=value"; an asset is given by its resource path.</summary>
	public static T Set<T>(T component, IEnumerable<string> fields) where T : MonoBehaviour {
		foreach (string field in fields) {
			string[] pair = field.Split('=', 2);
			FieldInfo f = typeof(T).GetField(pair[0]);
			if (f == null || pair.Length < 2) throw new ArgumentException("no such field: " + field);
			f.SetValue(component, Parse(f.FieldType, pair[1]));
		}
		return component;
	}

	static object Parse(Type type, string text) {
		if (typeof(UnityEngine.Object).IsAssignableFrom(type)) return Resources.Load(text);
		if (type.IsArray) return ToArray(type.GetElementType(), text.Split(',').Select(s => Parse(type.GetElementType(), s)).ToArray());
		return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	static Array ToArray(Type element, object[] values) {
		Array array = Array.CreateInstance(element, values.Length);
		for (int i = 0; i < values.Length; i++) array.SetValue(values[i], i);
		return array;
	}

	/// <summary>Steps frames for the given time.</summary>
	public static void Advance(float seconds) {
		int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Engine.FrameTime));
		for (int i = 0; i < frames && !Application.quitRequested; i++) {
			Engine.Step();
			if (afterFrame != null) afterFrame();
		}
	}

	public static void Execute(string line) {
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string rest = line.Substring(words[0].Length).Trim();
		switch (words[0]) {
			case "show":
				View.Show();
				return;
			case "wait":
				Advance(float.Parse(rest, CultureInfo.InvariantCulture));
				return;
			case "quit":
				Application.Quit();
				return;
			case "key":
				Input.PressKey(Key(rest));
				break;
			case "swipe":
				Swipe(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
				break;
			case "tap":
				Tap(words[1], words.Length > 2 ? int.Parse(words[2]) : 1);
				break;
			case "answer":
				if (!DeviceDialog.Answer(rest)) Engine.Print("No dialog takes that answer");
				break;
			case "cancel":
				if (!DeviceDialog.Cancel()) Engine.Print("No dialog is waiting");
				break;
			case "network":
				Application.internetReachability = rest == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
				break;
			case "axis":
				Input.SetAxis(words[1], float.Parse(words[2], CultureInfo.InvariantCulture));
				break;
			default:
				Engine.Print("Commands: show, wait S, key left|right|up|down|r|escape, swipe DX DY, tap PATH [N], answer TEXT, cancel, network on|off, axis NAME V, quit");
				return;
		}
		Advance(1);
	}

	static KeyCode Key(string name) {
		switch (name.ToLowerInvariant()) {
			case "left": return KeyCode.LeftArrow;
			case "right": return KeyCode.RightArrow;
			case "up": return KeyCode.UpArrow;
			case "down": return KeyCode.DownArrow;
			case "back": return KeyCode.Escape;
			default: return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
		}
	}

	/// <summary>A drag from the middle of the screen by dx, dy pixels (y up), then a release.</summary>
	public static void Swipe(float dx, float dy) {
		Vector3 start = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		Input.SetMouse(true, start);
		Advance(Engine.FrameTime);
		Input.SetMouse(true, start + new Vector3(dx, dy, 0));
		Advance(Engine.FrameTime);
		Input.SetMouse(false, start + new Vector3(dx, dy, 0));
	}

	/// <summary>Taps the nth button whose path ends with the given one, among the buttons that show prints, in its order.</summary>
	public static bool Tap(string path, int n = 1) {
		AutoSpriteControlBase button = View.ShownButtons().Where(b => ("/" + View.PathOf(b.transform)).EndsWith("/" + path)).Skip(n - 1).FirstOrDefault();
		if (button == null) {
			Engine.Print("No button " + path + (n > 1 ? " " + n : "") + " on screen");
			return false;
		}
		button.Tap();
		return true;
	}
}
