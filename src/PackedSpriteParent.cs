/*
 * Forwards hide and colour calls to a group of sprites and sprite texts, one at a time. Each group
 * left empty in the inspector is filled in Awake from this object and its children.
 */
using UnityEngine;

public class PackedSpriteParent : MonoBehaviour {
    public SpriteRoot[] sprites;
    public SpriteText[] text;


    public void Awake() {
        if (sprites.Length == 0) sprites = gameObject.GetComponentsInChildren< SpriteRoot >();
        if (text.Length == 0)  text = gameObject.GetComponentsInChildren< SpriteText >();
    } 

    /// <summary>
    /// Applies the same flag to every sprite first, then to every text; SetColor below follows the
    /// same order.
    /// </summary>
    public void Hide(bool tf) {
        foreach (SpriteRoot sprite in sprites) 
            sprite.Hide(tf);

        foreach (SpriteText t in text) 
            t.Hide(tf);
    }

    public void SetColor(Color c) {
        foreach (SpriteRoot sprite in sprites) 
            sprite.SetColor(c);

        foreach (SpriteText t in text) 
            t.SetColor(c);
    }
}
