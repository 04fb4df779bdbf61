/**
 * Stand-in for the Unity engine (UnityEngine): not Unity, only the members that the viewer's
 * scripts and the example host call, doing plain work so that the scripts run without the engine.
 * Nothing is drawn; a camera only projects points. Player is the stand-in's own frame driver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine {

	public class Object {
		public string name;
		internal bool destroyed;

		internal virtual bool Alive () {
			return !destroyed;
		}

		/** false for null or destroyed, as Unity's objects compare */
		public static implicit operator bool (Object o) {
			return (object) o != null && o.Alive ();
		}

		public static bool operator == (Object a, Object b) {
			return (object) a == b || !a && !b;
		}

		public static bool operator != (Object a, Object b) {
			return !(a == b);
		}

		/// <summary>
		/// Takes effect at once, so the object tests false right after the call; Unity delays
		/// destruction until after the current Update loop.
		/// </summary>
		public static void Destroy (Object obj) {
			obj.destroyed = true;
		}

		/** copies the whole object tree with its components; the copy is named "<name>(Clone)" */
		public static T Instantiate<T> (T original) where T : Object {
			// Only a GameObject can be copied here, as any other Object fails this cast; Unity
			// also copies a component together with its object and returns the copied component.
			GameObject copy = ((GameObject) (Object) original).Copy (null);
			copy.name = original.name + "(Clone)";
			return copy as T;
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component> ();
		public Transform transform;
		public bool activeSelf = true;

		public GameObject (string name) {
			this.name = name;
			transform = AddComponent<Transform> ();
		}

		internal override bool Alive () {
			return !destroyed && ((object) transform.parent == null || transform.parent.gameObject);
		}

		/** Awake runs at once, as in Unity */
		public T AddComponent<T> () where T : Component, new () {
			T c = new T ();
			c.gameObject = this;
			components.Add (c);
			if (c is MonoBehaviour b) {
				Player.behaviours.Add (b);
				Player.Call (b, "Awake", null);
			}
			return c;
		}

		public T GetComponent<T> () where T : Component {
			return (T) components.Find (c => c is T);
		}

		/** calls the method of that name, public or private, on each MonoBehaviour; its one argument is passed when it takes one */
		public void SendMessage (string methodName, object value = null) {
			// A method name that no behaviour has is passed over silently here, while Unity's
			// default SendMessage logs an error when nothing receives it.
			foreach (Component c in components.ToArray ()) {
				if (c is MonoBehaviour b) {
					Player.Call (b, methodName, value);
				}
			}
		}

		internal GameObject Copy (Transform parent) {
			GameObject g = new GameObject (name);
			g.transform.parent = parent;
			g.transform.localPosition = transform.localPosition;
			g.transform.localRotation = transform.localRotation;
			g.transform.localScale = transform.localScale;
			g.activeSelf = activeSelf;
			foreach (Component c in components) {
				if (c != transform) {
					c.CopyTo (g);
				}
			}
			foreach (Transform child in transform.children) {
				child.gameObject.Copy (g.transform);
			}
			return g;
		}
	}

	public class Component : Object {
		public GameObject gameObject;

		public Transform transform {
			get { return gameObject.transform; }
		}

		internal override bool Alive () {
			return !destroyed && gameObject;
		}

		public T GetComponent<T> () where T : Component {
			return gameObject.GetComponent<T> ();
		}

		internal virtual void CopyTo (GameObject g) {
			Component c = (Component) MemberwiseClone ();
			c.gameObject = g;
			g.components.Add (c);
		}
	}

	public class MonoBehaviour : Component {
		internal bool started;

		public void StartCoroutine (IEnumerator routine) {
			Player.Run (routine);
		}
	}

	/**
	 * The stand-in's frame driver. Frame(step) runs one frame: Start once before a behaviour's
	 * first Update, every Update, then the coroutines that wait no longer, then those waiting for
	 * the end of the frame.
	 */
	public static class Player {
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour> ();
		static List<Routine> routines = new List<Routine> ();
		static double clock;

		class Routine {
			public IEnumerator it;
			public int frame;
			public double until;
		}

		/** forgets every behaviour and coroutine, for a new scene */
		public static void Reset () {
			behaviours.Clear ();
			routines.Clear ();
			AssetBundle.loaded.Clear ();
		}

		public static void Frame (float step) {
			Time.deltaTime = step;
			Time.frameCount++;
			clock += step;
			foreach (MonoBehaviour b in behaviours.ToArray ()) {
				// Behaviours on objects whose activeSelf is false still get Start and Update here;
				// Unity does not update inactive objects.
				if (b) {
					if (!b.started) {
						b.started = true;
						Call (b, "Start", null);
					}
					Call (b, "Update", null);
				}
			}
			Resume (r => !(r.it.Current is WaitForEndOfFrame) && r.frame < Time.frameCount && clock >= r.until);
			Resume (r => r.it.Current is WaitForEndOfFrame);
		}

		static void Resume (Predicate<Routine> ready) {
			foreach (Routine r in routines.FindAll (ready)) {
				routines.Remove (r);
				Run (r.it);
			}
		}

		internal static void Run (IEnumerator it) {
			if (it.MoveNext ()) {
				// The wait is measured on the sum of the steps given to Frame, not on real time as
				// Unity's WaitForSecondsRealtime is.
				WaitForSecondsRealtime wait = it.Current as WaitForSecondsRealtime;
				routines.Add (new Routine { it = it, frame = Time.frameCount, until = clock + (wait == null ? 0 : wait.time) });
			}
		}

		internal static void Call (MonoBehaviour b, string name, object arg) {
			MethodInfo m = b.GetType ().GetMethod (name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null) {
				m.Invoke (b, BindingFlags.DoNotWrapExceptions, null, m.GetParameters ().Length == 0 ? null : new [] { arg }, null);
			}
		}
	}

	public class WaitForEndOfFrame {
	}

	public class WaitForSecondsRealtime {
		internal float time;

		public WaitForSecondsRealtime (float time) {
			this.time = time;
		}
	}

	public static class Time {
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public class Transform : Component {
		internal List<Transform> children = new List<Transform> ();
		Transform parentTransform;
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3 (1, 1, 1);

		/** setting it keeps the local position, rotation and scale */
		public Transform parent {
			get { return parentTransform; }
			set {
				// Unity's parent setter instead changes the local values so that the world
				// position, rotation and scale stay the same.
				parentTransform?.children.Remove (this);
				parentTransform = value;
				value?.children.Add (this);
			}
		}

		public int childCount {
			get { return children.Count; }
		}

		public Transform GetChild (int index) {
			return children [index];
		}

		public Vector3 position {
			get { return parent ? parent.TransformPoint (localPosition) : localPosition; }
			set { localPosition = parent ? parent.InverseTransformPoint (value) : value; }
		}

		public Quaternion rotation {
			get { return parent ? parent.rotation * localRotation : localRotation; }
			set { localRotation = parent ? Quaternion.Inverse (parent.rotation) * value : value; }
		}

		public Vector3 lossyScale {
			get { return parent ? Vector3.Scale (parent.lossyScale, localScale) : localScale; }
		}

		Vector3 TransformPoint (Vector3 p) {
			return position + rotation * Vector3.Scale (lossyScale, p);
		}

		Vector3 InverseTransformPoint (Vector3 p) {
			Vector3 s = lossyScale;
			Vector3 v = Quaternion.Inverse (rotation) * (p - position);
			return new Vector3 (v.x / s.x, v.y / s.y, v.z / s.z);
		}

		/** turns position and rotation by angle degrees about axis through point */
		public void RotateAround (Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis (angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
	}

	public struct Vector2 {
		public float x, y;

		public Vector2 (float x, float y) {
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero {
			get { return new Vector2 (0, 0); }
		}

		public static bool operator == (Vector2 a, Vector2 b) {
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator != (Vector2 a, Vector2 b) {
			return !(a == b);
		}

		public override string ToString () {
			return "(" + F (x) + ", " + F (y) + ")";
		}

		internal static string F (float f) {
			return f.ToString ("F2", CultureInfo.InvariantCulture);
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3 (float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero {
			get { return new Vector3 (0, 0, 0); }
		}

		public static Vector3 up {
			get { return new Vector3 (0, 1, 0); }
		}

		public static Vector3 right {
			get { return new Vector3 (1, 0, 0); }
		}

		public static Vector3 operator + (Vector3 a, Vector3 b) {
			return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator - (Vector3 a, Vector3 b) {
			return new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator * (Vector3 a, float f) {
			return new Vector3 (a.x * f, a.y * f, a.z * f);
		}

		public static Vector3 Scale (Vector3 a, Vector3 b) {
			return new Vector3 (a.x * b.x, a.y * b.y, a.z * b.z);
		}

		internal static Vector3 Cross (Vector3 a, Vector3 b) {
			return new Vector3 (a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public override string ToString () {
			return "(" + Vector2.F (x) + ", " + Vector2.F (y) + ", " + Vector2.F (z) + ")";
		}
	}

	public struct Quaternion {
		public float x, y, z, w;

		public Quaternion (float x, float y, float z, float w) {
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity {
			get { return new Quaternion (0, 0, 0, 1); }
		}

		public static Quaternion AngleAxis (float angle, Vector3 axis) {
			double half = angle * Math.PI / 360;
			float s = (float) (Math.Sin (half) / Math.Sqrt (axis.x * axis.x + axis.y * axis.y + axis.z * axis.z));
			return new Quaternion (axis.x * s, axis.y * s, axis.z * s, (float) Math.Cos (half));
		}

		public static Quaternion Inverse (Quaternion q) {
			return new Quaternion (-q.x, -q.y, -q.z, q.w);
		}

		public static Quaternion operator * (Quaternion a, Quaternion b) {
			return new Quaternion (a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator * (Quaternion q, Vector3 v) {
			Vector3 u = new Vector3 (q.x, q.y, q.z);
			Vector3 t = Vector3.Cross (u, v) * 2;
			return v + t * q.w + Vector3.Cross (u, t);
		}

		public override string ToString () {
			return "(" + Vector2.F (x) + ", " + Vector2.F (y) + ", " + Vector2.F (z) + ", " + Vector2.F (w) + ")";
		}
	}

	public struct Rect {
		public float x, y, width, height;

		public Rect (float x, float y, float width, float height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public Rect (Vector2 position, Vector2 size) : this (position.x, position.y, size.x, size.y) {
		}

		public static Rect zero {
			get { return new Rect (0, 0, 0, 0); }
		}

		public Vector2 position {
			get { return new Vector2 (x, y); }
		}

		public Vector2 min {
			get { return new Vector2 (x, y); }
		}

		public Vector2 max {
			get { return new Vector2 (x + width, y + height); }
		}

		public Vector2 center {
			get { return new Vector2 (x + width / 2, y + height / 2); }
		}

		public static Rect MinMaxRect (float xmin, float ymin, float xmax, float ymax) {
			return new Rect (xmin, ymin, xmax - xmin, ymax - ymin);
		}

		public bool Contains (Vector2 p) {
			return p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
		}

		public static bool operator == (Rect a, Rect b) {
			return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
		}

		public static bool operator != (Rect a, Rect b) {
			return !(a == b);
		}

		public override string ToString () {
			return "(x:" + Vector2.F (x) + ", y:" + Vector2.F (y) + ", width:" + Vector2.F (width) + ", height:" + Vector2.F (height) + ")";
		}
	}

	public struct Bounds {
		public Vector3 center, size;

		public Bounds (Vector3 center, Vector3 size) {
			this.center = center;
			this.size = size;
		}

		public Vector3 min {
			get { return center - size * 0.5f; }
		}

		public Vector3 max {
			get { return center + size * 0.5f; }
		}
	}

	public static class Mathf {
		public static float Abs (float f) {
			return Math.Abs (f);
		}

		public static float Min (float a, float b) {
			return Math.Min (a, b);
		}

		public static float Max (float a, float b) {
			return Math.Max (a, b);
		}
	}

	public static class Debug {
		public static void Log (object message) {
			Console.WriteLine (message);
		}
	}

	public enum RuntimePlatform {
		WindowsPlayer, WindowsEditor, LinuxPlayer, IPhonePlayer, Android
	}

	/** set by the host */
	public static class Application {
		public static RuntimePlatform platform { get; set; }

		public static string persistentDataPath {
			// The working directory; in Unity this is a folder kept for the application's own
			// data.
			get { return Directory.GetCurrentDirectory (); }
		}
	}

	/** set by the host */
	public static class Screen {
		public static int width { get; set; }
		public static int height { get; set; }
	}

	public struct Touch {
		public Vector2 position { get; set; }
	}

	/** set by the host */
	public static class Input {
		public static Touch[] touches { get; set; } = new Touch [0];
		public static Vector3 mousePosition { get; set; }

		public static int touchCount {
			get { return touches.Length; }
		}
	}

	/** a pinhole camera at transform.position looking along +z; the newest camera is Camera.main */
	public class Camera : Component {
		public float fieldOfView = 60;

		public static Camera main { get; private set; }

		public Camera () {
			// Unity's Camera.main is the first enabled camera tagged MainCamera, not the newest
			// one made.
			main = this;
		}

		float focal {
			get { return Screen.height / 2f / (float) Math.Tan (fieldOfView * Math.PI / 360); }
		}

		/** z of the result is the depth in front of the camera */
		public Vector3 WorldToScreenPoint (Vector3 p) {
			Vector3 d = p - transform.position;
			float f = focal / d.z;
			return new Vector3 (Screen.width / 2f + d.x * f, Screen.height / 2f + d.y * f, d.z);
		}

		public Vector3 ScreenToWorldPoint (Vector3 p) {
			float f = p.z / focal;
			return transform.position + new Vector3 ((p.x - Screen.width / 2f) * f, (p.y - Screen.height / 2f) * f, p.z);
		}
	}

	public class Shader : Object {
		/** any name is found */
		public static Shader Find (string name) {
			// Unity returns null for a shader name it does not know; this stub makes a new Shader
			// for any name.
			return new Shader { name = name };
		}
	}

	public class Material : Object {
		public Shader shader;
	}

	/** its bounds: a box of the bundle's size times the world scale, centred on the object's world position */
	public class MeshRenderer : Component {
		public Material[] materials = new Material [0];
		public bool receiveShadows = true;
		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
		internal Vector3 size;

		public Bounds bounds {
			// The box ignores rotation; Unity's bounds enclose the rotated mesh.
			get { return new Bounds (transform.position, Vector3.Scale (size, transform.lossyScale)); }
		}

		internal override void CopyTo (GameObject g) {
			base.CopyTo (g);
			g.GetComponent<MeshRenderer> ().materials = Array.ConvertAll (materials, m => new Material { name = m.name, shader = m.shader });
		}
	}

	public class MeshCollider : Component {
	}

	/** reads the file at a plain path or a file:// URL at once */
	public class WWW {
		public string error;
		string path;
		byte[] bytes;
		AssetBundle bundle;

		public WWW (string url) {
			// The read happens in the constructor; Unity's WWW loads in the background and is
			// followed through isDone.
			try {
				path = Path.GetFullPath (url.StartsWith ("file://") ? new Uri (url).LocalPath : url);
				bytes = File.ReadAllBytes (path);
			} catch (Exception e) {
				error = e.Message;
			}
		}

		/** null while a bundle of the same file is loaded and not unloaded, as in Unity */
		public AssetBundle assetBundle {
			get {
				if (bundle == null && AssetBundle.loaded.Add (path)) {
					bundle = new AssetBundle (System.Text.Encoding.UTF8.GetString (bytes)) { path = path };
				}
				return bundle;
			}
		}

		public void Dispose () {
			bytes = null;
		}
	}

	/**
	 * The stand-in's bundle format, plain text, one object a line: path x y z [w h d [shader]].
	 * path is the names from the root joined by /, x y z the position relative to the parent;
	 * w h d give a MeshRenderer with a box of that size and one material of the named shader.
	 */
	public class AssetBundle : Object {
		internal static HashSet<string> loaded = new HashSet<string> ();
		internal string path;
		internal List<GameObject> roots = new List<GameObject> ();

		internal AssetBundle (string text) {
			Dictionary<string, GameObject> all = new Dictionary<string, GameObject> ();
			foreach (string line in text.Split ('\n')) {
				string[] w = line.Split ((char[]) null, StringSplitOptions.RemoveEmptyEntries);
				if (w.Length == 0) {
					continue;
				}
				int cut = w [0].LastIndexOf ('/');
				GameObject g = new GameObject (w [0].Substring (cut + 1));
				if (cut < 0) {
					roots.Add (g);
				} else {
					g.transform.parent = all [w [0].Substring (0, cut)].transform;
				}
				all [w [0]] = g;
				g.transform.localPosition = Read (w, 1);
				if (w.Length > 4) {
					MeshRenderer r = g.AddComponent<MeshRenderer> ();
					r.size = Read (w, 4);
					r.materials = new [] { new Material { shader = Shader.Find (w.Length > 7 ? w [7] : "Diffuse") } };
				}
			}
		}

		static Vector3 Read (string[] w, int i) {
			return new Vector3 (float.Parse (w [i], CultureInfo.InvariantCulture), float.Parse (w [i + 1], CultureInfo.InvariantCulture), float.Parse (w [i + 2], CultureInfo.InvariantCulture));
		}

		/** the root object of that name with its children, null when there is none */
		public Object LoadAsset (string name) {
			return roots.Find (g => g.name == name);
		}

		public T LoadAsset<T> (string name) where T : Object {
			return LoadAsset (name) as T;
		}

		/** lets its file load again; the objects loaded from it stay (the scripts pass false) */
		public void Unload (bool unloadAllLoadedObjects) {
			// The argument is ignored; Unity with true also destroys the objects loaded from the
			// bundle.
			loaded.Remove (path);
		}
	}

	public class Canvas : Component {
	}

	public class Texture2D : Object {
		public int width, height;

		public Texture2D (int width, int height) {
			this.width = width;
			this.height = height;
		}
	}

	public class Sprite : Object {
		public Texture2D texture;
	}

	public class RectTransform {
		public Vector2 sizeDelta;
	}
}

namespace UnityEngine.Rendering {

	public enum ShadowCastingMode {
		Off, On
	}
}
