/*
 * Shows BSPlayerStats.DeathClockTime as text, with an orb timer animation, while the death clock
 * ticks and the HUD is in its Nav, Combat or CombatSG state, and hides both otherwise. Update
 * rewrites the text each frame, and Show sets the orb animations to the fraction of TotalClockTime
 * already used.
 */
using UnityEngine;


/*
    BASE BSHUDDeathClock CLASS/HANDLES
 */ 
public class BsHUDDeathClock : MonoBehaviour {

	public SpriteText TimeText;
	/// <summary>
	/// Uses the same units as DeathClockTime; Show divides by it.
	/// </summary>
	public float TotalClockTime = 72000;
	public GameObject OrbTimerPrefab;
	public Transform OrbTimerOffset;
	private GameObject orbTimer;
	private Animation[] orbAnimations;
	
	void Start () {
        //Check if SyberioExplicitSingletonComponent<BsHUD> instance exists
        if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists)
        {
		    //sign up to hud
		    //remove delegate and add again to make sure no two
		    SyberioExplicitSingletonComponent<BsHUD>.Instance.StateChanged -= OnStateChanged;
		    SyberioExplicitSingletonComponent<BsHUD>.Instance.StateChanged += OnStateChanged;
        }

        Hide();
           
        gameObject.SetActiveRecursively(false);
	}

	void Update () {
        if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists &&
            SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.DeathClockTicking &&
            null != TimeText)
        {
            float time = BSPlayerStats.Instance.DeathClockTime;
            TimeText.Text = SyberioUtils.FormatTimeToLegibleString(time,false);
        }
    }

    private void OnStateChanged(BsHUD.HUDState newState) {
        if (BSPlayerStats.InstanceExists && BSPlayerStats.Instance.DeathClockTicking) {
            switch (newState)
            {
                case BsHUD.HUDState.Nav:
                case BsHUD.HUDState.Combat:
                case BsHUD.HUDState.CombatSG:
                    Show();
                    break;
                default:
                    Hide();
                    break;
            }
        } else {
            Hide();
        }
    }
	
	void Show()
    {
		if(null == orbTimer && OrbTimerPrefab != null) {
			// The orb is created once, parented here and its Animation components cached; later
			// shows reuse it.
			orbTimer = (GameObject)Instantiate(OrbTimerPrefab, OrbTimerOffset.position, OrbTimerOffset.rotation);
			orbTimer.transform.parent = transform;
			orbAnimations = orbTimer.GetComponentsInChildren<Animation>();
		}
		
		gameObject.SetActiveRecursively(true);
        
		if(BSPlayerStats.InstanceExists && null != orbAnimations) {
			// Sets each clip to the used fraction of its length: with a total of 72000 and
			// DeathClockTime at 18000, the fraction is 54000 / 72000 = 0.75, so a 4-second clip is
			// set to 3 seconds.
			float clockTime = TotalClockTime - BSPlayerStats.Instance.DeathClockTime;
			float time = clockTime / TotalClockTime;
			foreach(Animation anim in orbAnimations) {
				foreach(AnimationState a in anim) {
					a.time = time * a.length;
				}
			}
		}
    }
	
	void Hide()
    {
        // Unity's null check skips the deactivation when this component has been destroyed.
        if (null != this && null != this.gameObject)
        {
            gameObject.SetActiveRecursively(false);
        }
    }
}
