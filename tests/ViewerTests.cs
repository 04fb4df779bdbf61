/*
 * Runs the example's Scene under xUnit: the constructor makes a fresh Scene for each test, the
 * test sends command lines through Scene.Run, and then reads either the captured console output or
 * the scene's objects. Console output goes into a StringWriter, and Run clears it first, so each
 * call returns only what its own lines printed. Console, Screen, Input and the stubs' statics are
 * shared by the whole process, so the assembly attribute turns off parallel test runs. Models come
 * from sample.bundle beside the test binary.
 */
using System;
using System.IO;
using System.Linq;
using almevel;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/** each test drives the example's scene and dispatch, as the program joins them */
public class ViewerTests {
	static readonly string Bundle = Path.Combine (AppContext.BaseDirectory, "sample.bundle");
	StringWriter output = new StringWriter ();
	Scene scene;

	public ViewerTests () {
		// The console is redirected before the Scene is built, so the Scene's first state line
		// goes to the writer and not to the real console.
		Console.SetOut (output);
		scene = new Scene ();
	}

	/** what the lines print */
	string Run (params string[] lines) {
		output.GetStringBuilder ().Clear ();
		foreach (string line in lines) {
			scene.Run (line);
		}
		return output.ToString ();
	}

	void Show (string name, string path = null) {
		// The name and the path are sent before ShowModel; the path defaults to the sample bundle.
		Run ("SetTargetModelName " + name, "SetTargetModelPath " + (path ?? Bundle), "ShowModel");
	}

	/** the lines that the call's command prints */
	string[] Said (string command, params string[] lines) {
		// Keeps the lines that begin with the command's prefix and strips it: "LoadWWW: ok"
		// becomes "ok".
		return Run (lines).Split ('\n').Where (l => l.StartsWith (command + ": ")).Select (l => l.Substring (command.Length + 2)).ToArray ();
	}

	GameObject Model {
		get { return scene.Controller.TargetObject; }
	}

	string Position {
		get { return Model.transform.position.ToString (); }
	}

	[Fact]
	public void BackgroundCoversTheScreenAndFollowsItsSize () {
		// The sprite is 1000 by 500, or 2:1. On a 1080 by 1920 screen the height sets the size,
		// 1920 high and 3840 wide; on 2000 by 500 the width does, 2000 wide and 1000 high, so each
		// side at least covers the screen.
		Assert.Equal (new Vector2 (3840, 1920), scene.Controller.BgImage.rectTransform.sizeDelta);
		Run ("screen 2000 500");
		Assert.Equal (new Vector2 (2000, 1000), scene.Controller.BgImage.rectTransform.sizeDelta);
	}

	[Fact]
	public void ShowModelLoadsACopyWithStandardShadersAndColliders () {
		Show ("Robot");
		Assert.Equal ("Robot(Clone)", Model.name);
		Assert.Equal (3, Model.transform.childCount);
		for (int i = 0; i < 3; ++i) {
			GameObject part = Model.transform.GetChild (i).gameObject;
			MeshRenderer mr = part.GetComponent<MeshRenderer> ();
			Assert.Equal ("Standard", Assert.Single (mr.materials).shader.name);
			Assert.False (mr.receiveShadows);
			Assert.Equal (UnityEngine.Rendering.ShadowCastingMode.Off, mr.shadowCastingMode);
			Assert.True (part.GetComponent<MeshCollider> ());
		}
	}

	[Fact]
	public void AnotherNameReplacesTheModelAndALoadedOneComesFromTheCache () {
		string copy = Path.GetTempFileName ();
		// The copy is deleted before the last ShowModel, so the Robot shown there cannot have been
		// read from that file.
		File.Copy (Bundle, copy, true);
		Show ("Robot", copy);
		GameObject robot = Model;
		Show ("Cube", copy);
		Assert.False (robot);
		Assert.Equal ("Cube(Clone)", Model.name);
		Assert.True (Model.GetComponent<MeshCollider> ());
		File.Delete (copy);
		Run ("screen 1080 1900", "SetTargetModelName Robot", "ShowModel");
		Assert.Equal ("Robot(Clone)", Model.name);
	}

	[Fact]
	public void NoFileOrNoNameOrPathShowsNoModel () {
		Run ("ShowModel", "SetTargetModelName Robot", "ShowModel");
		Assert.False (Model);
		Show ("Robot", "missing.bundle");
		Assert.False (Model);
		Assert.StartsWith ("SetTargetModel -> 获取模型失败：", scene.Controller.Text.text);
		Assert.EndsWith ("\n" + Application.persistentDataPath + "\nFalse", scene.Controller.Text.text);
	}

	[Fact]
	public void GestureSwitchLetsGesturesActOnTheModel () {
		Show ("Robot");
		Run ("OnPinch Updated 5");
		Assert.Equal (1, Model.transform.localScale.x);
		// After both lines the switch is on, and one pinch of 5 takes the scale from 1 to 1.5.
		Run ("IsAllowModelResponseGesture 1", "IsAllowModelResponseGesture yes", "OnPinch Updated 5");
		Assert.Equal (1.5f, Model.transform.localScale.x, 4);
		Run ("IsAllowModelResponseGesture 0", "OnPinch Updated 5");
		Assert.Equal (1.5f, Model.transform.localScale.x, 4);
	}

	[Fact]
	public void TapsAreReportedToTheAppOnAndroidOnly () {
		Assert.DoesNotContain ("activity", Run ("IsAllowModelResponseGesture 1", "IsAllowTapModel 1", "OnTap"));
		Show ("Robot");
		Assert.Contains ("activity: WhenClickedModel", Run ("mouse 540 960", "OnTap"));
		Assert.Equal ("===> 点击到模型 Robot(Clone)", scene.Controller.Text.text);
		Assert.Contains ("activity: WhenClickedBlank", Run ("mouse 100 100", "OnTap"));
		Assert.Equal ("===> 点击到空白 ", scene.Controller.Text.text);
		Assert.DoesNotContain ("activity", Run ("IsAllowTapModel 0", "mouse 540 960", "OnTap"));
		Assert.Equal ("===> 点击到空白 ", scene.Controller.Text.text);
		// On iPhone the text still reports the model tap, but the activity is not called.
		Assert.DoesNotContain ("activity", Run ("IsAllowTapModel 1", "platform IPhonePlayer", "OnTap"));
		Assert.Equal ("===> 点击到模型 Robot(Clone)", scene.Controller.Text.text);
	}

	[Fact]
	public void GesturesInAReservedBandDoNothing () {
		Show ("Robot");
		// Top band 200 and bottom band 100: the first pinch has one touch at y 1800, inside the
		// top band, and the second touch at y 50 is inside the bottom band.
		Run ("IsAllowModelResponseGesture 1", "SetTopHeight 200", "SetBottomHeight 100", "touch 540 960 540 1800", "OnPinch Updated 5", "touch 540 50", "OnPinch Updated 5");
		Assert.Equal (1, Model.transform.localScale.x);
		Run ("touch", "mouse 540 1800", "OnPinch Updated 5");
		Assert.Equal (1, Model.transform.localScale.x);
		// "high" throws a FormatException, but the top height of -5 takes effect: the mouse at y
		// 1800, still over the text, now lets the pinch through, so the band and not the UI check
		// blocked it before.
		Assert.Contains ("FormatException", Run ("SetTopHeight -5", "SetBottomHeight high", "OnPinch Updated 5"));
		Assert.Equal (1.5f, Model.transform.localScale.x, 4);
	}

	[Fact]
	public void OneFingerDragTurnsTheModelAroundItsPivot () {
		Show ("Robot");
		Run ("IsAllowModelResponseGesture 1", "OnDrag Updated 0 -90 0");
		// A drag of -90 turns the model 90° about y, the quaternion (0, 0.71, 0, 0.71), and its
		// position moves because the turn is about a pivot that is not at its origin.
		Assert.Equal ("(-0.07, 0.00, 0.93)", Position);
		Assert.Equal ("(0.00, 0.71, 0.00, 0.71)", Model.transform.rotation.ToString ());
		Run ("OnDrag Updated 0 90 90");
		Assert.Equal ("(0.71, 0.00, 0.00, 0.71)", Model.transform.rotation.ToString ());
	}

	[Fact]
	public void MouseDragMovesTheModelOnWindows () {
		Show ("Robot");
		Run ("IsAllowModelResponseGesture 1", "platform WindowsPlayer", "mouse 540 960", "OnDrag Started 1", "mouse 640 960", "OnDrag Updated 1");
		// A 100 pixel mouse move gives 0.63 units along x; after Ended, further moves change
		// nothing.
		Assert.Equal ("(0.63, 0.00, 0.00)", Position);
		Run ("OnDrag Ended 1", "mouse 740 960", "OnDrag Updated 1");
		Assert.Equal ("(0.63, 0.00, 0.00)", Position);
	}

	[Fact]
	public void TwoFingerDragMovesTheModelOnPhones () {
		Show ("Robot");
		Run ("IsAllowModelResponseGesture 1", "touch 540 960 600 900", "OnTwoFingerDrag Started", "touch 540 1060", "OnTwoFingerDrag Updated");
		Assert.Equal ("(0.00, 0.63, 0.00)", Position);
		Run ("OnTwoFingerDrag Ended", "touch 540 1160", "OnTwoFingerDrag Updated");
		Assert.Equal ("(0.00, 0.63, 0.00)", Position);
	}

	[Fact]
	public void PinchScalesTheModelAndEndingItFindsThePivotAgain () {
		Show ("Robot");
		Run ("IsAllowModelResponseGesture 1", "OnPinch Updated -50");
		// A pinch of -50 would take the scale from 1 to -4, but it stops at 0.3.
		Assert.Equal (0.3f, Model.transform.localScale.z, 4);
		Run ("OnPinch Updated 2", "OnPinch Ended", "OnDrag Updated 0 -90 0");
		// A pinch of 2 takes the scale from 0.3 to 0.5, and the same turn now moves the model
		// about half as far as at scale 1: 0.48 against 0.93.
		Assert.Equal ("(-0.02, 0.00, 0.48)", Position);
	}

	[Fact]
	public void UiCheckCountsATouchOnTheText () {
		Run ("touch 540 1800");
		Assert.True (AlmeVel.Instance.IsOnUI);
		Run ("touch 540 960");
		Assert.False (AlmeVel.Instance.IsOnUI);
		// Clearing the touches makes IsOnUI false again, even right after a touch on the text.
		Run ("touch 540 1800", "touch");
		Assert.False (AlmeVel.Instance.IsOnUI);
	}

	[Fact]
	public void LoadResourcesAsyncReportsProgressThenTheAsset () {
		Directory.SetCurrentDirectory (AppContext.BaseDirectory);
		// The two blank lines run two more frames: the request is not done in the frame after it
		// was asked, giving progress 0, and is done one frame later, giving 1.
		Assert.Equal (new [] { "0 null", "1 Robot" }, Said ("LoadResourcesAsync", "LoadResourcesAsync Robot", "", ""));
		Assert.Equal (new [] { "0 null", "1 null" }, Said ("LoadResourcesAsync", "LoadResourcesAsync Missing", "", ""));
		// A callback that starts another load, with a null callback, must run for three frames
		// without an exception.
		AlmeVel.LoadResourcesAsync<GameObject> ("Robot", (progress, asset, request) => AlmeVel.LoadResourcesAsync<GameObject> ("Missing", null));
		Assert.DoesNotContain ("Exception", Run ("", "", ""));
	}

	[Fact]
	public void LoadAssetBundleAsyncGivesTheNamedAsset () {
		Assert.Equal (new [] { "Cube", "null", "null" }, Said ("LoadAssetBundleAsync", "LoadAssetBundleAsync " + Bundle + " Cube", "LoadAssetBundleAsync " + Bundle + " Tree", "LoadAssetBundleAsync missing.bundle Cube"));
	}

	[Fact]
	public void LoadWWWGivesTheFileOrItsError () {
		Assert.Equal ("ok", Assert.Single (Said ("LoadWWW", "LoadWWW file://" + Bundle)));
		Assert.Contains ("missing.bundle", Assert.Single (Said ("LoadWWW", "LoadWWW missing.bundle")));
	}

	[Fact]
	public void EachVisitsAllDescendantsOrTheChildren () {
		Show ("Robot");
		// Eye, a child of Head, comes right after Head, so the walk with 1 is depth-first; with 0
		// it visits only the direct children.
		Assert.Equal (new [] { "Body Standard Off True", "Head Standard Off True", "Eye Standard Off True", "Arm Standard Off True" }, Said ("Each", "Each 1"));
		Assert.Equal (new [] { "Body", "Head", "Arm" }, Said ("Each", "Each 0").Select (l => l.Split (' ') [0]));
		AlmeVel.Each (Model, true, each => each.isStop = true);
		int found = 0;
		// After a walk whose callback sets isStop, a second full walk still reports 4 found on its
		// last visit.
		AlmeVel.Each (Model, true, each => found = each.findedCount);
		Assert.Equal (4, found);
	}

	[Fact]
	public void ObjectToScreenRectHoldsEveryRenderersRectangle () {
		Show ("Robot");
		Assert.Equal ("(x:373.72, y:793.72, width:468.60, height:498.83)", Assert.Single (Said ("objectToScreenRect", "objectToScreenRect")));
		Assert.Equal (15, AlmeVel.Instance.ScreenzToWorldz (Camera.main, 5));
	}

	[Fact]
	public void ExecuteCommandWhenWaitsForTheFrameEndOrTheSeconds () {
		// -1 runs the command after one frame; 0.25 waits for three frames of 0.1 s, the first
		// total to reach 0.25 s.
		Assert.Equal (new [] { "1 frames after", "3 frames after" }, Said ("executeCommandWhen", "executeCommandWhen -1", "executeCommandWhen 0.25", "", "", ""));
	}
}
