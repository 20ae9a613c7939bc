using UnityEngine;

/// <summary>
/// Clips a set of sprites at this object's position: everything of them to the right of this
/// object (in each sprite's own x) is cut off. Used on a bar's end cap, so the bar never draws past
/// the cap; the owner calls UpdateClippingRect after moving the cap.
/// </summary>
public class ClippingRectSetter : MonoBehaviour
{
	/// <summary>Sprites to clip. Left empty, the sprites under this object's parent are used.</summary>
	public SpriteRoot[] clippedSprites;

	public void UpdateClippingRect()
	{
		if (clippedSprites == null || clippedSprites.Length == 0)
		{
			Transform root = transform.parent != null ? transform.parent : transform;
			clippedSprites = root.GetComponentsInChildren<SpriteRoot>();
		}

		Vector3 capPosition = transform.position;

		foreach (SpriteRoot sprite in clippedSprites)
		{
			// The cap itself is not clipped.
			if (sprite == null || sprite.transform == transform)
			{
				continue;
			}

			Transform spriteTransform = sprite.transform;
			Vector3 capLocal = spriteTransform.InverseTransformPoint(capPosition);

			// In the sprite's local space: from well left of the sprite to the cap, and the full
			// height whatever the anchor.
			float left = -Mathf.Max(sprite.width, 0f) * 2.0f;
			float right = Mathf.Max(capLocal.x, left);
			float halfHeight = Mathf.Max(sprite.height, 0f) * 2.0f;

			Rect rect = Rect.MinMaxRect(left, -halfHeight, right, halfHeight);
			Rect3D clipRect = new Rect3D(rect);
			clipRect.MultFast(spriteTransform.localToWorldMatrix);
			sprite.ClippingRect = clipRect;
		}
	}
}
