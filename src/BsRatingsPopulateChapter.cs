/*
 * Builds and plays the results screen shown after a chapter, or a summary of all chapters.
 * PopulateData reads the chapter's scores from BSPlayerStats and converts them through
 * ScoresToRankInfo into rankInfo and the cached point fields. It also fills the unlock slots,
 * loads the background art and resets every widget to hidden and transparent through
 * InitializeState. It then starts the PopulateDataRte coroutine by name. PopulateEpisodeData does
 * the same with totals summed over chapters and no animation. PopulateDataRte reveals the sections
 * in a fixed order, either tweened on real time with sounds or snapped straight to their final
 * state; SkipAnimating restarts it in the snapping mode, and FinishedAnimating reports when the
 * sequence has reached its end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bs.Data;

/// <summary>
/// Most widget fields are optional and null-checked before use, but BackgroundPanels and the three
/// sub-rating sprites are used in PopulateDataRte without checks, so they must be assigned.
/// </summary>
public class BsRatingsPopulateChapter : BsEZGUI
{
	/// <summary>
	/// Seconds for every count-up tween, and for both the pause before the chapter art fades and
	/// the fade itself.
	/// </summary>
	public const float ANIM_TIME_NUMBER = 1.0f;
	/// <summary>
	/// Seconds for the chapter title fade and for the difficulty badge fade at the end.
	/// </summary>
	public const float ANIM_TIME_RANK = 0.75f;
	public const string ANIM_NAME = "BsRatingsPopulateChapter_AnimateFields";

	/// <summary>
	/// One row of scene objects per difficulty, indexed by the int value of BsDifficulties.
	/// InitializeState deactivates every row, and only the row for the shown difficulty is switched
	/// back on at the end of PopulateDataRte, so the difficulty value must be 0 to 3.
	/// </summary>
	public SyberioGameObjectRow[] Difficulties = new SyberioGameObjectRow[] { 
		new SyberioGameObjectRow("EASY"),
		new SyberioGameObjectRow("MEDIUM"),
		new SyberioGameObjectRow("HARD"),
		new SyberioGameObjectRow("INSANE")
	};

	/// <summary>
	/// Root that gets a short positional punch when the overall rating lands.
	/// </summary>
	public UnityEngine.GameObject ScreenPlacement;

	public static string[] DificultySuitNames = {
		"HEARTS", "DIAMONDS", "CLUBS", "SPADES",
	};
	public static string[] RatingCardNames = {
		"10", "JACK", "QUEEN", "KING", "ACE",
	};
	
	/// <summary>
	/// Background art resource names indexed by chapter value, used when the quality level is High
	/// and paired with iPadSize. A chapter past the end of the array gets no background texture.
	/// </summary>
	public string[] LargeImages = new string[]{ 
		"ChapStart_Chapter01_iPad",
		"ChapStart_Chapter02_iPad",
		"ChapStart_Chapter03_iPad",
		"ChapStart_Chapter04_iPad",
		"ChapStart_Chapter05_iPad",
		"ChapStart_Chapter06_iPad"
	};
	
	/// <summary>
	/// Same role as LargeImages for every other quality level, paired with iPhoneSize.
	/// </summary>
	public string[] MediumImages = new string[]{ 
		"ChapStart_Chapter01_iPhone",
		"ChapStart_Chapter02_iPhone",
		"ChapStart_Chapter03_iPhone",
		"ChapStart_Chapter04_iPhone",
		"ChapStart_Chapter05_iPhone",
		"ChapStart_Chapter06_iPhone"
	};

	/// <summary>
	/// Whether or not we've completed all our animating, from a call to Animate();
	/// </summary>
	/// <value><c>true</c> if animation finished; otherwise, <c>false</c>.</value>
	public bool FinishedAnimating {get; private set;}
	/// <summary>
	/// Pixel width and height handed to SetPixelDimensions for the medium and large art
	/// respectively.
	/// </summary>
	public int iPhoneSize = 1024;
	public int iPadSize = 2048;

	/// <summary>
	/// Full-screen chapter art shown first and then faded out; its texture is loaded in
	/// PopulateData and released in PopulateDataRte.
	/// </summary>
	public SimpleSprite ChapterFade;
	public SpriteText ChapterName;
	public SpriteText ChapterTitle;

	public SpriteText CombatPoints;
	public SpriteText CombatPointsPts;
	public SpriteText StylePoints;
	public SpriteText StylePointsPts;
	public SpriteText TimeSpentLabel;
	public SpriteText TimeSpent;
	public SpriteText TimeSpentPoints;
	public SpriteText TimeSpentPointsPts;
	public SpriteText Total;
	public SpriteText TotalPts;

	public SpriteText GoldEarned;
	/// <summary>
	/// Background slabs; when at least eight are assigned, the first four start off to the left and
	/// the next four off to the right before sliding in.
	/// </summary>
	public UnityEngine.GameObject[] BackgroundPanels;
	/// <summary>
	/// Section headings used by index in reveal order: combat, style, time points, gold, fragments,
	/// time spent, unlocks, total. A section whose index is past the array's end simply shows no
	/// heading.
	/// </summary>
	public SpriteText[] Headings;

	public PackedSprite GoldIcon;
	public PackedSprite FragmentIcon;
	public PackedSprite TimeIcon;
	public PackedSprite BsLogoIcon;

	public SpriteText FragmentsGot;
	public SpriteText FragmentsOf;
	public SpriteText FragmentsTotal;

	/// <summary>
	/// Rank letters that slide in beside the combat, style and time rows; the rank value picks
	/// which sprite animation plays.
	/// </summary>
	public PackedSprite subRatingCombat;
	public PackedSprite subRatingStyle;
	public PackedSprite subRatingTime;
	public PackedSprite totalRating;

	public UIButton3D btnNext;

	public UnityEngine.ParticleSystem coinParticles;

	/// <summary>
	/// When true, the next button is shown and enabled at the end, and after an animated run the
	/// ratings screen's skip button is disabled.
	/// </summary>
	public bool UseCloseButton = false;

	/// <summary>
	/// Texture from Resources.Load, kept so PopulateDataRte can unload it once the art has been
	/// hidden.
	/// </summary>
	UnityEngine.Texture2D loadedBackground;

	/// <summary>
	/// Cached values for the shown result, set by PopulateData or PopulateEpisodeData before the
	/// coroutine starts; the coroutine reads rankInfo, difficulty, shardMax and shardsFound.
	/// </summary>
	private BsDifficulties difficulty;
	private int combatPoints;
	private int stylePoints;
	private float time;
	private int timePoints;
	private int totalPoints;
	private int goldEarned;
	private int shardMax;
	private int shardsFound;
	private List<BsCombinedPlayerMetric.ChallengeReportEntry> challengeReport;
	/// <summary>
	/// True only while an animated PopulateDataRte run is in progress; SkipAnimating does nothing
	/// while it is false.
	/// </summary>
	private bool isAnimating;
	private ChapterScoreRankInfo rankInfo;

	/// <summary>
	/// InitializeState copies the RGB of these colors with zero alpha, and the fades then raise
	/// alpha back to each color's own alpha.
	/// </summary>
	public UnityEngine.Color colorHeading;
	public UnityEngine.Color colorSubHeading;
	public UnityEngine.Color colorLabel;
	public UnityEngine.Color colorField;
	public UnityEngine.Color colorShard;

	/// <summary>
	/// Unlock slots filled from the challenge report; UnlockRoot is the group that slides in from x
	/// = 2 in animated mode.
	/// </summary>
	public BsDisplayedUnlock[] Unlocks;
	public UnityEngine.Transform UnlockRoot;

	#region SFX
	/// <summary>
	/// Optional sounds, each null-checked before use; ScoreCount plays while a number counts up and
	/// is stopped when that field's tween finishes.
	/// </summary>
	public UnityEngine.AudioSource CategorySlideIn;
	public UnityEngine.AudioSource ScoreLetterSlideIn;
	public UnityEngine.AudioSource GoldAppear;
	public UnityEngine.AudioSource FragmentsAppear;
	public UnityEngine.AudioSource TimeAppear;
	public UnityEngine.AudioSource UnlocksAppear;
	public UnityEngine.AudioSource FinalScoreAppear;
	public UnityEngine.AudioSource FinalRatingAppear;
	public UnityEngine.AudioSource ScoreCount;
	#endregion

	/// <summary>
	/// Populates the data from the given chapter of this player.
	/// </summary>
	/// <param name="chapter">Chapter.</param>
	public void PopulateData(BsChapters chapter)
	{
		// Default path: animated, showing this run's scores at the current difficulty rather than
		// the best.
		PopulateData(chapter, true, false);
	}

	/// <summary>
	/// Populates the data.
	/// </summary>
	/// <param name="chapter">Chapter.</param>
	/// <param name="animate">If set to <c>true</c> animate.</param>
	/// <param name="showBest">If set to <c>true</c> show best.</param>
	public void PopulateData(BsChapters chapter, bool animate, bool showBest)
	{
		// One-based number for display, so chapter value 0 shows as 1.
		int chapterIdx = ((int)chapter) + 1;

		// Clears targets from a previous run so leftover iTween update callbacks write to nothing
		// until a new count-up sets a target.
		animFloatValueTarget = null;
		animTimeValueTarget = null;

		if (null != TimeSpentLabel)
		{
			TimeSpentLabel.Text = "#RATING_CHAPTER_TIME#";
		}

		// Reset before reading so nothing from an earlier chapter or episode summary carries into
		// this one.
		combatPoints = 0;
        stylePoints = 0;
		time = 0f;
		timePoints = 0;
		totalPoints = 0;
		goldEarned = 0;

		// The current mode reads this run's scores at the player's current difficulty; showBest
		// reads the best result and the difficulty it was set on.
		if (!showBest)
		{
			difficulty = BSPlayerStats.Instance.Difficulty;

			combatPoints = (int)BSPlayerStats.Instance.GetCurrentScoreCombatRating(chapter, difficulty);
			stylePoints = (int)BSPlayerStats.Instance.GetCurrentScoreStyleRating(chapter, difficulty);
			time = BSPlayerStats.Instance.GetCurrentCompletionTime(chapter, difficulty);
		}
		else
		{
			difficulty = BSPlayerStats.Instance.GetBestScoreDifficulty(chapter);

			combatPoints = (int)BSPlayerStats.Instance.GetBestScoreCombatRating(chapter);
			stylePoints = (int)BSPlayerStats.Instance.GetBestScoreStyleRating(chapter);
			time = BSPlayerStats.Instance.GetBestScoreCompletionTime(chapter);
		}
		// ScoresToRankInfo turns raw ratings into points, ranks and gold, and its point values
		// then replace the raw ratings held in combatPoints and stylePoints.
		rankInfo = BSPlayerStats.Instance.ScoresToRankInfo(difficulty,chapter, combatPoints, stylePoints, time);

		combatPoints = rankInfo.CombatPoints;
		stylePoints = rankInfo.StylePoints;
		timePoints = rankInfo.TimePoints;
		goldEarned = rankInfo.GoldEarned;

		// The fragment total comes from the game's per-chapter table, indexed by chapter value;
		// the found count uses the difficulty chosen above in both modes.
		shardMax = BsGame.Instance.FragmentsPerChapter[(int)chapter];

		shardsFound = (int)BSPlayerStats.Instance.GetCurrentSpiritFragmentsCollected((BsChapters)chapter, difficulty );

		  // Slot i shows challenge report entry i, and slots beyond the report's count get a null
		  // item. InitializeState below hides every slot whose item is null, so this must run
		  // before it; for example three entries and five slots leaves slots 3 and 4 hidden.
		  challengeReport = BSPlayerStats.Instance.CombinedMetrics.ChallengeReportList;
		  if (Unlocks != null)
		  {
		    for (int i = 0; i < Unlocks.Length; ++i)
		    {
		      if (i < challengeReport.Count)
		      {
		        Unlocks[i].ItemInfo = challengeReport[i].StoreItem;
		        // Clicks are routed to the ratings screen singleton, so it must exist whenever the
		        // report has entries.
		        Unlocks[i].clickDelegate = new BsDisplayedUnlock.UnlockClickDelegate(BsRatingsScreen.Instance.OnUnlockClick);
		      }
		      else
		      {
		        Unlocks[i].ItemInfo = null;
		      }
		    }

		  }

		// GetTimeString casts to int and builds a TimeSpan from it, so infinite, NaN, negative or
		// out-of-int-range times are shown as 0:00 instead. Only the displayed ChapterTime
		// changes; the ranks were already computed from the value before this check.
		if( float.IsInfinity(time) || float.IsNaN(time) || time > Int32.MaxValue || time < 0f )
		{
			time = 0f;
		}
		  
		rankInfo.ChapterTime = time;

		totalPoints = rankInfo.TotalPoints;

		// Hides and zeroes every widget before the text and art are set, and resets
		// FinishedAnimating.
		InitializeState();
		
		// Chapter title
		if (null != ChapterName)
		{
			ChapterName.Text = String.Format("#HEADING_CHAPTER# {0} - #RATING_HEADING_COMPLETE#", chapterIdx);
		}

		if (null != ChapterTitle && SyberioGame.InstanceExists)
		{
			// The title is set only when the name table has an entry for this chapter; otherwise
			// the previous text remains.
			if (BsGame.Instance.ChapterNames.Length > (int)chapter)
			{
				ChapterTitle.Text = BsGame.Instance.ChapterNames[(int)chapter].ToUpperInvariant();
			}
		}

		// Chapter background art
		if (null != ChapterFade && null != ChapterFade.renderer && null != ChapterFade.renderer.material)
		{
			// High quality picks the large art and iPadSize, and anything else picks the medium
			// art and iPhoneSize. If the chapter is past the chosen array, resourceName stays
			// empty, nothing is loaded and size stays 1024.
			SyberioUtils.AssetQualityLevel adaptiveQuality = SyberioUtils.DetermineIdealQualityLevel();

			string resourceName = string.Empty;
			int size = 1024;
			if (adaptiveQuality == SyberioUtils.AssetQualityLevel.High)
			{
				if (LargeImages.Length > (int)chapter)
				{
					resourceName = LargeImages[(int)chapter];
					size = iPadSize;
				}
			}
			else
			{
				if (MediumImages.Length > (int)chapter)
				{
					resourceName = MediumImages[(int)chapter];
					size = iPhoneSize;
				}
			}
			
			if (!String.IsNullOrEmpty(resourceName))
			{
				// Held in loadedBackground so PopulateDataRte can unload it after the fade-out.
				loadedBackground = (UnityEngine.Texture2D)UnityEngine.Resources.Load(resourceName, typeof(UnityEngine.Texture2D));
				if (null != loadedBackground)
				{
					ChapterFade.renderer.material.mainTexture = loadedBackground;

					// Set the UV using width and height since it loads it as a sseprite by default.
					ChapterFade.SetPixelToUV(loadedBackground);
				}
			}

			// Without this, the image appears super stretched on the iPhone4 for some reason. No clue why it doesn't stretch on other resolutions.
			ChapterFade.width = ChapterFade.height * UnityEngine.Screen.width / UnityEngine.Screen.height;

			// The width set just above matches the screen aspect, e.g. height 2 on a 960 by 640
			// screen gives width 3. The whole square texture is then mapped as size by size pixels
			// with its lower-left pixel at (0, size), and SetSize reapplies the aspect-corrected
			// dimensions.
			ChapterFade.SetPixelDimensions(new UnityEngine.Vector2(size, size));

			// EZGUI doesn't support Y values after SetPixelDimensions.
			ChapterFade.SetLowerLeftPixel(new UnityEngine.Vector2(0, size));

			// Scale up/down to fit the screen.
			ChapterFade.SetSize(ChapterFade.width, ChapterFade.height);
		}

		// Started by name so SkipAnimating can stop it with StopCoroutine(string), which only
		// reaches coroutines started this way. All state above must be set before this call,
		// because in non-animated mode the coroutine runs to completion inside it.
		StartCoroutine("PopulateDataRte", animate);
	}

	private void InitializeState()
	{
		// Copies with alpha zero, so later FadeTo calls raise each widget from invisible to the
		// configured alpha.
		UnityEngine.Color colField = new UnityEngine.Color(colorField.r, colorField.g, colorField.b, 0.0f);
		UnityEngine.Color colHeading = new UnityEngine.Color(colorHeading.r, colorHeading.g, colorHeading.b, 0.0f);
		UnityEngine.Color colSubHeading = new UnityEngine.Color(colorSubHeading.r, colorSubHeading.g, colorSubHeading.b, 0.0f);

		InitializeField(ChapterName, colHeading);
		InitializeField(ChapterTitle, colSubHeading);
		InitializeField(CombatPoints, colField);
		InitializeField(CombatPointsPts, colField);
		InitializeField(StylePoints, colField);
		InitializeField(StylePointsPts, colField);
		InitializeField(TimeSpent, colField);
		InitializeField(TimeSpentPoints, colField);
		InitializeField(TimeSpentPointsPts, colField);
		InitializeField(Total, colField);
		InitializeField(TotalPts, colField);
		InitializeField(GoldEarned, colField);

		// The Sub Letters.
		if (null != subRatingCombat)
		{
			// Letters stay fully opaque and are only hidden, because they appear by sliding in
			// rather than by fading.
			subRatingCombat.SetColor(UnityEngine.Color.white);
			subRatingCombat.Hide(true);
		}
		
		if (null != subRatingStyle)
		{
			subRatingStyle.SetColor(UnityEngine.Color.white);
			subRatingStyle.Hide(true);
		}

		if (null != subRatingTime)
		{
			subRatingTime.SetColor(UnityEngine.Color.white);
			subRatingTime.Hide(true);
		}

		// Headings is iterated here without a null check, so it must be assigned even when empty.
		foreach (SpriteText heading in Headings)
		{
			heading.Color = new UnityEngine.Color(heading.Color.r, heading.Color.g, heading.Color.b, 0.0f);
			heading.Hide(true);
		}

		// Icons are hidden and set to transparent white; the animated path fades them to alpha 1,
		// and the instant path sets alpha 1 directly.
		if (null != GoldIcon)
		{
			GoldIcon.Hide(true);
			GoldIcon.Color = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f);
		}

		if (null != TimeIcon)
		{
			TimeIcon.Hide(true);
			TimeIcon.Color = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f);
		}

		if (null != FragmentIcon)
		{
			FragmentIcon.Hide(true);
			FragmentIcon.Color = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f);
		}

		if (null != BsLogoIcon)
		{
			BsLogoIcon.Hide(true);
			BsLogoIcon.Color = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f);
		}

		if (null != FragmentsGot)
		{
			FragmentsGot.Hide(true);
		}

		if (null != FragmentsOf)
		{
			FragmentsOf.Hide(true);
		}

		if (null != FragmentsTotal)
		{
			FragmentsTotal.Hide(true);
		}

		// Every difficulty row is switched off here; only the shown one is switched back on at the
		// end of the sequence.
		HideAllDifficulties();
		
		if (null != totalRating)
		{
			totalRating.Hide(true);
		}

		if (Unlocks != null)
		{
			foreach (BsDisplayedUnlock unlock in Unlocks)
			{
				// Slots without an item stay hidden for the whole sequence, while slots with one
				// are visible but sit inside UnlockRoot, which animated mode first moves off to x
				// = 2.
				unlock.Hide((unlock.ItemInfo == null));
			}
		}

		if(null != coinParticles)
		{
			// Stops any coins still playing from an earlier run.
			coinParticles.Stop();
		}

		// PopulateDataRte sets isAnimating from its own argument when it starts.
		isAnimating = false;
		FinishedAnimating = false;
	}

	private void InitializeField(SpriteText field, UnityEngine.Color color)
	{
		if (null != field)
		{
			// Stops any running tween on the field first, so an earlier fade cannot overwrite the
			// transparent color set next.
			iTween.Stop(field.gameObject, false);
			field.SetColor(color);
			field.Hide(true);
		}
	}

	/// <summary>
	/// Every yield sits inside an animate-and-isAnimating branch, so with animate false the
	/// coroutine runs start to finish inside StartCoroutine and snaps each section to its final
	/// color, text and position. With animate true each section fades in its heading, pauses on
	/// real time, counts its number up and plays its sounds. All tweens ignore time scale, so the
	/// sequence plays whatever Time.timeScale is set to.
	/// </summary>
	public IEnumerator PopulateDataRte(bool animate)
	{
		isAnimating = animate;

		UnityEngine.Color transwhite = UnityEngine.Color.white;
		transwhite.a = 0.0f;

		// The next button stays hidden and disabled until the end of the sequence.
		if (null != btnNext)
		{
			btnNext.controlIsEnabled = false; // Can't click it yet.
			btnNext.gameObject.SetActiveRecursively(false); // can't see it yet.
		}

		// animate and isAnimating agree here; only SkipAnimating clears isAnimating, and it also
		// stops this run.
		if (animate && isAnimating)
		{
			// Start positions off to the sides; each panel later slides to local x = 0.
			if (BackgroundPanels.Length >= 8)
			{
				if (null != BackgroundPanels[0]) BackgroundPanels[0].transform.localPosition = new UnityEngine.Vector3(-2.0f, 0.0f, 0.0f);
				if (null != BackgroundPanels[1]) BackgroundPanels[1].transform.localPosition = new UnityEngine.Vector3(-2.0f, 0.0f, 0.0f);
				if (null != BackgroundPanels[2]) BackgroundPanels[2].transform.localPosition = new UnityEngine.Vector3(-2.0f, 0.0f, 0.0f);
				if (null != BackgroundPanels[3]) BackgroundPanels[3].transform.localPosition = new UnityEngine.Vector3(-2.0f, 0.0f, 0.0f);
				if (null != BackgroundPanels[4]) BackgroundPanels[4].transform.localPosition = new UnityEngine.Vector3(2.0f, 0.0f, 0.0f);
				if (null != BackgroundPanels[5]) BackgroundPanels[5].transform.localPosition = new UnityEngine.Vector3(2.0f, 0.0f, 0.0f);
				if (null != BackgroundPanels[6]) BackgroundPanels[6].transform.localPosition = new UnityEngine.Vector3(2.0f, 0.0f, 0.0f);
				if (null != BackgroundPanels[7]) BackgroundPanels[7].transform.localPosition = new UnityEngine.Vector3(2.0f, 0.0f, 0.0f);
			}

			if (null != UnlockRoot)
			{
				UnlockRoot.localPosition = new UnityEngine.Vector3(2.0f, 0.0f, 0.0f);
			}

			if (null != BsLogoIcon)
			{
				// The logo starts below and moves to the origin when the overall rating lands.
				BsLogoIcon.transform.localPosition = new UnityEngine.Vector3(0.0f, -0.8f, 0.0f);
			}

			if (null != ChapterFade)
			{
				// Shown only in animated mode; instant mode hides it and deactivates its object
				// below.
				ChapterFade.gameObject.active = true;
				ChapterFade.Hide(false);
			}

			yield return SyberioUtils.WaitForRealtimeSeconds(0.5f);
		}

		// Title and chapter
		if (null != ChapterName && null != ChapterTitle)
		{
			ChapterName.Hide(false);
			ChapterTitle.Hide(false);

			if (animate && isAnimating)
			{
				iTween.FadeTo(ChapterName.gameObject, iTween.Hash(
					"alpha", colorHeading.a,
					"time", ANIM_TIME_RANK,
					"ignoretimescale", true));
				iTween.FadeTo(ChapterTitle.gameObject, iTween.Hash(
					"alpha", colorLabel.a,
					"time", ANIM_TIME_RANK,
					"ignoretimescale", true));

				yield return StartCoroutine(iTweenUtils.WaitForTweenFinish( ChapterName.gameObject ));
			}
			else
			{
				iTween.Stop( ChapterName.gameObject, false);
				iTween.Stop( ChapterTitle.gameObject, false);

				ChapterName.Color = colorHeading;
				ChapterTitle.Color = colorSubHeading;
			}
		}

		// When animated, the art stays up for ANIM_TIME_NUMBER and then fades out over the same
		// time. In both modes the texture is then detached and unloaded, so the art cannot
		// reappear without another PopulateData.
		if (null != ChapterFade)
		{
			if (animate && isAnimating)
			{
				yield return StartCoroutine( SyberioUtils.WaitForRealtimeSeconds( ANIM_TIME_NUMBER ) );

				iTween.FadeTo(ChapterFade.gameObject, iTween.Hash(
					"alpha", 0.0f,
					"time", ANIM_TIME_NUMBER,
					"ignoretimescale", true));

				yield return StartCoroutine(iTweenUtils.WaitForTweenFinish( ChapterFade.gameObject ));

				ChapterFade.Hide(true);
			}
			else
			{
				iTween.Stop( ChapterFade.gameObject, false);
				ChapterFade.Hide(true);
				ChapterFade.gameObject.active = false;
			}

			// Clean up.
			ChapterFade.renderer.material.mainTexture = null;
			UnityEngine.Resources.UnloadAsset(loadedBackground);
			loadedBackground = null;
		}

		// Background Panels
		for (int i = 0; i < BackgroundPanels.Length; i++)
		{
			// Animated panels each run their own staggered coroutine, which this loop does not
			// wait for; instant mode snaps them to the origin.
			if (null != BackgroundPanels[i])
			{
				if (animate && isAnimating)
				{
					StartCoroutine(AnimateBackgroundPanels(i));
				}
				else
				{
					iTween.Stop(BackgroundPanels[i].gameObject, false);
					BackgroundPanels[i].transform.localPosition = UnityEngine.Vector3.zero;
				}
			}
		}

		if (animate && isAnimating)
		{
			yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));
		}

		// Combat Points
		if (null != CombatPoints)
		{
			CombatPoints.Hide(false);
		}
		if (null != CombatPointsPts)
		{
			CombatPointsPts.Hide(false);
		}

		SpriteText heading0 = null;
		// A Headings array shorter than the section's index leaves the heading null, and that
		// heading is skipped.
		if(Headings != null && Headings.Length > 0)
		{
			heading0 = Headings[0];
		}

		if (animate && isAnimating)
		{
			if (null != heading0)
			{
				iTween.FadeTo(heading0.gameObject, iTween.Hash(
					"alpha", colorHeading.a,
					"time", 0.2f,
					"ignoretimescale", true));
				yield return null; // Need to wait a frame before we can hide them properly.
				heading0.Hide(false);
			}

			yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));
			
			if (null != CombatPoints)
			{
				if (null != ScoreCount)
				{
					ScoreCount.Play();
				}

				// The fade and the count-up run together on the field's object; the count-up
				// writes the text through OnAnimateFloatToValueUpdate.
				iTween.FadeTo(CombatPoints.gameObject, iTween.Hash(
					"alpha", colorField.a,
					"time", 0.5f,
					"ignoretimescale", true));
				AnimateFloatToValue(CombatPoints, 0.0f, rankInfo.CombatPoints);

				if (null != CombatPointsPts)
				{
					iTween.FadeTo(CombatPointsPts.gameObject, iTween.Hash(
						"alpha", colorField.a,
						"time", 0.5f,
						"ignoretimescale", true));
				}

				yield return StartCoroutine(iTweenUtils.WaitForTweenFinish( CombatPoints.gameObject ));

				if (null != ScoreCount)
				{
					ScoreCount.Stop();
				}
			}
		}
		else
		{
			if (null != heading0)
			{
				iTween.Stop(heading0.gameObject, false);

				heading0.Hide(false);
				heading0.Color = colorHeading;
			}

			if (null != CombatPoints)
			{
				iTween.Stop(CombatPoints.gameObject, false);
				CombatPoints.Color = colorField;
				CombatPoints.Text = GetPointsString( rankInfo.CombatPoints);
			}

			if (null != CombatPointsPts)
			{
				iTween.Stop(CombatPointsPts.gameObject, false);
				CombatPointsPts.Color = colorField;
			}
		}

		if (animate && isAnimating)
		{
			yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));
			// The letter starts at x = -1.8 and slides to -0.06 in 0.3 s, with y fixed per row.
			// The rank picks the animation clamped into range, so rank 7 with five animations
			// plays 4 and a negative rank plays 0.
			subRatingCombat.transform.localPosition = new UnityEngine.Vector3(-1.8f, 1.040168f, 0.0f);
			subRatingCombat.Hide(false);
			subRatingCombat.PlayAnim( UnityEngine.Mathf.Clamp(rankInfo.CombatRank, 0, subRatingCombat.animations.Length - 1));
			iTween.MoveTo(subRatingCombat.gameObject, iTween.Hash(
				"x", -0.06f,
				"time", 0.3f,
				"ignoretimescale", true,
				"easing", TweenArgs.EaseType.linear,
				"islocal", true));

			if (null != ScoreLetterSlideIn)
			{
				ScoreLetterSlideIn.PlayOneShot(ScoreLetterSlideIn.clip);
			}

			yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));
		}
		else
		{
			// Instant mode places the letter at its final x directly.
			subRatingCombat.transform.localPosition = new UnityEngine.Vector3(-0.06f, 1.040168f, 0.0f);
			subRatingCombat.Hide(false);
			subRatingCombat.PlayAnim( UnityEngine.Mathf.Clamp(rankInfo.CombatRank, 0, subRatingCombat.animations.Length - 1));
			iTween.Stop(subRatingCombat.gameObject, false);
		}

		// Style Points
		SpriteText heading1 = null;
		if(Headings != null && Headings.Length > 1)
		{
			heading1 = Headings[1];
		}

		// The whole style row, including its letter, is shown only when StylePoints is assigned.
		if (null != StylePoints)
		{
			StylePoints.Hide(false);
			if (null != StylePointsPts)
			{
				StylePointsPts.Hide(false);
			}
				
			if (animate && isAnimating)
			{
				if (null != heading1)
				{
					iTween.FadeTo(heading1.gameObject, iTween.Hash(
						"alpha", colorHeading.a,
						"time", 0.2f,
						"ignoretimescale", true));
					yield return null; // Need to wait a frame before we can hide them properly.
					heading1.Hide(false);
				}

				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));
				
				iTween.FadeTo(StylePoints.gameObject, iTween.Hash(
					"alpha", colorField.a,
					"time", 0.5f,
					"ignoretimescale", true));
				
				if (null != StylePointsPts)
				{
					iTween.FadeTo(StylePointsPts.gameObject, iTween.Hash(
						"alpha", colorField.a,
						"time", 0.5f,
						"ignoretimescale", true));
				}

				if (null != ScoreCount)
				{
					ScoreCount.Play();
				}

				AnimateFloatToValue(StylePoints, 0.0f, rankInfo.StylePoints);

				yield return StartCoroutine(iTweenUtils.WaitForTweenFinish( StylePoints.gameObject ));

				if (null != ScoreCount)
				{
					ScoreCount.Stop();
				}
			}
			else
			{
				if (null != heading1)
				{
					iTween.Stop(heading1.gameObject, false);

					heading1.Hide(false);
					heading1.Color = colorHeading;
				}

				iTween.Stop(StylePoints.gameObject, false);
				if (null != StylePointsPts) 
				{
					iTween.Stop(StylePointsPts.gameObject, false);
				}
				StylePoints.Color = colorField;
				StylePoints.Text = GetPointsString( rankInfo.StylePoints);
				if (null != StylePointsPts)
				{
					StylePointsPts.Color = colorField;
				}
			}

			if (isAnimating && animate)
			{
				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));
				subRatingStyle.transform.localPosition = new UnityEngine.Vector3(-1.8f, 0.7141482f, 0.0f);
				subRatingStyle.Hide(false);
				subRatingStyle.PlayAnim( UnityEngine.Mathf.Clamp(rankInfo.StyleRank, 0, subRatingStyle.animations.Length - 1));
				iTween.MoveTo(subRatingStyle.gameObject, iTween.Hash(
					"x", -0.06f,
					"time", 0.3f,
					"ignoretimescale", true,
					"easing", TweenArgs.EaseType.linear,
					"islocal", true));

				if (null != ScoreLetterSlideIn)
				{
					ScoreLetterSlideIn.PlayOneShot(ScoreLetterSlideIn.clip);
				}

				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));
			}
			else
			{
				subRatingStyle.transform.localPosition = new UnityEngine.Vector3(-0.06f, 0.7141482f, 0.0f);
				subRatingStyle.Hide(false);
				subRatingStyle.PlayAnim( UnityEngine.Mathf.Clamp(rankInfo.StyleRank, 0, subRatingStyle.animations.Length - 1));
				iTween.Stop(subRatingStyle.gameObject, false);
			}
		}

		// Time
		BsGUIManager.Log("Showing time pre", null);
		SpriteText heading2 = null;
		if(Headings != null && Headings.Length > 2)
		{
			heading2 = Headings[2];
		}

		// The time-points row needs both text fields, and its fade and count-up last 1 s rather
		// than 0.5 s.
		if (null != TimeSpentPoints && null != TimeSpentPointsPts)
		{
			TimeSpentPoints.Hide(false);
			TimeSpentPointsPts.Hide(false);

			BsGUIManager.Log("Time calculations", null);

			if (animate && isAnimating)
			{
				if (null != heading2)
				{
					iTween.FadeTo(heading2.gameObject, iTween.Hash(
						"alpha", colorHeading.a,
						"time", 0.2f,
						"ignoretimescale", true));
					yield return null; // Need to wait a frame before we can hide them properly.
					heading2.Hide(false);
				}

				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));
				
				iTween.FadeTo(TimeSpentPoints.gameObject, iTween.Hash(
					"alpha", colorField.a,
					"time", 1.0f,
					"ignoretimescale", true));
				iTween.FadeTo(TimeSpentPointsPts.gameObject, iTween.Hash(
					"alpha", colorField.a,
					"time", 1.0f,
					"ignoretimescale", true));

				if (null != ScoreCount)
				{
					ScoreCount.Play();
				}

				AnimateFloatToValue(TimeSpentPoints, 0.0f, rankInfo.TimePoints);
				
				yield return StartCoroutine(iTweenUtils.WaitForTweenFinish( TimeSpentPoints.gameObject ));

				if (null != ScoreCount)
				{
					ScoreCount.Stop();
				}
			}
			else
			{
				if (null != heading2)
				{
					heading2.Color = colorHeading;
					iTween.Stop(heading2.gameObject, false);

					heading2.Hide(false);
					
					BsGUIManager.Log("Showing time", null);
				}
				
				iTween.Stop(TimeSpentPoints.gameObject, false);
				iTween.Stop(TimeSpentPointsPts.gameObject, false);
				TimeSpentPoints.Color = colorField;
				TimeSpentPoints.Text = GetPointsString( rankInfo.TimePoints);
				TimeSpentPointsPts.Color = colorField;
			}
			if (animate && isAnimating)
			{
				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));
				subRatingTime.transform.localPosition = new UnityEngine.Vector3(-1.8f, 0.3920834f, 0.0f);
				subRatingTime.Hide(false);
				subRatingTime.PlayAnim( UnityEngine.Mathf.Clamp(rankInfo.TimeRank, 0, subRatingTime.animations.Length - 1));
				iTween.MoveTo(subRatingTime.gameObject, iTween.Hash(
					"x", -0.06f,
					"time", 0.3f,
					"ignoretimescale", true,
					"easing", TweenArgs.EaseType.linear,
					"islocal", true));

				if (null != ScoreLetterSlideIn)
				{
					ScoreLetterSlideIn.PlayOneShot(ScoreLetterSlideIn.clip);
				}

				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));
			}
			else
			{
				subRatingTime.transform.localPosition = new UnityEngine.Vector3(-0.06f, 0.3920834f, 0.0f);
				subRatingTime.Hide(false);
				subRatingTime.PlayAnim( UnityEngine.Mathf.Clamp(rankInfo.TimeRank, 0, subRatingTime.animations.Length - 1));
				iTween.Stop(subRatingTime.gameObject, false);
			}
		}

		// Gold earned
		SpriteText heading3 = null;
		if(Headings != null && Headings.Length > 3)
		{
			heading3 = Headings[3];
		}

		// The gold row counts up with AnimateGoldToValue instead of the plain points counter.
		if (null != GoldEarned)
		{
			GoldEarned.Hide(false);

			if (animate && isAnimating)
			{
				if (null != heading3)
				{
					iTween.FadeTo(heading3.gameObject, iTween.Hash(
						"alpha", colorHeading.a,
						"time", 0.2f,
						"ignoretimescale", true));
					yield return null; // Need to wait a frame before we can hide them properly.
					heading3.Hide(false);
				}

				if (null != GoldIcon)
				{
					GoldIcon.Color = transwhite;
					if (null != GoldAppear)
					{
						GoldAppear.PlayOneShot(GoldAppear.clip);
					}

					iTween.FadeTo(GoldIcon.gameObject, iTween.Hash(
						"alpha", 1,
						"time", 0.2f,
						"ignoretimescale", true));
					yield return null; // Need to wait a frame before we can hide them properly.
					GoldIcon.Hide(false);
				}

				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));

				iTween.FadeTo(GoldEarned.gameObject, iTween.Hash(
					"alpha", colorField.a,
					"time", 0.5f,
					"ignoretimescale", true));

				if (null != coinParticles)
				{
					// Sets the global Time.timeScale to 1 before emitting 30 coins at once; this
					// changes time for the whole game, not just this screen.
					UnityEngine.Time.timeScale = 1.0f;
					coinParticles.Emit(30);
				}

				if (null != ScoreCount)
				{
					ScoreCount.Play();
				}
				// Gold shares animFloatValueTarget with the point counters, and its update
				// callback puts its own prefix before the number.
				AnimateGoldToValue(GoldEarned, 0.0f, rankInfo.GoldEarned);

				yield return StartCoroutine(iTweenUtils.WaitForTweenFinish( GoldEarned.gameObject ));

				if (null != ScoreCount)
				{
					ScoreCount.Stop();
				}
			}
			else
			{
				if (null != heading3)
				{
					heading3.Color = colorHeading;
					iTween.Stop(heading3.gameObject, false);

					heading3.Hide(false);
				}

				if (null != GoldIcon)
				{
					UnityEngine.Color col = GoldIcon.Color;
					col.a = 1.0f;
					GoldIcon.Color = col;

					iTween.Stop(GoldIcon.gameObject, false);

					GoldIcon.Hide(false);
				}

				iTween.Stop(GoldEarned.gameObject, false);
				GoldEarned.Color = colorField;
				// Instant text is the plain integer, without the prefix or the digit grouping of
				// the animated text.
				GoldEarned.Text = rankInfo.GoldEarned.ToString();
			}
			if (isAnimating && animate)
			{
				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.1f));
			}
		}
		
		// Lit fragments
		SpriteText heading4 = null;
		if(Headings != null && Headings.Length > 4)
		{
			heading4 = Headings[4];
		}

		if (null != FragmentsGot && null != FragmentsOf && null != FragmentsTotal)
		{
			FragmentsGot.Hide(false);
			FragmentsOf.Hide(false);
			FragmentsTotal.Hide(false);

			if (animate && isAnimating)
			{
				// The total is written first and the found count starts at 0, so the count-up
				// rises toward a fixed total.
				FragmentsTotal.Text = shardMax.ToString();
				FragmentsGot.Text = "0";

				if (null != heading4)
				{
					iTween.FadeTo(heading4.gameObject, iTween.Hash(
						"alpha", colorHeading.a,
						"time", 0.2f,
						"ignoretimescale", true));
					yield return null; // Need to wait a frame before we can hide them properly.
					heading4.Hide(false);
				}

				if (null != FragmentIcon)
				{
					FragmentIcon.Color = transwhite;
					if (null != FragmentsAppear)
					{
						FragmentsAppear.PlayOneShot(FragmentsAppear.clip);
					}

					iTween.FadeTo(FragmentIcon.gameObject, iTween.Hash(
						"alpha", 1,
						"time", 0.2f,
						"ignoretimescale", true));
					yield return null; // Need to wait a frame before we can hide them properly.
					FragmentIcon.Hide(false);
				}

				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));

				iTween.FadeTo(FragmentsGot.gameObject, iTween.Hash(
					"alpha", colorField.a,
					"time", 0.5f,
					"ignoretimescale", true));
				iTween.FadeTo(FragmentsOf.gameObject, iTween.Hash(
					"alpha", colorField.a,
					"time", 0.5f,
					"ignoretimescale", true));
				iTween.FadeTo(FragmentsTotal.gameObject, iTween.Hash(
					"alpha", colorField.a,
					"time", 0.5f,
					"ignoretimescale", true));
				
				AnimateFloatToValue(FragmentsGot, 0.0f, shardsFound);
				yield return StartCoroutine(iTweenUtils.WaitForTweenFinish( FragmentsGot.gameObject));
			}
			else
			{
				iTween.Stop(FragmentsGot.gameObject, false);
				iTween.Stop(FragmentsOf.gameObject, false);
				iTween.Stop(FragmentsTotal.gameObject, false);

				if (null != FragmentIcon)
				{
					UnityEngine.Color col = FragmentIcon.Color;
					col.a = 1.0f;
					FragmentIcon.Color = col;

					iTween.Stop(FragmentIcon.gameObject, false);

					FragmentIcon.Hide(false);
				}
				
				if (null != heading4)
				{
					heading4.Color = colorHeading;
					iTween.Stop(heading4.gameObject, false);

					heading4.Hide(false);
				}
				
				// Instant mode colors all three fragment texts with colorShard.
				FragmentsGot.Color = colorShard;
				FragmentsTotal.Color = colorShard;
				FragmentsOf.Color = colorShard;
				FragmentsGot.Text = shardsFound.ToString();
				FragmentsTotal.Text = shardMax.ToString();
			}
			if (animate && isAnimating)
			{
				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.1f));
			}
		}

		// Time Spent
		SpriteText heading5 = null;
		if(Headings != null && Headings.Length > 5)
		{
			heading5 = Headings[5];
		}

		if (null != TimeSpent)
		{
			TimeSpent.Hide(false);

			if (animate && isAnimating)
			{
				if (null != heading5)
				{
					iTween.FadeTo(heading5.gameObject, iTween.Hash(
						"alpha", colorHeading.a,
						"time", 0.2f,
						"ignoretimescale", true));
					yield return null; // Need to wait a frame before we can hide them properly.
					heading5.Hide(false);
				}


				if (null != TimeIcon)
				{
					TimeIcon.Color = transwhite;
					if (null != TimeAppear)
					{
						TimeAppear.PlayOneShot(TimeAppear.clip);
					}

					iTween.FadeTo(TimeIcon.gameObject, iTween.Hash(
						"alpha", 1,
						"time", 0.2f,
						"ignoretimescale", true));
					yield return null; // Need to wait a frame before we can hide them properly.
					TimeIcon.Hide(false);
				}

				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));

				iTween.FadeTo(TimeSpent.gameObject, iTween.Hash(
					"alpha", colorField.a,
					"time", 1.0f,
					"ignoretimescale", true));

				if (null != ScoreCount)
				{
					ScoreCount.Play();
				}
				// Counts up from 0:00 to the chapter time through the separate time target.
				AnimateTimeToValue(TimeSpent, 0.0f, rankInfo.ChapterTime);

				yield return StartCoroutine(iTweenUtils.WaitForTweenFinish( TimeSpent.gameObject ));

				if (null != ScoreCount)
				{
					ScoreCount.Stop();
				}
			}
			else
			{
				if (null != heading5)
				{
					heading5.Color = colorHeading;
					iTween.Stop(heading5.gameObject, false);

					heading5.Hide(false);
				}

				if (null != TimeIcon)
				{
					UnityEngine.Color col = TimeIcon.Color;
					col.a = 1.0f;
					TimeIcon.Color = col;

					iTween.Stop(TimeIcon.gameObject, false);

					TimeIcon.Hide(false);
				}

				iTween.Stop(TimeSpent.gameObject, false);
				TimeSpent.Color = colorField;
				TimeSpent.Text = GetTimeString(rankInfo.ChapterTime);
			}
			if (animate && isAnimating)
			{
				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.1f));
			}
		}

		// Unlocks

		SpriteText heading6 = null;
		if(Headings != null && Headings.Length > 6)
		{
			heading6 = Headings[6];
		}

		if (Unlocks != null)
		{
			// When animated, the unlock group slides from x = 2 to 0 in 0.45 s, and slot
			// visibility was already fixed in InitializeState. Instant mode snaps the group into
			// place and reapplies visibility slot by slot.
			if (animate && isAnimating)
			{
				if (null != heading6)
				{
					iTween.FadeTo(heading6.gameObject, iTween.Hash(
						"alpha", colorHeading.a,
						"time", 0.2f,
						"ignoretimescale", true));
					yield return null; // Need to wait a frame before we can hide them properly.
					heading6.Hide(false);
				}

				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.15f));

				

				if (null != UnlocksAppear)
				{
					UnlocksAppear.PlayOneShot(UnlocksAppear.clip);
				}

				if (null != UnlockRoot)
				{
					iTween.MoveTo(UnlockRoot.gameObject, iTween.Hash(
						"name", "UNLOCK_MOVE",
						"x", 0.0f,
						"time", 0.45f,
						"easing", TweenArgs.EaseType.linear,
						"islocal", true,
						"ignoretimescale", true));
				}
					
				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));
			}
			else
			{
				if (null != heading6)
				{
					heading6.Color = colorHeading;
					iTween.Stop(heading6.gameObject, false);

					heading6.Hide(false);
				}

				if (null != UnlockRoot)
				{
					iTween.Stop(UnlockRoot.gameObject, false);
					UnlockRoot.localPosition = UnityEngine.Vector3.zero;
				}
				if (Unlocks != null)
				{
					for (int i = 0; i < Unlocks.Length; ++i)
					{
						if (Unlocks[i].ItemInfo != null)
						{
							Unlocks[i].Hide(false);
						}
						else
						{
							Unlocks[i].Hide(true);
						}
					}
				}
			}
			if (isAnimating && animate)
			{
				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));
			}
		}

		// Total
		SpriteText heading7 = null;
		if(Headings != null && Headings.Length > 7)
		{
			heading7 = Headings[7];
		}

		if (null != Total && null != TotalPts)
		{
			Total.Hide(false);
			TotalPts.Hide(false);

			if (animate && isAnimating)
			{
				if (null != heading7)
				{
					iTween.FadeTo(heading7.gameObject, iTween.Hash(
						"alpha", colorHeading.a,
						"time", 0.2f,
						"ignoretimescale", true));
					yield return null; // Need to wait a frame before we can hide them properly.
					heading7.Hide(false);
				}

				if (null != FinalScoreAppear)
				{
					FinalScoreAppear.PlayOneShot(FinalScoreAppear.clip);
				}

				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.2f));

				iTween.FadeTo(Total.gameObject, iTween.Hash(
					"alpha", colorField.a,
					"time", 0.5f,
					"ignoretimescale", true));
				iTween.FadeTo(TotalPts.gameObject, iTween.Hash(
					"alpha", colorField.a,
					"time", 0.5f,
					"ignoretimescale", true));

				if (null != ScoreCount)
				{
					ScoreCount.Play();
				}

				AnimateFloatToValue(Total, 0.0f, rankInfo.TotalPoints);

				yield return StartCoroutine(iTweenUtils.WaitForTweenFinish( Total.gameObject ));

				if (null != ScoreCount)
				{
					ScoreCount.Stop();
				}
			}
			else
			{
				if (null != heading7)
				{
					heading7.Color = colorHeading;
					heading7.Text = heading7.Text;
					iTween.Stop(heading7.gameObject, false);

					heading7.Hide(false);
				}

				iTween.Stop(Total.gameObject, false);
				Total.Color = colorField;
				Total.Text = GetPointsString( rankInfo.TotalPoints);
				
				iTween.Stop(TotalPts.gameObject, false);
				TotalPts.Color = colorField;
			}
			if (isAnimating && animate)
			{
				yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));
			}
		}
		
		// Total Rating
		if (null != totalRating)
		{
			if (animate && isAnimating)
			{
				// The overall rating drops from 2.5 times scale to normal in 0.2 s while fading to
				// full alpha.
				totalRating.transform.localScale = new UnityEngine.Vector3(
					2.5f,
					2.5f,
					2.5f);
				
				// The rank animation is chosen before the sprite is unhidden, using the same clamp
				// as the letters.
				totalRating.PlayAnim( UnityEngine.Mathf.Clamp(rankInfo.OverallRank, 0, totalRating.animations.Length - 1));

				iTween.ScaleTo(totalRating.gameObject, iTween.Hash(
					"scale", UnityEngine.Vector3.one,
					"time", 0.2f,
					"ignoretimescale", true));

				iTween.FadeTo(totalRating.gameObject, iTween.Hash(
					"alpha", 1.0f,
					"time", 0.15f,
					"ignoretimescale", true));

				if (null != FinalRatingAppear)
				{
					FinalRatingAppear.PlayOneShot(FinalRatingAppear.clip);
				}

				if (null != BsLogoIcon)
				{
					iTween.MoveTo(BsLogoIcon.gameObject, iTween.Hash(
						"position", UnityEngine.Vector3.zero,
						"time", 0.2f,
						"easing", TweenArgs.EaseType.linear,
						"islocal", true,
						"ignoretimescale", true));
					BsLogoIcon.Hide(false);
				}

				yield return null; // Need to wait a frame before we can hide them properly.
				totalRating.Hide(false);
				yield return StartCoroutine(iTweenUtils.WaitForTweenFinish( totalRating.gameObject ));

				// Shakes the screen root by up to 0.1 in x and y for 0.5 s.
				iTween.PunchPosition(ScreenPlacement, iTween.Hash(
					"amount", new UnityEngine.Vector3(0.1f, 0.1f, 0.0f),
					"time", 0.5f,
					"ignoretimescale", true));
					
				// Only the row for the shown difficulty is activated. Its sprites start
				// transparent, then grow from half scale and fade in.
				SyberioGameObjectRow diffSet = Difficulties[(int)difficulty];

				foreach (UnityEngine.GameObject diff in diffSet)
				{
					diff.SetActiveRecursively(true);

					foreach (PackedSprite sprite in diff.GetComponentsInChildren<PackedSprite>())
					{
						sprite.SetColor(new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f));
					}

					iTween.ScaleFrom(diff, iTween.Hash(
						"scale", new UnityEngine.Vector3(0.5f,0.5f,0.5f),
						"time", 0.375f,
						"ignoretimescale", true,
						"islocal", true));
						
					iTween.FadeTo(diff, iTween.Hash(
						"alpha", 1.0f,
						"time", ANIM_TIME_RANK,
						"ignoretimescale", true));
				}
			}
			else
			{
				UnityEngine.Color col;
				// Instant mode sets full alpha only on a SpriteRoot attached to each row object
				// itself, not on its children.
				foreach (UnityEngine.GameObject diff in Difficulties[(int)difficulty])
				{
					diff.transform.localScale = UnityEngine.Vector3.one;
					diff.SetActiveRecursively(true);
					iTween.Stop(diff, false);
					SpriteRoot sprite = diff.GetComponent<SpriteRoot>();
					if (null != sprite)
					{
						col = sprite.Color;
						col.a = 1.0f;
						sprite.Color = col;
					}
				}

				if (null != BsLogoIcon)
				{
					iTween.Stop(BsLogoIcon.gameObject, false);
					BsLogoIcon.transform.localPosition = UnityEngine.Vector3.zero;
					BsLogoIcon.Hide(false);
				}
				
				totalRating.Hide(false);
				totalRating.PlayAnim( UnityEngine.Mathf.Clamp(rankInfo.OverallRank, 0, totalRating.animations.Length - 1) );
				totalRating.transform.localScale = UnityEngine.Vector3.one;
				col = totalRating.Color;
				col.a = 1.0f;
				totalRating.Color = col;
			}
		}

		if(animate && isAnimating)
		{
			// An animated run ends here; clearing isAnimating stops SkipAnimating from acting.
			isAnimating = false;
			if(BsRatingsScreen.InstanceExists && this.UseCloseButton)
			{
				UIButton3D skipButton = BsRatingsScreen.Instance.SkipButton;
				if(skipButton != null)
				{
					skipButton.controlIsEnabled = false; // No longer needed, so remove it
				}
			}
		}

		// The next button appears only with UseCloseButton; otherwise it stays hidden as set at
		// the start.
		if(btnNext != null && this.UseCloseButton)
		{
			btnNext.gameObject.SetActiveRecursively(true);
			btnNext.controlIsEnabled = true;
		}

		// Set in both modes; in instant mode it is already true by the time the starting call
		// returns.
		FinishedAnimating = true;
	}

	/// <summary>
	/// Shows a summary built from each chapter's best result, always without animation.
	/// </summary>
	public void PopulateEpisodeData()
	{
		// Initialize all counters.
		combatPoints = 0;
        stylePoints = 0;
		time = 0f;
		timePoints = 0;
		totalPoints = 0;
		goldEarned = 0;

		if (null != TimeSpentLabel)
		{
			TimeSpentLabel.Text = "#RATING_COMPLETION_TIME#";
		}

		animFloatValueTarget = null;
		animTimeValueTarget = null;

		int cpoints = 0;
        int spoints = 0;
		float t = 0f;
		BSPlayerStats data = BSPlayerStats.Instance;
		// Chapter values 0 to 5 are summed, matching the six entries of the art arrays. Each
		// chapter's best difficulty and ratings go through ScoresToRankInfo, and its points and
		// gold are added. Infinite chapter times are left out of the time sum, so 600 s, infinity
		// and 900 s add up to 1500 s.
		for (int i = 0; i < 6; ++i)
		{
			BsChapters chapter = (BsChapters)i;

			difficulty = data.GetBestScoreDifficulty(chapter);

			cpoints = (int)data.GetBestScoreCombatRating(chapter);
			spoints = (int)data.GetBestScoreStyleRating(chapter);
			t = data.GetBestScoreCompletionTime(chapter);
			
			rankInfo = data.ScoresToRankInfo(difficulty, chapter, cpoints, spoints, t);

			combatPoints += rankInfo.CombatPoints;
			stylePoints += rankInfo.StylePoints;
			if (!float.IsInfinity(rankInfo.ChapterTime))
			{
 				time += rankInfo.ChapterTime;
			}
			timePoints += rankInfo.TimePoints;
			totalPoints += rankInfo.TotalPoints;
			goldEarned += rankInfo.GoldEarned;
		}
		
		// rankInfo still holds the last chapter's result, so the totals are written into it while
		// its ranks stay those of that chapter. difficulty likewise keeps the last chapter's best,
		// and that picks the badge row shown.
		rankInfo.CombatPoints = combatPoints;
        	rankInfo.StylePoints = stylePoints;
		rankInfo.TimePoints = timePoints;
		rankInfo.TotalPoints = totalPoints;
		rankInfo.ChapterTime = time;
		rankInfo.GoldEarned = goldEarned;

		InitializeState();

		// Runs in instant mode, so the summary is complete when this call returns.
		StartCoroutine("PopulateDataRte", false);
	}

	private IEnumerator AnimateBackgroundPanels(int i)
	{
		// Delays panel i by i times 0.12 s, so panel 5 waits 0.6 s. It then slides the panel to
		// local x = 0 in 0.45 s and plays the slide sound.
		yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(i * 0.12f));

		iTween.MoveTo(BackgroundPanels[i], iTween.Hash(
			"name", "BGPANEL_MOVE",
			"x", 0.0f,
			"time", 0.45f,
			"easing", TweenArgs.EaseType.linear,
			"islocal", true,
			"ignoretimescale", true));
		if (null != CategorySlideIn)
		{
			CategorySlideIn.PlayOneShot(CategorySlideIn.clip);
		}
	}

	private void HideAllDifficulties()
	{
		foreach (SyberioGameObjectRow diffSet in Difficulties)
		{
			foreach (UnityEngine.GameObject diff in diffSet)
			{
				diff.SetActiveRecursively(false);
			}
		}
	}

    // Rating/Points
	private SpriteText animFloatValueTarget;

	/// <summary>
	/// Sets the shared text target and the starting text, then tweens a float on the field's object
	/// for ANIM_TIME_NUMBER. iTween calls OnAnimateFloatToValueUpdate by name on this object at
	/// each update. A later call replaces the target, so only one number counts at a time.
	/// </summary>
	public void AnimateFloatToValue(SpriteText spriteText, float startValue, float endValue)
	{
		animFloatValueTarget = spriteText;
		spriteText.Text = startValue.ToString();

		iTween.ValueTo(spriteText.gameObject, iTween.Hash(
			"from", startValue,
			"to", endValue,
			"time", ANIM_TIME_NUMBER,
			"onupdate", "OnAnimateFloatToValueUpdate",
			"onupdatetarget", gameObject,
			"ignoretimescale", true));
	}

	public void OnAnimateFloatToValueUpdate(float val)
	{
		if (null != animFloatValueTarget)
		{
			// Each interpolated value is shown as a whole number; e.g. 1234.6 shows as 1,234 under
			// a culture with comma grouping.
			animFloatValueTarget.Text = GetPointsString( val);
		}
	}
    
    // Gold
    public void AnimateGoldToValue(SpriteText spriteText, float startValue, float endValue)
    {
        animFloatValueTarget = spriteText;
        spriteText.Text = startValue.ToString();

        iTween.ValueTo(spriteText.gameObject, iTween.Hash(
            "from", startValue,
            "to", endValue,
            "time", ANIM_TIME_NUMBER,
            "onupdate", "OnAnimateGoldToValueUpdate",
            "onupdatetarget", gameObject,
            "ignoretimescale", true));
    }

    public void OnAnimateGoldToValueUpdate(float val)
    {
        if (null != animFloatValueTarget)
        {
            // Formats the value like the points callback, with a fixed prefix before the number.
            animFloatValueTarget.Text = "^ " + GetPointsString( val);
        }   
    }

    // Pts
    public string GetPointsString(float val, bool appendPts = false)
    {
	    // The value is truncated toward zero and then formatted with the culture's group
	    // separators: 12345.9 becomes 12,345 in en-US, or 12,345 pts with appendPts.
	    if(appendPts)
		{
        	return ((int)val).ToString("n0") + " pts";
		}
		else
		{
			return ((int)val).ToString("n0");
		}
    }

    // Time
	private SpriteText animTimeValueTarget;

	public void AnimateTimeToValue(SpriteText spriteText, float startValue, float endValue)
	{
		// Uses its own target, separate from the points target, so a time count-up and a points
		// count-up do not overwrite each other's text.
		animTimeValueTarget = spriteText;
		spriteText.Text = GetTimeString(startValue);

		iTween.ValueTo(spriteText.gameObject, iTween.Hash(
			"from", startValue,
			"to", endValue,
			"time", ANIM_TIME_NUMBER,
			"onupdate", "OnAnimateTimeToValueUpdate",
			"onupdatetarget", gameObject,
			"ignoretimescale", true));
	}

	public void OnAnimateTimeToValueUpdate(float val)
	{
		if (null != animTimeValueTarget)
		{
			animTimeValueTarget.Text = GetTimeString(val);
		}
	}

	public string GetTimeString(float val)
	{
		// Fractional seconds are dropped before a format is chosen. Under a minute gives 0:SS
		// (42.9 gives 0:42), under an hour M:SS (754 gives 12:34), and otherwise H:MM:SS (3725
		// gives 1:02:05). Hours come from TimeSpan.Hours, so whole days are not shown: 90000 gives
		// 1:00:00.
		System.TimeSpan ts = new TimeSpan(0, 0, (int)val);
		
		string s = string.Empty;
		if(ts.TotalMinutes < 1)
		{
			s = "0:" + ts.Seconds.ToString("D2");
		}
		else if(ts.Hours < 1)
		{
			s = ts.Minutes + ":" + ts.Seconds.ToString("D2");
		}
		else
		{
			s = ts.Hours + ":" + ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2");
		}
		
		return s;
	}

	/// <summary>
	/// Players can choose to skip the animation by tap the Chapter Screen.
	/// </summary>
	public void SkipAnimating()
	{
		// Acts only during an animated run. It stops every iTween on this object and its children,
		// stops the named coroutine and restarts it with animate false. That snaps every section,
		// including ones not yet reached, to its final state in the same frame.
		if (!isAnimating) return;

		isAnimating = false;

		iTween.Stop(gameObject, true);

		StopCoroutine("PopulateDataRte");
		StartCoroutine("PopulateDataRte", false);
	}
}
