/*
 * Runs the full-screen between-wave screen of horde mode in one of three modes: choosing a perk, a
 * run summary, or an intro showing best results. ShowWithMode sets the mode and either asks
 * BsGUIManager to show the screen or, when it is already visible, runs ChangeModes. Showing fills
 * the widgets from BsHordeModeSceneController and plays PlayShowAnimations, which ends in
 * AfterShowTransition. Continuing plays PlayHideAnimations and then AfterHideTransition, which
 * resumes combat or starts a horde, while claiming the current reward runs EndOnDelay and ends the
 * game. Positions saved in Awake feed the positional tweens, and input is locked through each
 * animated sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Added to BsGUIManager as a state modifier in OnShow, which is why it implements UIStateModifier.
/// </summary>
public class HordePerkScreen : BsGUI, BsGUIManager.UIStateModifier
{
	/// <summary>
	/// Selects what SetupScreen fills in. PerkSelection uses PopulateScreenForPerks, while Summary
	/// and Intro share PopulateScreenForSummary and differ in which metric values are shown and how
	/// a missing reward is handled.
	/// </summary>
	public enum Mode
	{
		PerkSelection,
		Summary,
		Intro
	}

	/// <summary>
	/// Backed by SyberioExplicitSingletonComponent. Awake assigns it, so it is set only once this
	/// component has awoken.
	/// </summary>
	public static HordePerkScreen Instance
	{
		get
		{
			return SyberioExplicitSingletonComponent<HordePerkScreen>.Instance;
		}
		set
		{
			SyberioExplicitSingletonComponent<HordePerkScreen>.Instance = value;
		}
	}

	public static bool InstanceExists => SyberioExplicitSingletonComponent<HordePerkScreen>.InstanceExists;

	public SpriteText WaveNumber;

	public SpriteText Score;

	public SpriteText Kills;

	public SpriteText LeaderboardGoal;

	public SpriteText RightHeader;

	public SpriteText LeftHeader;

	public SpriteRoot LeftBackground;

	public SpriteRoot RightBackground;

	public GameObject LeftGroupParent;

	public GameObject RightGroupParent;

	public GameObject Header;

	public UIButton3D KeroseneButton;

	public UIButton3D InfoButton;

	public UIButton3D QuitButton;

	/// <summary>
	/// Overlay names passed to BsTutorialFullscreenOverlay by ShowTutorialForCurrentMode.
	/// PerkOverlayName is used in PerkSelection and SummaryOverlayName in the other two modes.
	/// </summary>
	public string SummaryOverlayName;

	public string PerkOverlayName;

	/// <summary>
	/// Slots for offered perks or metrics. The animation coroutines and EndOnDelay index entries 0
	/// to 2 directly, so at least three are expected, and Update walks every entry.
	/// </summary>
	public HordeScreenInfoHolder[] InfoHolders;

	/// <summary>
	/// CurrentReward is the claimable reward widget: in perk mode, clicking it runs OnRewardSelect
	/// and ends the run. NextReward previews the following reward. Their start positions are saved
	/// as SurrenderPos and ContinuePos.
	/// </summary>
	public HordePerkScreenReward CurrentReward;

	public HordePerkScreenReward NextReward;

	public HordeScreenInfoHolder AttachedPerkPrefab;

	public Transform AttachedPerkParent;

	/// <summary>
	/// Horizontal spacing, in AttachedPerkParent's local units, between icons of already attached
	/// perks. The row is centred on the parent.
	/// </summary>
	public float AttachedPerkWidth = 0.32f;

	/// <summary>
	/// Shown with the screen and hidden in OnHide. Its position is the target of the reward
	/// particles in EndOnDelay.
	/// </summary>
	public BsHUDBuyGold buyGoldHUD;

	public SpriteRoot BribeTopDetail;

	public SpriteRoot BribeBottomDetail;

	public GameObject BribeAcceptEffect;

	/// <summary>
	/// Applied in Awake to each renderer in ReplaceRenderers when both fields are assigned.
	/// </summary>
	public Shader ReplaceShader;

	public Renderer[] ReplaceRenderers;

	/// <summary>
	/// Icons cloned from AttachedPerkPrefab for attached perks. The list is rebuilt on every
	/// populate and destroyed on hide, so clones do not pile up.
	/// </summary>
	private List<HordeScreenInfoHolder> AttachedPerks;

	/// <summary>
	/// The perk slot currently highlighted. SetupScreen and OnContinueClick both clear it.
	/// </summary>
	private HordeScreenInfoHolder SelectedPerk;

	/// <summary>
	/// True while a visible screen switches mode, so AfterHideTransition rebuilds the screen
	/// instead of closing it.
	/// </summary>
	private bool ChangingStates;

	/// <summary>
	/// Tween argument sets built once in InitTweens. The In sets bring widgets to their saved
	/// positions or to full alpha, and the Out sets move or fade them away.
	/// </summary>
	private TweenArgsParent HeaderLeftAnim;

	private TweenArgsParent HeaderRightAnim;

	private TweenArgsParent KillsAnim;

	private TweenArgsParent WavesAnim;

	private TweenArgsParent LeaderboardGoalAnim;

	private TweenArgsParent Perk0Anim;

	private TweenArgsParent Perk1Anim;

	private TweenArgsParent Perk2Anim;

	private TweenArgsParent PerkEffectAnim;

	private TweenArgsParent ContinueAnim;

	private TweenArgsParent HeaderAnim;

	private TweenArgsParent ContinueAnimOut;

	private TweenArgsParent Perk0AnimOut;

	private TweenArgsParent Perk1AnimOut;

	private TweenArgsParent Perk2AnimOut;

	private TweenArgsParent HeaderAnimOut;

	private TweenArgsParent SurrenderAnim;

	private TweenArgsParent SurrenderAnimOut;

	private TweenArgsParent SurrenderAnimOut2;

	private TweenArgsParent ContinueAnimOut2;

	private TweenArgsParent BribeTopAnim;

	private TweenArgsParent BribeTopAnimOut;

	private TweenArgsParent BribeBottomAnim;

	private TweenArgsParent BribeBottomAnimOut;

	private TweenArgsParent BackgroundMainAnim;

	private TweenArgsParent BackgroundMainAnimOut;

	private TweenArgsParent BgGlowAnim;

	private TweenArgsParent BgGlowAnimOut;

	private TweenArgsParent BribeEffectAnim;

	private TweenArgsParent BribeEffectAnimOut;

	private TweenArgsParent QuitButtonAnim;

	private TweenArgsParent QuitButtonAnimOut;

	/// <summary>
	/// Local positions captured in Awake before any animation moves the widgets. The show and hide
	/// sequences offset widgets from these positions and return them to them.
	/// </summary>
	private Vector3 HeaderPos;

	private Vector3 HeaderLeftPos;

	private Vector3 HeaderRightPos;

	private Vector3 ContinuePos;

	private Vector3 SurrenderPos;

	private Vector3 QuitPos;

	public GameObject SurrenderBackground;

	public GameObject HeaderLeft;

	public GameObject HeaderRight;

	public GameObject KillsContainer;

	public GameObject WaveContainer;

	public GameObject PerkGlow;

	public GameObject BackgroundMain;

	public BsGoldPurchaseFX surrenderParticles;

	/// <summary>
	/// Part of the state modifier added in OnShow. Both properties are false while the screen is
	/// visible.
	/// </summary>
	public bool CanShowNotificationBar => !visible;

	public bool CanShowNotificationDialogs => !visible;

	public bool IsAddedToGuiManager
	{
		get;
		set;
	}

	public Mode PreviousMode
	{
		get;
		private set;
	}

	public Mode CurrentMode
	{
		get;
		private set;
	}

	/// <summary>
	/// PreviousMode keeps the mode held before this call. On a visible screen, ChangingStates is
	/// set so that the AfterHideTransition run by ChangeModes rebuilds the screen in the new mode.
	/// Otherwise, BsGUIManager.ShowGUI is asked to display the screen.
	/// </summary>
	public void ShowWithMode(Mode DisplayMode)
	{
		PreviousMode = CurrentMode;
		CurrentMode = DisplayMode;
		if (IsVisible)
		{
			ChangingStates = true;
			StartCoroutine(ChangeModes());
		}
		else
		{
			ChangingStates = false;
			SyberioExplicitSingletonComponent<BsGUIManager>.Instance.ShowGUI(this);
		}
	}

	/// <summary>
	/// SavePositions must run before InitTweens, because the tween args copy the saved Vector3
	/// values when they are built; reversing the order would bake zero vectors into every
	/// positional tween. Reading material gives each listed renderer its own material instance,
	/// whose shader is swapped and whose _FadeOpacity is set to 0.
	/// </summary>
	public void Awake()
	{
		Instance = this;
		ShouldPause = true;
		SavePositions();
		InitTweens();
		if (ReplaceRenderers != null && ReplaceShader != null)
		{
			for (int i = 0; i < ReplaceRenderers.Length; i++)
			{
				ReplaceRenderers[i].material.shader = ReplaceShader;
				ReplaceRenderers[i].material.SetFloat("_FadeOpacity", 0f);
			}
		}
	}

	protected override void OnShow()
	{
		base.OnShow();
		SyberioExplicitSingletonComponent<BsGUIManager>.Instance.AddStateModifier(this);
		// Each input delegate added here is removed in OnHide, so each showing holds one
		// subscription per button.
		if (KeroseneButton != null)
		{
			KeroseneButton.AddInputDelegate(KeroseneButtonDelegate);
		}
		if (InfoButton != null)
		{
			InfoButton.AddInputDelegate(HelpButtonDelegate);
		}
		if (QuitButton != null)
		{
			((ControlBase)QuitButton).AddInputDelegate(OnQuitBtnClick);
		}
		// Depth is raised to 8 while the screen is up. OnHide, AfterHideTransition and
		// PlayHideAnimations set it back to DefaultDepth.
		BsFadeInOut fadeScript = BsGame.Instance.FadeScript;
		if (fadeScript != null)
		{
			fadeScript.Depth = 8f;
		}
		// When a HUD exists, it is put into its None state and its pause button is hidden while
		// this screen covers it.
		if (SyberioExplicitSingletonComponent<BsHUD>.InstanceExists)
		{
			BsHUD hUD = SyberioExplicitSingletonComponent<BsHUD>.Instance;
			hUD.SetState(BsHUD.HUDState.None);
			if (hUD.pauseBtn != null)
			{
				hUD.pauseBtn.HidePause();
			}
		}
		SetupScreen();
	}

	/// <summary>
	/// Shared by OnShow and by the mode-change path of AfterHideTransition. Any exception stops the
	/// remaining steps, including the show animation, and is only logged, not rethrown.
	/// </summary>
	private void SetupScreen()
	{
		try
		{
			base.gameObject.SetActiveRecursively(true);
			SelectedPerk = null;
			switch (CurrentMode)
			{
			case Mode.PerkSelection:
				PopulateScreenForPerks();
				break;
			case Mode.Summary:
			case Mode.Intro:
				PopulateScreenForSummary();
				break;
			}
			// The scene timescale is reset here. The animations below use real-time waits and
			// ignoretimescale tweens, so they do not depend on the timescale.
			if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
			{
				SyberioExplicitSingletonComponent<BsSceneController>.Instance.ResetTimescale();
			}
			// The reward-claim effects, the leaderboard goal and the kerosene button start hidden.
			// EndOnDelay turns the bribe effects and particles back on when a reward is claimed.
			if (null != surrenderParticles)
			{
				surrenderParticles.gameObject.SetActiveRecursively(state: false);
			}
			if (null != BribeBottomDetail)
			{
				BribeBottomDetail.gameObject.SetActiveRecursively(state: false);
			}
			if (null != BribeTopDetail)
			{
				BribeTopDetail.gameObject.SetActiveRecursively(state: false);
			}
			if (null != BribeAcceptEffect)
			{
				BribeAcceptEffect.SetActiveRecursively(state: false);
			}
			if (null != LeaderboardGoal)
			{
				LeaderboardGoal.gameObject.SetActiveRecursively(state: false);
			}
			if (null != KeroseneButton)
			{
				KeroseneButton.gameObject.SetActiveRecursively(state: false);
			}
			StartCoroutine(PlayShowAnimations());
			if (buyGoldHUD != null)
			{
				buyGoldHUD.Show();
			}
		}
		catch (Exception ex)
		{
			Debug.LogError(ex.ToString());
		}
	}

	/// <summary>
	/// Undoes OnShow: removes the delegates, hides the gold HUD, destroys the attached perk clones
	/// and re-enables the scene camera.
	/// </summary>
	protected override void OnHide()
	{
		Debug.Log("Hiding perk screen");
		base.OnHide();
		if (KeroseneButton != null)
		{
			KeroseneButton.RemoveInputDelegate(KeroseneButtonDelegate);
		}
		if (InfoButton != null)
		{
			InfoButton.RemoveInputDelegate(HelpButtonDelegate);
		}
		if (QuitButton != null)
		{
			((ControlBase)QuitButton).RemoveInputDelegate(OnQuitBtnClick);
		}
		if (buyGoldHUD != null)
		{
			buyGoldHUD.Hide();
		}
		base.gameObject.SetActiveRecursively(state: false);
		if (AttachedPerks != null)
		{
			for (int i = 0; i < AttachedPerks.Count; i++)
			{
				UnityEngine.Object.Destroy(AttachedPerks[i].gameObject);
			}
			AttachedPerks.Clear();
		}
		if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera != null)
		{
			SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera.camera.enabled = true;
		}
		// The fade depth is restored, with an instant black, only when the pause menu is the GUI
		// now current.
		if (SyberioExplicitSingletonComponent<BsGUIManager>.Instance.CurrentGUI is BsPauseMenu)
		{
			BsFadeInOut fadeScript = BsGame.Instance.FadeScript;
			if (fadeScript != null)
			{
				fadeScript.Depth = fadeScript.DefaultDepth;
				fadeScript.InstantBlack();
			}
		}
	}

	/// <summary>
	/// Fills the screen for perk choice from the live run: current wave, current score and kills,
	/// surrender and continue headers, up to three offered perks and the reward widgets. Returns
	/// without changes if the horde scene controller, its combat controller or its metrics are
	/// missing.
	/// </summary>
	private void PopulateScreenForPerks()
	{
		if (!BsHordeModeSceneController.InstanceExists || BsHordeModeSceneController.Instance.CombatController == null || BsHordeModeSceneController.Instance.Metrics == null)
		{
			return;
		}
		BsHordeModeSceneController instance = BsHordeModeSceneController.Instance;
		BsHordeCombatController combatController = instance.CombatController;
		HordeModeMetrics metrics = instance.Metrics;
		if (WaveNumber != null)
		{
			WaveNumber.Text = string.Format("{0}", combatController.CurrentWave);
		}
		if (Score != null)
		{
			Score.Text = string.Format("{0}", (int)metrics.GetMetricCurrentValue(HordeModeMetrics.MetricTypes.Score));
		}
		if (Kills != null)
		{
			Kills.Text = string.Format("{0}", (int)metrics.GetMetricCurrentValue(HordeModeMetrics.MetricTypes.Kills));
		}
		if (LeftHeader != null)
		{
			LeftHeader.Text = SyberioLocalizationManager.SLocalizeString("#BUTTON_SURRENDER#").ToUpperInvariant();
		}
		if (RightHeader != null)
		{
			RightHeader.Text = SyberioLocalizationManager.SLocalizeString("#BUTTON_CONTINUE#").ToUpperInvariant();
		}
		// The quit button is hidden in this mode.
		if (QuitButton != null)
		{
			((ControlBase)QuitButton).gameObject.SetActiveRecursively(state: false);
		}
		// Slot i shows CurrentPerkSelection[i] and becomes clickable. A slot with no matching perk
		// loses its handler and is deactivated; for example, slot 2 when only two perks are
		// offered.
		for (int i = 0; i < 3 && i < InfoHolders.Length; i++)
		{
			HordeScreenInfoHolder hordeScreenInfoHolder = InfoHolders[i];
			if (hordeScreenInfoHolder != null)
			{
				if (instance.CurrentPerkSelection != null && instance.CurrentPerkSelection.Count > i)
				{
					hordeScreenInfoHolder.DisplayPerk(instance.CurrentPerkSelection[i], false);
					hordeScreenInfoHolder.OnClick = OnPerkSelect;
				}
				else
				{
					hordeScreenInfoHolder.OnClick = null;
					hordeScreenInfoHolder.gameObject.SetActiveRecursively(state: false);
				}
			}
		}
		// Clones from a previous populate are destroyed before new ones are made, so repeated mode
		// changes do not stack icons.
		if (AttachedPerks == null)
		{
			AttachedPerks = new List<HordeScreenInfoHolder>();
		}
		else
		{
			for (int j = 0; j < AttachedPerks.Count; j++)
			{
				UnityEngine.Object.Destroy(AttachedPerks[j].gameObject);
			}
			AttachedPerks.Clear();
		}
		List<HordeModePerkManager.HordeModePerk> allPerks = instance.PerkManager.AllPerks;
		for (int k = 0; k < allPerks.Count; k++)
		{
			HordeModePerkManager.HordeModePerk hordeModePerk = allPerks[k];
			if (hordeModePerk.IsAttached)
			{
				HordeScreenInfoHolder hordeScreenInfoHolder2 = (HordeScreenInfoHolder)UnityEngine.Object.Instantiate(AttachedPerkPrefab);
				if (hordeScreenInfoHolder2 != null)
				{
					hordeScreenInfoHolder2.DisplayPerk(hordeModePerk, true);
					AttachedPerks.Add(hordeScreenInfoHolder2);
				}
			}
		}
		// Icons are centred on AttachedPerkParent using x = width*l - (count-1)*width/2. With
		// three icons and a width of 0.32 this gives -0.32, 0 and 0.32; a single icon sits at 0.
		for (int l = 0; l < AttachedPerks.Count; l++)
		{
			HordeScreenInfoHolder hordeScreenInfoHolder3 = AttachedPerks[l];
			hordeScreenInfoHolder3.transform.parent = AttachedPerkParent;
			Vector3 localPosition = new Vector3(AttachedPerkWidth * (float)l - (float)(AttachedPerks.Count - 1) * AttachedPerkWidth * 0.5f, 0f, 0f);
			hordeScreenInfoHolder3.transform.localPosition = localPosition;
		}
		HordeModeRewardManager rewardManager = instance.RewardManager;
		if (rewardManager != null)
		{
			// The current reward is clickable only in this mode, where a click runs
			// OnRewardSelect. With no current reward, the widget is hidden and unclickable.
			// NextReward is display only.
			if (CurrentReward != null)
			{
				if (rewardManager.CurrentReward != null)
				{
					CurrentReward.gameObject.SetActiveRecursively(state: true);
					CurrentReward.DisplayReward(rewardManager.CurrentReward);
					CurrentReward.OnClick = OnRewardSelect;
				}
				else
				{
					CurrentReward.gameObject.SetActiveRecursively(state: false);
					CurrentReward.OnClick = null;
				}
			}
			if (NextReward != null)
			{
				if (rewardManager.NextReward != null)
				{
					NextReward.gameObject.SetActiveRecursively(state: true);
					NextReward.DisplayReward(rewardManager.NextReward);
				}
				else
				{
					NextReward.gameObject.SetActiveRecursively(state: false);
				}
			}
		}
	}

	/// <summary>
	/// Fills the screen for Summary and Intro, returning early under the same missing-controller
	/// conditions as the perk version. Intro shows the best-ever waves completed, score and kills.
	/// Summary shows the current wave with the previous values of score and kills.
	/// </summary>
	private void PopulateScreenForSummary()
	{
		if (!BsHordeModeSceneController.InstanceExists || BsHordeModeSceneController.Instance.CombatController == null || BsHordeModeSceneController.Instance.Metrics == null)
		{
			return;
		}
		BsHordeModeSceneController instance = BsHordeModeSceneController.Instance;
		BsHordeCombatController combatController = instance.CombatController;
		HordeModeMetrics metrics = instance.Metrics;
		if (CurrentMode == Mode.Intro)
		{
			if (WaveNumber != null)
			{
				WaveNumber.Text = string.Format("{0}", (int)metrics.GetMetricBestValue(HordeModeMetrics.MetricTypes.WavesCompleted));
			}
			if (Score != null)
			{
				Score.Text = string.Format("{0}", (int)metrics.GetMetricBestValue(HordeModeMetrics.MetricTypes.Score));
			}
			if (Kills != null)
			{
				Kills.Text = string.Format("{0}", (int)metrics.GetMetricBestValue(HordeModeMetrics.MetricTypes.Kills));
			}
		}
		else
		{
			if (WaveNumber != null)
			{
				WaveNumber.Text = string.Format("{0}", combatController.CurrentWave);
			}
			if (Score != null)
			{
				Score.Text = string.Format("{0}", (int)metrics.GetMetricPreviousValue(HordeModeMetrics.MetricTypes.Score));
			}
			if (Kills != null)
			{
				Kills.Text = string.Format("{0}", (int)metrics.GetMetricPreviousValue(HordeModeMetrics.MetricTypes.Kills));
			}
		}
		if (LeftHeader != null)
		{
			LeftHeader.Text = SyberioLocalizationManager.SLocalizeString("#BUTTON_LAST_REWARD#").ToUpperInvariant();
		}
		if (RightHeader != null)
		{
			RightHeader.Text = SyberioLocalizationManager.SLocalizeString("#BUTTON_START#").ToUpperInvariant();
		}
		// Attached perk icons are rebuilt and laid out the same way as in PopulateScreenForPerks.
		if (AttachedPerks == null)
		{
			AttachedPerks = new List<HordeScreenInfoHolder>();
		}
		else
		{
			for (int i = 0; i < AttachedPerks.Count; i++)
			{
				UnityEngine.Object.Destroy(AttachedPerks[i].gameObject);
			}
			AttachedPerks.Clear();
		}
		List<HordeModePerkManager.HordeModePerk> allPerks = instance.PerkManager.AllPerks;
		for (int j = 0; j < allPerks.Count; j++)
		{
			HordeModePerkManager.HordeModePerk hordeModePerk = allPerks[j];
			if (hordeModePerk.IsAttached)
			{
				HordeScreenInfoHolder hordeScreenInfoHolder = (HordeScreenInfoHolder)UnityEngine.Object.Instantiate(AttachedPerkPrefab);
				if (hordeScreenInfoHolder != null)
				{
					hordeScreenInfoHolder.DisplayPerk(hordeModePerk, true);
					AttachedPerks.Add(hordeScreenInfoHolder);
				}
			}
		}
		for (int k = 0; k < AttachedPerks.Count; k++)
		{
			HordeScreenInfoHolder hordeScreenInfoHolder2 = AttachedPerks[k];
			hordeScreenInfoHolder2.transform.parent = AttachedPerkParent;
			Vector3 localPosition = new Vector3(AttachedPerkWidth * (float)k - (float)(AttachedPerks.Count - 1) * AttachedPerkWidth * 0.5f, 0f, 0f);
			hordeScreenInfoHolder2.transform.localPosition = localPosition;
		}
		// The slots show metrics instead of perks: slot 0 takes AllMetrics[8], slot 1
		// AllMetrics[7] and slot 2 AllMetrics[3]. The second DisplayMetric argument is true only
		// in Summary, and every slot is made unclickable.
		if (metrics != null)
		{
			for (int l = 0; l < 3 && l < InfoHolders.Length; l++)
			{
				HordeModeMetrics.Metric metric;
				switch (l)
				{
				default:
					metric = metrics.AllMetrics[8];
					break;
				case 1:
					metric = metrics.AllMetrics[7];
					break;
				case 2:
					metric = metrics.AllMetrics[3];
					break;
				}
				HordeScreenInfoHolder hordeScreenInfoHolder3 = InfoHolders[l];
				if (hordeScreenInfoHolder3 != null)
				{
					hordeScreenInfoHolder3.DisplayMetric(metric, CurrentMode == Mode.Summary);
					hordeScreenInfoHolder3.OnClick = null;
				}
			}
		}
		HordeModeRewardManager rewardManager = instance.RewardManager;
		if (rewardManager != null)
		{
			if (NextReward != null)
			{
				if (rewardManager.NextReward != null)
				{
					NextReward.gameObject.SetActiveRecursively(state: true);
					NextReward.DisplayReward(rewardManager.NextReward);
				}
				else
				{
					NextReward.gameObject.SetActiveRecursively(state: false);
				}
			}
			// Without a CurrentReward widget, the method stops here.
			if (!(CurrentReward != null))
			{
				return;
			}
			// CurrentReward shows the last claimed reward if there is one. Without one, it is
			// hidden in Intro and shows the no-reward state in Summary. In every case it ends up
			// unclickable.
			if (rewardManager.LastSelectedReward != null)
			{
				CurrentReward.gameObject.SetActiveRecursively(state: true);
				CurrentReward.DisplayReward(rewardManager.LastSelectedReward);
			}
			else if (CurrentMode == Mode.Intro)
			{
				CurrentReward.gameObject.SetActiveRecursively(state: false);
			}
			else
			{
				CurrentReward.DisplayNoReward();
			}
			CurrentReward.OnClick = null;
		}
	}

	/// <summary>
	/// Logs the claim with the displayed wave text, then starts EndOnDelay, which awards the reward
	/// and ends the game.
	/// </summary>
	private void OnRewardSelect(HordePerkScreenReward Reward)
	{
		BSAnalyticsAgent.Instance.LogEvent("Selected reward " + Reward, "Arena", "Perk screen", null, new string[,] { { "Wave", WaveNumber.Text } });
		StartCoroutine(EndOnDelay(Reward));
	}

	/// <summary>
	/// Keeps only one slot highlighted: the old slot is deselected before the new one is selected
	/// and its sound is played. PlayShowAnimations greys NextReward in perk mode; picking a perk
	/// turns it back to colour.
	/// </summary>
	private void OnPerkSelect(HordeScreenInfoHolder Perk)
	{
		if (SelectedPerk != null)
		{
			SelectedPerk.SetSelected(false, false);
		}
		SelectedPerk = Perk;
		Perk.SetSelected(true, false);
		SoundBank.Play(Perk.Perk.SoundName);
		if (SelectedPerk != null)
		{
			MakeGrey(NextReward.gameObject, tf: false);
		}
	}

	/// <summary>
	/// In perk mode, a selected perk that passes CanApply is applied and the screen hides.
	/// Otherwise, a not-enough-currency dialog asks for spirit stones at RushCost when the rush
	/// price is showing, or for gold at Cost. SelectedPerk is cleared in either case, so after the
	/// dialog the player must pick again. Summary and Intro simply hide the screen.
	/// </summary>
	private void OnContinueClick()
	{
		switch (CurrentMode)
		{
		case Mode.PerkSelection:
			if (SelectedPerk != null)
			{
				if (SelectedPerk.CanApply())
				{
					BSAnalyticsAgent.Instance.LogEvent("Selected perk " + SelectedPerk, "Arena", "Perk screen", null, new string[,] { { "Wave", WaveNumber.Text } });
					SelectedPerk.Apply();
					StartCoroutine(PlayHideAnimations());
				}
				else if (BsMessageDialog.InstanceExists)
				{
					BsPauseMenu.BuyCurrencyReturnLocation buyCurrencyReturnLocation = new BsPauseMenu.BuyCurrencyReturnLocation();
					buyCurrencyReturnLocation.PerkPurchase = true;
					if (SelectedPerk.ShowingRushCost)
					{
						buyCurrencyReturnLocation.Currency = BsIAP.SpiritStone;
						buyCurrencyReturnLocation.MinAmount = SelectedPerk.Perk.RushCost;
					}
					else
					{
						buyCurrencyReturnLocation.Currency = BsIAP.Gold;
						buyCurrencyReturnLocation.MinAmount = SelectedPerk.Perk.Cost;
					}
					buyCurrencyReturnLocation.PurchaseName = SelectedPerk.Perk.NextLevelName;
					BsMessageDialog.Instance.ShowNotEnoughCurrencyDialog(buyCurrencyReturnLocation);
				}
			}
			SelectedPerk = null;
			break;
		case Mode.Summary:
		case Mode.Intro:
			StartCoroutine(PlayHideAnimations());
			break;
		}
	}

	/// <summary>
	/// Reacts to taps only while UIManager input is not blocked. Removing the handler before adding
	/// it keeps a single subscription across repeated taps.
	/// </summary>
	private void KeroseneButtonDelegate(ref POINTER_INFO ptr)
	{
		if (!UIManager.instance.blockInput && ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.OnUiStateChange -= OnGGSUiStateChange;
			SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.OnUiStateChange += OnGGSUiStateChange;
			if (SyberioExplicitSingletonComponent<GorillaGraphManager>.InstanceExists)
			{
				SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.Home(string.Empty);
			}
		}
	}

	/// <summary>
	/// A tap replays the tutorial overlay for the current mode, provided the overlay singleton
	/// exists and input is not blocked.
	/// </summary>
	private void HelpButtonDelegate(ref POINTER_INFO ptr)
	{
		if (!UIManager.instance.blockInput && ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && BsTutorialFullscreenOverlay.InstanceExists)
		{
			ShowTutorialForCurrentMode();
		}
	}

	/// <summary>
	/// A tap opens a yes/no dialog; confirming it runs OnConfirmQuitBtnClick.
	/// </summary>
	private void OnQuitBtnClick(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && BsMessageDialog.InstanceExists)
		{
			BsMessageDialog.Instance.Show("#MESSAGE_RETURN_TO_MENU_TITLE#", "#MESSAGE_RETURN_TO_MENU#", BsMessageDialog.ButtonCombination.YesNo, OnConfirmQuitBtnClick, null, false);
		}
	}

	/// <summary>
	/// Records the quit with analytics and loads the MainMenu level.
	/// </summary>
	private void OnConfirmQuitBtnClick()
	{
		BSAnalyticsAgent.Instance.LogPlayerQuit();
		BsGame.Instance.LoadLevel("MainMenu", true);
	}

	/// <summary>
	/// End of every hide path. While ChangingStates is set, it clears the flag and rebuilds the
	/// screen in the new mode, leaving it visible. Otherwise it closes the screen, restores the
	/// fade, destroys the attached icons, hands the screen back to BsGUIManager and sets the camera
	/// to follow its target again.
	/// </summary>
	private void AfterHideTransition()
	{
		if (ChangingStates)
		{
			ChangingStates = false;
			SetupScreen();
			return;
		}
		base.gameObject.SetActiveRecursively(state: false);
		BsFadeInOut fadeScript = BsGame.Instance.FadeScript;
		if (fadeScript != null)
		{
			fadeScript.Depth = fadeScript.DefaultDepth;
			fadeScript.Reset();
		}
		if (AttachedPerks != null)
		{
			for (int i = 0; i < AttachedPerks.Count; i++)
			{
				UnityEngine.Object.Destroy(AttachedPerks[i].gameObject);
			}
			AttachedPerks.Clear();
		}
		SyberioExplicitSingletonComponent<BsGUIManager>.Instance.HideGUI(this);
		if (BsHordeModeSceneController.InstanceExists)
		{
			BsHordeModeSceneController instance = BsHordeModeSceneController.Instance;
			Camera camera = instance.CurrentCamera;
			if (camera != null)
			{
				camera.GetComponent<CameraController>().CurrentCameraState = CameraController.CameraStateLabel.FollowTarget;
				camera.enabled = true;
			}
			// Leaving perk selection resumes the combat controller; leaving Summary or Intro
			// starts a new horde.
			switch (CurrentMode)
			{
			case Mode.PerkSelection:
				instance.ActivateCombatController();
				break;
			default:
				instance.StartHorde();
				break;
			}
		}
	}

	/// <summary>
	/// Runs when the show sequence finishes. For Summary and Intro, it prepares a new horde and
	/// snaps the camera to the scene's CameraPosition. In every mode it then disables the camera
	/// while the screen covers the scene.
	/// </summary>
	private void AfterShowTransition()
	{
		if (BsHordeModeSceneController.InstanceExists)
		{
			BsHordeModeSceneController instance = BsHordeModeSceneController.Instance;
			Camera camera = instance.CurrentCamera;
			if (CurrentMode != Mode.PerkSelection)
			{
				instance.PrepareForNewHorde();
				if (camera != null)
				{
					CameraController component = camera.GetComponent<CameraController>();
					component.SnapToPosition(instance.CameraPosition.position);
					component.SnapToLookAtDirection(instance.CameraPosition.forward);
					component.SetInteractCameraState(instance.CameraPosition);
				}
			}
			if (camera != null)
			{
				camera.enabled = false;
			}
		}
		// The first visit to each kind of screen shows its tutorial: Arena2 for perk selection and
		// Arena1 for the others. The tutorial is marked completed right after the overlay is
		// shown, so it appears only once.
		if (CurrentMode == Mode.PerkSelection)
		{
			if (!BsTutorialManager.TutorialCompleted(BsTutorialManager.TutorialType.Arena2))
			{
				BsTutorialManager.SetTutorialStarted(BsTutorialManager.TutorialType.Arena2);
				ShowTutorialForCurrentMode();
				BsTutorialManager.SetTutorialCompleted(BsTutorialManager.TutorialType.Arena2);
			}
		}
		else if (!BsTutorialManager.TutorialCompleted(BsTutorialManager.TutorialType.Arena1))
		{
			BsTutorialManager.SetTutorialStarted(BsTutorialManager.TutorialType.Arena1);
			ShowTutorialForCurrentMode();
			BsTutorialManager.SetTutorialCompleted(BsTutorialManager.TutorialType.Arena1);
		}
	}

	/// <summary>
	/// Input stays locked while the kerosene UI reports itself visible. When it reports hidden,
	/// input is unlocked and this handler detaches itself.
	/// </summary>
	private void OnGGSUiStateChange(bool visible)
	{
		if (visible)
		{
			UIManager.instance.LockInput();
			return;
		}
		UIManager.instance.UnlockInput();
		SyberioExplicitSingletonComponent<GorillaGraphManager>.Instance.OnUiStateChange -= OnGGSUiStateChange;
	}

	private void ShowTutorialForCurrentMode()
	{
		if (CurrentMode == Mode.PerkSelection)
		{
			BsTutorialFullscreenOverlay.Instance.ShowOverlay(PerkOverlayName);
		}
		else
		{
			BsTutorialFullscreenOverlay.Instance.ShowOverlay(SummaryOverlayName);
		}
	}

	/// <summary>
	/// Every referenced widget must be assigned, because these transforms are read without null
	/// checks.
	/// </summary>
	private void SavePositions()
	{
		HeaderPos = Header.transform.localPosition;
		HeaderLeftPos = HeaderLeft.transform.localPosition;
		HeaderRightPos = HeaderRight.transform.localPosition;
		ContinuePos = NextReward.transform.localPosition;
		SurrenderPos = CurrentReward.transform.localPosition;
		QuitPos = QuitButton.transform.localPosition;
	}

	/// <summary>
	/// Durations are in seconds of real time (ignoretimescale), and positional tweens are local.
	/// The out positions are offsets from the saved ones: ContinueAnimOut slides 4.5 units left,
	/// HeaderAnimOut rises 0.4, SurrenderAnimOut2 and QuitButtonAnimOut move 1 left, and
	/// ContinueAnimOut2 moves 1 right. SurrenderAnimOut scales back to 1.
	/// </summary>
	private void InitTweens()
	{
		HeaderAnim = new TweenArgsParent
		{
			position = HeaderPos,
			time = 0.3f,
			islocal = true,
			ignoretimescale = true,
			easetype = TweenArgs.EaseType.easeInOutExpo
		};
		HeaderLeftAnim = new TweenArgsParent
		{
			position = HeaderLeftPos,
			time = 0.3f,
			islocal = true,
			ignoretimescale = true,
			easetype = TweenArgs.EaseType.easeInOutExpo
		};
		HeaderRightAnim = new TweenArgsParent
		{
			position = HeaderRightPos,
			time = 0.3f,
			islocal = true,
			ignoretimescale = true,
			easetype = TweenArgs.EaseType.easeInOutExpo
		};
		KillsAnim = new TweenArgsParent
		{
			alpha = 1f,
			time = 0.4f,
			ignoretimescale = true
		};
		WavesAnim = new TweenArgsParent
		{
			alpha = 1f,
			time = 0.4f,
			ignoretimescale = true
		};
		LeaderboardGoalAnim = new TweenArgsParent
		{
			alpha = 1f,
			time = 0.4f,
			ignoretimescale = true
		};
		Perk0Anim = new TweenArgsParent
		{
			alpha = 1f,
			time = 0.4f,
			includechildren = true,
			ignoretimescale = true
		};
		Perk1Anim = new TweenArgsParent
		{
			alpha = 1f,
			time = 0.4f,
			includechildren = true,
			ignoretimescale = true
		};
		Perk2Anim = new TweenArgsParent
		{
			alpha = 1f,
			time = 0.4f,
			includechildren = true,
			ignoretimescale = true
		};
		ContinueAnim = new TweenArgsParent
		{
			position = ContinuePos,
			time = 0.3f,
			islocal = true,
			ignoretimescale = true,
			easetype = TweenArgs.EaseType.easeInOutExpo
		};
		Perk0AnimOut = new TweenArgsParent
		{
			alpha = 0f,
			time = 0.4f,
			includechildren = true,
			ignoretimescale = true,
			easetype = TweenArgs.EaseType.linear
		};
		Perk1AnimOut = new TweenArgsParent
		{
			alpha = 0f,
			time = 0.4f,
			includechildren = true,
			ignoretimescale = true,
			easetype = TweenArgs.EaseType.linear
		};
		Perk2AnimOut = new TweenArgsParent
		{
			alpha = 0f,
			time = 0.4f,
			includechildren = true,
			ignoretimescale = true,
			easetype = TweenArgs.EaseType.linear
		};
		ContinueAnimOut = new TweenArgsParent
		{
			position = ContinuePos - 4.5f * Vector3.right,
			time = 0.3f,
			islocal = true,
			ignoretimescale = true,
			easetype = TweenArgs.EaseType.easeInOutExpo
		};
		HeaderAnimOut = new TweenArgsParent
		{
			position = HeaderPos + 0.4f * Vector3.up,
			time = 0.3f,
			islocal = true,
			ignoretimescale = true,
			easetype = TweenArgs.EaseType.easeInOutExpo
		};
		SurrenderAnim = new TweenArgsParent
		{
			position = SurrenderPos,
			time = 0.2f,
			islocal = true,
			ignoretimescale = true,
			easetype = TweenArgs.EaseType.easeOutExpo
		};
		SurrenderAnimOut = new TweenArgsParent
		{
			scale = new Vector3(1f, 1f, 1f),
			time = 0.5f,
			islocal = true,
			ignoretimescale = true,
			easetype = TweenArgs.EaseType.easeInOutExpo
		};
		SurrenderAnimOut2 = new TweenArgsParent
		{
			position = SurrenderPos - 1f * Vector3.right,
			time = 0.2f,
			islocal = true,
			ignoretimescale = true,
			easetype = TweenArgs.EaseType.easeOutExpo
		};
		ContinueAnimOut2 = new TweenArgsParent
		{
			position = ContinuePos + Vector3.right,
			time = 0.2f,
			islocal = true,
			ignoretimescale = true,
			easetype = TweenArgs.EaseType.easeOutExpo
		};
		BribeTopAnim = new TweenArgsParent
		{
			alpha = 1f,
			time = 0.5f,
			ignoretimescale = true
		};
		BribeTopAnimOut = new TweenArgsParent
		{
			alpha = 0f,
			time = 0.5f,
			ignoretimescale = true
		};
		BribeBottomAnim = new TweenArgsParent
		{
			alpha = 1f,
			time = 0.5f,
			ignoretimescale = true
		};
		BribeBottomAnimOut = new TweenArgsParent
		{
			alpha = 0f,
			time = 0.5f,
			ignoretimescale = true
		};
		BackgroundMainAnim = new TweenArgsParent
		{
			alpha = 1f,
			time = 0.3f,
			ignoretimescale = true,
			includechildren = true
		};
		BackgroundMainAnimOut = new TweenArgsParent
		{
			alpha = 0f,
			time = 0.3f,
			ignoretimescale = true,
			includechildren = true
		};
		// The glow fades in to 0.7 rather than to full opacity.
		BgGlowAnim = new TweenArgsParent
		{
			alpha = 0.7f,
			time = 0.3f,
			includechildren = true,
			ignoretimescale = true
		};
		BgGlowAnimOut = new TweenArgsParent
		{
			alpha = 0f,
			time = 0.3f,
			includechildren = true,
			ignoretimescale = true
		};
		BribeEffectAnim = new TweenArgsParent
		{
			alpha = 1f,
			time = 1f,
			ignoretimescale = true
		};
		BribeEffectAnimOut = new TweenArgsParent
		{
			alpha = 0f,
			time = 1f,
			ignoretimescale = true
		};
		QuitButtonAnim = new TweenArgsParent
		{
			position = QuitPos,
			time = 0.2f,
			islocal = true,
			ignoretimescale = true,
			easetype = TweenArgs.EaseType.easeOutExpo
		};
		QuitButtonAnimOut = new TweenArgsParent
		{
			position = QuitPos - Vector3.right,
			time = 0.2f,
			islocal = true,
			ignoretimescale = true,
			easetype = TweenArgs.EaseType.easeOutExpo
		};
	}

	/// <summary>
	/// Sets alpha on every SpriteText and SpriteRoot in the active hierarchy. Only when neither
	/// kind is found does it fall back to the material colour of every renderer, inactive ones
	/// included, so a mixed hierarchy leaves its plain renderers untouched.
	/// </summary>
	private void SetTransparency(GameObject target, float alpha)
	{
		SpriteText[] componentsInChildren = target.GetComponentsInChildren<SpriteText>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			SpriteText spriteText = componentsInChildren[i];
			Color color = spriteText.Color;
			color.a = alpha;
			spriteText.SetColor(color);
		}
		SpriteRoot[] componentsInChildren2 = target.GetComponentsInChildren<SpriteRoot>();
		for (int j = 0; j < componentsInChildren2.Length; j++)
		{
			SpriteRoot spriteRoot = componentsInChildren2[j];
			Color color2 = spriteRoot.Color;
			color2.a = alpha;
			spriteRoot.SetColor(color2);
		}
		if (componentsInChildren.Length + componentsInChildren2.Length > 0)
		{
			return;
		}
		Renderer[] componentsInChildren3 = target.GetComponentsInChildren<Renderer>(true);
		for (int k = 0; k < componentsInChildren3.Length; k++)
		{
			Color color3 = componentsInChildren3[k].material.color;
			color3.a = alpha;
			componentsInChildren3[k].material.color = color3;
		}
	}

	/// <summary>
	/// Toggles every renderer below target, including renderers on inactive objects.
	/// </summary>
	private void EnableRenderer(GameObject target, bool tf)
	{
		Renderer[] componentsInChildren = target.GetComponentsInChildren<Renderer>(true);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].enabled = tf;
		}
	}

	/// <summary>
	/// Sets greyscale on each SyberioGreyscaleSprite below parent, inactive ones included.
	/// </summary>
	private void MakeGrey(GameObject parent, bool tf)
	{
		SyberioGreyscaleSprite[] componentsInChildren = parent.GetComponentsInChildren<SyberioGreyscaleSprite>(true);
		foreach (SyberioGreyscaleSprite syberioGreyscaleSprite in componentsInChildren)
		{
			syberioGreyscaleSprite.SetGreyscale(tf);
		}
	}

	/// <summary>
	/// Calls RestoreMaterial only on texts and sprites whose colour is exactly opaque white, such
	/// as those a fade has finished bringing to alpha 1. Anything still partly transparent keeps
	/// its current material.
	/// </summary>
	private void BatchRestore(GameObject target)
	{
		SpriteText[] componentsInChildren = target.GetComponentsInChildren<SpriteText>();
		foreach (SpriteText spriteText in componentsInChildren)
		{
			if (spriteText.Color == new Color(1f, 1f, 1f, 1f))
			{
				spriteText.RestoreMaterial();
			}
		}
		SpriteRoot[] componentsInChildren2 = target.GetComponentsInChildren<SpriteRoot>();
		foreach (SpriteRoot spriteRoot in componentsInChildren2)
		{
			if (spriteRoot.Color == new Color(1f, 1f, 1f, 1f))
			{
				spriteRoot.RestoreMaterial();
			}
		}
	}

	/// <summary>
	/// A staged entrance lasting about 2.4 seconds of real time across its waits. Widgets are first
	/// pushed off their saved spots, faded elements are set to alpha 0, and the perk slots'
	/// renderers are disabled. Each group is then tweened in order: current reward and background,
	/// header, side headers, counters, perks one by one, glow and next reward, then the quit
	/// button. Input stays locked, and AfterShowTransition runs last.
	/// </summary>
	private IEnumerator PlayShowAnimations()
	{
		GameObject perk0 = InfoHolders[0].gameObject;
		GameObject perk1 = InfoHolders[1].gameObject;
		GameObject perk2 = InfoHolders[2].gameObject;
		// Disabling the perk renderers keeps the slots from showing at full alpha before their
		// fade begins. They are made transparent and re-enabled just before fading in.
		EnableRenderer(perk0, tf: false);
		EnableRenderer(perk1, tf: false);
		EnableRenderer(perk2, tf: false);
		// Start offsets: the header sits 0.4 up, the right header 0.2 left, the left header 0.2
		// right, the next reward 1 right, and the current reward and quit button 1 left. The In
		// tweens move each one back to its saved position.
		Vector3 headerPos = HeaderPos;
		headerPos.y += 0.4f;
		if (null != Header)
		{
			Header.transform.localPosition = headerPos;
		}
		headerPos = HeaderRightPos;
		headerPos.x -= 0.2f;
		if (null != HeaderRight)
		{
			HeaderRight.transform.localPosition = headerPos;
		}
		headerPos = HeaderLeftPos;
		headerPos.x += 0.2f;
		if (null != HeaderLeft)
		{
			HeaderLeft.transform.localPosition = headerPos;
		}
		headerPos = ContinuePos;
		headerPos.x++;
		if (null != NextReward)
		{
			NextReward.transform.localPosition = headerPos;
		}
		headerPos = SurrenderPos;
		headerPos.x--;
		if (null != CurrentReward)
		{
			CurrentReward.transform.localPosition = headerPos;
		}
		headerPos = QuitPos;
		headerPos.x--;
		if (null != QuitButton)
		{
			QuitButton.transform.localPosition = headerPos;
		}
		// Stops tweens left over from an earlier sequence so they do not compete with the new
		// ones.
		iTween.Stop(base.gameObject, includechildren: true);
		if (null != KillsContainer)
		{
			SetTransparency(KillsContainer, 0f);
		}
		if (null != WaveContainer)
		{
			SetTransparency(WaveContainer, 0f);
		}
		if (null != LeaderboardGoal)
		{
			SetTransparency(LeaderboardGoal.gameObject, 0f);
		}
		if (null != PerkGlow)
		{
			SetTransparency(PerkGlow, 0f);
		}
		// In perk mode the next reward is greyed and the current reward is in colour; in the other
		// modes it is the reverse.
		if (null != NextReward)
		{
			MakeGrey(NextReward.gameObject, CurrentMode == Mode.PerkSelection);
		}
		if (null != CurrentReward)
		{
			MakeGrey(CurrentReward.gameObject, CurrentMode != Mode.PerkSelection);
		}
		UIManager.instance.LockInput();
		SoundBank.Play("arenaUIAppear");
		if (null != CurrentReward)
		{
			iTween.MoveTo(CurrentReward.gameObject, SurrenderAnim);
		}
		if (null != BackgroundMain)
		{
			iTween.FadeTo(BackgroundMain, BackgroundMainAnim);
		}
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.3f));
		if (null != Header)
		{
			iTween.MoveTo(Header, HeaderAnim);
		}
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.3f));
		if (null != HeaderLeft)
		{
			iTween.MoveTo(HeaderLeft, HeaderLeftAnim);
		}
		if (null != HeaderRight)
		{
			iTween.MoveTo(HeaderRight, HeaderRightAnim);
		}
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.3f));
		if (null != KillsContainer)
		{
			iTween.FadeTo(KillsContainer, KillsAnim);
		}
		if (null != WaveContainer)
		{
			iTween.FadeTo(WaveContainer, WavesAnim);
		}
		if (null != LeaderboardGoal)
		{
			iTween.FadeTo(LeaderboardGoal.gameObject, LeaderboardGoalAnim);
		}
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));
		if (null != perk0)
		{
			SetTransparency(perk0, 0f);
			EnableRenderer(perk0, tf: true);
		}
		if (null != perk1)
		{
			SetTransparency(perk1, 0f);
			EnableRenderer(perk1, tf: true);
		}
		if (null != perk2)
		{
			SetTransparency(perk2, 0f);
			EnableRenderer(perk2, tf: true);
		}
		if (null != perk0)
		{
			iTween.FadeTo(perk0, Perk0Anim);
		}
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));
		if (null != perk1)
		{
			iTween.FadeTo(perk1, Perk1Anim);
		}
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));
		if (null != perk2)
		{
			iTween.FadeTo(perk2, Perk2Anim);
		}
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.3f));
		if (null != PerkGlow)
		{
			iTween.FadeTo(PerkGlow, BgGlowAnim);
		}
		if (null != NextReward)
		{
			iTween.MoveTo(NextReward.gameObject, ContinueAnim);
		}
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.3f));
		if (null != QuitButton)
		{
			iTween.MoveTo(QuitButton.gameObject, QuitButtonAnim);
		}
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.3f));
		// Remaining tweens are stopped before BatchRestore, which affects only sprites that
		// reached full opacity.
		iTween.Stop(base.gameObject, includechildren: true);
		BatchRestore(BackgroundMain);
		BatchRestore(Header);
		BatchRestore(HeaderLeft);
		BatchRestore(HeaderRight);
		UIManager.instance.UnlockInput();
		AfterShowTransition();
	}

	/// <summary>
	/// A staged exit for the continue path. The header and reward widgets are snapped to their
	/// saved spots. Then the quit button slides out and the perks fade in reverse order (2, 1, 0)
	/// before the header and next reward leave.
	/// </summary>
	private IEnumerator PlayHideAnimations()
	{
		GameObject perk0 = InfoHolders[0].gameObject;
		GameObject perk1 = InfoHolders[1].gameObject;
		GameObject perk2 = InfoHolders[2].gameObject;
		if (null != NextReward)
		{
			NextReward.transform.localPosition = ContinuePos;
		}
		if (null != Header)
		{
			Header.transform.localPosition = HeaderPos;
		}
		if (null != CurrentReward)
		{
			CurrentReward.transform.localPosition = SurrenderPos;
		}
		UIManager.instance.LockInput();
		SoundBank.Play("arenaUIHide");
		if (null != QuitButton)
		{
			iTween.MoveTo(QuitButton.gameObject, QuitButtonAnimOut);
		}
		if (null != perk2)
		{
			iTween.FadeTo(perk2, Perk2AnimOut);
		}
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));
		if (null != PerkGlow)
		{
			iTween.FadeTo(PerkGlow, BgGlowAnimOut);
		}
		if (null != perk1)
		{
			iTween.FadeTo(perk1, Perk1AnimOut);
		}
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));
		if (null != perk0)
		{
			iTween.FadeTo(perk0, Perk0AnimOut);
		}
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));
		if (null != Header)
		{
			iTween.MoveTo(Header, HeaderAnimOut);
		}
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));
		if (null != NextReward)
		{
			iTween.MoveTo(NextReward.gameObject, ContinueAnimOut);
		}
		// When the current reward is shown, it is swapped to the next reward, stretched to 1.2 on
		// y, flashed, scaled back to 1 over 0.5 s and then slid 1 unit left. This branch adds
		// about 1.55 s of waits, against 0.25 s otherwise.
		if (null != CurrentReward && CurrentReward.gameObject.active)
		{
			yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.3f));
			HordeModeRewardManager rewardManager = BsHordeModeSceneController.Instance.RewardManager;
			if (null != rewardManager)
			{
				CurrentReward.DisplayReward(rewardManager.NextReward);
			}
			CurrentReward.transform.localScale = new Vector3(1f, 1.2f, 1f);
			FlashFade flash = SurrenderBackground.GetComponent<FlashFade>();
			if (null != flash)
			{
				flash.PlayFade(0.3f);
			}
			yield return null;
			iTween.ScaleTo(CurrentReward.gameObject, SurrenderAnimOut);
			yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(1f));
			iTween.MoveTo(CurrentReward.gameObject, SurrenderAnimOut2);
			yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.25f));
		}
		else
		{
			yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.25f));
		}
		// The camera and fade are restored before the background fades out. AfterHideTransition
		// then decides between closing the screen and rebuilding it.
		if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists && SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera != null)
		{
			SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera.camera.enabled = true;
		}
		BsFadeInOut fadeScript = BsGame.Instance.FadeScript;
		if (fadeScript != null)
		{
			fadeScript.Depth = fadeScript.DefaultDepth;
			fadeScript.Reset();
		}
		if (null != BackgroundMain)
		{
			iTween.FadeTo(BackgroundMain, BackgroundMainAnimOut);
		}
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.3f));
		iTween.Stop(base.gameObject, includechildren: true);
		UIManager.instance.UnlockInput();
		AfterHideTransition();
	}

	/// <summary>
	/// Mode change on a visible screen, with no hide animation. AfterHideTransition sees
	/// ChangingStates and rebuilds the screen through SetupScreen, then AfterShowTransition runs
	/// straight away.
	/// </summary>
	private IEnumerator ChangeModes()
	{
		AfterHideTransition();
		AfterShowTransition();
		yield return null;
	}

	/// <summary>
	/// Claim sequence for the current reward, lasting about 2.2 s of real time. Claiming at wave 3,
	/// 12, 21 or 27 also fires the matching ArenaClaimWave event.
	/// </summary>
	private IEnumerator EndOnDelay(HordePerkScreenReward reward)
	{
		GameObject perk0 = InfoHolders[0].gameObject;
		GameObject perk1 = InfoHolders[1].gameObject;
		GameObject perk2 = InfoHolders[2].gameObject;
		HordeModeRewardManager manager = BsHordeModeSceneController.Instance.RewardManager;
		BsHordeModeSceneController sceneController = BsHordeModeSceneController.Instance;
		BsHordeCombatController combat = sceneController.CombatController;
		if (SyberioExplicitSingletonComponent<SyberioEventPump>.InstanceExists)
		{
			switch (combat.CurrentWave)
			{
			case 3:
				SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaClaimWave3");
				break;
			case 12:
				SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaClaimWave12");
				break;
			case 21:
				SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaClaimWave21");
				break;
			case 27:
				SyberioExplicitSingletonComponent<SyberioEventPump>.Instance.TriggerEvent("ArenaClaimWave27");
				break;
			}
		}
		SoundBank.Play("arenaUIHide");
		UIManager.instance.LockInput();
		// Particle counts round up: stones get one particle per fragment, gold one per 50 coins.
		// So 120 gold gives ceil(2.4) = 3 particles, and 1 gold still gives 1. Both kinds fly
		// toward the gold HUD.
		float stoneParticleFactor = 1f;
		float goldParticleFactor = 0.02f;
		surrenderParticles.gameObject.SetActiveRecursively(state: true);
		if (reward.Reward.FragmentReward > 0)
		{
			surrenderParticles.FireStones(Mathf.CeilToInt((float)reward.Reward.FragmentReward * stoneParticleFactor), buyGoldHUD.transform.position);
		}
		if (reward.Reward.GoldReward > 0)
		{
			surrenderParticles.FireGold(Mathf.CeilToInt((float)reward.Reward.GoldReward * goldParticleFactor), buyGoldHUD.transform.position);
		}
		BribeAcceptEffect.active = true;
		BribeTopDetail.gameObject.active = true;
		BribeBottomDetail.gameObject.active = true;
		SetTransparency(BribeTopDetail.gameObject, 0f);
		SetTransparency(BribeBottomDetail.gameObject, 0f);
		iTween.FadeTo(BribeAcceptEffect, BribeEffectAnim);
		iTween.FadeTo(BribeTopDetail.gameObject, BribeTopAnim);
		iTween.FadeTo(BribeBottomDetail.gameObject, BribeBottomAnim);
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(1f));
		iTween.FadeTo(BribeAcceptEffect, BribeEffectAnimOut);
		iTween.FadeTo(BribeTopDetail.gameObject, BribeTopAnimOut);
		iTween.FadeTo(BribeBottomDetail.gameObject, BribeBottomAnimOut);
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));
		// The award is added to the score only after the effects finish. LastSelectedReward is
		// stored so the summary screen can show it in its current reward slot.
		sceneController.AddScore(reward.Reward.Award());
		manager.LastSelectedReward = reward.Reward;
		iTween.FadeTo(perk2, Perk2AnimOut);
		iTween.FadeTo(PerkGlow, BgGlowAnimOut);
		iTween.FadeTo(perk1, Perk1AnimOut);
		iTween.FadeTo(perk0, Perk0AnimOut);
		iTween.MoveTo(Header, HeaderAnimOut);
		iTween.MoveTo(NextReward.gameObject, ContinueAnimOut2);
		iTween.MoveTo(QuitButton.gameObject, QuitButtonAnimOut);
		// EndGame runs after everything has spent 1 s sliding or fading out; input stays locked
		// until then.
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(1f));
		UIManager.instance.UnlockInput();
		sceneController.EndGame();
	}

	/// <summary>
	/// Fades out active selection overlays. Once an overlay's _Alpha is below 0.66, it decays by
	/// alpha*4*dt each frame, so at a dt of 0.02 an alpha of 0.5 drops to 0.46. At 0.01 or less,
	/// the overlay is deactivated and its alpha is zeroed. Values of 0.66 or more are left alone.
	/// </summary>
	private void Update()
	{
		for (int i = 0; i < InfoHolders.Length; i++)
		{
			HordeScreenInfoHolder hordeScreenInfoHolder = InfoHolders[i];
			if (!hordeScreenInfoHolder.SelectedOverlay.gameObject.active)
			{
				continue;
			}
			Renderer[] componentsInChildren = hordeScreenInfoHolder.SelectedOverlay.gameObject.GetComponentsInChildren<Renderer>();
			foreach (Renderer renderer in componentsInChildren)
			{
				if (null != renderer.material && renderer.material.HasProperty("_Alpha"))
				{
					float @float = renderer.material.GetFloat("_Alpha");
					if (@float < 0.66f)
					{
						@float -= Time.deltaTime * @float * 4f;
						renderer.material.SetFloat("_Alpha", @float);
						if (@float <= 0.01f)
						{
							hordeScreenInfoHolder.SelectedOverlay.gameObject.SetActiveRecursively(state: false);
							renderer.material.SetFloat("_Alpha", 0f);
						}
					}
				}
			}
		}
	}
}
