/*
 * Shows and hides a loading overlay that displays either a random tip (text plus an optional
 * image) or, when a chapter background has been set up, a chapter screen with title, subtitle and
 * description. Tip and graphic data are read once as JSON through the CMS client cache. Graphics
 * are indexed by ID, and tips are split into a general pool and lists keyed by their Specific
 * value. The static setup calls must run before Show, which consumes them: the fixed tip is
 * cleared once it is shown, and NoFadeIn is reset after the panels come in. Show pauses the game
 * and registers with the GUI manager. Hide unpauses, dismisses the panels, restores the fade and
 * unloads the chapter background.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//////////////////////////////////////////////////////////////////
/// BsLoadingScreenGraphics
/// A class holding data associated with tip graphic,
/// and a function to apply the  coordinate data.
//////////////////////////////////////////////////////////////////
public class BsLoadingScreenGraphics
{
	public string ID ;
	public string ImagePath;
	public float[] LocalPosArr;
	public float[] LocalScaleArr;
	public Texture2D tex;

	const float POS_Z_OFFSET = -0.01f; //!!!z offset to avoid Z-fighting (glitchy appearance). Logos are in middle, 
													//so loading screen tips need to be in front.

	public Vector3 localPos ;
	public Vector3 localScale;
	
	public void Init()
	{
		// A missing array entry defaults to 0 for position and 1 for scale, so LocalPosArr {120}
		// gives (120, 0, -0.01). Both arrays are read through Length, so they must be present when
		// Init runs.
		localPos = new Vector3( LocalPosArr.Length > 0 ? LocalPosArr[0] : 0.0f, LocalPosArr.Length > 1 ? LocalPosArr[1] : 0.0f, POS_Z_OFFSET);
		localScale = new Vector3( LocalScaleArr.Length > 0 ? LocalScaleArr[0] : 1.0f, LocalScaleArr.Length > 1 ? LocalScaleArr[1] : 1.0f, 1);
	}
}

//////////////////////////////////////////////////////////////////
/// BsLoadingScreenTip
/// A class holding data for each individual tip, and keeping a reference to its graphic.
//////////////////////////////////////////////////////////////////
public class BsLoadingScreenTip
{
	public string GraphicID ;
	public string Text;
	/// <summary>
	/// When empty, the tip goes into the general pool. Otherwise it is listed only under this key
	/// and is shown only through SetFixedtip.
	/// </summary>
	public string Specific;
	/// <summary>
	/// Linked in LoadTips by GraphicID. It stays null for an unknown ID, and DisplayTip then hides
	/// the tip sprite.
	/// </summary>
	public BsLoadingScreenGraphics graphic;
}

public class BsLoadingScreen : SyberioExplicitSingletonComponent<BsLoadingScreen>, BsGUIManager.UIStateModifier
{
	public List<BsLoadingScreenTip> tipList;
	public Dictionary<string, List<BsLoadingScreenTip>> specificTipsLists;
	public SimpleSprite tipSprite ;
	public SimpleSprite ChapterFade;
	public SpriteText tipText;
	public SimpleSprite[] tipDecorations;
	public UIPanel tipPanel;	
	public UIPanel chapterFadePanel;
	public SpriteText descriptionText;
	public SpriteText chapTitleText;
	public SpriteText chapSubtitleText;
	/// <summary>
	/// A key with no matching list leaves this set and shows no new tip.
	/// </summary>
	static string SpecificTip ;
	
	static bool NoFadeIn = false;	//!!! hack to allow subordinate controller to not fade loading screens in
												//when we don't want a reappearance to make visual discontinuity
	Texture2D LoadingBackgroundTex;
	/// <summary>
	/// Used as both the pixel width and the pixel height of the region taken from the background.
	/// </summary>
	float LoadingBackgroundSize;
	string ChapterEndTitle;
	string ChapterEndSubtitle;
	string ChapterEndDescription;
	/// <summary>
	/// Gathered from children in Awake.
	/// </summary>
	UIPanel[] panels;
	bool visible = false;
	Dictionary<string, BsLoadingScreenGraphics> graphicsDict;
	BsLoadingScreenTip currTip;

	public bool IsVisible { get { return visible; } }

	public void Show()
	{
		// Returning early means a repeated Show neither picks a new tip nor registers again.
		if(visible)	//already showing, don't need to continue 
			return;	

		visible = true;

		bool forChapterClear = false;

		if(SyberioGame.InstanceExists)
		{
			BsGame game = BsGame.Instance;
			
			// While registered and visible, the CanShowNotification properties report false.
			BsGUIManager.Instance.AddStateModifier(this);
						
			if( !SyberioGame.Paused )	//this will apply if we're doing this loading screen over the actual loading
			{							//of a Level scene (not frontend). game will be paused otherwise
				game.SetPaused(true);		
				
				BsFadeInOut fadeScript = game.FadeScript;				
	
				// Fade depth is changed only when this call paused the game; Hide puts back
				// DefaultDepth.
				if(fadeScript != null)
				{					
					fadeScript.Depth = 4f;
				}
			}
		}		
		
		// After the first successful load this does nothing, because both caches are already
		// filled.
		LoadTips(); 
		
		if(ChapterFade != null)			//close the overall image fade if we have a new image to show
		{
			if(LoadingBackgroundTex != null)
			{
				ChapterFade.Hide (false);
				ChapterFade.renderer.material.mainTexture = LoadingBackgroundTex;
				ChapterFade.SetPixelToUV(LoadingBackgroundTex);
				
				// Width follows the screen aspect ratio: height 2 on a 1920x1080 screen gives a
				// width of about 3.56.
				ChapterFade.width = ChapterFade.height * Screen.width/Screen.height;
				
				// Together with the lower-left pixel this takes a square region Size pixels wide,
				// in the same pattern DisplayTip uses to cover a whole texture.
				ChapterFade.SetPixelDimensions(new Vector2(LoadingBackgroundSize,LoadingBackgroundSize));
				
				ChapterFade.SetLowerLeftPixel(new Vector2(0.0f, LoadingBackgroundSize));	
				
				ChapterFade.SetSize(ChapterFade.width, ChapterFade.height);
				
				forChapterClear = true;					
				chapSubtitleText.Text = ChapterEndSubtitle;
				chapTitleText.Text = ChapterEndTitle;
				descriptionText.Text = ChapterEndDescription;						
			}			
			else
			{
				ChapterFade.Hide(true);
			}
		}
		
		foreach(UIPanel panel in panels)
		{
			// Because && binds before ||, chapter mode dismisses the tip panel, tip mode dismisses
			// the chapter panel, and every other panel is brought in.
			if(panel == tipPanel && forChapterClear || panel == chapterFadePanel && ! forChapterClear)
			{
				SyberioEZGuiExtensions.DismissImmediate(panel);
			}
			else
			{
				Debug.Log ("Bringing in loading panel " + panel);
					
				if(NoFadeIn)
				{									
					SyberioEZGuiExtensions.BringInImmediate(panel);
				}								
				else
				{										
					panel.BringIn();	
				}				
			}
		}
		// Clearing the flag makes it one-shot. Hide therefore fades normally unless SetFixedtip
		// sets NoFadeIn again between Show and Hide.
		NoFadeIn = false;
		
		SetCameras();

		if(!forChapterClear)
		{	
			// General tips are used when no fixed tip is pending; a fixed tip is used only if its
			// key has a list.
			if( string.IsNullOrEmpty(SpecificTip) && tipList != null)
			{					
				if(tipList != null)
					DisplayTip(tipList[UnityEngine.Random.Range(0, tipList.Count-1)]);
			}
			else if(specificTipsLists != null && specificTipsLists.ContainsKey(SpecificTip))
			{				
				List<BsLoadingScreenTip> tipl = specificTipsLists[SpecificTip];
				DisplayTip( tipl[UnityEngine.Random.Range(0, tipl.Count-1)]);
				
				// Clearing it here makes the fixed tip apply to a single Show.
				SpecificTip = null;
			}			
		}		

		if(BsSystemMessage.InstanceExists)
		{
			bool asyncLoadingEnabled = false;
			if(SyberioSceneLoader.InstanceExists)
				asyncLoadingEnabled = SyberioSceneLoader.Instance.AllowAsyncLoading;

			// Both the message key and the flag passed with it depend on whether the scene loader
			// allows async loading; without a loader the flag is false.
			BsSystemMessage.Instance.ShowMessage(asyncLoadingEnabled ? "#LOADING#" : "#LOADING#...", asyncLoadingEnabled);
		}
	}
	
	public void Hide()
	{
		// Unpauses whenever the game is paused, whether or not Show was the one that paused it.
		if(SyberioGame.InstanceExists && SyberioGame.Paused)
		{
			BsGame.Instance.SetPaused(false);			
		}
		
		foreach(UIPanel panel in panels)
		{
			SyberioEZGuiExtensions.DismissImmediate(panel);
		}
		
		visible = false;
		
		if(!NoFadeIn)
		{
			BsFadeInOut fadeScript = BsGame.Instance.FadeScript;
	
			if(fadeScript != null)
			{
				fadeScript.Depth = fadeScript.DefaultDepth;
				
				// During a cutscene the depth is still restored, but no black frame or fade-in is
				// started.
				if( BsSceneController.InstanceExists && BsSceneController.Instance.CurrentController is BsCutsceneController)
				{
					//bypass fade if cutscene
				}
				else
				{		
					// Goes black at once, then a coroutine on BsGame starts the fade-in on the
					// next frame.
					fadeScript.InstantBlack();
					BsGame.Instance.StartCoroutine(BsGame.Instance.FadeInNextFrame());
				}				
			}			
		}
		
		if(BsSystemMessage.InstanceExists)
		{
			BsSystemMessage.Instance.HideMessage();
		}
		
		// Frees the chapter image, so the next Show displays tips unless the chapter is set up
		// again.
		if(LoadingBackgroundTex != null)
		{
			Resources.UnloadAsset(LoadingBackgroundTex);
			LoadingBackgroundTex = null;
		}
	}
	
	public bool IsTransitioning()
	{
		// True while any panel is still moving in or out.
		foreach(UIPanel panel in panels)
		{
			if(panel.IsTransitioning)
				return true;
		}

		return false;
	}
	
	public static void SetUpForStartChapterLoading(Texture2D Background, float Size, string Title, string Subtitle, string Description)
	{
		var instance = SyberioExplicitSingletonComponent<BsLoadingScreen>.Instance;
		// Does nothing when no instance exists. Otherwise it sets NoFadeIn so the chapter panels
		// appear without a fade.
		if(instance != null)
		{
			NoFadeIn = true;
			instance.LoadingBackgroundSize = Size;
			instance.LoadingBackgroundTex = Background;
			instance.ChapterEndTitle = Title;
			instance.ChapterEndSubtitle = Subtitle;
			instance.ChapterEndDescription = Description;
		}
	}
	
	public static void SetFixedtip(string tip, bool NoFade = false)
	{
		// NoFade overwrites NoFadeIn, so calling this after the chapter setup can undo its no-fade
		// request.
		NoFadeIn = NoFade;
		SpecificTip = tip;
	}
	
	public override void Awake()
	{
		base.Awake();
		
		panels = GetComponentsInChildren<UIPanel>();
		
		// Panels start dismissed unless a scene load is in progress; in that case Start shows the
		// screen.
		if(!SyberioSceneLoader.InstanceExists || !SyberioSceneLoader.Instance.Loading)
		{
			foreach(UIPanel panel in panels)
			{
				SyberioEZGuiExtensions.DismissImmediate(panel);
			}
		}
	}
	
	public void Start() 
	{
		LoadTips(); 
		
		SetCameras();

		// Show runs only if the tips were loaded, which needs the CMS client.
		if(tipList != null )
		{
			if( SyberioSceneLoader.InstanceExists && SyberioSceneLoader.Instance.Loading )
			{
				Show();
			}
		}
	}

	void OnDisable()
	{
		if(BsGUIManager.InstanceExists)
		{
			// Removing the modifier here re-enables notifications once the object is disabled.
			BsGUIManager.Instance.RemoveStateModifier(this);
		}		
		//images from CMS can be more generous w memory usage, so dump it here (or in another stage soon if making reuse of first tip img)
		if(currTip != null && currTip.graphic != null)
			currTip.graphic.tex = null;		
	}
	
	void SetCameras()
	{
		Camera mainCamera = null;
		
		if(SyberioGame.InstanceExists)
		{
			mainCamera = BsGame.Instance.UICamera;
		}
		
		// All of this is skipped when BsGame provides no UI camera.
		if(mainCamera != null)
		{
			foreach(SpriteBase spriteBase in GetComponentsInChildren<SpriteBase>())
			{
				spriteBase.renderCamera = mainCamera;
				spriteBase.SetCamera(mainCamera);

			}
			
			// Inactive placements are included, and each is positioned again against the new
			// camera.
			foreach(EZScreenPlacement screenPlacement in GetComponentsInChildren<EZScreenPlacement>(true))
			{
				screenPlacement.SetCamera(mainCamera);
				screenPlacement.PositionOnScreen();
			}
			
			foreach(SpriteText spriteText in GetComponentsInChildren<SpriteText>())
			{
				spriteText.SetCamera(mainCamera);
			}

			EZScreenPlacement screenPlacementSelf = GetComponent<EZScreenPlacement>();
			
			// The bool cast uses Unity's existence check for the component.
			if( (bool) screenPlacementSelf)
			{				
				screenPlacementSelf.SetCamera(mainCamera);
				screenPlacementSelf.PositionOnScreen();
			}
		}
	}	
	
	public void DisplayTip(BsLoadingScreenTip tip) 
	{							
		if(tip.graphic == null)
		{
			tipSprite.Hide(true);
			return;
		}		
		
		tipSprite.Hide(false);
		string sTexturePathAndFilename = "LoadingTips/Images/" + tip.graphic.ImagePath;
		
		// Loaded from Resources under LoadingTips/Images each time the tip is displayed.
		tip.graphic.tex = (Texture2D) Resources.Load (sTexturePathAndFilename , typeof(Texture2D));

		if(tip.graphic.tex != null)
		{														
			tipSprite.renderer.material.mainTexture = tip.graphic.tex;
			tipSprite.transform.localPosition = tip.graphic.localPos;
			tipSprite.transform.localScale = tip.graphic.localScale;
			
			// A lower-left pixel at (0, height) with full pixel dimensions, together with
			// full-rect UVs, makes the sprite show the whole texture.
			Vector2 lowerLeftPixel = new Vector2(0.0f, tip.graphic.tex.height);
			Vector2 pixelDimensions = new Vector2(tip.graphic.tex.width, tip.graphic.tex.height);				

			tipSprite.SetLowerLeftPixel(lowerLeftPixel);			
			tipSprite.SetPixelDimensions(pixelDimensions);
			
			tipSprite.lowerLeftPixel = lowerLeftPixel;
			tipSprite.pixelDimensions = pixelDimensions;			
			
			tipSprite.SetUVs(new Rect(0, 0, 1, 1));
			tipSprite.UpdateUVs();						
		}
		else
			Debug.LogWarning("Resource WAS NULL");
		
		if(tipText != null)
		{
			tipText.Text = tip.Text;
			// Empty text hides both the text and every decoration.
			bool doHide = string.IsNullOrEmpty(tip.Text);
			tipText.Hide(doHide);
			
			//If no text is visible, hide the decorations

			if(tipDecorations != null)			
			{				
				foreach(SimpleSprite decoration in tipDecorations)			
				{
					if(null != decoration)
						decoration.Hide(doHide);			
				}
			}							
		}								
	}
	
	private void LoadTips()
	{
		if(SyberioCMSClient.InstanceExists)
		{			
			if(graphicsDict == null)
			{
				// Read as JSON through the CMS client cache only while the dictionary is still
				// unbuilt.
				BsLoadingScreenGraphics[] graphicsArray = SyberioCMSClient.Instance.GetCachedObject<BsLoadingScreenGraphics[]>(
					"LoadingTips"
					, "loadinggraphics.txt"
					, "LoadingTips/loadinggraphics", SyberioUtils.IOSettings.Json);
								
				graphicsDict = new Dictionary<string, BsLoadingScreenGraphics>();
								
				foreach(BsLoadingScreenGraphics graphics in graphicsArray)
				{
					graphics.Init();					
					// Dictionary.Add throws on a duplicate ID, so graphic IDs must be unique.
					graphicsDict.Add(graphics.ID, graphics);					
				}
			}
						
			if(tipList == null )
			{
				BsLoadingScreenTip[] tipArray = SyberioCMSClient.Instance.GetCachedObject<BsLoadingScreenTip[]>(
					"LoadingTips"
					, "loadingtips.txt"
					, "LoadingTips/loadingtips", SyberioUtils.IOSettings.Json);

				tipList = new List<BsLoadingScreenTip>();
				specificTipsLists = new Dictionary<string, List<BsLoadingScreenTip>>();
						
				foreach(BsLoadingScreenTip tip in tipArray)
				{					
					// A tip goes either into the general pool or into exactly one keyed list.
					if(string.IsNullOrEmpty(tip.Specific ))
					{
						tipList.Add(tip);
					}
					else
					{
						if( !specificTipsLists.ContainsKey(tip.Specific))
						{
							specificTipsLists[tip.Specific] = new List<BsLoadingScreenTip>(1);
						}
						
						specificTipsLists[tip.Specific].Add(tip);
					}					

					// Tips whose GraphicID has no match keep a null graphic.
					if(graphicsDict != null && graphicsDict.ContainsKey(tip.GraphicID))
					{
						tip.graphic = graphicsDict[tip.GraphicID];
					}
					
					// Upper-cased once at load, which means every tip needs non-null Text.
					tip.Text = tip.Text.ToUpper();
				}
			}
		}
	}

#region BsGUIManager.UIStateModifier

	/// <summary>
	/// Notification bars and dialogs are suppressed for as long as the screen is visible.
	/// </summary>
	public bool CanShowNotificationBar { get { return !visible; } }
	public bool CanShowNotificationDialogs { get { return !visible; } }

	public bool IsAddedToGuiManager { get; set; }

#endregion
}
