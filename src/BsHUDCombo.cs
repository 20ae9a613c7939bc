/*
 * Shows the player's combo hit count during combat. The HUD's state events turn the object on only
 * in the Combat state, and Update polls PlayerController.ComboMeter each frame. On a change,
 * UpdateCombo shows or hides the count and plays a punch, then UpdateLevel picks the level entry
 * that sets the count's size and the description's text and color.
 */
using System;
using UnityEngine;



public class BsHUDComboLevelSettings
{
    public float fontSize;
    public Color fontColor;
    public string[] labels;
}

public class BsHUDCombo : MonoBehaviour {
    public const string ANIM_INCREASE = "BsHUDCombo_AnimIncrease";
    public const string ANIM_DESC = "BsHUDCombo_AnimDesc";

	private BsCombatController CombatController;

    [SerializeField]
    private GameObject hitsParent;
    [SerializeField]
    private SpriteText txtCount;
    [SerializeField]
    private SpriteText txtHits;
    [SerializeField]
    private SpriteText txtDesc;
	[SerializeField]
    private SpriteRoot decal;

	[SerializeField]
	public ComboMeterLevelData[] ComboMeterLevels;
	private int currCombo = 0;
	private int currLevel = 0;
	
	public bool isCountVisible = false;
	
	void Awake () 
	{
        // A higher layer takes precedence in Unity, so the level-up clips on 3 and 4 override the
        // show and disable clips on 2, which override the punch on 1.
        animation["HUDCombo_HitsShow"].layer = 2;
        animation["HUDCombo_HitsPunch"].layer = 1;
        animation["HUDCombo_Disable"].layer = 2;

        animation["HUDCombo_LevelUp"].layer = 3;
        animation["HUDCombo_LevelUpDesc"].layer = 4;
	}
	
	void Start() 
	{	
		if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists)
		{
	        SyberioExplicitSingletonComponent<BsHUD>.Instance.StateChanged -= OnStateChanged;
	        SyberioExplicitSingletonComponent<BsHUD>.Instance.StateChanged += OnStateChanged;
		}
		
        // Starts inactive; OnStateChanged turns it on only for Combat and off for every other
        // state.
        gameObject.SetActiveRecursively(false);
	}
		
	#region comboMeter			
	private void OnStateChanged(BsHUD.HUDState newState) {
		if(newState == BsHUD.HUDState.Combat) 
		{
			gameObject.SetActiveRecursively(true);
		}
		else if(null != this) 
		{
			gameObject.SetActiveRecursively(false);
		}
	}
	
	void OnEnable()
	{
        txtCount.Hide(true);
        txtCount.hideAtStart = true;
        txtDesc.Hide(true);
        txtDesc.hideAtStart = true;
        txtHits.Hide(true);
        txtHits.hideAtStart = true;
        decal.Hide(true);
        decal.hideAtStart = true;

        animation.Stop();
	}
	
	void OnDisable() {}
	
	void Update() 
	{
		if (PlayerController.InstanceExists)
		{
			if (PlayerController.Instance.ComboMeter != currCombo)
	        {
                currCombo = PlayerController.Instance.ComboMeter;
                UpdateCombo();
                UpdateLevel();
	        }
		}
		else
		{
			// Without a player the count drops to 0 and is hidden, but the level isn't
			// recalculated.
			if (currCombo != 0) 
			{
				currCombo = 0;
				UpdateCombo();
			}
		}
	}
	
	private void UpdateCombo()
    {        
		if (currCombo <= 0) 
		{
			if (isCountVisible)
			{
                animation.Stop();
				
				txtCount.Hide(true);
				txtHits.Hide(true);
				txtDesc.Hide(true);
                decal.Hide(true);
			}

			isCountVisible = false;
		}
		else
		{
			isCountVisible = true;
			
            txtCount.Hide(false);
            txtHits.Hide(false);

            hitsParent.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);

            // The punch is skipped while the level-up or show clip is playing.
            if (!animation.IsPlaying("HUDCombo_LevelUp") && !animation.IsPlaying("HUDCombo_HitsShow"))
            {
                animation.Play("HUDCombo_HitsPunch");
            }
		}

		txtCount.Text = currCombo.ToString();
	}

    private void UpdateLevel()
    {
		// Calculate the current combo level based on the hit count
		int comboLevel = 0;
		// Levels must be sorted by ascending hits.
		for (int i = 0; i < ComboMeterLevels.Length; i++)
		{
			if (currCombo >= ComboMeterLevels[i].hits)
			{
				comboLevel = i;
			}
			else
				break;
		}

		// Update the combo level description and the count font size only if the level has changed
		if (comboLevel != this.currLevel)
		{
            // A combo that has dropped to zero keeps the description hidden with its counter.
            txtDesc.Hide(!isCountVisible);

			currLevel = comboLevel;
			txtCount.SetCharacterSize(ComboMeterLevels[currLevel].fontSize);
            txtDesc.Text = ComboMeterLevels[currLevel].label;
            txtDesc.SetColor(ComboMeterLevels[currLevel].color);
		}
    }

	[Serializable]
	public class ComboMeterLevelData : IComparable<ComboMeterLevelData>
	{
		public int hits = 1;
		public string label = string.Empty;
		public Color color = Color.white;
        public float fontSize = 0.16f;

		#region IComparable<ComboMeterLevelData> Members

	    /// <summary>
	    /// Orders levels by ascending hits, the order UpdateLevel needs.
	    /// </summary>
	    public int CompareTo(ComboMeterLevelData other)
	    {
		if (this.hits < other.hits)
	    		return -1;
					
		if (this.hits > other.hits)
	    		return 1;
					
		return 0;
	    }

		#endregion
	}
	#endregion
}
