/*
 * Draws the health and spirit bars, whose usable length grows with upgrades. Each bar is split
 * into fixed slots: 12 for health and 6 for spirit. ApplyUpgrades sets how many slots are
 * unlocked, and ClipPlayerBars hides the locked ones by clipping the left part of every sprite in
 * a panel. ShowPlayerBars slides each panel so the unlocked part lines up, either at once or one
 * slot per transition through BringInPlayerBars. UpdateStats maps health and spirit fractions onto
 * the unlocked span every frame. ApplyUpgrades must run before ShowPlayerBars so that the slot
 * counts are set.
 */
using UnityEngine;

public class BsPlayerBarHandler : MonoBehaviour
{
	public UIPanel MainPanel;
	public UIPanel PlayerHealthPanel;
	public UIProgressBar PlayerHealthBar;
	public UIProgressBar PlayerDamageBar;
	public UIPanel PlayerSpiritPanel;
	public UIProgressBar PlayerSpiritBar;
		
	private int initialHealthSlots			= 7;
	private int maxHealthSlots				= 12;
	
	private int initialSpiritSlots			= 2;
	private int maxSpiritSlots				= 6;
	        
    /// <summary>
    /// Counts unlocked slots beyond the first, including the initial ones. With no upgrades, health
    /// holds 7, so 8 of the 12 slots show.
    /// </summary>
    private int numHealthUpgrades;
    private int numSpiritUpgrades;
    /// <summary>
    /// Fraction of the bar width clipped off on the left. Bar values start at this offset, so zero
    /// lands on the first visible slot.
    /// </summary>
    private float healthBarClipped;
    private float spiritBarClipped;
	
	private bool doBringInBars 		= false;
	private int bringInHealthCount;
	private int bringInSpiritCount;
	
	private float healthBarPercent 			= 1;
	private float healthBarTargetPercent 	= 1;
	
	private float spiritBarPercent 			= 1;
	public float spiritBarTargetPercent 	= 1;
	
	public float BarMinMoveSpeed 			= 0.05f;
    public float BarMaxMoveSpeed 			= 0.3f;
	
	
	private Vector3 healthPanelPos;
	private Vector3 spiritPanelPos;

	private PlayerController 	Player;
	private BSPlayerStats		PlayerStats;
	
	public virtual void Update()
	{
		// The player and stats are looked up lazily, and the frame in which they are found draws
		// nothing.
		if (Player == null || PlayerStats == null)
		{
			if (PlayerController.InstanceExists)
				Player	= PlayerController.Instance;		
			if (SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
				PlayerStats	= SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
			
			return;
		}
		
		if (doBringInBars)
		{
			BringInPlayerBars();
		}
		
		UpdateStats();
	}

	public void UpdateStats()
	{
		// The health bar jumps straight to the target while the damage bar eases after it, so
		// recent loss stays visible. With 8 visible slots and a clip of 4/12, full health gives
		// 4/12 + 1 × 8/12 = 1, and half health gives 4/12 + 0.5 × 8/12 ≈ 0.667.
		if (PlayerHealthBar != null && PlayerDamageBar != null)
		{
			// get the current percentage
			healthBarTargetPercent 		= PlayerStats.Health / PlayerStats.MaxHealth;
			
			// get a slippy version of the percentage
			healthBarPercent			= GetBarPercent(healthBarPercent, healthBarTargetPercent);
			
			// set the Value of the bar to the slippy percentage
			PlayerHealthBar.Value 		= healthBarClipped + healthBarTargetPercent * (numHealthUpgrades + 1) / (maxHealthSlots);	
			PlayerDamageBar.Value 		= healthBarClipped + healthBarPercent * (numHealthUpgrades + 1) / (maxHealthSlots);	
		}
		
		if (PlayerSpiritBar != null)
		{
			spiritBarTargetPercent	= PlayerStats.Spirit / PlayerStats.MaxSpirit;
			
			spiritBarPercent		= GetBarPercent(spiritBarPercent, spiritBarTargetPercent);
			            
			// The float cast keeps the span fractional. For example, 3 of 6 spirit slots give a
			// span of 0.5, where integer division would give 0.
			PlayerSpiritBar.Value	= spiritBarClipped + spiritBarPercent * ((numSpiritUpgrades + 1) / (float)maxSpiritSlots);
		}
	}
        
    private void ClipPlayerBars(int healthSections, int spiritSections)
    {
		if (PlayerHealthBar == null || PlayerSpiritBar == null)
			return;
		
		float healthBarDrawWidth	= PlayerHealthBar.width  * PlayerHealthBar.transform.localScale.x;
		// The clip rectangle starts healthSections slot widths into the bar and runs to the
		// sprite's scaled right edge. It spans the scaled height downward from the origin and is
		// then moved to world space by each sprite's own matrix.
		healthBarClipped			= (1.0f/maxHealthSlots) * healthSections;
		if (PlayerHealthPanel != null)
		{
            var spriteRootList = PlayerHealthPanel.GetComponentsInChildren<SpriteRoot>();
            foreach (var sprite in spriteRootList)
            {
				Rect rect = Rect.MinMaxRect(healthBarDrawWidth * healthBarClipped, -sprite.height * sprite.transform.localScale.y, sprite.width * sprite.transform.localScale.x, 0.0f);
				Rect3D newRect = new Rect3D(rect);
				newRect.MultFast(sprite.transform.localToWorldMatrix);
				sprite.ClippingRect = newRect;
			}
		}
		
		float spiritBarDrawWidth	= PlayerSpiritBar.width * PlayerSpiritBar.transform.localScale.x;
		spiritBarClipped			= (1.0f/maxSpiritSlots) * spiritSections;
		if (PlayerSpiritPanel != null)
		{
            var spriteRootList = PlayerSpiritPanel.GetComponentsInChildren<SpriteRoot>();
            foreach (var sprite in spriteRootList)
            {
				Rect rect = Rect.MinMaxRect(spiritBarDrawWidth * spiritBarClipped, -sprite.height * sprite.transform.localScale.y, sprite.width * sprite.transform.localScale.x, 0.0f);
				Rect3D newRect = new Rect3D(rect);
				newRect.MultFast(sprite.transform.localToWorldMatrix);
				sprite.ClippingRect = newRect;
			}
		}        
    }
    
    public void ShowPlayerBars(bool animate)
    {
		if (Player == null && PlayerController.InstanceExists)
			Player	=  PlayerController.Instance;
		if (PlayerStats == null && SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
			PlayerStats	= SyberioExplicitSingletonComponent<BSPlayerStats>.Instance;
		
		// check if panels are assigned		
		if (PlayerHealthPanel != null && PlayerHealthBar != null)
		{
			// capture health bar panel positions
			float healthDrawWidth	= PlayerHealthBar.width * PlayerHealthBar.transform.localScale.x;
					
			healthPanelPos			= PlayerHealthPanel.transform.localPosition;
			
			Vector3 newPos			= healthPanelPos;
			// Shifts the panel left by all but one slot width. Combined with ApplyUpgrades
			// clipping 11 of 12 slots, only one slot shows, at the panel's original left edge.
			newPos.x 				-= healthDrawWidth * (1.0f/maxHealthSlots) * (maxHealthSlots - 1);
				
			PlayerHealthPanel.transform.localPosition 	= newPos;
			
			// calc the transition length
			PlayerHealthPanel.GetTransition(0).animParams[0].vec.x 	= PlayerHealthBar.width / maxHealthSlots * PlayerHealthBar.transform.localScale.x;
			
			bringInHealthCount 									= numHealthUpgrades;
			doBringInBars 										= animate;
			
			healthBarTargetPercent 								= PlayerStats.Health / PlayerStats.MaxHealth;

			healthBarPercent					= healthBarTargetPercent;
		}
		
		if (PlayerSpiritPanel != null && PlayerSpiritBar != null)
		{
			float spiritDrawWidth	= PlayerSpiritBar.width * PlayerSpiritBar.transform.localScale.x;
			
			// capture spirit bar panel positions			
			spiritPanelPos			= PlayerSpiritPanel.transform.localPosition;
			Vector3 newPos			= spiritPanelPos;
			newPos.x 				-= spiritDrawWidth * (1.0f/maxSpiritSlots) * (maxSpiritSlots - 1);
			
			PlayerSpiritPanel.transform.localPosition 	= newPos;
			
			// calc the transition length
			PlayerSpiritPanel.GetTransition(0).animParams[0].vec.x 		= PlayerSpiritBar.width / maxSpiritSlots * PlayerSpiritBar.transform.localScale.x;
			
			bringInSpiritCount 									= numSpiritUpgrades;
			doBringInBars 										= animate;
			
			spiritBarTargetPercent									= PlayerStats.Spirit / PlayerStats.MaxSpirit;
			
			spiritBarPercent					= spiritBarTargetPercent;
		}
		
		// if not sliding animations in, bring in to current number of upgrades
		if (!animate)
		{
			if (PlayerHealthPanel != null && PlayerHealthBar != null)
			{	
				Vector3 newPos			= PlayerHealthPanel.transform.localPosition;
				// Without animation, the panel moves right by all unlocked slots at once. With 7
				// slots, the net shift is 11 − 7 = 4 slot widths left, which matches the 4 slots
				// clipped below.
				newPos.x 				+= (PlayerHealthBar.width / maxHealthSlots * PlayerHealthBar.transform.localScale.x) * numHealthUpgrades;
				
				PlayerHealthPanel.transform.localPosition 	= newPos;
			}
			if (PlayerSpiritPanel != null && PlayerSpiritBar != null)
			{
				Vector3 newPos			= PlayerSpiritPanel.transform.localPosition;
				newPos.x 				+= (PlayerSpiritBar.width / maxSpiritSlots * PlayerSpiritBar.transform.localScale.x) * numSpiritUpgrades;
				
				PlayerSpiritPanel.transform.localPosition 	= newPos;
			}
			
			ClipPlayerBars(maxHealthSlots - numHealthUpgrades - 1, maxSpiritSlots - numSpiritUpgrades - 1);
		}
    }
    
    private void BringInPlayerBars()
    {
		// Health slots come in first, one per call, and only while no panel is mid-transition.
		// Spirit starts once the health count reaches zero.
		if (bringInHealthCount > 0)
		{
			if (!PlayerHealthPanel.IsTransitioning && !MainPanel.IsTransitioning)
			{
				--bringInHealthCount;			
				
				// The clip is widened before the slide so the new slot is visible while it moves.
				// With 7 upgrades, the count going from 7 to 6 clips 12 − 1 − 1 = 10 slots, and at
				// count 0 it clips 4, the final value.
				ClipPlayerBars(maxHealthSlots - (numHealthUpgrades - bringInHealthCount) - 1, maxSpiritSlots - 1);
				
				PlayerHealthPanel.BringIn();
			}
		}
		else if (bringInSpiritCount > 0)
		{
			if (!PlayerSpiritPanel.IsTransitioning && !PlayerHealthPanel.IsTransitioning )
			{
				--bringInSpiritCount;			
				
				ClipPlayerBars(maxHealthSlots - (numHealthUpgrades - bringInHealthCount) - 1, maxSpiritSlots - (numSpiritUpgrades - bringInSpiritCount) - 1);
				
				PlayerSpiritPanel.BringIn();
			}
		}
		
		// stop when we run out of upgrades
		if (bringInHealthCount == 0 && bringInSpiritCount == 0)
		{
			doBringInBars 		= false;
		}
    }    	
	
	
	public void ResetPlayerBars()
	{
		// Vector3.zero is treated as never captured, so a panel whose captured position is exactly
		// zero is not restored.
		if (PlayerHealthPanel != null && PlayerHealthBar != null && healthPanelPos != Vector3.zero)
		{
			PlayerHealthPanel.transform.localPosition	= healthPanelPos;
		}
		if (PlayerSpiritPanel != null && PlayerSpiritBar != null && spiritPanelPos != Vector3.zero)
		{
			PlayerSpiritPanel.transform.localPosition	= spiritPanelPos;
		}
	}

    public void ApplyUpgrades()
    {
		if (PlayerStats != null)
		{
	        numHealthUpgrades	= PlayerStats.HealthUpgrades + initialHealthSlots;
	        numSpiritUpgrades	= PlayerStats.SpiritUpgrades + initialSpiritSlots;
		}
		
		ClipPlayerBars(maxHealthSlots - 1, maxSpiritSlots - 1);
    }

    public float GetBarPercent(float curPercent, float targetPercent)
    {
        // Moves curPercent toward the target by the squared gap, kept within the min and max
        // speeds per second, and snaps once it is closer than one minimum step. At a deltaTime of
        // 0.02, a gap of 0.5 moves 0.006, 0.05 moves 0.0025, 0.02 moves 0.001, and 0.0008 snaps.
        float maxMoveSpeed	= BarMaxMoveSpeed * Time.deltaTime;
        float minMoveSpeed	= BarMinMoveSpeed * Time.deltaTime;

        float dif	= (targetPercent - curPercent);

        if (Mathf.Abs(dif) < minMoveSpeed)
            return targetPercent;

        dif *= dif;

        float finalMove	= Mathf.Clamp(dif, minMoveSpeed, maxMoveSpeed);
        
        // Squaring dropped the sign, so the direction is restored here.
        if (targetPercent < curPercent)
            finalMove	= -finalMove;

        return Mathf.Clamp(curPercent + finalMove, 0.0f, 1.0f);
    }
}
