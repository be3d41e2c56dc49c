// Stand-in for the Unity 4 engine (UnityEngine), not the real one: only the members that this project and its
// example call. Engine (the host's part: Frame, Clear) and Input.Press are the stand-in's own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 up => new Vector3(0, 1);
		public static Vector3 right => new Vector3(1, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		/// <summary>
		/// Any index but 0 or 1 gives z here; Unity's indexer throws for an index outside 0 to 2.
		/// </summary>
		public float this[int i] => i == 0 ? x : i == 1 ? y : z;
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
		public static Vector3 operator -(Vector3 a) => a * -1;
		public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
	}

	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new Quaternion(0, 0, 0, 1);
		public static Quaternion AngleAxis(float angle, Vector3 axis) {
			float half = angle * MathF.PI / 360, s = MathF.Sin(half);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(half));
		}
		// Unity's order: z first, then x, then y.
		public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x, a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		public static Vector3 operator *(Quaternion q, Vector3 v) {
			var p = q * new Quaternion(v.x, v.y, v.z, 0) * new Quaternion(-q.x, -q.y, -q.z, q.w);
			return new Vector3(p.x, p.y, p.z);
		}
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color red => new Color(1, 0, 0);
		public static Color green => new Color(0, 1, 0);
		public static Color white => new Color(1, 1, 1);
	}

	public struct LayerMask {
		public int value;
		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };
	}

	public static class Mathf { public static int RoundToInt(float f) => (int)Math.Round(f); }

	public static class Random {
		static System.Random random = new System.Random();
		public static int Range(int min, int max) => random.Next(min, max);
		/// <summary>
		/// Never returns max here, as NextDouble stays below 1; Unity's float Range can return max
		/// itself.
		/// </summary>
		public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
	}

	public static class Time {
		public static float deltaTime, time, timeScale = 1;
	}

	public enum KeyCode { W, A, S, D, LeftArrow, RightArrow, DownArrow }

	public static class Input {
		internal static HashSet<KeyCode> down = new HashSet<KeyCode>();
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		// The host's: the key is down during the next frame only.
		public static void Press(KeyCode key) => down.Add(key);
	}

	public static class Debug { public static void Log(object message) => Console.WriteLine(message); }

	public static class Application { public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url); }

	// Kept in a small file in the working folder, so that values last from one run to the next.
	public static class PlayerPrefs {
		const string FileName = "PlayerPrefs.txt";
		static Dictionary<string, float> Load() => !File.Exists(FileName) ? new Dictionary<string, float>()
			: File.ReadAllLines(FileName).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => float.Parse(p[1], CultureInfo.InvariantCulture));
		public static bool HasKey(string key) => Load().ContainsKey(key);
		public static float GetFloat(string key) => Load().TryGetValue(key, out var value) ? value : 0;
		/// <summary>
		/// Writes the file on every call, where Unity keeps the value in memory until
		/// PlayerPrefs.Save or quitting.
		/// </summary>
		public static void SetFloat(string key, float value) {
			var prefs = Load();
			prefs[key] = value;
			File.WriteAllLines(FileName, prefs.Select(p => p.Key + "\t" + p.Value.ToString(CultureInfo.InvariantCulture)));
		}
	}

	public class Object {
		internal bool dead;
		public string name;
		static bool Alive(Object o) => (object)o != null && !o.dead;
		// As in Unity, a destroyed object compares equal to null and is false.
		public static implicit operator bool(Object o) => Alive(o);
		public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || !Alive(a) && !Alive(b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		/// <summary>
		/// Only a GameObject can be copied here, as the cast throws for any other Object; Unity's
		/// Instantiate also takes a component and copies its object.
		/// </summary>
		public static Object Instantiate(Object original) => ((GameObject)original).Clone(null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			var copy = (GameObject)Instantiate(original);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}
		// Takes effect at the end of the frame; twice is harmless.
		public static void Destroy(Object obj) => Engine.doomed.Add(obj);
		public static T[] FindObjectsOfType<T>() where T : Component => Engine.Live<T>().ToArray();
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		public Transform transform;
		public int layer;
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => !dead && activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
		public Renderer renderer => GetComponent<Renderer>();
		public Rigidbody rigidbody => GetComponent<Rigidbody>();

		public GameObject(string name = "GameObject") {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		/// <summary>
		/// Only sets the flag: no OnEnable or OnDisable is sent here, unlike Unity.
		/// </summary>
		public void SetActive(bool value) => activeSelf = value;
		/// <summary>
		/// Awake waits for the next Engine.Frame here, where Unity calls it inside AddComponent on
		/// an active object.
		/// </summary>
		public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());
		public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
		// The object itself first, then its children, depth first.
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component =>
			Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
		IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Tree()));

		// Unity's serializer never leaves a public array null.
		Component Attach(Component c) {
			c.gameObject = this;
			c.state = 0;
			components.Add(c);
			foreach (var f in c.GetType().GetFields().Where(f => f.FieldType.IsArray && f.GetValue(c) == null))
				f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
			return c;
		}

		// Copies the object with its children and each component's field values.
		internal GameObject Clone(Transform parent) {
			var copy = new GameObject(parent ? name : name + "(Clone)") { layer = layer, activeSelf = activeSelf };
			var t = copy.transform;
			t.parent = parent;
			t.localPosition = transform.localPosition;
			t.localRotation = transform.localRotation;
			t.localScale = transform.localScale;
			// Field values are copied as they are, so a reference into the original's tree still
			// points at the original; Unity's Instantiate redirects such references to the copy.
			foreach (var c in components.Skip(1)) copy.Attach(c.Copy());
			foreach (var child in transform.children) child.gameObject.Clone(t);
			return copy;
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		internal int state;
		public Transform transform => gameObject.transform;
		public Collider collider => GetComponent<Collider>();
		public Renderer renderer => GetComponent<Renderer>();
		public AudioSource audio => GetComponent<AudioSource>();
		public Animation animation => GetComponent<Animation>();
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component => gameObject.GetComponentsInChildren<T>(includeInactive);
		internal virtual Component Copy() => (Component)MemberwiseClone();
	}

	public class Transform : Component {
		internal List<Transform> children = new List<Transform>();
		Transform _parent;
		public Vector3 localPosition, localScale = new Vector3(1, 1, 1);
		public Quaternion localRotation = Quaternion.identity;
		public Transform parent {
			get => _parent;
			// Keeps localPosition, so the world position moves with the new parent; Unity's parent
			// setter keeps the world position instead.
			set { _parent?.children.Remove(this); _parent = value; value?.children.Add(this); }
		}
		// A child follows its parent's position, rotation and scale. Position and rotation are set on roots only here.
		public Vector3 position { get => _parent ? _parent.TransformPoint(localPosition) : localPosition; set => localPosition = value; }
		public Quaternion rotation { get => _parent ? _parent.rotation * localRotation : localRotation; set => localRotation = value; }
		public Vector3 lossyScale => _parent ? Vector3.Scale(_parent.lossyScale, localScale) : localScale;
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);
		public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
	}

	public class MonoBehaviour : Component {
		public void StartCoroutine(IEnumerator routine) => Engine.Step(new Engine.Routine { owner = this, body = routine });
		public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));
		public bool IsInvoking(string methodName) => Engine.invokes.Any(i => i.owner == this && i.method == methodName);
		public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
	}

	public class WaitForEndOfFrame { }
	public class AudioClip : Object { }
	public class Material { public Color color = Color.white; }
	/// <summary>
	/// Moves in a straight line at this velocity with no gravity; a Unity Rigidbody falls under
	/// gravity by default.
	/// </summary>
	public class Rigidbody : Component { public Vector3 velocity; }
	public class Collision { public GameObject gameObject; }

	public class Renderer : Component {
		public Material material = new Material();
		internal override Component Copy() => new Renderer { material = new Material { color = material.color } };
	}

	public class AudioSource : Component {
		/// <summary>
		/// Stays true until Stop, as no clip length is kept; in Unity it turns false when the clip
		/// ends.
		/// </summary>
		public bool isPlaying;
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
		public void PlayOneShot(AudioClip clip) => isPlaying = true;
	}

	// Keeps the name of the clip playing.
	public class Animation : Component {
		public string playing;
		public void Play(string animation) => playing = animation;
	}

	// A box of the object's world scale round its position.
	public class Collider : Component {
		public bool enabled = true;
		float Half(int i) => Math.Abs(transform.lossyScale[i]) / 2;
		internal bool Touches(Collider other) {
			Vector3 p = transform.position, q = other.transform.position;
			return Enumerable.Range(0, 3).All(i => Math.Abs(p[i] - q[i]) < Half(i) + other.Half(i));
		}
		internal bool Hit(Vector3 origin, Vector3 direction, float far) {
			float near = 0;
			var p = transform.position;
			for (int i = 0; i < 3; i++) {
				float a = (p[i] - Half(i) - origin[i]) / direction[i], b = (p[i] + Half(i) - origin[i]) / direction[i];
				near = Math.Max(near, Math.Min(a, b));
				far = Math.Min(far, Math.Max(a, b));
			}
			return near <= far;
		}
	}

	public static class Physics {
		internal static IEnumerable<Collider> Colliders() => Engine.Live<Collider>().Where(c => c.enabled);
		/// <summary>
		/// A box that holds the origin counts as hit here, as near starts at 0; Unity's Raycast
		/// does not detect a collider that the ray starts inside.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask) =>
			Colliders().Any(c => (layerMask >> c.gameObject.layer & 1) == 1 && c.Hit(origin, direction, distance));
	}

	// The host's part: the player loop.
	public static class Engine {
		public class Routine { public MonoBehaviour owner; public IEnumerator body; public int frame; }
		public const float FrameTime = 0.05f;
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> doomed = new List<Object>();
		internal static List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
		static List<Routine> routines = new List<Routine>();
		static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
		static int frame;

		internal static IEnumerable<T> Live<T>() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();

		public static void Clear() {
			objects.Clear(); doomed.Clear(); invokes.Clear(); routines.Clear(); contacts.Clear(); Input.down.Clear();
			Time.timeScale = 1;
		}

		public static void Frame() {
			Flush();
			frame++;
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Begin();
			Move();
			foreach (var b in Live<MonoBehaviour>().Where(b => b.state == 2)) Send(b, "Update");
			Begin();
			foreach (var i in invokes.Where(i => i.time <= Time.time).ToList()) {
				invokes.Remove(i);
				if (i.owner) Send(i.owner, i.method);
			}
			Resume(false);
			Input.down.Clear();
			Resume(true);
			Flush();
		}

		static void Send(MonoBehaviour b, string message, params object[] args) =>
			b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, args);

		static void Begin() {
			foreach (var b in Live<MonoBehaviour>().Where(b => b.state == 0)) { b.state = 1; Send(b, "Awake"); }
			foreach (var b in Live<MonoBehaviour>().Where(b => b.state == 1)) { b.state = 2; Send(b, "Start"); }
		}

		internal static void Step(Routine r) {
			if (!r.body.MoveNext()) return;
			r.frame = frame;
			routines.Add(r);
		}

		// yield return null resumes after the next frame's Update, WaitForEndOfFrame at the end of this one.
		static void Resume(bool endOfFrame) {
			foreach (var r in routines.ToList()) {
				if (!r.owner || !r.owner.gameObject.activeInHierarchy) routines.Remove(r);
				else if ((r.body.Current is WaitForEndOfFrame) == endOfFrame && (endOfFrame || r.frame < frame)) {
					routines.Remove(r);
					Step(r);
				}
			}
		}

		// Moves each rigidbody by its velocity; a new contact of its collider calls OnCollisionEnter on both objects.
		static void Move() {
			var now = new HashSet<(Collider, Collider)>();
			foreach (var body in Live<Rigidbody>()) {
				body.transform.position += body.velocity * Time.deltaTime;
				var own = body.collider;
				foreach (var other in Physics.Colliders().Where(c => c != own)) {
					if (!own || !own.enabled || !body.gameObject.activeInHierarchy || !own.Touches(other) || !now.Add((own, other)) || contacts.Contains((own, other))) continue;
					Touch(body.gameObject, other.gameObject);
					Touch(other.gameObject, body.gameObject);
				}
			}
			contacts = now;
		}

		static void Touch(GameObject g, GameObject other) {
			foreach (var b in g.components.OfType<MonoBehaviour>().ToList()) Send(b, "OnCollisionEnter", new Collision { gameObject = other });
		}

		static void Flush() {
			foreach (var o in doomed.ToList()) Kill(o);
			doomed.Clear();
		}

		static void Kill(Object o) {
			o.dead = true;
			if (o is Component c) c.gameObject.components.Remove(c);
			if (!(o is GameObject g)) return;
			foreach (var child in g.transform.children.ToList()) Kill(child.gameObject);
			g.components.ForEach(k => k.dead = true);
			g.transform.parent = null;
			objects.Remove(g);
		}
	}
}
