// Stand-in for the Unity engine's player loop: the part of the engine that calls the game's
// message methods (Awake, OnEnable, Start, Update, OnDisable, OnDestroy), runs coroutines and
// applies Destroy. The host calls Step() once per frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public static class Engine {
		/// <summary>
		/// Every frame advances time by this fixed step, unlike Unity, where the frame time follows
		/// the real time between frames.
		/// </summary>
		public const float FrameTime = 1f / 60f;

		/// <summary>Where Debug.Log and the plug-in stand-ins print.</summary>
		public static Action<string> Output = Console.WriteLine;
		/// <summary>Exceptions thrown by the game's message methods and coroutines, logged as Unity does.</summary>
		public static List<Exception> Exceptions = new List<Exception>();

		static List<GameObject> objects = new List<GameObject>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<Object> pendingDestroy = new List<Object>();
		static List<Action> later = new List<Action>();
		static int suspendWake;
		static int constructing;
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		public static void Print(string line) { Output(line); }

		/// <summary>The coroutines that have not ended.</summary>
		public static int RunningCoroutines { get { return coroutines.Count(c => !c.done); } }

		/// <summary>Runs the action at the start of the next frame, as events from the device arrive.</summary>
		public static void Later(Action action) { later.Add(action); }

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static bool InScene(GameObject go) {
			if (go == null || go.destroyed) return false;
			Transform t = go.transform;
			while (t.parentTransform != null) t = t.parentTransform;
			return !t.gameObject.asset;
		}

		internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(InScene).ToList(); }

		internal static void Attach(GameObject go, Component c) {
			c.owner = go;
			go.components.Add(c);
		}

		internal static Component AddComponent(GameObject go, Type type, bool wake) {
			constructing++;
			Component c;
			try { c = (Component)Activator.CreateInstance(type, true); } finally { constructing--; }
			Attach(go, c);
			if (wake && suspendWake == 0 && InScene(go) && go.activeInHierarchy) Wake(c);
			return c;
		}

		static void Wake(Component c) {
			if (c.awoken || c.destroyed) return;
			c.awoken = true;
			if (!(c is Behaviour)) return;
			Call(c, "Awake");
			if (((Behaviour)c).enabled && !c.destroyed) Call(c, "OnEnable");
		}

		static void WakeTree(GameObject go) {
			if (suspendWake > 0 || !InScene(go) || !go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray()) Wake(c);
			foreach (Transform child in go.transform.children.ToArray()) WakeTree(child.gameObject);
		}

		internal static void ActiveChanged(GameObject go) { if (go != null) WakeTree(go); }

		internal static void EnabledChanged(Behaviour b) {
			if (!b.awoken || b.destroyed || !b.gameObject.activeInHierarchy) return;
			Call(b, b.enabled ? "OnEnable" : "OnDisable");
		}

		/// <summary>Calls a message method by name, private or declared on a base class; null when there is none.</summary>
		internal static object Call(object target, string method, object[] args = null) {
			MethodInfo m = FindMethod(target.GetType(), method, args == null ? 0 : args.Length);
			if (m == null) return null;
			try {
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
			} catch (TargetInvocationException e) {
				Report(e.InnerException);
				return null;
			}
		}

		static MethodInfo FindMethod(Type type, string name, int argc) {
			if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType) {
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= Math.Max(argc, 1))
					.OrderBy(m => Math.Abs(m.GetParameters().Length - argc)).FirstOrDefault();
			}
			methods[(type, name)] = found;
			return found;
		}

		/// <summary>As in the engine, a component's constructor may not load resources or start coroutines.</summary>
		internal static void NotInConstructor(string what) {
			if (constructing > 0) throw new InvalidOperationException(what + " is not allowed to be called from a MonoBehaviour constructor");
		}

		internal static void Report(Exception e) {
			Exceptions.Add(e);
			Print("Exception: " + e);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			NotInConstructor("StartCoroutine");
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			c.Advance();
			return c;
		}

		internal static void Destroy(Object obj) {
			if ((object)obj != null && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
		}

		static void ApplyDestroy(Object obj) {
			if (obj.destroyed) return;
			if (obj is GameObject go) {
				foreach (Transform child in go.transform.children.ToArray()) ApplyDestroy(child.gameObject);
				foreach (Component c in go.components.ToArray()) DestroyComponent(c);
				go.destroyed = true;
				if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
				objects.Remove(go);
			} else if (obj is Component c && !(c is Transform)) {
				DestroyComponent(c);
				c.owner.components.Remove(c);
			}
		}

		static void DestroyComponent(Component c) {
			if (c.destroyed) return;
			if (c.awoken && c is Behaviour b && b.enabled) Call(c, "OnDisable");
			if (c.awoken) Call(c, "OnDestroy");
			c.destroyed = true;
		}

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation) {
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			suspendWake++;
			GameObject clone;
			try {
				clone = CloneTree(source, null, map);
				foreach (KeyValuePair<Object, Object> pair in map) {
					if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
				}
			} finally {
				suspendWake--;
			}
			clone.name = source.name + "(Clone)";
			if (position.HasValue) clone.transform.localPosition = position.Value;
			if (rotation.HasValue) clone.transform.localRotation = rotation.Value;
			WakeTree(clone);
			return map[original];
		}

		static GameObject CloneTree(GameObject source, GameObject parent, Dictionary<Object, Object> map) {
			GameObject go = new GameObject(source.name);
			go.activeSelf = source.activeSelf;
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source.components) {
				if (!(c is Transform) && !c.destroyed) map[c] = AddComponent(go, c.GetType(), false);
			}
			if (parent != null) go.transform.SetParentKeepLocal(parent.transform);
			foreach (Transform child in source.transform.children) CloneTree(child.gameObject, go, map);
			return go;
		}

		/// <summary>Copies the component's fields as the engine serialises them: references into the original's hierarchy point into the clone.</summary>
		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map) {
			for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Private fields without SerializeField and fields of types Unity cannot
					// serialise are copied too, unlike Unity, which copies only serialisable
					// fields; only arrays are cloned, so a List or other plain object is shared by
					// original and clone, where Unity gives the clone its own copy.
					if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					object value = f.GetValue(from);
					if (value is Object o && map.TryGetValue(o, out Object mapped)) {
						value = mapped;
					} else if (value is Array array) {
						Array copy = (Array)array.Clone();
						for (int i = 0; i < copy.Length; i++) {
							if (copy.GetValue(i) is Object e && map.TryGetValue(e, out Object m)) copy.SetValue(m, i);
						}
						value = copy;
					}
					f.SetValue(to, value);
				}
			}
		}

		/// <summary>One frame: time, input, device events, Starts, Updates, coroutines, physics, end of frame, destroys.</summary>
		public static void Step() {
			Time.Advance(FrameTime);
			Input.BeginFrame();
			List<Action> events = later;
			later = new List<Action>();
			foreach (Action action in events) {
				try { action(); } catch (Exception e) { Report(e); }
			}
			List<Behaviour> behaviours = SceneObjects().Where(go => go.activeInHierarchy)
				.SelectMany(go => go.components.OfType<Behaviour>()).ToList();
			foreach (Behaviour b in behaviours) {
				if (!b.awoken || b.started || !b.enabled || b.destroyed) continue;
				b.started = true;
				object result = Call(b, "Start");
				if (result is IEnumerator routine && b is MonoBehaviour mb) StartCoroutine(mb, routine);
			}
			foreach (Behaviour b in behaviours) {
				if (b.awoken && b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "Update");
			}
			RunCoroutines(false);
			// Bodies move once per frame after Update and the coroutines, and FixedUpdate and
			// LateUpdate are never called, unlike Unity, which runs physics and FixedUpdate on a
			// fixed step before Update and calls LateUpdate after it.
			foreach (Rigidbody body in SceneObjects().SelectMany(go => go.components.OfType<Rigidbody>()).ToList()) body.Integrate(FrameTime);
			RunCoroutines(true);
			List<Object> destroys = pendingDestroy;
			pendingDestroy = new List<Object>();
			foreach (Object obj in destroys) ApplyDestroy(obj);
			coroutines.RemoveAll(c => c.done);
		}

		/// <summary>Steps frames for the given time.</summary>
		public static void Run(float seconds) {
			int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
			for (int i = 0; i < frames && !Application.quitRequested; i++) Step();
		}

		static void RunCoroutines(bool endOfFrame) {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.done) continue;
				if (!c.Alive()) { c.done = true; continue; }
				if (c.Ready(endOfFrame)) c.Advance();
			}
		}

		/// <summary>Drops every object, coroutine, event and setting, for a fresh world.</summary>
		public static void Reset() {
			objects.Clear();
			coroutines.Clear();
			pendingDestroy.Clear();
			later.Clear();
			Exceptions.Clear();
			Time.Advance(-Time.time);
			Time.frameCount = 0;
			Input.Clear();
			Resources.Clear();
			Application.Clear();
			PlayerPrefs.Reload();
			global::DeviceDialog.Clear();
			global::GoogleIAB.Clear();
			global::ChartboostAndroid.Clear();
			global::Prime31.FacebookAndroid.Clear();
			global::GA.Clear();
			global::GA_ExampleHighScore.Clear();
			foreach (Type t in typeof(Engine).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
					if (typeof(Delegate).IsAssignableFrom(f.FieldType) && f.Name != "Output" && !f.IsInitOnly) f.SetValue(null, null);
				}
			}
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		object waitFor;
		float resumeTime;
		bool endOfFrame;
		int frame;

		internal bool Alive() {
			return owner.owner != null && !owner.destroyed && owner.gameObject.activeInHierarchy;
		}

		internal bool Ready(bool atEndOfFrame) {
			if (endOfFrame) return atEndOfFrame && frame <= Time.frameCount;
			if (atEndOfFrame || frame >= Time.frameCount) return false;
			if (waitFor is Coroutine c) return c.done;
			if (waitFor is WWW w) return w.isDone;
			if (waitFor is AsyncOperation op) return op.isDone;
			return Time.time >= resumeTime;
		}

		internal void Advance() {
			bool atEnd = endOfFrame;
			waitFor = null;
			endOfFrame = false;
			resumeTime = 0;
			try {
				if (!routine.MoveNext()) { done = true; return; }
			} catch (Exception e) {
				done = true;
				Engine.Report(e);
				return;
			}
			frame = Time.frameCount;
			object current = routine.Current;
			if (current is WaitForSeconds ws) {
				resumeTime = Time.time + ws.seconds;
			} else if (current is WaitForEndOfFrame) {
				endOfFrame = true;
				if (atEnd) frame++;
			} else if (current is IEnumerator nested) {
				waitFor = Engine.StartCoroutine(owner, nested);
			} else {
				waitFor = current;
			}
		}
	}
}
