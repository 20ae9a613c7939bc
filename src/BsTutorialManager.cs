/*
 * Tracks which tutorials the player has finished, keeping flags and play counters in the
 * TutorialState held by the BSPlayerStats singleton. The static TutorialCompleted and
 * SetTutorialCompleted map each TutorialType to one flag through parallel switches.
 * SetTutorialStarted and SetTutorialCompleted also report the tutorial's name to analytics. Each
 * static helper first checks that its singleton exists. When a singleton is missing,
 * TutorialCompleted reads false, and the other helpers skip logging or recording.
 */
using UnityEngine;
using System;

public class BsTutorialManager : MonoBehaviour
{
	/// <summary>
	/// Values run in declaration order from Walk = 0 to ArenaStars = 21. The member names are what
	/// analytics receives through ToString, so renaming one changes the logged name. A new member
	/// needs a flag in SerializableState and a case in both switches; otherwise TutorialCompleted
	/// reports it as done and SetTutorialCompleted ignores it.
	/// </summary>
	public enum TutorialType
	{
		Walk = 0,			//< Walk
		Shoot,				//< Shoot
		Slash,				//< Slash
		Dodge,				//< Dodge
		Block,				//< Block
		Items,				//< Items
		Punch,				//< Punch
		Upgrade,			//< Darkness/purehearts/vivagorl cupcake
		Look,				//< Look around
		ShootingGallery1,	//< Shooting Gallery 1
		Techniques,			//< Techniques
		Techniques2,		//< Techniques again. (I.e. Bully enemey to the right)
		DemonBarrier,		//< Demon barrier (Triangle indicators)
		ShootingGallery2,	//< Shooting Gallery 2
		QTE,				//< QTE (Quick Time Events)
		SpiritFragment,		//< Spirit Fragments
		Indicators,			//< Aggro/stuck indicators	
		HoldLikeDerp,		//< Touch and Hold
		Combo,				//< Combo attacks
		Arena1,				//< First arena main tutorial (set up text)
		Arena2,				//< Second arena main tutorial (swarm text)
		ArenaStars,			//< (How do stars work?)
	}
			
	/// <summary>
	/// A serializable state of tutorial things that have been completed/some stats of play
	/// </summary>
	[System.Serializable]
	public class SerializableState
	{
		// Statistic indicators for the tutorial manager to determine what aspects we've completed
		public int StepsTaken 		= 0;
		/// <summary>
		/// This class never reads these counters; ResetControlTutorials zeroes only the
		/// control-related ones.
		/// </summary>
		public int SlashAttacksMade	= 0;
		public int ShotAttacksMade 	= 0;
		public int ChargedAttacksMade = 0;
		public int PunchAttacksMade 	= 0;
		public int BlocksSuccessful 	= 0;
		public int BlocksAttempted 	= 0;
		public int Dodges 				= 0;
		/// <summary>
		/// CombatEncountersCompleted and every counter below it keep their values through
		/// ResetControlTutorials.
		/// </summary>
		public int CombatEncountersCompleted = 0;
		public int QuicktimeEventsSucceeded = 0;
		public int QuicktimeEventsAttempted = 0;
		public int LookAroundCount	= 0;
		public int BarriersBroken	= 0;
		public int TechniquesCast	= 0;
		public int Retries			= 0;
		public int ThingsBought		= 0;
		
		/// <summary>
		/// Each of these 22 flags pairs with one TutorialType member, in the same order as the
		/// enum.
		/// </summary>
		public bool WalkTutorialCompleted 		= false;
		public bool ShootTutorialCompleted 		= false;
		public bool SlashTutorialCompleted 		= false;
		public bool DodgeTutorialCompleted 		= false;
		public bool BlockTutorialCompleted 		= false;
		public bool ItemsTutorialCompleted 		= false;
		public bool PunchTutorialCompleted 		= false;
		public bool UpgradeTutorialCompleted 	= false;
		public bool LookTutorialCompleted 		= false;
		public bool SGTutorial1Completed 		= false;
		public bool TechniquesTutorialCompleted	= false;
		public bool TechniquesTutorial2Completed= false;
		public bool BarrierTutorialCompleted	= false;
		public bool SGTutorial2Completed		= false;
		public bool QTETutorialCompleted		= false;
		public bool FragmentTutorialCompleted	= false;
		public bool IndicatorTutorialCompleted	= false;
		public bool HoldTutorialCompleted		= false;
		public bool ComboTutorialCompleted		= false;
		public bool ArenaTutorial1Completed		= false;
		public bool ArenaTutorial2Completed		= false;
		public bool ArenaStarsTutorialCompleted	= false;
		
		public int BlockSlowmoCount			= 0; // Keep track of which blocking tutorial we're on.
		public int DodgeSlowmoCount			= 0; // Keep track of which dodge tutorial we're on.
		/// <summary>
		/// No TutorialType maps to this flag or to TutorialCompleted below, so the static helpers
		/// neither read nor set them.
		/// </summary>
		public bool PurchaseItemTutorialCompleted		= false;
		
		public bool StoreTutorialExplicitTrigger		= false; // has to be set to true for store tutorial to 'kick in'
		
		public bool TutorialCompleted = false;
		
		public int TimesDodgeReminded = 0; // How many times the dodge reminder has been shown
		public int TimesBlockReminded = 0; // How many times the block reminder has been shown
		
		/// <summary>
		/// Clears the nine movement and combat control flags and eight of their counters, so those
		/// tutorials can run again. The Items, Upgrade, gallery, technique, barrier, QTE, fragment,
		/// indicator and arena flags stay set. LookTutorialCompleted is cleared, but
		/// LookAroundCount is kept.
		/// </summary>
		public void ResetControlTutorials()
		{
			WalkTutorialCompleted = false;
			ShootTutorialCompleted = false;
			SlashTutorialCompleted = false;
			DodgeTutorialCompleted = false;
			BlockTutorialCompleted = false;
			PunchTutorialCompleted = false;
			LookTutorialCompleted= false;
			HoldTutorialCompleted = false;
			ComboTutorialCompleted = false;
			
			SlashAttacksMade = 0;
			ShotAttacksMade = 0;
			ChargedAttacksMade = 0;
			PunchAttacksMade = 0;
			BlocksSuccessful = 0;
			BlocksAttempted = 0;
			StepsTaken = 0;
			Dodges = 0;
		}
	}

	/// <summary>
	/// Returns false when no BSPlayerStats exists, so a missing stats object reads as unfinished;
	/// otherwise it returns the matching flag. The final return true is reached only for a value
	/// outside the 22 declared members, such as (TutorialType)22, which then counts as done.
	/// </summary>
	public static bool TutorialCompleted(TutorialType Tutorial)
	{
		if(!SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
			return false;
		
		// Each case reads the same flag that the matching case in SetTutorialCompleted writes, so
		// the two switches must be edited together. Some flag names differ from their member:
		// DemonBarrier uses BarrierTutorialCompleted and SpiritFragment uses
		// FragmentTutorialCompleted.
		switch(Tutorial)
		{
		
		// Example: after SetTutorialCompleted(TutorialType.Walk) with stats present, this case
		// returns true.
		case TutorialType.Walk:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.WalkTutorialCompleted;
		case TutorialType.Shoot:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.ShootTutorialCompleted;
		case TutorialType.Slash:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.SlashTutorialCompleted;
		case TutorialType.Dodge:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.DodgeTutorialCompleted;
		case TutorialType.Block:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.BlockTutorialCompleted;
		case TutorialType.Items:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.ItemsTutorialCompleted;
		case TutorialType.Punch:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.PunchTutorialCompleted;
		case TutorialType.Upgrade:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.UpgradeTutorialCompleted;
		case TutorialType.Look:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.LookTutorialCompleted;
		// The two shooting-gallery members map to the SG-prefixed flags.
		case TutorialType.ShootingGallery1:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.SGTutorial1Completed;
		case TutorialType.Techniques:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.TechniquesTutorialCompleted;
		case TutorialType.Techniques2:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.TechniquesTutorial2Completed;
		case TutorialType.DemonBarrier:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.BarrierTutorialCompleted;
		case TutorialType.ShootingGallery2:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.SGTutorial2Completed;
		case TutorialType.QTE:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.QTETutorialCompleted;
		case TutorialType.SpiritFragment:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.FragmentTutorialCompleted;
		case TutorialType.Indicators:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.IndicatorTutorialCompleted;
		// HoldLikeDerp maps to HoldTutorialCompleted, whose name does not follow the member.
		case TutorialType.HoldLikeDerp:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.HoldTutorialCompleted;
		case TutorialType.Combo:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.ComboTutorialCompleted;
		case TutorialType.Arena1:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.ArenaTutorial1Completed;
		case TutorialType.Arena2:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.ArenaTutorial2Completed;
		case TutorialType.ArenaStars:
			return SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.ArenaStarsTutorialCompleted;
		}	
		
		return true;
	}

	/// <summary>
	/// Only reports the start; no tutorial state is stored. Logging is gated on the
	/// SyberioAnalyticsManager singleton existing, while the call goes through BSAnalyticsAgent.
	/// The name sent is the member's name, for example "QTE".
	/// </summary>
	public static void SetTutorialStarted(TutorialType Tutorial)
	{
		if(SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
		{
			BSAnalyticsAgent.Instance.LogTutorialStarted(Tutorial.ToString());
		}
	}

	/// <summary>
	/// Logs first, then sets the matching flag if stats exist. This method only ever sets flags to
	/// true, so a repeat call leaves the state unchanged but logs again.
	/// </summary>
	public static void SetTutorialCompleted(TutorialType Tutorial)
	{
		if(SyberioExplicitSingletonComponent<SyberioAnalyticsManager>.InstanceExists)
		{
			BSAnalyticsAgent.Instance.LogTutorialCompleted(Tutorial.ToString());
		}
		
		// Without player stats the completion is logged but not recorded, and TutorialCompleted
		// keeps returning false for it.
		if(SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists)
		{
			switch(Tutorial)
			{
			case TutorialType.Walk:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.WalkTutorialCompleted = true;
				break;
			case TutorialType.Shoot:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.ShootTutorialCompleted = true;
				break;
			case TutorialType.Slash:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.SlashTutorialCompleted = true;
				break;
			case TutorialType.Dodge:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.DodgeTutorialCompleted = true;
				break;
			case TutorialType.Block:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.BlockTutorialCompleted = true;
				break;
			case TutorialType.Items:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.ItemsTutorialCompleted = true;
				break;
			case TutorialType.Punch:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.PunchTutorialCompleted = true;
				break;
			case TutorialType.Upgrade:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.UpgradeTutorialCompleted = true;
				break;
			case TutorialType.Look:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.LookTutorialCompleted = true;
				break;
			case TutorialType.ShootingGallery1:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.SGTutorial1Completed = true;
				break;
			case TutorialType.Techniques:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.TechniquesTutorialCompleted = true;
				break;
			case TutorialType.Techniques2:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.TechniquesTutorial2Completed = true;
				break;
			case TutorialType.DemonBarrier:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.BarrierTutorialCompleted = true;
				break;
			case TutorialType.ShootingGallery2:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.SGTutorial2Completed = true;
				break;
			case TutorialType.QTE:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.QTETutorialCompleted = true;
				break;
			case TutorialType.SpiritFragment:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.FragmentTutorialCompleted = true;
				break;
			case TutorialType.Indicators:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.IndicatorTutorialCompleted = true;
				break;
			case TutorialType.HoldLikeDerp:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.HoldTutorialCompleted = true;
				break;
			case TutorialType.Combo:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.ComboTutorialCompleted = true;
				break;
			case TutorialType.Arena1:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.ArenaTutorial1Completed = true;
				break;
			case TutorialType.Arena2:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.ArenaTutorial2Completed = true;
				break;
			case TutorialType.ArenaStars:
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.ArenaStarsTutorialCompleted = true;
				break;
			}	
		}
	}
}
