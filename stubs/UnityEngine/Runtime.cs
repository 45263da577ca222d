// Stand-in for the Unity engine's runtime services: MonoBehaviour, Time, Input, Screen,
// PlayerPrefs (a file under persistentDataPath), Resources (the game's Resources folder and the
// prefabs the host registers), Application, WWW (files of the server's replacement), SystemInfo
// and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine {

	public class MonoBehaviour : Behaviour {
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

		public void Invoke(string methodName, float time) {
			// A zero or negative delay calls the method at once in this stub; Unity's Invoke waits
			// for its invoke update and does not call it during the Invoke call.
			if (time <= 0) Engine.Call(this, methodName);
			else StartCoroutine(InvokeLater(methodName, time));
		}

		IEnumerator InvokeLater(string methodName, float time) {
			yield return new WaitForSeconds(time);
			Engine.Call(this, methodName);
		}
	}

	public static class Time {
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static int frameCount { get; internal set; }

		internal static void Advance(float dt) {
			time += dt;
			deltaTime = dt;
			frameCount++;
		}
	}

	public enum KeyCode { Escape, R, LeftArrow, RightArrow, UpArrow, DownArrow }

	public static class Input {
		static HashSet<KeyCode> queued = new HashSet<KeyCode>();
		static HashSet<KeyCode> down = new HashSet<KeyCode>();
		static Dictionary<string, float> axes = new Dictionary<string, float>();
		static bool mouseDown;

		public static bool multiTouchEnabled { get; set; }
		public static Vector3 mousePosition { get; private set; }

		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		/// <summary>
		/// Only button 0 is tracked here, so any other button reads as not pressed; Unity reports
		/// each mouse button.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && mouseDown; }
		public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0; }

		/// <summary>Host: the key reads as pressed during the next frame.</summary>
		public static void PressKey(KeyCode key) { queued.Add(key); }
		/// <summary>Host: the first mouse button and where the pointer is.</summary>
		public static void SetMouse(bool pressed, Vector3 position) { mouseDown = pressed; mousePosition = position; }
		/// <summary>Host: a virtual axis such as "Horizontal", from -1 to 1.</summary>
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

		internal static void BeginFrame() {
			down = queued;
			queued = new HashSet<KeyCode>();
		}

		internal static void Clear() {
			queued.Clear();
			down.Clear();
			axes.Clear();
			mouseDown = false;
			mousePosition = Vector3.zero;
		}
	}

	/// <summary>A portrait phone.</summary>
	public static class Screen {
		/// <summary>
		/// Fixed sizes in this stub, whatever the display; Unity reports the real screen or window.
		/// </summary>
		public static int width { get { return 720; } }
		public static int height { get { return 1280; } }
		public static float dpi { get { return 320; } }
	}

	public static class PlayerPrefs {
		static Dictionary<string, object> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Values {
			get {
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (File.Exists(FilePath)) {
					foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement.EnumerateObject()) {
						JsonElement v = p.Value.GetProperty("v");
						string type = p.Value.GetProperty("t").GetString();
						values[p.Name] = type == "i" ? v.GetInt32() : type == "f" ? (object)v.GetSingle() : v.GetString();
					}
				}
				return values;
			}
		}

		static void Set(string key, object value) {
			// The file is written on each change in this stub; Unity's PlayerPrefs writes to disk
			// on Save or when the application quits.
			Values[key] = value;
			Save();
		}

		static T Get<T>(string key, T defaultValue) { return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue; }

		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void DeleteKey(string key) {
			if (Values.Remove(key)) Save();
		}

		public static void DeleteAll() {
			Values.Clear();
			Save();
		}

		public static void Save() {
			Dictionary<string, object> data = Values.ToDictionary(p => p.Key,
				p => (object)new { t = p.Value is int ? "i" : p.Value is float ? "f" : "s", v = p.Value });
			File.WriteAllText(FilePath, JsonSerializer.Serialize(data));
		}

		internal static void Reload() { values = null; }
	}

	public class TextAsset : Object {
		public string text { get; private set; }
		public TextAsset(string name, string text) { this.name = name; this.text = text; }
		public override string ToString() { return text; }
	}

	public static class Resources {
		static Dictionary<string, Object> assets = new Dictionary<string, Object>();

		/// <summary>The game's Resources folder, copied beside the build.</summary>
		public static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		/// <summary>A registered prefab, or a text file of the Resources folder as a TextAsset; null for what is not there.</summary>
		public static Object Load(string path) {
			Engine.NotInConstructor("Load");
			if (assets.TryGetValue(path, out Object asset)) return asset;
			foreach (string extension in new[] { ".txt", ".json", ".bytes" }) {
				string file = Path.Combine(Folder, path + extension);
				if (File.Exists(file)) return new TextAsset(Path.GetFileName(path), File.ReadAllText(file));
			}
			return null;
		}

		/// <summary>Host: makes a prefab loadable; it leaves the scene, so it is neither found nor updated.</summary>
		public static void Register(string path, GameObject prefab) {
			prefab.asset = true;
			assets[path] = prefab;
		}

		internal static void Clear() { assets.Clear(); }
	}

	public enum RuntimePlatform { Android }

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
	}

	public static class Application {
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();

		/// <summary>
		/// Fixed values in this stub; Unity reports whether it runs in the editor and the real
		/// platform.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static int targetFrameRate { get; set; }
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		/// <summary>Set by Quit; the host stops there.</summary>
		public static bool quitRequested { get; private set; }

		/// <summary>The folder that GAME_DATA_DIR names, else one under the temporary folder.</summary>
		public static string persistentDataPath {
			get {
				string path = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "game-data");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// Only logged in this stub; Unity opens the URL in the device's browser.
		/// </summary>
		public static void OpenURL(string url) { Engine.Print("[OpenURL] " + url); }

		public static void Quit() {
			quitRequested = true;
			Engine.Print("[Quit]");
		}

		/// <summary>Host: the code that builds a scene, loaded by name.</summary>
		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) {
			AsyncOperation op = new AsyncOperation();
			Engine.Later(() => {
				if (scenes.TryGetValue(levelName, out Action build)) build();
				else Debug.LogError("Scene '" + levelName + "' couldn't be loaded");
				op.progress = 1;
				op.isDone = true;
			});
			return op;
		}

		internal static void Clear() {
			scenes.Clear();
			quitRequested = false;
			internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		}
	}

	/// <summary>Reads a URL from the folder that GAME_SERVER_DIR names, by the URL's file name; without it, fails as with no network.</summary>
	public class WWW : YieldInstruction {
		public string url { get; private set; }
		public string text { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }

		public WWW(string url) {
			this.url = url;
			string folder = Environment.GetEnvironmentVariable("GAME_SERVER_DIR");
			string file = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, Path.GetFileName(new Uri(url).AbsolutePath));
			if (Application.internetReachability == NetworkReachability.NotReachable || file == null || !File.Exists(file)) {
				error = "Couldn't resolve host " + new Uri(url).Host;
				text = string.Empty;
			} else {
				text = File.ReadAllText(file);
			}
			// Finished inside the constructor in this stub; Unity's WWW downloads in the
			// background and isDone turns true later.
			isDone = true;
		}
	}

	public static class SystemInfo {
		public static string deviceUniqueIdentifier {
			get {
				string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";
				return id.Length > 0 ? id : Environment.MachineName;
			}
		}
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceModel {
			get {
				const string dmi = "/sys/devices/virtual/dmi/id/product_name";
				return File.Exists(dmi) ? File.ReadAllText(dmi).Trim() : System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
			}
		}
		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
	}

	public static class Debug {
		public static void Log(object message) { Engine.Print(message == null ? "Null" : message.ToString()); }
		public static void LogWarning(object message) { Engine.Print("Warning: " + message); }
		public static void LogError(object message) { Engine.Print("Error: " + message); }
	}
}
