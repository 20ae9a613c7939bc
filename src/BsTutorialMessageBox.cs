/*
 * Finds its text in its own hierarchy and its panel on itself during Awake, replacing any
 * inspector values.
 */
using UnityEngine;

public class BsTutorialMessageBox : MonoBehaviour
{
	public SpriteText Text = null;
	public UIPanel Panel = null;

	void Awake()
	{
		Text = GetComponentInChildren<SpriteText>() as SpriteText;
		Panel = GetComponent<UIPanel>() as UIPanel;
	}
}
