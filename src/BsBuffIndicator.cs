/*
 * Shows one powerup in the HUD. ShowPowerup binds the powerup and reveals the indicator. Update
 * then fills the bar with the fraction of time remaining and hides the indicator once time runs
 * out or the powerup detaches.
 */
using UnityEngine;
public class BsBuffIndicator : MonoBehaviour 
{
    public UIProgressBar TimeRemaining;
    public PackedSprite Image;

    protected UIScrollList list;
    public BsPowerup powerup { get; protected set; }
    public bool visible { get; protected set; }
	
    public void SetX(float x, bool Animate = false)
	{
		if (Animate)
		{
			
		}
		
		Vector3 NewPos = transform.position;
		NewPos.x = x;
		transform.position = NewPos;
	}

    public void ShowPowerup(BsPowerup powerup, string ObjectName)
    {
        this.powerup = powerup;
        this.gameObject.SetActiveRecursively(true);
        visible = true;

        Image.PlayAnim(ObjectName);
        Image.CalcSize();
    }

    public void HidePowerup()
    {
        this.gameObject.SetActiveRecursively(false);
        visible = false;
    }

    void Update()
    {
        if (powerup == null)
        {
            return;
        }

        // A powerup with 5 of 20 seconds left shows 0.25. The powerup stays assigned after hiding,
        // but a deactivated object gets no Update calls.
        this.TimeRemaining.Value = powerup.TimeRemaining / powerup.InitialTime;

        //cleanup
        if (powerup.TimeRemaining <= 0 || powerup.Attached == false)
        {
            HidePowerup();
        }
    }
}
