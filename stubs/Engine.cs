// Stand-in for the game engine (UnityEngine): the objects, components, maths and services the game calls,
// and the engine's frame loop (EngineLoop). No rendering, sound device or physics: state only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }
		internal bool destroyed;

		public static Object Instantiate(Object original)
		{
			// Only a GameObject can be copied here, with a shallow memberwise copy of each
			// component. Unity also accepts a single component and copies the serialized fields of
			// the whole hierarchy.
			GameObject source = (GameObject)original, copy = new GameObject(source.name + "(Clone)");
			copy.components.Clear();
			foreach (Component component in source.components) {
				Component clone = (Component)component.MemberwiseClone();
				clone.gameObject = copy;
				clone.started = false;
				copy.components.Add(clone);
				if (clone is Transform)
					copy.transform = (Transform)clone;
			}
			copy.SetActive(source.activeSelf);
			foreach (Component clone in copy.components.ToList())
				EngineLoop.Send(clone, "Awake", EngineLoop.running);
			return copy;
		}

		/// <summary>
		/// Only whole GameObjects are destroyed here, and at once. Unity also destroys single
		/// components and assets, and delays destruction until the end of the current frame.
		/// </summary>
		public static void Destroy(Object obj)
		{
			GameObject gameObject = obj as GameObject;
			if (gameObject == null || gameObject.destroyed)
				return;
			gameObject.destroyed = true;
			EngineLoop.objects.Remove(gameObject);
			foreach (Component component in gameObject.components) {
				component.destroyed = true;
				EngineLoop.Send(component, "OnDestroy", true);
			}
		}

		public static T[] FindObjectsOfType<T>() where T : Component
		{
			// Includes components on inactive objects and disabled behaviours, unlike Unity, which
			// leaves out inactive objects.
			return EngineLoop.objects.SelectMany(o => o.components.OfType<T>()).ToArray();
		}

		/// <summary>
		/// Unity also overloads == so that a destroyed object compares equal to null; here only
		/// this conversion reports destruction.
		/// </summary>
		public static implicit operator bool(Object obj)
		{
			return obj != null && !obj.destroyed;
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		public bool activeSelf { get; private set; } = true;
		public Transform transform { get; internal set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			EngineLoop.objects.Add(this);
		}

		/// <summary>
		/// Only sets the flag; Unity also sends OnEnable or OnDisable to the object's behaviours.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }

		public T AddComponent<T>() where T : Component, new()
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			// No Awake is sent before EngineLoop.Start here, whereas Unity calls Awake at once
			// when a component is added to an active object.
			EngineLoop.Send(component, "Awake", EngineLoop.running);
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		internal bool started;
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour { }

	public class Transform : Component
	{
		// Plain: positions and angles are stored as set, with no parent composition.
		public Vector3 position { get; set; }
		public Vector3 localPosition { get { return position; } set { position = value; } }
		public Vector3 eulerAngles { get; set; }
		public Vector3 localEulerAngles { get { return eulerAngles; } set { eulerAngles = value; } }
		/// <summary>
		/// Independent of eulerAngles here, while in Unity setting either one changes the other.
		/// </summary>
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;
		public Transform parent { get; set; }
	}

	/// <summary>The engine's frame loop: Awake at start, then per frame Start once, FixedUpdate and Update.</summary>
	public static class EngineLoop
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static bool running;
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		internal static void Send(Component component, string message, bool send)
		{
			if (!send || !(component is MonoBehaviour))
				return;
			Type type = component.GetType();
			if (!messages.TryGetValue((type, message), out MethodInfo method)) {
				for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				messages[(type, message)] = method;
			}
			method?.Invoke(component, null);
		}

		/// <summary>Empties the scene and the engine's state, as a new start of the program does.</summary>
		public static void Reset()
		{
			foreach (GameObject gameObject in objects.ToList())
				Object.Destroy(gameObject);
			running = false;
			Time.time = 0;
			Input.Reset();
			PlayerPrefs.values = null;
			Application.isPlaying = true;
		}

		/// <summary>Starts the scene: Awake of every behaviour made so far.</summary>
		public static void Start()
		{
			foreach (Component component in Behaviours())
				Send(component, "Awake", true);
			running = true;
		}

		static bool Live(Behaviour behaviour)
		{
			return behaviour.enabled && !behaviour.destroyed && behaviour.gameObject.activeSelf;
		}

		static List<Behaviour> Behaviours(bool live = false)
		{
			return objects.SelectMany(o => o.components.OfType<Behaviour>()).Where(b => !live || Live(b)).ToList();
		}

		public static void Frame()
		{
			foreach (Behaviour behaviour in Behaviours(true).Where(b => !b.started)) {
				behaviour.started = true;
				Send(behaviour, "Start", true);
			}
			// FixedUpdate runs exactly once per frame and no LateUpdate is sent; Unity runs
			// FixedUpdate on its own fixed timestep, zero or more times per frame.
			foreach (string message in new[] { "FixedUpdate", "Update" })
				foreach (Behaviour behaviour in Behaviours(true))
					if (Live(behaviour))
						Send(behaviour, message, true);
			Input.EndFrame();
			Time.time += Time.deltaTime;
		}
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) : this(x, y, 0) { }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
		static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }

		internal static Vector3[] Basis(Vector3 forward, Vector3 up)
		{
			Vector3 z = forward.normalized, x = Cross(up, z).normalized;
			return new[] { x, Cross(z, x), z };
		}

		internal static Vector3 Normal(Vector3 a, Vector3 b, Vector3 c) { return Cross(b - a, c - a); }
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		static Quaternion Axis(float degrees, int axis)
		{
			double half = degrees * Math.PI / 360;
			float s = (float)Math.Sin(half);
			return new Quaternion(axis == 0 ? s : 0, axis == 1 ? s : 0, axis == 2 ? s : 0, (float)Math.Cos(half));
		}

		/// <summary>Rotates about z, then x, then y, as the engine does.</summary>
		public static Quaternion Euler(float x, float y, float z) { return Axis(y, 1) * Axis(x, 0) * Axis(z, 2); }

		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3[] m = Vector3.Basis(forward, upwards);
			float trace = m[0].x + m[1].y + m[2].z;
			if (trace > 0) {
				float s = (float)Math.Sqrt(trace + 1) * 2;
				return new Quaternion((m[1].z - m[2].y) / s, (m[2].x - m[0].z) / s, (m[0].y - m[1].x) / s, s / 4);
			}
			if (m[0].x > m[1].y && m[0].x > m[2].z) {
				float s = (float)Math.Sqrt(1 + m[0].x - m[1].y - m[2].z) * 2;
				return new Quaternion(s / 4, (m[1].x + m[0].y) / s, (m[2].x + m[0].z) / s, (m[1].z - m[2].y) / s);
			}
			if (m[1].y > m[2].z) {
				float s = (float)Math.Sqrt(1 + m[1].y - m[0].x - m[2].z) * 2;
				return new Quaternion((m[1].x + m[0].y) / s, s / 4, (m[2].y + m[1].z) / s, (m[2].x - m[0].z) / s);
			}
			float t = (float)Math.Sqrt(1 + m[2].z - m[0].x - m[1].y) * 2;
			return new Quaternion((m[2].x + m[0].z) / t, (m[2].y + m[1].z) / t, t / 4, (m[0].y - m[1].x) / t);
		}
	}

	public struct Matrix4x4
	{
		float[,] m;

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			float x = q.x, y = q.y, z = q.z, w = q.w;
			return new Matrix4x4 { m = new float[,] {
				{ (1 - 2 * (y * y + z * z)) * s.x, 2 * (x * y - z * w) * s.y, 2 * (x * z + y * w) * s.z, pos.x },
				{ 2 * (x * y + z * w) * s.x, (1 - 2 * (x * x + z * z)) * s.y, 2 * (y * z - x * w) * s.z, pos.y },
				{ 2 * (x * z - y * w) * s.x, 2 * (y * z + x * w) * s.y, (1 - 2 * (x * x + y * y)) * s.z, pos.z } } };
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			float[] r = new float[3];
			for (int i = 0; i < 3; i++)
				r[i] = m[i, 0] * p.x + m[i, 1] * p.y + m[i, 2] * p.z + m[i, 3];
			return new Vector3(r[0], r[1], r[2]);
		}
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public struct Color32
	{
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; }
		public Vector2[] uv { get; set; }
		public int[] triangles { get; set; }
		public Vector3[] normals { get; private set; }

		/// <summary>Each vertex gets the summed normal of the triangles that use it.</summary>
		public void RecalculateNormals()
		{
			normals = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3) {
				Vector3 n = Vector3.Normal(vertices[triangles[i]], vertices[triangles[i + 1]], vertices[triangles[i + 2]]);
				for (int k = 0; k < 3; k++)
					normals[triangles[i + k]] += n;
			}
			for (int i = 0; i < normals.Length; i++)
				normals[i] = normals[i].normalized;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public class Renderer : Component
	{
		Material ownMaterial;
		public bool enabled { get; set; } = true;
		public string sortingLayerName { get; set; }
		public int sortingOrder { get; set; }
		/// <summary>A renderer without a material of its own gets a new one when first asked.</summary>
		public Material material { get { return ownMaterial ?? (ownMaterial = new Material()); } set { ownMaterial = value; } }
	}

	public class MeshRenderer : Renderer { }

	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public void SetFloat(string property, float value) { properties[property] = value; }
		public float GetFloat(string property) { return properties.TryGetValue(property, out object v) ? (float)v : 0; }
		public void SetColor(string property, Color value) { properties[property] = value; }
		public Color GetColor(string property) { return properties.TryGetValue(property, out object v) ? (Color)v : default(Color); }
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = string.Empty;
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool mute { get; set; }
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		/// <summary>
		/// Reports playing whenever a clip is set, even after Stop; Unity's UnPause resumes only a
		/// paused source.
		/// </summary>
		public void UnPause() { isPlaying = clip != null; }
	}

	public class AnimationCurve
	{
		/// <summary>A curve with no keys, as the blank placeholder has, evaluates to 0.</summary>
		public float Evaluate(float time) { return 0; }
	}

	public class Camera : Behaviour
	{
		/// <summary>A 60 degree perspective view looking along z from the camera's position.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float halfHeight = p.z * (float)Math.Tan(Math.PI / 6);
			return transform.position + new Vector3((p.x / Screen.width * 2 - 1) * halfHeight * Screen.width / Screen.height,
				(p.y / Screen.height * 2 - 1) * halfHeight, p.z);
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static float Clamp01(float f) { return Math.Clamp(f, 0, 1); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine("log: " + message); }
	}

	public static class Application
	{
		public static bool isPlaying { get; internal set; } = true;
		public static void Quit() { Debug.Log("quit"); isPlaying = false; }
		public static void ExternalEval(string script) { Debug.Log("page script " + script); }
		public static void OpenURL(string url) { Debug.Log("open " + url); }
	}

	/// <summary>Saved values, kept in the file PLAYERPREFS_FILE (else playerprefs.txt), one "key=value" a line.</summary>
	public static class PlayerPrefs
	{
		internal static Dictionary<string, string> values;

		static string Path { get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.txt"; } }

		static Dictionary<string, string> Values {
			get {
				if (values == null)
					values = File.Exists(Path) ? File.ReadAllLines(Path).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
				return values;
			}
		}

		static void Set(string key, string value)
		{
			Values[key] = value;
			File.WriteAllLines(Path, Values.Select(p => p.Key + "=" + p.Value));
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key) { return HasKey(key) ? int.Parse(Values[key], CultureInfo.InvariantCulture) : 0; }
		public static float GetFloat(string key) { return HasKey(key) ? float.Parse(Values[key], CultureInfo.InvariantCulture) : 0; }
		public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }

		public static void DeleteAll()
		{
			values = new Dictionary<string, string>();
			File.Delete(Path);
		}
	}

	public enum KeyCode { None, Return, Escape, Space, LeftArrow, RightArrow }

	/// <summary>Keys and mouse as the host sets them for a frame.</summary>
	public static class Input
	{
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
		static bool mouseHeld, mouseHeldBefore;
		public static Vector3 mousePosition { get; private set; }

		public static void SetKey(KeyCode key, bool down)
		{
			if (down) held.Add(key); else held.Remove(key);
		}

		public static void SetMouse(bool down, Vector3 position)
		{
			mouseHeld = down;
			mousePosition = position;
		}

		internal static void EndFrame()
		{
			previous = new HashSet<KeyCode>(held);
			mouseHeldBefore = mouseHeld;
		}

		internal static void Reset()
		{
			held.Clear();
			previous.Clear();
			mouseHeld = mouseHeldBefore = false;
			mousePosition = new Vector3(Screen.width / 2, Screen.height / 2);
		}

		public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !previous.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !held.Contains(key) && previous.Contains(key); }
		/// <summary>
		/// The button number is ignored and one simulated button is read, whereas Unity tells the
		/// buttons apart.
		/// </summary>
		public static bool GetMouseButton(int button) { return mouseHeld; }
		public static bool GetMouseButtonDown(int button) { return mouseHeld && !mouseHeldBefore; }
		public static bool GetMouseButtonUp(int button) { return !mouseHeld && mouseHeldBefore; }
	}

	public static class Time
	{
		/// <summary>
		/// A fixed 0.02 seconds per frame, while in Unity deltaTime is the measured length of each
		/// frame.
		/// </summary>
		public static float deltaTime { get { return 0.02f; } }
		public static float time { get; internal set; }
		public static float timeSinceLevelLoad { get { return time; } }
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed 1136 by 640 screen, whereas Unity reports the real window size.
		/// </summary>
		public static int width { get { return 1136; } }
		public static int height { get { return 640; } }
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static string deviceModel { get { return Environment.MachineName; } }
	}

	public class WWW
	{
		/// <summary>Form encoding: spaces become '+', other reserved characters %XX.</summary>
		public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();
		/// <summary>
		/// Excludes 1.0, unlike Unity, whose Random.value can return 1.0.
		/// </summary>
		public static float value { get { return (float)random.NextDouble(); } }
	}
}
