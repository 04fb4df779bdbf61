using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/** each test drives the example's scene and dispatch, as the program joins them */
public class ViewerTests {
	static readonly string Bundle = Path.Combine (AppContext.BaseDirectory, "sample.bundle");
	StringWriter output = new StringWriter ();
	Scene scene;

	public ViewerTests () {
		Console.SetOut (output);
		scene = new Scene ();
	}

	void Run (params string[] lines) {
		foreach (string line in lines) {
			scene.Run (line);
		}
	}

	void Show (string name, string path = null) {
		Run ("SetTargetModelName " + name, "SetTargetModelPath " + (path ?? Bundle), "ShowModel");
	}

	GameObject Model {
		get { return scene.Controller.TargetObject; }
	}

	[Fact]
	public void BackgroundCoversTheScreenAndFollowsItsSize () {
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
		File.Copy (Bundle, copy, true);
		Show ("Robot", copy);
		GameObject robot = Model;
		Show ("Cube", copy);
		Assert.False (robot);
		Assert.Equal ("Cube(Clone)", Model.name);
		Assert.True (Model.GetComponent<MeshCollider> ());
		File.Delete (copy);
		Run ("SetTargetModelName Robot", "ShowModel");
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
}
