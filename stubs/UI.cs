/**
 * Stand-in for Unity's UI and event system (UnityEngine.UI, UnityEngine.EventSystems) and for
 * Resources: not Unity, only the members that the viewer's scripts and the example host call.
 * A UI element's screen rectangle is centred on its transform's position, sized by sizeDelta.
 */
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.UI {

	public class Graphic : Component {
		public RectTransform rectTransform = new RectTransform ();
	}

	public class Text : Graphic {
		public string text = "";
	}

	public class Image : Graphic {
		public Sprite sprite;
	}

	public class GraphicRaycaster : Component {
		/** adds a result for each Image or Text under the canvas whose screen rectangle holds data.position */
		public void Raycast (EventSystems.PointerEventData data, List<EventSystems.RaycastResult> results) {
			Hit (transform, data.position, results);
		}

		static void Hit (Transform t, Vector2 p, List<EventSystems.RaycastResult> results) {
			Graphic g = t.GetComponent<Graphic> ();
			if (g) {
				Vector2 s = g.rectTransform.sizeDelta;
				if (new Rect (t.position.x - s.x / 2, t.position.y - s.y / 2, s.x, s.y).Contains (p)) {
					results.Add (new EventSystems.RaycastResult { gameObject = t.gameObject });
				}
			}
			for (int i = 0; i < t.childCount; ++i) {
				Hit (t.GetChild (i), p, results);
			}
		}
	}
}

namespace UnityEngine.EventSystems {

	/** the newest EventSystem is EventSystem.current */
	public class EventSystem : MonoBehaviour {
		public static EventSystem current { get; private set; }

		public EventSystem () {
			current = this;
		}
	}

	public class PointerEventData {
		public Vector2 position, pressPosition;

		public PointerEventData (EventSystem eventSystem) {
		}
	}

	public struct RaycastResult {
		public GameObject gameObject;
	}
}

namespace UnityEngine {

	public static class Resources {
		/** reads Resources/<path>.prefab under the current folder, in the bundle format; its first root object is the asset */
		public static ResourceRequest LoadAsync<T> (string path) where T : Object {
			string file = Path.Combine ("Resources", path + ".prefab");
			return new ResourceRequest { frame = Time.frameCount, loaded = File.Exists (file) ? new AssetBundle (File.ReadAllText (file)).roots [0] as T : null };
		}
	}

	/** done on the frame after the one it was asked in, from that frame's Update on */
	public class ResourceRequest {
		internal int frame;
		internal Object loaded;

		public bool isDone {
			get { return Time.frameCount > frame + 1; }
		}

		public float progress {
			get { return isDone ? 1 : 0; }
		}

		public Object asset {
			get { return isDone ? loaded : null; }
		}
	}
}
