// Stand-in for the Unity engine, which hosts the game and is not rebuilt here: only the members the
// game calls, doing the plain work, and the frame loop Unity runs (Awake, OnEnable, Start, Update,
// coroutines, delayed Destroy). The renderer and the audio device are stood in too: a screen capture
// writes a blank image, a played sound is a log line, and Resources hands out blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		string objectName;
		public virtual string name { get { return objectName; } set { objectName = value; } }

		/// <summary>
		/// Casts to GameObject, so destroying a component throws here, unlike Unity, which removes
		/// just that component.
		/// </summary>
		public static void Destroy(Object obj, float t = 0f) {
			if (obj != null) EngineLoop.destroys.Add(new KeyValuePair<GameObject, float>((GameObject)obj, EngineLoop.time + t));
		}
		/// <summary>
		/// Copies only the name, with no components or children, unlike Unity, which clones the
		/// whole object.
		/// </summary>
		public static Object Instantiate(Object original) { return new GameObject(original.name); }
		public static T[] FindObjectsOfType<T>(bool includeInactive = false) {
			return EngineLoop.objects.Where(o => includeInactive || o.activeInHierarchy)
				.SelectMany(o => o.components.Cast<Object>().Prepend(o)).OfType<T>().ToArray();
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get; private set; }
		public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public GameObject(string name) {
			this.name = name;
			activeSelf = true;
			transform = AddComponent<Transform>();
			EngineLoop.objects.Add(this);
		}
		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null) {
				EngineLoop.behaviours.Add(behaviour);
				// Awake runs at once even on an inactive object, unlike Unity, which waits until
				// the object first becomes active.
				behaviour.Call("Awake");
				if (activeInHierarchy) behaviour.Call("OnEnable");
			}
			return component;
		}
		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
		/// <summary>
		/// OnDisable is never called when an object is switched off here, unlike Unity.
		/// </summary>
		public void SetActive(bool value) {
			GameObject[] waking = Tree().Where(o => !o.activeInHierarchy).ToArray();
			activeSelf = value;
			foreach (GameObject o in waking.Where(o => o.activeInHierarchy))
				foreach (MonoBehaviour b in o.GetComponents<MonoBehaviour>().Where(b => b.enabled))
					b.Call("OnEnable");
		}
		internal IEnumerable<GameObject> Tree() {
			return transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);
		}
		public static GameObject Find(string name) {
			return EngineLoop.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
	}

	public class Transform : Component, IEnumerable {
		internal List<Transform> children = new List<Transform>();
		public Transform parent { get; private set; }
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Vector3 position {
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}
		public void SetParent(Transform newParent) {
			if (parent != null) parent.children.Remove(this);
			parent = newParent;
			if (parent != null) parent.children.Add(this);
		}
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}

	public class Behaviour : Component {
		public bool enabled = true;
		public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
	}

	public sealed class Coroutine {
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;
		public Coroutine StartCoroutine(IEnumerator routine) {
			Coroutine coroutine = new Coroutine { routine = routine, owner = this };
			EngineLoop.coroutines.Add(coroutine);
			EngineLoop.Step(coroutine);
			return coroutine;
		}
		public void StopCoroutine(Coroutine coroutine) {
			coroutine.done = true;
			EngineLoop.coroutines.Remove(coroutine);
		}
		// Lifecycle methods are private in the scripts, so they are found by name.
		internal object Call(string method) {
			MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			object result = null;
			if (m != null) EngineLoop.Guard(() => result = m.Invoke(this, null));
			return result;
		}
	}

	/// <summary>The host's frame loop, as Unity runs it; the host calls Frame once a frame.</summary>
	public static class EngineLoop {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<KeyValuePair<GameObject, float>> destroys = new List<KeyValuePair<GameObject, float>>();
		internal static float time;

		public static void Frame() {
			Coroutine[] running = coroutines.ToArray();
			foreach (MonoBehaviour b in behaviours.ToArray().Where(b => !b.started && b.isActiveAndEnabled)) {
				b.started = true;
				IEnumerator routine = b.Call("Start") as IEnumerator;
				if (routine != null) b.StartCoroutine(routine);
			}
			foreach (MonoBehaviour b in behaviours.ToArray().Where(b => b.started && b.isActiveAndEnabled)) b.Call("Update");
			foreach (Coroutine c in running) Step(c);
			time += Time.deltaTime;
			foreach (KeyValuePair<GameObject, float> d in destroys.Where(d => d.Value <= time).ToArray()) {
				destroys.Remove(d);
				d.Key.transform.SetParent(null);
				d.Key.SetActive(false);
				foreach (GameObject o in d.Key.Tree().ToArray()) {
					objects.Remove(o);
					behaviours.RemoveAll(b => b.gameObject == o);
					coroutines.RemoveAll(c => c.owner.gameObject == o);
				}
			}
		}
		// A new scene: every object of the old one is gone.
		public static void Clear() {
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			destroys.Clear();
		}
		// A coroutine waits for the one it yielded, else runs one step a frame.
		internal static void Step(Coroutine c) {
			Coroutine wait = c.routine.Current as Coroutine;
			if (c.done || (wait != null && !wait.done)) return;
			bool more = false;
			Guard(() => more = c.routine.MoveNext());
			if (!more) c.owner.StopCoroutine(c);
		}
		// As in Unity, an exception in a script is logged and the frame goes on.
		internal static void Guard(Action action) {
			try {
				action();
			} catch (Exception e) {
				if (e is TargetInvocationException) e = e.InnerException;
				Debug.Log(e.GetType().Name + ": " + e.Message);
			}
		}
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y) : this(x, y, 0f) { }
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
	}
	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}
	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}
	public struct Bounds { public Vector3 center; }

	public class Texture2D : Object {
		public int width, height;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		// Only a PNG's size is read: nothing is drawn.
		public bool LoadImage(byte[] data) {
			if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			width = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
			height = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
			return true;
		}
	}
	public class Sprite : Object {
		public Bounds bounds;
		public Texture2D texture;
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture }; }
	}
	public class AudioClip : Object { }
	public class AudioSource : Behaviour {
		public void PlayOneShot(AudioClip clip) { Debug.Log("Sound: " + clip.name); }
	}

	public static class ScreenCapture {
		static readonly byte[] blank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC");
		/// <summary>
		/// The file is written at once, so a waiting coroutine finds it on its first check, unlike
		/// Unity, which writes it after the frame is rendered.
		/// </summary>
		public static void CaptureScreenshot(string filename) { File.WriteAllBytes(filename, blank); }
	}

	// No art, sound or prefab ships: each load is a blank placeholder named after its path.
	public static class Resources {
		public static Object Load(string path) {
			GameObject prefab = new GameObject(path);
			EngineLoop.objects.Remove(prefab);
			return prefab;
		}
		/// <summary>
		/// A missing path still yields an object here, unlike Unity, which returns null.
		/// </summary>
		public static T Load<T>(string path) where T : Object, new() { return new T { name = path }; }
		public static void UnloadUnusedAssets() { }
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
	}

	public static class PlayerPrefs {
		static Dictionary<string, int> ints = new Dictionary<string, int>();
		/// <summary>
		/// Only ints are kept, in memory for this run only, unlike Unity, which saves them to disk.
		/// </summary>
		public static bool HasKey(string key) { return ints.ContainsKey(key); }
		public static int GetInt(string key) { int value; ints.TryGetValue(key, out value); return value; }
		public static void SetInt(string key, int value) { ints[key] = value; }
		public static void DeleteAll() { ints.Clear(); }
	}

	public static class Application {
		static string path = Path.Combine(Path.GetTempPath(), "persistentData");
		public static string persistentDataPath { get { Directory.CreateDirectory(path); return path; } set { path = value; } }
	}

	// The screen and the world share one coordinate system.
	public class Camera {
		public static Camera main = new Camera();
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
	}
	public static class Input { public static Vector3 mousePosition; }
	/// <summary>
	/// A fixed step of one thirtieth of a second, unlike Unity, which measures each frame.
	/// </summary>
	public static class Time { public static float deltaTime = 1f / 30f; }
	public static class Mathf {
		public static float Clamp01(float value) { return Math.Max(0f, Math.Min(1f, value)); }
	}
	public static class Random {
		static System.Random random = new System.Random();
		public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
	}
}

namespace UnityEngine.UI {
	public class Text : Behaviour { public string text; }
	public class Image : Behaviour {
		public Sprite sprite;
		public float fillAmount;
	}
}

namespace UnityEngine.EventSystems {
	public interface IEventSystemHandler { }
	public class BaseEventData { }
	public static class ExecuteEvents {
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
		// Calls the function on each active, enabled component of the target that is a T.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
			T[] handlers = target.GetComponents<T>().Where(h => !(h is Behaviour) || ((Behaviour)(object)h).isActiveAndEnabled).ToArray();
			foreach (T handler in handlers) EngineLoop.Guard(() => functor(handler, eventData));
			return handlers.Length > 0;
		}
	}
}

namespace UnityEngine.SceneManagement { }
