/*
 * Shows a how-to-play screen that starts the game either through OnNextBtnClick or automatically
 * once a countdown runs out while the screen is visible. Awake stores this component as the static
 * instance and OnDestroy clears it. OnShow resets the countdown and the started flag, Update
 * counts down, and OnNextBtnClick starts the game with the difficulty and chapter fields.
 */
using UnityEngine;

public class BsHowToPlay : BsEZGUI
{
	//Properties
    public static BsHowToPlay Instance
    {
        get
        {
            return SyberioExplicitSingletonComponent<BsHowToPlay>.Instance;
        }
        set
        {
            SyberioExplicitSingletonComponent<BsHowToPlay>.Instance = value;
        }
    }
    
    public static bool InstanceExists
    {
        get
        {
            return SyberioExplicitSingletonComponent<BsHowToPlay>.InstanceExists;
        }
    }
    
    //Inspector
    public float timeout = 3.0f;
    
    //Ivars
    public BsDifficulties difficulty;
    public BsChapters chapter;
    private float timer;
    
    private bool gameStarted = false;
    
    public override void Start()
    {
        // Camera setup runs before base.Start so sprites and placements use the UI camera.
        shouldLogAnalytics = true;
        
        GameObject uiCamObj = GameObject.FindWithTag("UICamera");
        // With no object tagged UICamera, cam stays null and both camera loops are skipped.
        Camera cam = uiCamObj != null ? uiCamObj.GetComponent<Camera>() : null;
    
        if(cam != null)
        {   
            foreach(SpriteBase sprite in GetComponentsInChildren<SpriteBase>())
            {
                sprite.renderCamera = cam;
                sprite.SetCamera(cam);
            }
            
            foreach(EZScreenPlacement placement in GetComponentsInChildren<EZScreenPlacement>())
            {
                placement.SetCamera(cam);
            }
        }
        
        base.Start();
    }
    
    public void Awake()
    {
        Instance = this;
    }
    
    public void OnDestroy()
    {
        Instance = null;
    }
    
    void Update()
    {
        if(IsVisible && !gameStarted)
        {
            // Counts scaled time; the game starts automatically after timeout seconds without a
            // click.
            if((timer -= Time.deltaTime) <= 0.0f)
            {
                OnNextBtnClick();
            }
        }
    }
    
    protected override void OnShow()
    {
        gameStarted = false;
        // With the default timeout of 3.0, Update calls OnNextBtnClick after about three seconds
        // of visible, unpaused time.
        timer = timeout;
        base.OnShow ();
    }
    
    protected override void OnHide()
    {
        base.GetComponent<UIPanel>().Dismiss();
        base.OnHide ();
    }
    
    private void OnNextBtnClick()
    {
        // Set first so Update cannot start the game a second time.
        gameStarted = true;
        BsGame.Instance.StartGame(true, difficulty, chapter, null);
    }
}
