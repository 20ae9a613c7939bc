using UnityEngine;
using System.Collections;
using System;

#if UNITY_IPHONE || UNITY_ANDROID
using P31;
#endif
    public class BsMainMenu : BsEZGUI, BsGUIManager.UIStateModifier
    {
        public UIButton3D playButton = null;
        public UIButton3D startWithChaptersButton = null;
        public UIButton3D continueWithChaptersButton = null;
        public UIButton3D chapterSelectButton = null;
        public UIButton3D keroseneButton = null;
        public UIButton3D feedbackButton = null;
        public UIButton3D storyButton = null;
        public UIButton3D arenaButton = null;
        public GameObject arenaLocked = null;
        public GameObject arenaComingSoon = null;
        public UIButton3D quitButton = null;
        
        public UIButton3D[] backButtons = null;
        public UIButton3D[] chapterButtons = null;
        public UIButton3D[] difficultyButtons = null;

        public GameObject[] lockedOverlays = null;
        public Renderer[] difficultySwirlies = null;
            
        public GameObject startGroup = null;
        public GameObject selectDifficultyGroup = null;
        public GameObject selectChapterGroup = null;
        public GameObject selectChapterBtnGroup = null;
        public GameObject selectModeGroup = null;
        public GameObject selectStoryGroup = null;
        public GameObject frontMidBsTitle = null;
        public GameObject comingSoonOverlay = null;
        public GameObject socialGroup = null;
        
        public bool simpleStart = false;
        

        public View TestView = View.Title;
        public bool TestNoMenu = false;
        public bool TestMenu = false;
        
        public static BsMainMenu.View ViewOnStart = View.Title;
        
        private View prevView = View.Title;
        private View curView = View.Title;
        private View nextView = View.Title;
        private BsChapters chapterToStart = BsChapters.Count;
        private bool willBeNewGame = false;
        private BsDifficulties selectedDifficulty = BsDifficulties.Easy;
        
        private bool canPlayStartAnim = true;
        private bool canPlayDifficultyAnim = false;
        private bool canPlayChapterAnim = false;
        
        private bool musicStarted = false;
        
        private bool chapter5Mode = false;


        public enum View
        {
            None,
            Updating,
            Title,
            ModeSelect,
            StorySelect,
            Difficulty,
            ChapterSelect
        }
        
        public static BsMainMenu Instance
        {
            get
            {
                return SyberioExplicitSingletonComponent<BsMainMenu>.Instance;
            }
            set
            {
               SyberioExplicitSingletonComponent<BsMainMenu>.Instance = value; 
            }
        }
        
        public static bool InstanceExists
        {
            get
            {
                return SyberioExplicitSingletonComponent<BsMainMenu>.InstanceExists;
            }
        }
        
        public BsDifficulties SelectedDifficulty
        {
            get{ return selectedDifficulty; }
            set{ selectedDifficulty = value; }
        }

        public void Awake()
        {
            Instance = this;
        }
        
        public override void Start() 
        {
            base.Start();

            if (BsHUD.InstanceExists)
            {
                BsHUD.Instance.SetState ( BsHUD.HUDState.None );
            }

            if( BsGUIManager.InstanceExists )
            {
                BsGUIManager.Instance.AddStateModifier( this );
            }

            if( SyberioGame.InstanceExists ) 
            {
                BsGame.Instance.ResetSaveSystem();
            }

            Time.timeScale = 1.0f;
            
            if( null != storyButton )
            {
                storyButton.AddInputDelegate( StoryButtonDelegate );
            }
            if( null != arenaButton )
            {
                arenaButton.AddInputDelegate( ArenaButtonDelegate );
            }
            if( null != quitButton )
            {
                quitButton.AddInputDelegate( QuitButtonDelegate );
            }
            
            if( null != playButton )
            {
                playButton.AddInputDelegate( PlayButtonDelegate );
            }
            if( null != startWithChaptersButton )
            {
                startWithChaptersButton.AddInputDelegate( StartButtonDelegate );
            }
            if( null != continueWithChaptersButton )
            {
                continueWithChaptersButton.AddInputDelegate( ContinueButtonDelegate );
            }
            if( null != feedbackButton )
            {
                feedbackButton.AddInputDelegate( FeedbackButtonDelegate );
            }
            if( null != chapterSelectButton)
            {
                chapterSelectButton.AddInputDelegate( ChapterSelectButtonDelegate );
            }
            if( null != keroseneButton )
            {
                keroseneButton.AddInputDelegate( KeroseneButtonDelegate );
            }
           
            if( null != backButtons )  
            {
                foreach( UIButton3D backButton in backButtons ) 
                {
                    if( null != backButton  ) 
                    {
                        backButton.AddInputDelegate( BackButtonDelegate );
                    }
                }
            }
            
            if( null != chapterButtons  )  
            {
                foreach( UIButton3D chapterButton in chapterButtons )
                {
                    chapterButton.AddInputDelegate( ChapterButtonDelegate ); 
                }
            }
            
            if( null != difficultyButtons ) 
            {
                foreach( UIButton3D difficultyButton in difficultyButtons )
                {
                    difficultyButton.AddInputDelegate( DifficultyButtonDelegate );
                }
            }
            
            if( GorillaGraphManager.InstanceExists ) 
            {
                GorillaGraphManager.Instance.OnSignInComplete += SignInCompleteDelegate;
            }
            
            if( SyberioAudioManager.InstanceExists )
            {
                SyberioAudioManager.Instance.AddMissingSyberioAudioSources();
            }

            if( SyberioCMSClient.InstanceExists && SyberioCMSClient.Instance.IsBusy ) 
            {
                ShowCMSPleaseWait();
            }
            else if( TestMenu )
            {
                ShowView( TestView, true );
            }
            else
            {
                prevView = View.Title;
                CMSClientStateChangeDelegate( SyberioCMSClient.Instance.CurrentState );
            }
            
            BsFadeInOut fadeScript = BsGame.Instance.FadeScript;
            if( null != fadeScript ) 
            {
                fadeScript.Depth = 8;
            }
            
            ViewOnStart = View.Title;
        }
        
        public void Update()
        {
            if( SyberioCMSClient.InstanceExists && SyberioCMSClient.Instance.IsBusy ) 
            {
                if( curView != View.Updating )
                {
                    ShowCMSPleaseWait();
                }
            }
            else if (!musicStarted)
            {
                if (BSPlayerStats.InstanceExists && BSPlayerStats.Instance.Initialized)
                {
                    chapter5Mode = false;
                    if (BSPlayerStats.InstanceExists && BSPlayerStats.Instance.CurrentChapter == BsChapters.EP1_CP5 && BsEvilMoodController.InstanceExists)
                    {
                        if (MusicBank.InstanceExists)
                        {
                            MusicBank.Instance.Play("chapter5music");
                            chapter5Mode = true;
                        }

                        BsEvilMoodController.Instance.StartEvilMood(BsEvilMoodController.MoodType.Global , 1.0f, 0.0f, 0.9f, BsEvilMoodController.UpdateMethod.Linear);
                    }
                    else if (MusicBank.InstanceExists)
                    {
                        MusicBank.Instance.Play("menumusic");
                    }

                    musicStarted = true;
                }
            }
            else if( ! BsMessageDialog.InstanceExists || ! BsMessageDialog.Instance.IsVisible ) 
            {
                if (!UIManager.instance.blockInput)
                {
                    if( ! BsRatingsScreen.InstanceExists || ! BsRatingsScreen.Instance.IsVisible )
                    {
                        if( View.None != curView && View.Updating != curView && Input.GetKeyDown( KeyCode.Escape ) )    
                        {
                            if( View.ModeSelect == curView || View.Title == curView ) 
                            {
                                Application.Quit();
                            }
                            else if( prevView != curView  ) 
                            {
                                ShowView( prevView, false );
                            }  
                        }
                    }
                }
            }
        }
        
        public void OnDestroy()
        {
            Instance = null;

            if( null != storyButton )
            {
                storyButton.RemoveInputDelegate( StoryButtonDelegate );
            }
            if( null != quitButton )
            {
                quitButton.RemoveInputDelegate( QuitButtonDelegate );
            }
            if( null != arenaButton )
            {
                arenaButton.RemoveInputDelegate( ArenaButtonDelegate );
            }
            if( null != playButton )
            {
                playButton.RemoveInputDelegate( PlayButtonDelegate );
            }
            if( null != startWithChaptersButton )
            {
                startWithChaptersButton.RemoveInputDelegate( StartButtonDelegate );
            }
            if( null != continueWithChaptersButton )
            {
                continueWithChaptersButton.RemoveInputDelegate( ContinueButtonDelegate );
            }
            if( null != keroseneButton )
            {
                keroseneButton.RemoveInputDelegate( KeroseneButtonDelegate );
            }
            if( null != feedbackButton )
            {
                feedbackButton.RemoveInputDelegate( FeedbackButtonDelegate );
            }
            if( null != chapterSelectButton)
            {
                chapterSelectButton.RemoveInputDelegate( ChapterSelectButtonDelegate );
            }
            
            if( null != backButtons )  
            {
                foreach( UIButton3D backButton in backButtons ) 
                {
                    if( null != backButton  ) 
                    {
                        backButton.RemoveInputDelegate( BackButtonDelegate );
                    }
                }
            }
            
            if( null != chapterButtons  )  
            {
                foreach( UIButton3D chapterButton in chapterButtons )
                {
                    chapterButton.RemoveInputDelegate( ChapterButtonDelegate ); 
                }
            }
            
            if( null != difficultyButtons ) 
            {
                foreach( UIButton3D difficultyButton in difficultyButtons )
                {
                    difficultyButton.RemoveInputDelegate( DifficultyButtonDelegate );
                }
            }
            
            if( GorillaGraphManager.InstanceExists ) 
            {
                GorillaGraphManager.Instance.OnSignInComplete -= SignInCompleteDelegate;
            }
            
            if( BsGUIManager.InstanceExists )
            {
                BsGUIManager.Instance.RemoveStateModifier( this );
            }
        }
        
        protected override void OnShow() 
        {
            base.OnShow();
        }
        
        protected override void OnHide() 
        {
        }
        
        public void ShowView( View view, bool FromStart = false ) 
        {
            View saveCurView = curView;
            curView = view;
        
            Debug.Log( "Showing view " + view );
            switch( view ) 
            {
                case View.Title:
                {
                    prevView = View.Title;
                    ShowDifficultyButtons( false );
                    ShowChapterButtons( false );
                    ShowModeSelectButtons( false );
                    ShowStorySelectButtons( false );
                    ShowTitleScreenButtons( true );
                    ShowSocialButtons( true );
                    
					if( canPlayStartAnim ) 
                    {
                        if( null != playButton ) 
                        {
                            StartCoroutine( delayedStartButtons( playButton.gameObject, 0.0f ) );
                        }
                        if( null != keroseneButton) 
                        {
                            keroseneButton.transform.localPosition = new Vector3( keroseneButton.transform.localPosition.x, 0.4f, keroseneButton.transform.localPosition.z );
                        }
                        if( null != feedbackButton ) 
                        {
                            feedbackButton.transform.localPosition = new Vector3( feedbackButton.transform.localPosition.x, 0.4f, feedbackButton.transform.localPosition.z );
                        }
                        StartCoroutine( delayedFeedbackButtons( 0.5f ) );
                            
                        canPlayStartAnim = false;
                        
                        canPlayDifficultyAnim = true;
                        canPlayChapterAnim = true;
                    }
                    
                    if( BSPlayerStats.InstanceExists && BSPlayerStats.Instance.NewDifficulty ) 
                    {
                        string diffText = null;
                        switch( BSPlayerStats.Instance.CompletedDifficulty )  
                        {
                            case BsDifficulties.Medium:
                            {
                                diffText = "Plagued";
                            }break;
                            case BsDifficulties.Hard:
                            {
                                diffText = "Corrupt";
                            }break;
                            case BsDifficulties.Easy:
                            default:
                            {
                                diffText = "Sick";
                            }break;
                        }
                        
                        
                        BsMessageDialog.Instance.Show( "#END_GAME_CONTINUE_THE_FIGHT#",
                                String.Format( SyberioLocalizationManager.SLocalizeString( "#END_GAME_NEW_CHALLANGE#" ), diffText ),
                                BsMessageDialog.ButtonCombination.Ok, null );
                        
                        BSPlayerStats.Instance.NewDifficulty = false;
                    }
                }
                break;
                case View.Difficulty:
                {
                    prevView = saveCurView;
                        
                    ShowTitleScreenButtons( false );
                    ShowChapterButtons( false );
                    ShowDifficultyButtons( true );
                    ShowSocialButtons( false );
                    ShowModeSelectButtons( false );
                    ShowStorySelectButtons( false );
                    
                    if( canPlayDifficultyAnim )
                    {
                        StartCoroutine( AnimateDifficultyButtons() );
                    }
                }
                break;
                case View.ChapterSelect:
                {
                    if( FromStart ) 
                    {
                        prevView = View.ModeSelect;
                    }
                    else
                    {
                        prevView = View.Difficulty;
                    }
                        
                    ShowTitleScreenButtons( false );
                    ShowDifficultyButtons( false );
                    ShowChapterButtons( true );
					ShowSocialButtons( false );
					ShowModeSelectButtons( false );
					ShowStorySelectButtons( false );
                    
                    if( canPlayChapterAnim )
                    {
					    if( null != selectChapterBtnGroup ) 
                        {
                            StartCoroutine( chapterSelectAnim( selectChapterBtnGroup ) );
                        }
                        
                        canPlayStartAnim = true;
                        canPlayDifficultyAnim = true;
                        canPlayChapterAnim = false;
                    }

                    if( null != backButtons[ 1 ] )
                    {
                        StartCoroutine( delayedStartButtons( backButtons[ 1 ].gameObject, 0 ) );
                    }
                }
                break;
                case View.Updating:
                {
                    prevView = TestMenu ? TestView : View.Title;
                    ShowTitleScreenButtons( false );
                    ShowDifficultyButtons( false );
                    ShowChapterButtons( false );
                    ShowSocialButtons( false );
                    ShowModeSelectButtons( false );
                    ShowStorySelectButtons( false );
                }
                break;
                case View.ModeSelect:
                {
                    prevView = View.Title;
                    ShowTitleScreenButtons( false );
                    ShowDifficultyButtons( false );
                    ShowChapterButtons( false );
                    ShowSocialButtons( true );
                    ShowModeSelectButtons( true );
                    ShowStorySelectButtons( false );
                    
                    canPlayDifficultyAnim   = true;
                    
                    if( null != frontMidBsTitle )
                    {
                        frontMidBsTitle.SetActiveRecursively( false );
                    }
                }
                break;
                case View.StorySelect: 
                {
                    prevView = View.ModeSelect;
                    ShowTitleScreenButtons( false );
                    ShowDifficultyButtons( false );
                    ShowChapterButtons( false );
                    ShowSocialButtons( true );
                    ShowModeSelectButtons( false );
                    ShowStorySelectButtons( true );
                    
                    canPlayDifficultyAnim   = true;
                    
                    if( null != frontMidBsTitle )
                    {
                        frontMidBsTitle.SetActiveRecursively( false );
                    }
                }
                break;
				case View.None:
				{
					ShowTitleScreenButtons( false );
					ShowChapterButtons( false );
					ShowDifficultyButtons( false );
					ShowSocialButtons( false );
					ShowModeSelectButtons( false );
                    ShowStorySelectButtons( false );
					
					if( null != frontMidBsTitle )
					{
						frontMidBsTitle.SetActiveRecursively( false );
					}
				}
				break;
            }
            
            if( SyberioGame.InstanceExists )
            {
                BsGame.Instance.SetButtonsDefaultClickSound( null, null, null );
            }
        }
        
        private void ShowPrevView() 
        {
            ShowView( prevView, false );
        } 
        
        private void ShowModeSelectButtons( bool show ) 
        {
            if( show ) 
            {
                selectModeGroup.SetActiveRecursively( true );
                
                if( null != arenaComingSoon ) 
                {
                    arenaComingSoon.SetActiveRecursively( false );
                }
                
                bool hasArena = false;
                if( BSPlayerStats.InstanceExists && BSPlayerStats.Instance.ArenaUnlocked ) 
                {
                    hasArena = true;
                }
                
                if( hasArena ) 
                {
                    if( null != arenaLocked ) 
                    {
                        arenaLocked.SetActiveRecursively( false );
                    }
                    if( null != arenaButton ) 
                    {
                        arenaButton.controlIsEnabled = true;
                    }
                }
                else
                {
                    if( null != arenaLocked ) 
                    {
                        arenaLocked.SetActiveRecursively( true );
                    }
                    if( null != arenaButton ) 
                    {
                        arenaButton.controlIsEnabled = false;
                        SyberioGreyscaleSprite grey = arenaButton.GetComponent<SyberioGreyscaleSprite>();
                        if( null != grey )
                        {
                            grey.SetGreyscale( true );
                        }
                    }
                }
            }
            else
            {
                selectModeGroup.SetActiveRecursively( false );
            }
        }
        
        private void ShowStorySelectButtons( bool show ) 
        {
            if( show ) 
            {
                selectStoryGroup.SetActiveRecursively( true );
                
                bool hasSave = BSPlayerStats.Instance.GameInProgress;

                if( null != continueWithChaptersButton ) 
                {
                    continueWithChaptersButton.gameObject.SetActiveRecursively( hasSave );
                }
                if( null != startWithChaptersButton ) 
                {
                    startWithChaptersButton.gameObject.SetActiveRecursively( ! hasSave );
                }
            }
            else
            {
                selectStoryGroup.SetActiveRecursively( false );
            }
        }

        private void ShowTitleScreenButtons( bool show ) 
        {
            if( show )
            {
                playButton.gameObject.SetActiveRecursively( true );
            }
            else
            {
                startGroup.SetActiveRecursively( false );
            }
        }
        
        private void ShowDifficultyButtons( bool show )  
        {
            if( null != selectDifficultyGroup ) 
            {
                selectDifficultyGroup.SetActiveRecursively( show );
            }
            if( null != frontMidBsTitle )
            {
                frontMidBsTitle.SetActiveRecursively( ! show );
            }
            
            if( show && null != difficultyButtons ) 
            {
                int highestUnlocked = 0;
                if( BSPlayerStats.Instance.CompletedDifficulty != BsDifficulties.Count ) 
                { 
                    highestUnlocked = (int)BSPlayerStats.Instance.CompletedDifficulty + 1;
                }
                
                int numDifficulties = difficultyButtons.Length;
                for( int it = 0 ; it < numDifficulties ; ++it )  
                {
                    UIButton3D diffBtn = difficultyButtons[ it ];
                    
                    bool isSwirl = false;
                    if( null != diffBtn ) 
                    {
                        SyberioGreyscaleSprite grey = diffBtn.GetComponent<SyberioGreyscaleSprite>();
                        if( it <= highestUnlocked )
                        {
                            diffBtn.controlIsEnabled = true;
                            if( null != grey )
                            {
                                grey.SetGreyscale( false );
                            }
                            if( it == highestUnlocked )
                            {
                                isSwirl = true;
                            }
                            if( lockedOverlays.Length > it  && null != lockedOverlays[ it ] )
                            {
                                lockedOverlays[ it ].SetActiveRecursively( false );
                            }
                        }
                        else
                        {
                            diffBtn.controlIsEnabled = false;
                            if( null != grey )
                            {
                                grey.SetGreyscale( true );
                            }
                            
                            if( lockedOverlays.Length > it && null != lockedOverlays[ it ] )
                            {
                                lockedOverlays[ it ].SetActiveRecursively( true );
                            }
                        }
                    }
                    
                    if( difficultySwirlies.Length > it )
                    {
                        difficultySwirlies[ it ].enabled =isSwirl ;
                    }
                }
                
                for( int it = 0 ; it < difficultyButtons.Length ; ++it ) 
                {
                    difficultyButtons[ it ].gameObject.SetActiveRecursively( false );
                }
            }
        }
        
        private void ShowChapterButtons( bool show ) 
        {
            if( null != selectChapterGroup ) 
            {
                selectChapterGroup.SetActiveRecursively( show );
            }
            if( null != frontMidBsTitle )
            {
                frontMidBsTitle.SetActiveRecursively( ! show );
            }
            
            if( show && null != chapterButtons ) 
            {
                chapterToStart = BsChapters.Count;
                int highestUnlocked = TestMenu ? 5 : (int)BSPlayerStats.Instance.GetHighestUnlockedChapterForDifficulty( selectedDifficulty );
            
                int numChapters = chapterButtons.Length;
                for( int it = 0 ; it < numChapters ; ++it ) 
                {
                    UIButton3D chapterBtn = chapterButtons[ it ];
                    
                    bool isEnabled = it <= highestUnlocked;
                    
                    if( null != chapterBtn ) 
                    {
                        chapterBtn.controlIsEnabled = isEnabled;
                    }
                    
                    if( null != chapterBtn )
                    {
                        chapterBtn.gameObject.SetActiveRecursively( isEnabled );
                    }
                }
            }
        }
        
        private void ShowSocialButtons( bool show )  
        {
            if( null != socialGroup )
            {
                socialGroup.SetActiveRecursively( show );
            }
            
            if( show && null != keroseneButton && ! TestMenu) 
            {
                keroseneButton.gameObject.SetActiveRecursively( false ); 
            }
        }
        
        private void PromptToOverwrite( View view ) 
        {
            if( ! BSPlayerStats.SaveExists() || ! BSPlayerStats.Instance.GameInProgress ) 
            {
                ShowView( view, false );
            }
            else 
            {
                nextView = view;
                if( BsMessageDialog.InstanceExists ) 
                {
                    string popupText = "#POPUP_OVERWRITE#";
                    BsMessageDialog.Instance.Show( "#POPUP_OVERWRITE_HEADING#", popupText, BsMessageDialog.ButtonCombination.YesNo, YesOverwriteSaveDelegate, NoOverwriteSaveDelegate, true );
                }
            }
        }
        
        IEnumerator delayedStartButtons( GameObject go, float t )
        {
            Vector3 savedPosition = go.transform.localPosition;
            go.transform.localPosition = new Vector3( savedPosition.x, savedPosition.y - 3, savedPosition.z );
            
            yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(t));
        
        	if( null != go )
            {
	            iTween.MoveTo( go, iTween.Hash( "position", savedPosition, "islocal", true , "easetype", "easeOutExpo", "time", 0.3f, "ignoretimescale", true ) );
	        }

        }
        
        IEnumerator delayedFeedbackButtons( float t )
        {
            yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(t));
            
            if( null != keroseneButton ) 
            {
                Vector3 newPosKS = keroseneButton.transform.localPosition;
                newPosKS.y = 0.4f;
                keroseneButton.transform.localPosition = newPosKS;
                
                TweenArgsParent keroAnim = new TweenArgsParent{ name="KEROSENE_ANIM", y = -0.12f, time=0.3f, easetype = TweenArgs.EaseType.easeOutCirc, islocal = true };
                iTween.MoveTo( keroseneButton.gameObject, keroAnim );
            }
            if( null != feedbackButton ) 
            {
                Vector3 newPosFB = feedbackButton.transform.localPosition;
                newPosFB.y = 0.4f;
                feedbackButton.transform.localPosition = newPosFB;
                
                TweenArgsParent feedAnim = new TweenArgsParent{ name="FEEDBACK_ANIM", y = -0.12f, time=0.3f, easetype = TweenArgs.EaseType.easeOutCirc, islocal = true };
                iTween.MoveTo( feedbackButton.gameObject, feedAnim );
            }
        }
        
        IEnumerator chapterSelectAnim( GameObject go )
        {
            yield return null;
            
            if( null != go )
            {
                iTween.ScaleFrom(go, iTween.Hash("scale", new Vector3(0.75f, 0.75f, 0.75f),"time",0.2f, "ignoretimescale", true) );
            }
        }
        
        IEnumerator AnimateDifficultyButtons()  
        {
            if( null != UIManager.instance )
            {
                UIManager.instance.LockInput();
            }
            
            int numDifficultyButtons = difficultyButtons.Length;
            for( int it = 0 ; it < numDifficultyButtons ; ++it ) 
            {
                StartCoroutine( delayedDifficultyButtons( difficultyButtons[ it ].gameObject, it * 0.1f ) );
            }

            if( null != backButtons[ 0 ] )
            {
                StartCoroutine( delayedStartButtons( backButtons[ 0 ].gameObject, 0 ) );
            }
            
            yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));

            if( null != UIManager.instance )
            {
                UIManager.instance.UnlockInput();
            }

            canPlayStartAnim = true;
            canPlayDifficultyAnim = false;
            canPlayChapterAnim = true;
        }
        
        IEnumerator delayedDifficultyButtons( GameObject go, float t )
        {
            if( null != go )
            {
                go.transform.localScale = Vector3.one;
                go.transform.rotation = Quaternion.identity;

                yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(t));

                go.SetActiveRecursively( true );
                
                iTween.FadeTo( go, iTween.Hash( "alpha", 1.0f, "includechildren", true, "easetype", "easeInQuad", "time", 0.3f, "ignoretimescale", true ) );
                iTween.RotateFrom(go, iTween.Hash( "z", 160.0f, "islocal", true, "easetype","easeOutExpo", "time",0.3f, "ignoretimescale", true) );
                iTween.ScaleFrom(go , iTween.Hash("scale", new Vector3(3.0f, 3.0f, 3.0f),"easetype","easeOutExpo","time",0.3f, "ignoretimescale", true ) );
            }
        }
        
        private void StoryButtonDelegate( ref POINTER_INFO ptr ) 
        {
            if( UIManager.instance.blockInput )
            {
                return;
            }
            
            if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP ) 
            {
                StartCoroutine( OneFrameInputDisable() );
                if( BSPlayerStats.SaveExists() ) 
                {
                    ShowView( View.StorySelect );
                }
                else
                {
                    chapterToStart = (BsGame.Instance.startAtChapter5 ? BsChapters.EP1_CP5 : BsChapters.EP1_CP1);

                    if( simpleStart )
                    {
                        StartGame( true, BsDifficulties.Easy, BsChapters.EP1_CP1 );
                    }
                    else
                    {
                        PromptToOverwrite( View.Difficulty );
                    }
                }
            }
        }
        
        private void ArenaButtonDelegate( ref POINTER_INFO ptr ) 
        {
            if( UIManager.instance.blockInput )
            {
                return;
            }
            
            if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP &&
                BSPlayerStats.InstanceExists && BSPlayerStats.Instance.ArenaUnlocked ) 
            {
                StartCoroutine( OneFrameInputDisable() );
                StartHorde();
                
            }
        }
        
        private void QuitButtonDelegate( ref POINTER_INFO ptr ) 
        {
            if( UIManager.instance.blockInput )
            {
                return;
            }
            
            if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP ) 
            {
                Application.Quit();
            }
        }
        
        private void PlayButtonDelegate( ref POINTER_INFO ptr ) 
        {
            if( UIManager.instance.blockInput )
            {
                return;
            }
            
            if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP ) 
            {
                StartCoroutine( OneFrameInputDisable() );
                
                ShowView( View.ModeSelect );
            }
        }
        
        private void StartButtonDelegate( ref POINTER_INFO ptr ) 
        {
            if( UIManager.instance.blockInput )
            {
                return;
            }
            
            if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP ) 
            {
                StartCoroutine( OneFrameInputDisable() );
                
                chapterToStart = (BsGame.Instance.startAtChapter5 ? BsChapters.EP1_CP5 : BsChapters.EP1_CP1);

                if( simpleStart ) 
                {
                    StartGame( true, BsDifficulties.Easy, BsChapters.EP1_CP1 );
                }
                else
                {
                    PromptToOverwrite( View.Difficulty );
                }
            }
        }
        
        private void YesOverwriteSaveDelegate() 
        {
            StartCoroutine( OneFrameInputDisable() );
            
            ShowView( nextView );
        }
        
        private void NoOverwriteSaveDelegate() 
        {
            StartCoroutine( OneFrameInputDisable() );
            
            ShowPrevView();
        }
        
        private void ContinueButtonDelegate( ref POINTER_INFO ptr ) 
        {
            if( UIManager.instance.blockInput )
            {
                return;
            }
            
            if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP ) 
            {       
                StartCoroutine( OneFrameInputDisable() );
                
                Debug.Log ( "Continueclick" );
                StartGame( false, BSPlayerStats.Instance.Difficulty, BSPlayerStats.Instance.CurrentChapter );
            }
        }
        
        private void DifficultyButtonDelegate( ref POINTER_INFO ptr ) 
        {
            if( UIManager.instance.blockInput )
            {
                return;
            }
            
            if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP ) 
            {
                StartCoroutine( OneFrameInputDisable() );
                
                if( null != difficultyButtons ) 
                {
                    int curItem = 0;
                    foreach( UIButton3D diffButton in difficultyButtons ) 
                    {
                        if( diffButton == (UIButton3D)ptr.targetObj ) 
                        {
                            if( BsChapters.Count == chapterToStart ) 
                            {
                                selectedDifficulty = (BsDifficulties)curItem;                            
                                prevView = View.Difficulty;
                                ShowView( View.ChapterSelect );
                            }
                            else
                            {
                                StartGame( true, (BsDifficulties)curItem, chapterToStart );
                            }
                            
                            break;
                        }
                        ++curItem;
                    }
                }
            }
        }
        
        private void KeroseneButtonDelegate( ref POINTER_INFO ptr ) 
        {
            if( UIManager.instance.blockInput )
            {
                return;
            }
            
            if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP ) 
            {
                StartCoroutine( OneFrameInputDisable() );
                
                GorillaGraphManager.Instance.OnUiStateChange -= OnGGSUiStateChange;
                GorillaGraphManager.Instance.OnUiStateChange += OnGGSUiStateChange;
                if( GorillaGraphManager.InstanceExists )
                {
                    GorillaGraphManager.Instance.Home( string.Empty );
                }
            }
        }
        
        private void OnGGSUiStateChange( bool visible )
        {
            if( visible ) 
            {
                UIManager.instance.LockInput();
            }
            else
            {
                UIManager.instance.UnlockInput();
                GorillaGraphManager.Instance.OnUiStateChange -= OnGGSUiStateChange;
            }
        }
        
        private void FeedbackButtonDelegate( ref POINTER_INFO ptr ) 
        {
            if( UIManager.instance.blockInput )
            {
                return;
            }
            
            if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP ) 
            {
                StartCoroutine( OneFrameInputDisable() );
                
                BSUtil.SendFeedbackEmail();
            }
        }
        
        private void BackButtonDelegate( ref POINTER_INFO ptr ) 
        {
            if( UIManager.instance.blockInput )
            {
                return;
            }
            
            if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP ) 
            {
                StartCoroutine( OneFrameInputDisable() );
                
                ShowPrevView(); 
            }
        }
            
        private void ChapterSelectButtonDelegate( ref POINTER_INFO ptr ) 
        {
            if( UIManager.instance.blockInput )
            {
                return;
            }
            
            if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP ) 
            {
                StartCoroutine( OneFrameInputDisable() );

                chapterToStart = BsChapters.Count;
                PromptToOverwrite( View.Difficulty ); 
            }
        }
        
        private void ChapterButtonDelegate( ref POINTER_INFO ptr ) 
        {
            if( UIManager.instance.blockInput )
            {
                return;
            }
            
            if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP ) 
            {
                StartCoroutine( OneFrameInputDisable() );
                
                if( null != chapterButtons )  
                {
                    int curChapter = 0;
                    foreach( UIButton3D chapBtn in chapterButtons ) 
                    {
                        if( chapBtn == (UIButton3D)ptr.targetObj ) 
                        {
                            StartGame( true, selectedDifficulty, (BsChapters)curChapter );
                            break;
                        }
                        ++ curChapter;
                    }
                }
            }
        }
        
        public void StartGame( bool newGame, BsDifficulties difficulty, BsChapters chapter ) 
        {
            BsFadeInOut fadeScript = BsGame.Instance.FadeScript;
            if( null != fadeScript ) 
            {
                fadeScript.Depth = fadeScript.DefaultDepth;
            }
                
            if( MusicBank.InstanceExists ) 
            {
                if (chapter5Mode)
                {
                    SyberioSceneLoader.Instance.LoadingMusic = "chapter5music"; 
                }
                else
                {
                    MusicTrack menuTrack = MusicBank.Instance["menumusic"];
                    menuTrack.HoldTrack = true;
                    SyberioSceneLoader.Instance.LoadingMusic = "menumusic"; 
                }
            }
            
            if( ! BSPlayerStats.SaveExists() &&
                BsGUIManager.InstanceExists && newGame && BsChapters.EP1_CP1 == chapter && BsHowToPlay.InstanceExists ) 
            {
                //Need to just see how to play htp screen
                BsHowToPlay howToScreen = BsHowToPlay.Instance;
                howToScreen.difficulty = difficulty;
                howToScreen.chapter = chapter;
                BsGUIManager.Instance.ShowGUI( howToScreen, true, false );

            }
            else if( BsChapterStartScreen.InstanceExists )
            {
                selectedDifficulty = difficulty;
                chapterToStart = chapter;
                willBeNewGame = newGame;
            
                BsChapterStartScreen.Instance.SetCloseCallback( OnChapterStartDismiss );
                BsChapterStartScreen.Instance.ShowForChapter( chapter, BsDifficulties.Count );
                ShowView( View.None );
            }
            else
            {
                BsGame.Instance.StartGame( newGame, difficulty, chapter, null );
            }
        }
        
        public void StartHorde()
        {
            BsGame.Instance.StartHorde();
        }
        
        private void OnChapterStartDismiss() 
        {
            BsGame.Instance.StartGame( willBeNewGame, selectedDifficulty, chapterToStart, null );
        }
        
        private void SignInCompleteDelegate( GorillaGraphManager.Result result ) 
        {
            GorillaGraphManager.Instance.FetchLeaderboards();
        }
        
        private void ShowCMSPleaseWait()
        {
            if( BsSystemMessage.InstanceExists ) 
            {
                BsSystemMessage.Instance.ShowMessage( "#UPDATING#" , true);
                SyberioCMSClient.Instance.OnStateChange += CMSClientStateChangeDelegate;
                ShowView( View.Updating );
            }
        }
        
        //Will show prev when done 
        private void CMSClientStateChangeDelegate( SyberioCMSClient.State newState ) 
        {
            SyberioCMSClient cms = SyberioCMSClient.Instance;
            if( ! cms.IsBusy ) 
            {
                BsSystemMessage.Instance.HideMessage();
                cms.OnStateChange -= CMSClientStateChangeDelegate;
                
                if( BSPlayerStats.InstanceExists ) 
                {
                    if( null != cms.Handshake )
                    {
                        if( cms.Handshake.ResetHacked )
                        {
                            BSPlayerStats.Instance.IsHacked = false;
                        }
                        else if( BsGame.Instance.CheckForHack() || ( ! BSPlayerStats.Instance.IsHacked && cms.Handshake.IsHacked ) )
                        {
                            if( ! BSPlayerStats.Instance.DataWasLoaded && ! BsGame.Instance.CheckForHack() )
                            {
                                BSPlayerStats.Instance.IsHacked = true;
                            }
                            else
                            {
                                SyberioCMSClient.Instance.ReportHack();
                                BSPlayerStats.Instance.IsHacked = true;
                            }
                        }
                    }
                    
                    BSPlayerStats.Instance.ValidatePendingReceipts();
                }
                
                if( BsStoreItemManager.InstanceExists ) 
                {
                    BsStoreItemManager.Instance.Reset();
                }
                
                if( BsPauseMenu.InstanceExists ) 
                {
                    BsPauseMenu.Instance.Reset();
                }
                
                bool showPrev = true;
                if ( cms.Handshake != null && ! string.IsNullOrEmpty( cms.Handshake.HandshakeMessage ) )
                {
                    showPrev = ! cms.Handshake.BlockApp;
                    
                    BsMessageDialog.ButtonCombination combo = cms.Handshake.BlockApp ? BsMessageDialog.ButtonCombination.None : BsMessageDialog.ButtonCombination.Ok;
                    BsMessageDialog.Instance.Show( string.Empty, cms.Handshake.HandshakeMessage, combo );
                }

                if( showPrev ) 
                {
                    StartCoroutine( ShowPreviousWhenStatsReady() );    
                }
                else
                {
                    ShowView( View.Updating );
                }
            }
        }
        
        private void OnHackOk() 
        {
            BsGame.Instance.LoadLevel( "MainMenu", true, true, true, true );
        }
        
        private void AfterChapterStartCallback() 
        {
        }
        
        private IEnumerator ShowPreviousWhenStatsReady()
        {
            while( BSPlayerStats.InstanceExists && ! BSPlayerStats.Instance.Initialized ) 
            {
                yield return null;
            }
            
            SyberioCMSClient.Instance.GetEarnedOffers( WaitForOffersCallback, true );
        
            ShowView( prevView );
        }
        
        private void WaitForOffersCallback( SyberioCMSClient.EarnedOffers offers ) 
        {
			if( BsStoreItemManager.InstanceExists ) 
	    	{
            	BsStoreItemManager.Instance.RedeemOffers( offers, false, true );
            }
        }
        
        private IEnumerator OneFrameInputDisable() 
        {
            UIManager.instance.LockInput();
            yield return null;
            UIManager.instance.UnlockInput();
        }
        
        public bool CanShowNotificationBar
        {
            get { return false; }
        }
        
        public bool CanShowNotificationDialogs 
        {
            get { return false; }
        }
        
        public bool IsAddedToGuiManager
        {
            get;
            set;
        }
    }
