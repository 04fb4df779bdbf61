/**
 * The example host: stands in for the Unity player (makes the scene, runs a frame after each
 * line) and for the phone app (sends the typed messages). One command a line from standard input.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using almevel;

/// <summary>
/// Scene owns the viewer object and its Controller, so Run can read the target model, text and
/// background after each command; Main makes one Scene for standard input, and each test makes its
/// own.
/// </summary>
public class Scene {
	public GameObject Viewer;
	public Controller Controller;

	public Scene () {
		// The Screen, Application and Input values set after Player.Reset are static and shared by
		// every Scene in the process, so each constructor sets them again before building
		// anything.
		Player.Reset ();
		Screen.width = 1080;
		Screen.height = 1920;
		Application.platform = RuntimePlatform.Android;
		Input.touches = new Touch [0];
		Input.mousePosition = Vector3.zero;
		// Putting App under the UnityPlayer class name and "currentActivity" lets a GetStatic with
		// the same names get it back, and AndroidJavaObject.Call then runs WhenClickedModel or
		// WhenClickedBlank on it by reflection.
		new AndroidJavaClass ("com.unity3d.player.UnityPlayer").SetStatic ("currentActivity", new App ());
		Camera camera = new GameObject ("Main Camera").AddComponent<Camera> ();
		camera.transform.position = new Vector3 (0, 0, -10);
		camera.fieldOfView = 60;
		GameObject canvas = new GameObject ("Canvas");
		canvas.AddComponent<Canvas> ();
		canvas.AddComponent<GraphicRaycaster> ();
		// The background gets its own root object, not the canvas, so GraphicRaycaster, which
		// walks only the canvas's transform tree, never reports it; (540, 960) is the centre of
		// the 1080 by 1920 screen.
		Image bg = UI<Image> (new GameObject ("Background Canvas"), "Background", 540, 960);
		bg.sprite = new Sprite { texture = new Texture2D (1000, 500) };
		// Centred at (540, 1820) and sized 1080 by 200, the text covers y 1720 to 1920, the top
		// band of the screen, so a touch at (540, 1800) lands on UI.
		Text text = UI<Text> (canvas, "Text", 540, 1820);
		text.rectTransform.sizeDelta = new Vector2 (1080, 200);
		new GameObject ("EventSystem").AddComponent<EventSystem> ();
		Viewer = new GameObject ("Viewer");
		Controller = Viewer.AddComponent<Controller> ();
		Controller.Text = text;
		Controller.BgImage = bg;
		Viewer.AddComponent<AlmeVel> ().GRUI = canvas.GetComponent<Canvas> ();
		// The empty command does nothing, so this only runs the first frame and prints the
		// starting state line.
		Run ("");
	}

	/// <summary>
	/// The first parameter is only the parent; the background passes its own new object, not a
	/// canvas.
	/// </summary>
	static T UI<T> (GameObject canvas, string name, float x, float y) where T : Component, new () {
		GameObject g = new GameObject (name);
		g.transform.parent = canvas.transform;
		g.transform.position = new Vector3 (x, y, 0);
		return g.AddComponent<T> ();
	}

	/** runs one command, then one frame of 0.1 s, and prints the state line */
	public void Run (string line) {
		// The second argument is everything after the first space, spaces kept:
		// "SetTargetModelName Robot" gives "Robot", and "ShowModel" gives "". Each step runs
		// inside Log, so a failing command still gets its frame and its state line.
		Log (() => Dispatch (line.Split (' '), line.IndexOf (' ') < 0 ? "" : line.Substring (line.IndexOf (' ') + 1)));
		Log (() => Player.Frame (0.1f));
		GameObject m = Controller.TargetObject;
		// Newlines in the text are escaped, so each command prints exactly one state line.
		Console.WriteLine ("text=\"" + Controller.Text.text.Replace ("\n", "\\n") + "\" bg=" + Controller.BgImage.rectTransform.sizeDelta
			+ " model=" + (m ? m.name + " pos=" + m.transform.position + " rot=" + m.transform.rotation + " scale=" + m.transform.localScale : "none")
			+ " onUI=" + AlmeVel.Instance.IsOnUI);
	}

	/** prints an exception as Unity logs it, and goes on */
	static void Log (Action action) {
		try {
			action ();
		} catch (Exception e) {
			Console.WriteLine (e.GetType ().Name + ": " + e.Message);
		}
	}

	void Dispatch (string[] a, string rest) {
		switch (a [0]) {
		case "IsAllowModelResponseGesture":
		case "IsAllowTapModel":
		case "SetTopHeight":
		case "SetBottomHeight":
		case "SetTargetModelName":
		case "SetTargetModelPath":
		case "ShowModel":
			// These commands reach the viewer as SendMessage calls with a string argument, as the
			// phone app sends them.
			Viewer.SendMessage (a [0], rest);
			break;
		case "platform":
			Application.platform = Enum.Parse<RuntimePlatform> (a [1]);
			break;
		case "touch":
			// Words after "touch" are taken as x y pairs, and a trailing odd word is dropped:
			// "touch 540 960 600 900" makes two touches, and "touch" alone makes none.
			Input.touches = new Touch [(a.Length - 1) / 2];
			for (int i = 0; i < Input.touchCount; ++i) {
				Input.touches [i].position = new Vector2 (F (a [2 * i + 1]), F (a [2 * i + 2]));
			}
			break;
		case "mouse":
			Input.mousePosition = new Vector3 (F (a [1]), F (a [2]), 0);
			break;
		case "OnTap":
			// The tap position is the first touch, or the mouse when there are no touches.
			Vector2 p = Input.touchCount > 0 ? Input.touches [0].position : new Vector2 (Input.mousePosition.x, Input.mousePosition.y);
			Viewer.SendMessage (a [0], new TapGesture { Selection = Pick (Controller.TargetObject, p) });
			break;
		case "OnDrag":
			// The words are phase, finger index and an optional x y delta, which is zero when left
			// out.
			Viewer.SendMessage (a [0], new DragGesture { Phase = Phase (a [1]), Fingers = new [] { new Finger { Index = int.Parse (a [2]) } }, DeltaMove = a.Length > 3 ? new Vector2 (F (a [3]), F (a [4])) : Vector2.zero });
			break;
		case "OnTwoFingerDrag":
			Viewer.SendMessage (a [0], new DragGesture { Phase = Phase (a [1]) });
			break;
		case "OnPinch":
			Viewer.SendMessage (a [0], new PinchGesture { Phase = Phase (a [1]), Delta = a.Length > 2 ? F (a [2]) : 0 });
			break;
		case "LoadWWW":
			AlmeVel.LoadWWW (rest, www => Console.WriteLine ("LoadWWW: " + (www.error ?? "ok")));
			break;
		case "LoadAssetBundleAsync":
			AlmeVel.LoadAssetBundleAsync (a [1], a [2], asset => Console.WriteLine ("LoadAssetBundleAsync: " + (asset ? asset.name : "null")));
			break;
		case "LoadResourcesAsync":
			AlmeVel.LoadResourcesAsync<GameObject> (rest, (progress, asset, request) => Console.WriteLine ("LoadResourcesAsync: " + progress + " " + (asset ? asset.name : "null")));
			break;
		case "Each":
			AlmeVel.Each (Controller.TargetObject, a [1] == "1", each => {
				MeshRenderer mr = each.item.GetComponent<MeshRenderer> ();
				Console.WriteLine ("Each: " + each.item.name + (mr ? " " + mr.materials [0].shader.name + " " + mr.shadowCastingMode + " " + (bool) each.item.GetComponent<MeshCollider> () : ""));
			});
			break;
		case "objectToScreenRect":
			Console.WriteLine ("objectToScreenRect: " + AlmeVel.objectToScreenRect (Controller.TargetObject));
			break;
		case "executeCommandWhen":
			// The frame count is read at dispatch, so the callback prints how many frames passed
			// before it ran.
			int frame = Time.frameCount;
			AlmeVel.Instance.executeCommandWhen (F (a [1]), () => Console.WriteLine ("executeCommandWhen: " + (Time.frameCount - frame) + " frames after"));
			break;
		case "screen":
			Screen.width = int.Parse (a [1]);
			Screen.height = int.Parse (a [2]);
			break;
		case "":
			break;
		default:
			Console.WriteLine ("unknown command: " + a [0]);
			break;
		}
	}

	static float F (string s) {
		// With the invariant culture, "0.25" parses the same under any system locale.
		return float.Parse (s, CultureInfo.InvariantCulture);
	}

	static ContinuousGesturePhase Phase (string s) {
		return Enum.Parse<ContinuousGesturePhase> (s);
	}

	/** what FingerGestures selects: the model's object with a MeshCollider whose renderer's screen rectangle holds p */
	static GameObject Pick (GameObject o, Vector2 p) {
		// The search is depth-first, the object before its children, and the first match wins; an
		// object needs a MeshCollider and its renderer's screen rectangle must hold p.
		if (o && o.GetComponent<MeshCollider> () && AlmeVel.boundsToScreenRect (o.GetComponent<MeshRenderer> ().bounds).Contains (p)) {
			return o;
		}
		// With no model, o is null, so the loop does not run and Pick returns null.
		for (int i = 0; o && i < o.transform.childCount; ++i) {
			GameObject hit = Pick (o.transform.GetChild (i).gameObject, p);
			if (hit) {
				return hit;
			}
		}
		return null;
	}

	/** the phone app's activity, called by the viewer's tap reports */
	class App : AndroidJavaObject {
		/// <summary>
		/// These must stay public, with these names, because Call finds them with
		/// GetType().GetMethod.
		/// </summary>
		public void WhenClickedModel () {
			Console.WriteLine ("activity: WhenClickedModel");
		}

		public void WhenClickedBlank () {
			Console.WriteLine ("activity: WhenClickedBlank");
		}
	}

	public static void Main () {
		Scene scene = new Scene ();
		string line;
		// Each line, blank ones too, gets one Run and so one frame, until the input ends.
		while ((line = Console.ReadLine ()) != null) {
			scene.Run (line);
		}
	}
}
