/*
 * Draws a marker for an enemy with an arrow, a mark animation for the enemy kind, and two buttons,
 * one normal and one for attacking. SetState chooses which button is active or hides the whole
 * object, and ignores a repeat of the current state. SetEnemy turns an enemy's AI type into an
 * EnemyShown value and plays the mark animation with that name. Both buttons share the same data
 * and input delegates, and GetButtonArea reports the normal button's sprite as a screen rectangle.
 */
using UnityEngine;
using System.Collections;

public class BsHUDOffscreenIcon : MonoBehaviour
{
    /// <summary>
    /// INIT is the enum's default value, so the first SetState(NONE) from Start is not skipped as a
    /// repeat.
    /// </summary>
    public enum State
    {
        INIT,
        NONE,
        VISIBLE,
        ATTACKING
    }

    public enum EnemyShown
    {
        Corrupted,
        EliteCorrupted,
        Reaper,
        EliteReaper,
        Barman,
        Sheriff
    }

    //Data
    public State currState;
    public EnemyShown currEnemy;

    //Graphics
    public PackedSprite arrow;
    public PackedSprite mark;
    public UIButton3D buttonNormal;
    public UIButton3D buttonAttacking;
    
    //For the attacking button type
    public Renderer buttonAttackingTimer;

    /// <summary>
    /// A one-frame wait comes before the icon hides itself.
    /// </summary>
    IEnumerator Start()
    {
        //Wait for a frame to let anim load
        yield return null;

        SetState(State.NONE);
    }
    
    public void SetState(State s)
    {
        BsGUIManager.Log(string.Format("Offscreen icon: {0} Setting state: {1}", gameObject.name, s));

        //No transitioning
        if (currState == s)
        {
            // Repeating the current state does nothing, so it neither reactivates the object nor
            // swaps buttons.
            return;
        }

        //Showing or hiding the object?
        switch (s)
        {
            case State.NONE:
                BsGUIManager.Log("Deactivating game object");
                gameObject.SetActiveRecursively(false);
                break;

            case State.VISIBLE:
                BsGUIManager.Log("Activating game object");
                // Recursive activation turns on both buttons, so the unwanted button is switched
                // off right after. This resets whichever button the previous state chose.
                gameObject.SetActiveRecursively(true);
                
                buttonAttacking.gameObject.SetActiveRecursively(false);
                break;

            case State.ATTACKING:
                BsGUIManager.Log("Activating game object");
                gameObject.SetActiveRecursively(true);

                buttonNormal.gameObject.SetActiveRecursively(false);
                break;
        }

        currState = s;
    }
    
    //External data settings
    public void SetEnemy(EnemyController enemyToShow)
    {
        // The AI type is matched exactly, so subclasses of these AI types leave the mark
        // unchanged. Only CorruptedAI is split by isElite, so EliteReaper is never chosen here.
        if (enemyToShow != null && enemyToShow.CurrentAI != null)
        {
            System.Type ai = enemyToShow.CurrentAI.GetType();

            //Normal corrupts or elite corrupts
            if (ai == typeof(CorruptedAI))
            {
                if (enemyToShow.isElite)
                {
                    SetEnemy(EnemyShown.EliteCorrupted);
                }
                else
                {
                    SetEnemy(EnemyShown.Corrupted);

                }
            }
            else if (ai == typeof(BullyAI))
            {
                SetEnemy(EnemyShown.Reaper);
            }
            else if (ai == typeof(BarmanAI))
            {
                SetEnemy(EnemyShown.Barman);
            }
            else if (ai == typeof(SheriffAI))
            {
                SetEnemy(EnemyShown.Sheriff);
            }
            //Do nothing for anything else
        }
    }
    
    /// <summary>
    /// Both buttons get the same data and delegates, so whichever is active reports the same thing.
    /// </summary>
    public void SetButtonData(object data)
    {
        buttonNormal.data = data;
        buttonAttacking.data = data;
    }

    public void AddInputDelegate(EZInputDelegate del)
    {
        buttonNormal.AddInputDelegate(del);
        buttonAttacking.AddInputDelegate(del);
    }

    public void RemoveInputDelegate(EZInputDelegate del)
    {
        buttonNormal.RemoveInputDelegate(del);
        buttonAttacking.RemoveInputDelegate(del);
    }
    
    public void SetEnemy(EnemyShown enemyToShow)
    {
        currEnemy = enemyToShow;
        // The mark animation is named after the enum member, for example EliteCorrupted.
        mark.PlayAnim(enemyToShow.ToString());
    }
	
	/// <summary>
	/// The default sprite's world position is projected through its render camera and then offset
	/// by its anchor. For example, a TEXTURE_OFFSET sprite at screen point (400, 300) with size 64
	/// by 32 gives (368, 284, 64, 32). BOTTOM_LEFT and any unlisted anchor use the projected point
	/// unchanged.
	/// </summary>
	public Rect GetButtonArea()
	{
		SyberioUIButton3D uiButton = buttonNormal as SyberioUIButton3D;
		if (null == uiButton || null == uiButton.DefaultStateSprite as PackedSprite)
		{
			// A zero rect is returned when the normal button is not an SyberioUIButton3D or has no
			// PackedSprite default state.
			return new Rect(0f, 0f, 0f, 0f);
		}
		
		PackedSprite pack = uiButton.DefaultStateSprite as PackedSprite;
		
		Vector3 pos = pack.gameObject.transform.position;
		Vector2 result = (Vector2)pack.renderCamera.WorldToScreenPoint(pos);
		pack.CalcSize();
		Vector2 size = pack.PixelSize;
		
		switch (pack.anchor)
		{
			case SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT:
				break;
				
			case SpriteRoot.ANCHOR_METHOD.BOTTOM_RIGHT:
			{
				result.x -= size.x;
				break;
			}
			
			case SpriteRoot.ANCHOR_METHOD.TEXTURE_OFFSET:
			{
				result.x -= size.x * 0.5f;
				result.y -= size.y * 0.5f;
				break;
			}
		}
		
		return new Rect(result.x, result.y, size.x, size.y);
	}
}
