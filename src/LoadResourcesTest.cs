using UnityEngine;

public class LoadResourcesTest : MonoBehaviour {

	public TextAsset textAsset;
	public Material mat;
	void Start () {
		// Resources.Load returns null when no asset of that type exists at the path, and the "as"
		// cast also yields null on a type mismatch, so the logs show whether each load worked.
		textAsset = Resources.Load("Fonts/Japanese/JapaneseDesc",typeof(TextAsset)) as TextAsset;
		Debug.Log("textAsset: " + textAsset);
		mat = Resources.Load("Fonts/Japanese/JapaneseMat",typeof(Material)) as Material;
		Debug.Log("mat: " + mat);
	}

	// Update is called once per frame
	void Update () {
	}
}
