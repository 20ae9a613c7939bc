using UnityEngine;
/// <summary>
/// Resizes each SpriteRoot on this object at Awake to the main camera's view, which is 2 units
/// tall. Does nothing without a main camera.
/// </summary>
public class BackgroundSizer : MonoBehaviour
{
	public enum SizerAspectRatio
	{
		SCALE = 0, 				//< Scale it to a certain aspect ratio
		SCALE_TO_WIDTH = 1,		//< Scale it to full screen width
		SCALE_TO_HEIGHT = 2,	//< Scale it to full screen height
		/// <summary>
		/// MIN and MAX pick between the fit-to-width and fit-to-height sizes computed below.
		/// </summary>
		SCALE_MIN_ASPECT = 3, 	//< Uses the screen so it can fit to bbox from the side with the largest aspect (i.e. U'll have borders on the other
		SCALE_MAX_ASPECT = 4,	//< Scale it to fit the bbox from the side with the smallest aspect (i.e. U'll have fringes on the left/right or top/bottom)
	}
	
	public SizerAspectRatio aspect;
	
	void Awake()
	{
		if (Camera.main == null)
			return;
		
		Vector2 ourSize = new Vector2();
		Vector2 fullScreenWidth = new Vector2();
		Vector2 fullScreenHeight = new Vector2();
		Vector2 sizeToUse = new Vector2();
		Vector2 sizeToUse2 = new Vector2();
		
		SpriteRoot[] roots = GetComponents<SpriteRoot>();
		foreach (SpriteRoot root in roots)
		{
			//Get simple screen dimensions
			ourSize.x = Camera.main.aspect * 2.0f;
			ourSize.y = 2.0f;

			//Calculate the width of the screen.
			float ourWidth = root.width;
			float fullWidth = Camera.main.aspect * 2.0f;
			
			// For example, an aspect of 1.5 gives a view width of 3. A 4x2 sprite gets a factor of
			// 0.75, giving 3x1.5.
			float factor = fullWidth / ourWidth;
			
			fullScreenWidth.x = fullWidth;
			fullScreenWidth.y = root.height * factor;

			//Calculate the h of the screen.
			float ourHeight = root.height;
			float fullHeight = 2.0f;
	
			// For the same 4x2 sprite, the factor is 2/2 = 1, keeping it 4x2. A zero width or
			// height would divide by zero.
			factor = fullHeight / ourHeight;

			fullScreenHeight.x = root.width * factor;
			fullScreenHeight.y = fullHeight;
			
			// Calc textures to aspect of screens
			if(fullScreenWidth.y >= fullHeight)
			{
				sizeToUse = fullScreenHeight;
				sizeToUse2 = fullScreenWidth;
			}
			else
			{
				sizeToUse = fullScreenWidth;
				sizeToUse2 = fullScreenHeight;
			}
			
			switch(aspect)
			{
			// Ignores the sprite's own proportions and stretches it to the full view.
			case SizerAspectRatio.SCALE:
				root.width = ourSize.x;
				root.height = ourSize.y;
				break;
			case SizerAspectRatio.SCALE_TO_WIDTH:
				root.width = fullScreenWidth.x;
				root.height = fullScreenWidth.y;
				break;
			case SizerAspectRatio.SCALE_TO_HEIGHT:
				root.width = fullScreenHeight.x;
				root.height = fullScreenHeight.y;
				break;
			case SizerAspectRatio.SCALE_MIN_ASPECT:
				root.width = sizeToUse.x;
				root.height = sizeToUse.y;
				break;
			case SizerAspectRatio.SCALE_MAX_ASPECT:
				root.width = sizeToUse2.x;
				root.height = sizeToUse2.y;
				break;
			}
		}
	}
}
