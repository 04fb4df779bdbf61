/*
 * Helper component that keeps its latest instance as Instance and offers static and instance
 * utilities. Resources loads wait in a static list that Update polls and reports through
 * callbacks, while asset-bundle and WWW loads run as coroutines on Instance. Update also checks
 * each frame whether a touch hits the UI of GRUI. Further helpers walk children, project bounds to
 * screen rects and delay actions; the helpers that use Instance need an AlmeVel that has already
 * run Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace almevel {

	public delegate void Action_1<T>(T obj);
	public delegate void Action_2<T1,T2>(T1 obj1, T2 obj2);
	public delegate void Action_3<T1,T2,T3>(T1 obj1, T2 obj2, T3 obj3);

	/**
	 * 工具类
	 */
	public class AlmeVel : MonoBehaviour {

		private static AlmeVel instance;

		/// <summary>
		/// Null until an AlmeVel runs Awake; if there are several, the last one to wake wins.
		/// </summary>
		public static AlmeVel Instance {
			get {


				return instance;
			}
		}
		public Canvas GRUI;
		public bool EnableFingerGestures = true;
		private bool isOnUI = false;			// 点击是否在UI上
		private List<RaycastResult> hitUIResultList = null;		// 如果 GetComponent<GraphicRaycaster> 多个的话会出现多结果

		void Awake() {
			instance = this;
		}

		// 是否在UI上
		public bool IsOnUI {
			get {
				return isOnUI;
			}
		}


		// 当前点击在UI上的结果集（如果 GetComponent<GraphicRaycaster> 多个的话会出现多结果）
		public List<RaycastResult> HitUIResultList {
			get {
				return hitUIResultList;
			}
		}

		/**
		 * 检测点击触碰点击到几个GameObject
		 *  
		 * 	返回 bool：
		 * 		true 	点击了
		 * 		false 	未点击
		 */
		private bool CheckGUIRaycastObjects() {

			bool result = false;

			// Only Input.touches are checked, so mouse clicks never count as UI hits. With no
			// touches the result is false and hitUIResultList keeps its old value.
			Touch[] touches = Input.touches;

			foreach (Touch touch in touches) {

				PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
				eventDataCurrentPosition.pressPosition = touch.position;
				eventDataCurrentPosition.position = touch.position;

				List<RaycastResult> results = new List<RaycastResult>();
				// GRUI must carry a GraphicRaycaster, or GetComponent returns null here.
				GRUI.GetComponent<GraphicRaycaster>().Raycast(eventDataCurrentPosition, results);

				hitUIResultList = results;

				// Any hit counts as on UI; hitUIResultList keeps the results of the last touch
				// checked.
				if (results.Count > 0) {
					result = true;
					break;
				}
			}

			return result;
		}


		/**
		 * 非阻塞模式（异步）加载资源
		 * T：		GameObject 或 AudioClip 类型
		 */
		public static void LoadResourcesAsync<T> (string path, Action_3<float, Object, ResourceRequest> callback) where T:Object {

			if (rrcbList == null) {
				rrcbList = new List<rrcb> ();
			}

			// The load starts now and Update polls it. The callback gets (progress, null, request)
			// each frame while loading, then (1, asset, null) once when done.
			rrcbList.Add (new rrcb () { name = path, rr = Resources.LoadAsync<T> (path), cb = callback });
		}


		/**
		 * 从assetbundle加载资源
		 */
		public static void LoadAssetBundleAsync (string path, string who, Action_1<Object> callback) {
		
			// Needs a AlmeVel in the scene; the callback gets null when the download fails.
			Instance.StartCoroutine (instance._loadAssetBundle (path, who, callback));
		}


		/**
		 * WWW加载
		 */
		public static void LoadWWW (string path, Action_1<WWW> callback) {

			// The callback gets the WWW even when it failed, and this code never disposes it.
			Instance.StartCoroutine (instance._loadWWW (path, callback));
		}


		/// <summary>
		/// One pending Resources load: its path for logging, its request and its callback.
		/// </summary>
		private class rrcb {
			public string name;
			public ResourceRequest rr;
			public Action_3<float, Object, ResourceRequest> cb;
		}
		private static List<rrcb> rrcbList = new List<rrcb> ();


		/**
		 * 非阻塞模式（异步）加载资源
		 */
		private System.Collections.IEnumerator _loadAssetBundle (string path, string who, Action_1<Object> callback) {

			WWW www = new WWW (path);
			yield return www;

			if (www.error == null) {

				// LoadAsset returns null when the bundle has no asset named who, and the callback
				// receives that null.
				Object resource = www.assetBundle.LoadAsset (who);
				www.assetBundle.Unload (false);

				if (callback != null) {
					callback (resource);
				}


			} else {

				if (callback != null) {
					callback (null);
				}
			}

			www.Dispose ();
		}



		/**
		 * WWW加载
		 */
		private System.Collections.IEnumerator _loadWWW (string path, Action_1<WWW> callback) {

			WWW www = new WWW (path);
			yield return www;

			if (callback != null) {
				callback (www);
			}
		}


		void Start() {

			if (rrcbList == null) {
				rrcbList = new List<rrcb> ();
			}
		}



		void Update () {

			if (rrcbList.Count != 0) {

				foreach (rrcb rrcb in rrcbList.ToArray ()) {

					// An entry with a request still loading reports progress. A finished one
					// reports its asset once, and then rr is cleared.
					if (rrcb.rr != null && ! rrcb.rr.isDone) {

						Debug.Log ("===> 异步加载资源 " + rrcb.name + " 中..." + rrcb.rr.progress);

						if (rrcb.cb != null) {
							rrcb.cb (rrcb.rr.progress, null, rrcb.rr);
						}

					} else if (rrcb.rr != null) {

						if (rrcb.cb != null) {
							rrcb.cb (1, rrcb.rr.asset, null);
						}
						// Clearing rr marks the entry for removal after the loop; the loop runs
						// over a copy, so a callback may start another load.
						rrcb.rr = null;
						Debug.Log ("===> 异步加载资源 " + rrcb.name + " 完成！");
					}
				}

				rrcbList.RemoveAll (rrcb => rrcb.rr == null);
			}






			// 每帧检测点击是否在UI上
			if (GRUI != null) {
				// isOnUI is only refreshed when GRUI is set; otherwise it keeps its last value.
				isOnUI = CheckGUIRaycastObjects ();
			}
		}






		/**
		 * 屏幕中心z 与 自定义z 距离
		 */
		public float ScreenzToWorldz(Camera camera, float worldz = 0) {

			// Only the z distance is used. With the camera at z -10 and worldz 4 this gives 14,
			// which matches ScreenToWorldPoint depth only for a camera looking along z.
			return Mathf.Abs(camera.transform.position.z - worldz);
		}



		/// <summary>
		/// State shared through one walk: the current object, a stop flag the callback may set, and
		/// the count of objects visited.
		/// </summary>
		public class EachResult {
			public GameObject item = null;
			public bool isStop = false;
			public int findedCount = 0;
		}

		/**
		 * 遍历子物体	isAll 	是否递归遍历所有子物体
		 * eachResult: left out by callers; each call makes its own, which the recursion hands on, so
		 * isStop ends that walk only and findedCount counts that call's items.
		 */
		public static void Each (GameObject target, bool isAll, Action_1<EachResult> action, EachResult eachResult = null) {

			if (action == null || target == null) {
				return;
			}

			if (target.transform.childCount == 0) {
				return;
			}

			for (int i = 0; i < target.transform.childCount; ++i) {

				Transform child = target.transform.GetChild (i);

				// 赋值 或 创建
				if (eachResult == null) {
					eachResult = new EachResult ();
				}

				// Setting isStop in the callback stops the walk before the next object, both
				// deeper and among siblings, since the recursion shares this instance.
				if (eachResult.isStop) {
					return;
				}

				eachResult.item = child.gameObject;
				eachResult.isStop = false;
				eachResult.findedCount++;

				action (eachResult);


				// 遍历所有子物体
				if (isAll) {

					// Pre-order: a child's callback runs before those of its descendants.
					Each (child.gameObject, isAll, action, eachResult);
				}
			}
		}


		/**
		 * Bounds 转屏幕矩形
		 */
		public static Rect boundsToScreenRect (Bounds bounds) {

			// 包围盒在屏幕坐标系角大小
			Vector3 minp = Camera.main.WorldToScreenPoint (new Vector3 (bounds.min.x, bounds.min.y, bounds.center.z));
			// Only the min and max corners are projected, both at the bounds' centre z, using
			// Camera.main.
			Vector3 maxp = Camera.main.WorldToScreenPoint (new Vector3 (bounds.max.x, bounds.max.y, bounds.center.z));
			return new Rect (minp.x, minp.y, maxp.x - minp.x, maxp.y - minp.y);
		}


		/**
		 * object 转屏幕矩形
		 */
		public static Rect objectToScreenRect (GameObject obj) {

			// 收集所有含有MeshRenderer的物体（包含子物体: 且子物体激活）
			List<GameObject> findTemp = new List<GameObject> (); 

			findAllMeshRendererObjects (findTemp, obj);

			Rect result = Rect.zero;

			// 合并所有物体的屏幕矩形
			foreach (GameObject item in findTemp) {
				Rect rect = boundsToScreenRect (item.GetComponent<MeshRenderer> ().bounds);
				// Rect.zero marks empty; every other rect grows the union through MinMaxRect.
				result = result == Rect.zero ? rect : Rect.MinMaxRect (Mathf.Min (result.min.x, rect.min.x), Mathf.Min (result.min.y, rect.min.y), Mathf.Max (result.max.x, rect.max.x), Mathf.Max (result.max.y, rect.max.y));
			}

			return result;
		}


		/**
		 * 收集所有含有MeshRenderer的物体（包含子物体: 且子物体激活）
		 */
		static private void findAllMeshRendererObjects(List<GameObject> list, GameObject target) {

			// The root is included whatever its active state, but a child and its subtree only
			// when the child's activeSelf is true.
			if (target == null) {
				return;
			}

			MeshRenderer mr = target.GetComponent<MeshRenderer> ();

			if (mr) {
				list.Add (target);
			}

			for (int i = 0; i < target.transform.childCount; ++i) {

				Transform child = target.transform.GetChild (i);

				if (child.gameObject.activeSelf) {

					findAllMeshRendererObjects (list, child.gameObject);
				}
			}
		}


		/**
		 * 延时指令 time: 小于0时, 延时到帧末尾, 否则延时 time 秒
		 */
		public void executeCommandWhen (float time = -1, System.Action action = null) {
			// A negative time waits for the end of the current frame; otherwise it waits that many
			// seconds of real time, unaffected by timeScale.
			StartCoroutine (this.exeWhen (time, action));
		}


		/**
		 * 延时执行一个指令
		 */
		private System.Collections.IEnumerator exeWhen (float time, System.Action action = null) {

			if (time < 0) {
				yield return new WaitForEndOfFrame ();
			} else {
				yield return new WaitForSecondsRealtime (time);
			}

			if (action != null) {
				action ();
			}
		}
	}
}
