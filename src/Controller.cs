/*
 * Loads one model from an asset bundle, shows it over a background sized to cover the screen, and
 * lets gestures rotate, move, scale and tap it. Outside callers pass string arguments to set the
 * gesture and tap flags, the blocked top and bottom heights, and the model name and path, then
 * call ShowModel. ShowModel starts getModel, which caches the loaded asset by name and hands it to
 * loadModel; loadModel replaces the shown instance and sets its pivot through getRotatePos. The
 * gesture handlers share TargetObject, CurrentRotatePos, startPos and minz/maxz, and ignore input
 * outside the band between the two blocked heights.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using almevel;

public class Controller : MonoBehaviour {

	public Text Text;                       // 提示框
	public Image BgImage;                   // 背景图
	public GameObject TargetObject;         // 本身作为目标物体

	/// <summary>
	/// Cache of loaded prefab assets, not instances. getModel searches it by name first, so asking
	/// again for a name reuses the cached asset and never reads the new path.
	/// </summary>
	private List<GameObject> targetModelList;
	private bool isAllowModelResponseGesture = false;           // 允许模型相应手势（缩放、拖动、旋转）
	private bool isAllowTapModel = false;                       // 允许模型相应点击事件（并回调）

	private string targetModelName = string.Empty;              // 模型名
	private string targetModelPath = string.Empty;              // 模型路径

	/// <summary>
	/// getRotatePos fills these from the transform z of each mesh object, and their midpoint is the
	/// depth used to place CurrentRotatePos.
	/// </summary>
	private float minz = 0f;                // 模型坐标最小的z的值
	private float maxz = 0f;                // 模型坐标最大的z的值


	/// <summary>
	/// Pixel heights of the screen edges where gestures are refused; inModelAera measures the top
	/// one down from Screen.height.
	/// </summary>
	private int TopGuiHeight = 0;           // 上方ui遮挡不能点击的高度
	private int BottomGuiHeight = 0;        // 下方ui遮挡不能点击的高度

	/// <summary>
	/// Screen size when layout last ran; Update compares the live size against these.
	/// </summary>
	private float sw = 0;					// 游戏屏幕宽
	private float sh = 0;					// 游戏屏幕高

	/// <summary>
	/// World-space pivot for drag rotation; the pan code moves it by the same offset as the model
	/// so rotation stays centred.
	/// </summary>
	private Vector3 CurrentRotatePos = Vector3.zero;			// 相机坐标系内模型中心点
	/// <summary>
	/// Vector2.zero means no pan is under way; the pan code only moves the model when this is
	/// non-zero.
	/// </summary>
	private Vector2 startPos = Vector2.zero;			// 拖动的起始点

	public GameObject pinchObject;						// 空物体，用于双击缩放开始前的参照
	private Vector3 screenPinchCenterPos ;				// 双指屏幕中间点
	private Vector3 preScreenPinchObjectPos;			// 双指屏幕中间点对应的前一个屏幕模型位置


	/// <summary>
	/// layout also creates targetModelList, which getModel needs before it can look anything up.
	/// </summary>
	private void Start () {

		// 布局
		layout();
	}


	/**
	 * 模型是否允许相应相关手势
	 */
	public void IsAllowModelResponseGesture (string allow) {

		// Only the exact strings "1" and "0" change the flag; any other value leaves it as it was.
		if (allow == "1") {
			isAllowModelResponseGesture = true;
		} else if (allow == "0") {
			isAllowModelResponseGesture = false;
		}
	}


	/**
	 * 模型是否允许相应点击相关手势，并反馈给接口
	 */
	public void IsAllowTapModel (string allow) {

		if (allow == "1") {
			isAllowTapModel = true;
		} else if (allow == "0") {
			isAllowTapModel = false;
		}
	}


	/**
	 * 设置上安全距离
	 */
	public void SetTopHeight(string topGuiHeight) {

		// int.Parse throws on text that is not an integer, which leaves the height unchanged; a
		// negative value such as "-20" becomes 0.
		int height = int.Parse (topGuiHeight);

		if (height >= 0) {
			TopGuiHeight = height;
		} else {
			TopGuiHeight = 0;
		}
		
	}


	/**
	 * 设置下安全距离
	 */
	public void SetBottomHeight(string bottomGuiHeight) {

		// Same rules as SetTopHeight: non-numeric text throws and negatives become 0.
		int height = int.Parse (bottomGuiHeight);

		if (height >= 0) {
			BottomGuiHeight = height;
		} else {
			BottomGuiHeight = 0;
		}
	}


	/**
	 * 设置模型名称
	 */
	public void SetTargetModelName(string name) {

		targetModelName = name;
	}


	/**
	 * 设置模型路径
	 */
	public void SetTargetModelPath(string path) {

		targetModelPath = path;
	}


	/**
	 * 显示模型
	 */
	public void ShowModel () {

		// Both the name and the path must have been set first, or nothing happens.
		if (targetModelName == string.Empty || targetModelPath == string.Empty) {
			return;
		}

		// Loading runs as a coroutine, so the model appears on a later frame.
		StartCoroutine (getModel (targetModelName, targetModelPath));
	}


	/**
	 * 布局大小
	 */
	private void layout () {

		if (targetModelList == null) {
			targetModelList = new List<GameObject> ();
		}


		// 主界面大小设置
		sw = Screen.width;
		sh = Screen.height;
		float bgW = Screen.width;
		// Cover scaling: first fit the width, then fit the height if the image falls short. A
		// 1000x2000 texture on a 1080x2400 screen gives a height of 2160, which is under 2400, so
		// it becomes 1200x2400.
		float bgH = (float) BgImage.sprite.texture.height / BgImage.sprite.texture.width * bgW;
		if (bgH < Screen.height) {
			bgH = Screen.height;
			bgW = (float) BgImage.sprite.texture.width / BgImage.sprite.texture.height * bgH;
		}

		BgImage.rectTransform.sizeDelta = new Vector2 (bgW, bgH);
	}


	/**
	 * 是否点击在模型区域内
	 */
	private bool isInModelAera () {

		// With touches, every touch must lie inside the band, so one touch on a blocked edge
		// rejects the whole gesture; with no touches, the mouse position is checked.
		if (Input.touchCount > 0) {

			foreach (Touch touch in Input.touches) {

				if (!inModelAera(touch.position)) {
					return false;
				}
			}

			return true;
		}

		return inModelAera(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
	}


	/**
	 * 点击是否在模型区域内
	 */
	private bool inModelAera(Vector2 vector2) {

		// Screen y grows upward. With height 1920, top 200 and bottom 100, y from 100 to 1720 is
		// accepted.
		if (vector2.y > Screen.height - TopGuiHeight || vector2.y < BottomGuiHeight) {
			return false;
		}

		return true;
	}



	/**
	 * 获得模型
	 */
	private System.Collections.IEnumerator getModel ( string name, string path) {

		GameObject find = targetModelList.Find (g => g.name == name);

		// Unity's bool conversion makes this true when nothing was found.
		if (find == false) {

			WWW www = new WWW (path);
			yield return www;

			if (www.error == null) {

				find = www.assetBundle.LoadAsset<GameObject> (name);
				// Unload(false) frees the bundle but keeps the asset it loaded, so the cached
				// prefab stays usable.
				www.assetBundle.Unload (false);
				www.Dispose ();

				if (find == null) {
					Text.text = "SetTargetModel -> 获取模型失败：" + name;
					yield break;
				}

				// Setting the name to the requested key lets the next Find in getModel match it.
				find.name = name;

				targetModelList.Add (find);

				loadModel (find);

			} else {

				// The message adds persistentDataPath, and the next line adds whether path exists
				// as a local file.
				Text.text = "SetTargetModel -> 获取模型失败：" + www.error + "\n" + Application.persistentDataPath;
				Text.text = Text.text + "\n" + System.IO.File.Exists (path);
				Debug.Log ("SetTargetModel -> 获取模型失败：" + www.error  +  "\n "  +  path);
				www.Dispose ();
			}

		} else {

			loadModel (find);
		}
	}



	/**
	 * 加载模型并添加特性
	 */
	private void loadModel(GameObject find) {

		// Only one model is shown at a time; the old instance is destroyed before the new one is
		// created.
		if (TargetObject) {
			Destroy (TargetObject);
			TargetObject = null;

		}

		TargetObject = Instantiate (find);

		// 重心在屏幕的位置
		Vector2 rp = getRotatePos ();
		// The depth is the middle of the z range, e.g. minz 2 and maxz 6 give 4. getRotatePos must
		// run first because it sets minz and maxz.
		CurrentRotatePos = Camera.main.ScreenToWorldPoint (new Vector3 (rp.x, rp.y, almevel.AlmeVel.Instance.ScreenzToWorldz(Camera.main, (maxz - minz) / 2 + minz)));

		// 添加查看器的组件
		MeshRenderer mr = TargetObject.GetComponent<MeshRenderer> ();

		// The root and, below, every descendant with a MeshRenderer get the Standard shader, no
		// shadows and a MeshCollider.
		if (mr) {

			// 把着色器替换为 Standard
			Shader shader = Shader.Find ("Standard");

			foreach (var m in mr.materials) {
				m.shader = shader;
			}

			mr.receiveShadows = false;
			mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

			TargetObject.AddComponent<MeshCollider> ();
		}

		// 遍历所有子物体更新大小
		if (TargetObject.transform.childCount != 0) {

			// Each with isAll true walks every descendant depth-first, inactive ones too.
			almevel.AlmeVel.Each (TargetObject, true, er => {

				mr = er.item.GetComponent<MeshRenderer> ();

				if (mr) {


					// 把着色器替换为 Standard
					Shader shader = Shader.Find ("Standard");

					foreach (var m in mr.materials) {
						m.shader = shader;
					}

					mr.receiveShadows = false;
					mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					er.item.AddComponent<MeshCollider> ();

				}
			});

		}
	}


	/**
	 * 模型旋转中心点
	 */
	private Vector2 getRotatePos () {

		// Joins the screen rects of all mesh objects into one box and returns its centre, using
		// Rect.zero as the empty marker. If no object has a mesh, the centre is (0,0).
		GameObject obj = TargetObject;
		Rect rect = new Rect ();
		MeshRenderer mr = obj.GetComponent<MeshRenderer> ();

		if (mr) {
			Rect rectTemp = almevel.AlmeVel.boundsToScreenRect (obj.GetComponent<MeshRenderer> ().bounds);

			if (rect == Rect.zero) {
				minz = obj.transform.position.z;
				maxz = obj.transform.position.z;
				rect = rectTemp;
			}
		}


		// 子物体
		if (obj.transform.childCount != 0) {


			almevel.AlmeVel.Each (obj, true, er => {

				mr = er.item.GetComponent<MeshRenderer> ();

				if (mr) {

					Rect rectTemp = almevel.AlmeVel.boundsToScreenRect (er.item.GetComponent<MeshRenderer> ().bounds);

					if (rect == Rect.zero) {
						minz = er.item.transform.position.z;
						maxz = er.item.transform.position.z;

						rect = rectTemp;
					} else {

						// Each edge only grows. Rect (100,100,200,200) joined with one spanning x
						// 50..350 and y 150..250 becomes (50,100,300,200), centre (200,200).
						if (rect.min.x > rectTemp.min.x) {

							rect = new Rect (rectTemp.min.x, rect.min.y, rect.max.x - rectTemp.min.x, rect.height);
						}

						if (rect.min.y > rectTemp.min.y) {
							rect = new Rect (rect.min.x, rectTemp.min.y, rect.width, rect.max.y - rectTemp.min.y);
						}


						if (rect.max.x < rectTemp.max.x) {
							rect = new Rect (rect.position, new Vector2 (rectTemp.max.x - rect.min.x, rect.height));
						}

						if (rect.max.y < rectTemp.max.y) {
							rect = new Rect (rect.position, new Vector2 (rect.width, rectTemp.max.y - rect.min.y));
						}

						// The z range comes from transform positions, not from the renderer
						// bounds.
						if (minz > er.item.transform.position.z) {
							minz = er.item.transform.position.z;
						}

						if (maxz < er.item.transform.position.z) {
							maxz = er.item.transform.position.z;
						}
					}
				}
			});
		}

		return rect.center;
	}


	/**
	 * 更新布局
	 */
	void Update () {
		
		// 判断宽高变化, 如果变化重新布局
		if (Screen.width != sw || Screen.height != sh) {
			
			// Only the background is resized; the model and its pivot are not changed.
			layout ();
		}
	}



	/*
		 * =========================== 以下为手势触发事件 ===========================
		 */

	/**
	 * 点击事件
	 * */
	void OnTap (TapGesture gesture) {

		if (!TargetObject || !isInModelAera() || !isAllowModelResponseGesture) {
			return;
		}

		// Any selected object counts as the model, because Selection is not compared with
		// TargetObject.
		if (gesture.Selection) {
			Debug.Log ("===> 点击到模型 " + TargetObject.name);
			if (isAllowTapModel && Text) {
				Text.text = "===> 点击到模型 " + TargetObject.name;
			}


			// Calls WhenClickedModel on the current Android activity through JNI, then disposes
			// both Java references. The on-screen text and this call both need isAllowTapModel.
			if (isAllowTapModel && Application.platform == RuntimePlatform.Android) {

				// 反馈给接口（让外界可以绑定受击到模型事件）
				AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
				AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
				jo.Call ("WhenClickedModel");
				jo.Dispose ();
				jc.Dispose ();
			}

		} else {
			Debug.Log ("===> 点击到空白 ");

			if (isAllowTapModel && Text) {
				Text.text = "===> 点击到空白 ";
			}

			if (isAllowTapModel && Application.platform == RuntimePlatform.Android) {

				// 反馈给接口（让外界可以绑定受击到模型事件）
				AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
				AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
				jo.Call ("WhenClickedBlank");
				jo.Dispose ();
				jc.Dispose ();
			}
		}
	}


	/**
	 * 长按拖拽事件
	 */
	void OnDrag (DragGesture gesture) {

		// Clearing startPos here cancels a pan, so it cannot resume from an old point once input
		// comes back.
		if (!TargetObject || !isInModelAera() || !isAllowModelResponseGesture) {
			startPos = Vector2.zero;
			return;
		}

		if (gesture.Phase == ContinuousGesturePhase.Started) {

			startPos = new Vector2 (Input.mousePosition.x, Input.mousePosition.y);

		} else if (gesture.Phase == ContinuousGesturePhase.Updated) {

			float speed = 10;

			// 单指
			if (gesture.Fingers [0].Index == 0) {

				TargetObject.transform.RotateAround (CurrentRotatePos, Vector3.up, -gesture.DeltaMove.x * Time.deltaTime * speed);
				TargetObject.transform.RotateAround (CurrentRotatePos, Vector3.right, gesture.DeltaMove.y * Time.deltaTime * speed);

			} else if (Application.platform == RuntimePlatform.WindowsPlayer) {	// ipad 是多指（windows不会自动识别为拖动了）

				// 双指（windows 平台上双指实现拖动手势）
				if (gesture.Fingers [0].Index == 1 && startPos != Vector2.zero) {

					// Both points are projected at the pivot's depth, and their world difference
					// moves the model and the pivot. startPos is then reset so each update adds
					// only the new movement.
					Vector3 endPos = Camera.main.ScreenToWorldPoint (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, almevel.AlmeVel.Instance.ScreenzToWorldz(Camera.main, CurrentRotatePos.z)));
					Vector3 startPos_3D = Camera.main.ScreenToWorldPoint (new Vector3 (startPos.x, startPos.y, almevel.AlmeVel.Instance.ScreenzToWorldz(Camera.main, CurrentRotatePos.z)));
					TargetObject.transform.position += endPos - startPos_3D;

					CurrentRotatePos += endPos - startPos_3D;
					startPos = new Vector2 (Input.mousePosition.x, Input.mousePosition.y);
				}
			}

		} else if (Application.platform == RuntimePlatform.WindowsPlayer && gesture.Fingers [0].Index == 1) {
			startPos = Vector2.zero;
		}
	}


	/**
	 * 双指滑动拖拽事件
	 */
	void OnTwoFingerDrag (DragGesture gesture) {

		if (!TargetObject || !isInModelAera() || !isAllowModelResponseGesture) {
			startPos = Vector2.zero;
			return;
		}

		if (gesture.Phase == ContinuousGesturePhase.Started) {

			Debug.Log ( " ===> unity: 双指拖动！");
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {

				// Mobile pans follow the first touch only.
				startPos = Input.touches [0].position;
			}

		} else if (gesture.Phase == ContinuousGesturePhase.Updated) {

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {

				// 双指（Android iPhone 平台上双指实现拖动手势）
				if (startPos != Vector2.zero) {

					Vector2 endPos = Input.touches [0].position;

					Vector3 endPos_3D = Camera.main.ScreenToWorldPoint (new Vector3 (endPos.x, endPos.y, almevel.AlmeVel.Instance.ScreenzToWorldz(Camera.main, CurrentRotatePos.z)));
					Vector3 startPos_3D = Camera.main.ScreenToWorldPoint (new Vector3 (startPos.x, startPos.y, almevel.AlmeVel.Instance.ScreenzToWorldz(Camera.main, CurrentRotatePos.z)));

					TargetObject.transform.position += endPos_3D - startPos_3D;

					CurrentRotatePos += endPos_3D - startPos_3D;
					startPos = endPos;
				}
			}

		} else {

			// Any phase after Started and Updated ends the pan. The pivot is then rebuilt from the
			// model's new screen bounds, because the pan moved it.
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {

				// 释放
				startPos = Vector2.zero;

				// 重心在屏幕的位置
				Vector2 rp = getRotatePos ();
				CurrentRotatePos = Camera.main.ScreenToWorldPoint (new Vector3 (rp.x, rp.y, almevel.AlmeVel.Instance.ScreenzToWorldz(Camera.main, (maxz - minz) / 2 + minz)));
			}
		}
	}


	/**
	 * 双指捏合拖拽事件
	 */
	void OnPinch (PinchGesture gesture) {

		if (!TargetObject || !isInModelAera() || !isAllowModelResponseGesture) {
			return;
		}

		if (gesture.Phase == ContinuousGesturePhase.Started) {

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {

				startPos = Input.touches [0].position;
			}

		} else if (gesture.Phase == ContinuousGesturePhase.Updated) {

			// 缩放
			float scale = TargetObject.transform.localScale.x;
			// Uniform scale based on the x component, with a 0.3 floor and no cap. Scale 1 with
			// Delta -50 at deltaTime 0.02 gives 0, which is clamped to 0.3.
			scale += gesture.Delta * Time.deltaTime;

			if (scale < .3f) {		// 设置最小模型大小
				scale = .3f;
			}

			TargetObject.transform.localScale = new Vector3(scale, scale, scale);

		} else {

			// Scaling changes the screen bounds, so the pivot is rebuilt once the pinch ends.
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {

				// 释放
				startPos = Vector2.zero;

				// 重心在屏幕的位置
				Vector2 rp = getRotatePos ();
				CurrentRotatePos = Camera.main.ScreenToWorldPoint (new Vector3 (rp.x, rp.y, almevel.AlmeVel.Instance.ScreenzToWorldz(Camera.main, (maxz - minz) / 2 + minz)));
			}



		}
	}

}
