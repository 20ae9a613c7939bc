/*
 * Provides the concrete steps a CombatMove runs. Each step overrides Start to change the actor
 * controller, its parent move, or a scene singleton, and then calls base.Start so isStarted is
 * set. Start returns how long, in seconds, the step runs before it should be called again. Many
 * steps work that time out from frame counts times move.frameTime, so move must be set by OnAdd
 * first. Steps that change something for a span of time use Update with a normalized t, or End and
 * OnMoveEnded, to finish or undo the change.
 */
using System.Linq;
using UnityEngine;

//----------------------
// GENERIC ACTIONS

public class CMADamage : CombatMoveAction
{
	public CMADamage()
	{
		// Checks the exact runtime type, so subclasses construct silently and only a direct
		// instance logs the error.
		if (GetType() == typeof(CMADamage))
			Debug.LogError("CMADamage - THIS IS MEANT ONLY AS A BASE CLASS! - DO NOT USE DIRECTLY!");
	}
}

public class CMAAddCombo : CombatMoveAction
{
	public CMAAddCombo(string comboMoveName)
	{
		comboName = comboMoveName;
	}

	public virtual string GetComboName()
	{
		return comboName;
	}

	public override float Start(ActorController ctrl)
	{
		// The combo is added to the parent move when this step is reached, not when the move
		// starts.
		move.AddCombo(comboName);
		return base.Start(ctrl);
	}

	protected string comboName;
}

public class CMARemoveCombo : CombatMoveAction
{
	public CMARemoveCombo(string comboMoveName)
	{
		comboName = comboMoveName;
	}

	public override float Start(ActorController ctrl)
	{
		move.RemoveCombo(comboName);
		return base.Start(ctrl);
	}

	protected string comboName;
}

//----------------------
// MOVE SPECIFIC ACTION CODE

public class CMAForceEntryIsCombo : CombatMoveAction
{
	public CMAForceEntryIsCombo(bool isCombo = true)
	{
		this.isCombo = isCombo;
	}

	public override float Start(ActorController ctrl)
	{
		// Only player controllers carry currentCombo; other actors just get isStarted set.
		PlayerController playerCtrl = ctrl as PlayerController;
		if (null != playerCtrl)
		{
			playerCtrl.currentCombo.isCombo = isCombo;
		}

		return base.Start(ctrl);
	}

	protected bool isCombo;
}

public class CMASlowMo : CombatMoveAction
{
	public CMASlowMo(float timestep = 1.0f, float duration = 0f, float rateIn = 0f, float rateOut = 0f)
	{
		step = timestep;
		dur = duration;
		inRate = rateIn;
		outRate = rateOut;
	}

	public override float Start(ActorController ctrl)
	{
		// Skipped when the actor has combat slow-mo disabled or no scene controller exists; Start
		// still returns 0 either way.
		if (ctrl.enabledSlowmoCombat && SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
            SyberioExplicitSingletonComponent<BsSceneController>.Instance.SlowMo.Set(step, dur, inRate, outRate);
		return base.Start(ctrl);
	}

	private float step = 1.0f;
	private float dur;
	private float inRate;
	private float outRate;
}

public class CMADeathEffect : CombatMoveAction
{
    
    float shadowFadeSpeed = 10f;
    bool QteEffect;

    public CMADeathEffect(bool QteEffect = false)
    {
        this.QteEffect = QteEffect;
    }

    public CMADeathEffect(float speed, bool QteEffect)
    {
        this.shadowFadeSpeed = speed;
        this.QteEffect = QteEffect;
    }

	public override float Start(ActorController ctrl)
	{
		// In Unity GetComponents returns an empty array when there are none, so this branch runs
		// and the loop then returns 0.
		Component[] com = ctrl.transform.GetComponents(typeof(DeathEffectController));
		if (com != null)
		{
			base.Start(ctrl);

            EnemyController enemy = ctrl as EnemyController;

            // The fragment variant plays only when built with QteEffect, the actor is an enemy,
            // and ASDazed armed awardFragmentOnQTESuccess from a green challenge.
            bool isQTEFragment = this.QteEffect && enemy != null && enemy.awardFragmentOnQTESuccess;

			float maxDuration = 0.0f;

            for (int i = 0; i < com.Length; i++)
            {
                DeathEffectController death = com[i] as DeathEffectController;
                death.StartDeathEffect(this.shadowFadeSpeed, isQTEFragment);
                // Returns the longest effect duration so the step waits for the slowest effect.
                maxDuration = Mathf.Max(maxDuration, death.GetDuration());
            }

			return maxDuration;
		}

		return base.Start(ctrl);
	}
}

public class CMAToggleEnemyRelease : CombatMoveAction
{
    bool canRelease = true;

	public CMAToggleEnemyRelease(bool canRelease = true)
	{
        this.canRelease = canRelease;
	}

	public override float Start(ActorController ctrl)
	{
        EnemyController enemyCtrl = ctrl as EnemyController;
        if (enemyCtrl != null)
        {
            enemyCtrl.canRelease = canRelease;
        }

		return base.Start(ctrl);
	}
}

public class CMADisableDamage : CombatMoveAction
{
	public CMADisableDamage(bool resetAtMoveEnd = true)
	{
		resetAfter = resetAtMoveEnd;
	}

	public override float Start(ActorController ctrl)
	{
		// Damage stays off until CMAEnableDamage runs, or until the move ends when resetAfter is
		// set and the player is in combat mode.
		ctrl.canTakeDamage = false;

		return base.Start(ctrl);
	}

	public override void OnMoveEnded(ActorController ctrl, bool naturalEnd)
	{
		base.OnMoveEnded(ctrl, naturalEnd);

		// Reads the player's mode even when ctrl is an enemy; outside combat mode, damage stays
		// disabled after the move.
		if (resetAfter && PlayerController.Instance.Mode == PlayerControllerMode.Combat)
		{
			ctrl.canTakeDamage = true;
		}
	}

    bool resetAfter;
}

public class CMAEnableDamage : CombatMoveAction
{
	public CMAEnableDamage()
	{
	}

	public override float Start(ActorController ctrl)
	{
		ctrl.canTakeDamage = true;

		return base.Start(ctrl);
	}
}

public class CMAHolsterWeapon : CombatMoveAction
{
	public CMAHolsterWeapon()
	{
	}

	public override float Start(ActorController ctrl)
	{
		if (!ctrl.isWeaponHolstered)
		{
			// The weapon is snapped to the holster transform before being parented, so it keeps
			// that pose and follows the holster.
			ctrl.Weapon.transform.position = ctrl.WeaponHolstedPos.position;
			ctrl.Weapon.transform.rotation = ctrl.WeaponHolstedPos.rotation;
			ctrl.Weapon.transform.parent = ctrl.WeaponHolstedPos;

			ctrl.isWeaponHolstered = true;
		}

		return base.Start(ctrl);
	}
}

public class CMADrawWeapon : CombatMoveAction
{
	public CMADrawWeapon()
	{
	}

	public override float Start(ActorController ctrl)
	{
		if (ctrl.isWeaponHolstered)
		{
			// Mirrors CMAHolsterWeapon; the flag check stops it from parenting again when already
			// drawn.
			ctrl.Weapon.transform.position = ctrl.WeaponUnholstedPos.position;
			ctrl.Weapon.transform.rotation = ctrl.WeaponUnholstedPos.rotation;
			ctrl.Weapon.transform.parent = ctrl.WeaponUnholstedPos;

			ctrl.isWeaponHolstered = false;
		}

		return base.Start(ctrl);
	}
}

public class CMASetIdleAnim : CombatMoveAction
{
	public CMASetIdleAnim(string idleAnim)
	{
		anim = idleAnim;
	}

	public override float Start(ActorController ctrl)
	{
		// The new idle stays after the move ends; ASDazed also swaps idleAnim while the actor is
		// dazed.
		ctrl.idleAnim = anim;

		return base.Start(ctrl);
	}

	private string anim;
}

public class CMASetMinDamageReactLevel : CombatMoveAction
{
	public CMASetMinDamageReactLevel(int damageLevel, bool setBelowDefault = false)
	{
		dmgLvl = damageLevel;
		goUnder = setBelowDefault;
	}

	public override float Start(ActorController ctrl)
	{
		// goUnder lets the level drop below the default; otherwise the default is the floor.
		// Example: dmgLvl 1 with a default of 2 gives 2.
		if (goUnder)
		{
			ctrl.minDamageReactLevel = dmgLvl;
		}
		else
		{
			ctrl.minDamageReactLevel = Mathf.Max(dmgLvl, ctrl.defaultMinDamageReactLevel);
		}

		return base.Start(ctrl);
	}

	public override void OnMoveEnded(ActorController ctrl, bool naturalEnd)
	{
		base.OnMoveEnded(ctrl, naturalEnd);

		// Reset at every move end, whether the move ended naturally or not.
		ctrl.minDamageReactLevel = ctrl.defaultMinDamageReactLevel;
	}

	protected int dmgLvl;
	protected bool goUnder;
}

public class CMAResetMinDamageReactLevel : CombatMoveAction
{
	public CMAResetMinDamageReactLevel()
	{
	}

	public override float Start(ActorController ctrl)
	{
		ctrl.minDamageReactLevel = ctrl.defaultMinDamageReactLevel;

		return base.Start(ctrl);
	}
}

public class CMASetCollisionPriority : CombatMoveAction
{
	public CMASetCollisionPriority(int priority)
	{
		collisionPriority = priority;
	}

	public override float Start(ActorController ctrl)
	{
		ctrl.collisionPriority = collisionPriority;

		return base.Start(ctrl);
	}

	protected int collisionPriority;
}

public class CMASetTurnSpeed : CombatMoveAction
{
	public CMASetTurnSpeed(float turnSpeedOverride, float transitionTime)
	{
		turnSpeed = turnSpeedOverride;
		dur = transitionTime;
		// A frame count of -1 tells Start to use dur as given in seconds.
		frames = -1;
	}

	public CMASetTurnSpeed(float turnSpeedOverride, int transitionFrames = 0)
	{
		turnSpeed = turnSpeedOverride;
		frames = transitionFrames;
	}

	public override float Start(ActorController ctrl)
	{
		if (frames >= 0)
		{
			// Example: 6 frames at a frameTime of 1/30 give a 0.2 second transition.
			dur = frames * move.frameTime;
		}

		startTime = Time.time;
		// A near-zero duration applies the speed at once and returns no wait.
		if (dur <= 0.00001f)
		{
			ctrl.turnSpeed = turnSpeed;
		}

		base.Start(ctrl);

		return dur;
	}

	public override bool Update(ActorController ctrl, float t)
	{
		base.Update(ctrl, t);

		float durLeft = dur - (Time.time - startTime);

		if (durLeft > Time.deltaTime && t < 0.99999f)
		{
			float prevSpeed = ctrl.turnSpeed;
			float diff = turnSpeed - prevSpeed;
			// Each frame closes the share of the gap that this frame covers of the time left.
			// Example: speed 100, target 200, durLeft 0.5 and deltaTime 0.1 give a step of 20.
			float step = diff / durLeft * Time.deltaTime;

			ctrl.turnSpeed += step;
		}
		else
		{
			ctrl.turnSpeed = turnSpeed;
		}

		// Done when the target is reached, mostly through the snap branch, or when t is at the
		// end.
		return ctrl.turnSpeed == turnSpeed || t >= 0.99999f;
	}

	protected float turnSpeed;

	protected float dur;
	protected int frames;
	protected float startTime;
}

public class CMAResetTurnSpeed : CMASetTurnSpeed
{
	/// <summary>
	/// The 0 target is a placeholder; Start replaces it with defaultTurnSpeed.
	/// </summary>
	public CMAResetTurnSpeed(float transitionTime = 0.0f) : base(0.0f, transitionTime)
	{
	}

	public CMAResetTurnSpeed(int transitionFrames = 0) : base(0.0f, transitionFrames)
	{
	}

	public override float Start(ActorController ctrl)
	{
		// Set before base.Start because that call may apply turnSpeed at once for a zero duration.
		turnSpeed = ctrl.defaultTurnSpeed;
		return base.Start(ctrl);
	}
}

public class CMAClearHitstun : CombatMoveAction
{
	public CMAClearHitstun()
	{
	}

	public override float Start(ActorController ctrl)
	{
		// Puts the stun release time one second in the past rather than at the current time.
		ctrl.damageStunReleaseTime = Time.time - 1.0f;
		
		return base.Start(ctrl);
	}
}

//----------------------
// CANCEL CODE

public class CMASetAttackCancel : CombatMoveAction
{
	public CMASetAttackCancel(bool cancelValue = true)
	{
		cancel = cancelValue;
	}

	public override float Start(ActorController ctrl)
	{
		// This flag belongs to the parent move, so it holds for the rest of that move, not just
		// this step.
		move.canAttackCancel = cancel;

		return base.Start(ctrl);
	}

	public bool cancel;
}

public class CMASetBlockCancel : CombatMoveAction
{
	public CMASetBlockCancel(bool cancelValue)
	{
		cancel = cancelValue;
	}

	public override float Start(ActorController ctrl)
	{
		move.canBlockCancel = cancel;

		return base.Start(ctrl);
	}

	public bool cancel;
}

public class CMASetWalkCancel : CombatMoveAction
{
	public CMASetWalkCancel(bool cancelValue)
	{
		cancel = cancelValue;
	}

	public override float Start(ActorController ctrl)
	{
		move.canWalkCancel = cancel;

		return base.Start(ctrl);
	}

	public bool cancel;
}

public class CMASetDodgeCancel : CombatMoveAction
{
	public CMASetDodgeCancel(bool cancelValue)
	{
		cancel = cancelValue;
	}

	public override float Start(ActorController ctrl)
	{
		move.canDodgeCancel = cancel;

		return base.Start(ctrl);
	}

	public bool cancel;
}

public class CMASetDamageCancel : CombatMoveAction
{
	public CMASetDamageCancel(bool cancelValue = true)
	{
		cancel = cancelValue;
	}

	public override float Start(ActorController ctrl)
	{
		move.canDamageCancel = cancel;

		return base.Start(ctrl);
	}

	public bool cancel;
}

public class CMAAdjustCancels : CombatMoveAction
{
	public enum FlagChange
	{
		NONE,
		TRUE,
		FALSE
	}

	public FlagChange atkCancel;
	public FlagChange dmgCancel;
	public FlagChange wlkCancel;
	public FlagChange dshCancel;
	public FlagChange blkCancel;

	public CMAAdjustCancels(FlagChange attackCancel,
		FlagChange damageCancel,
		FlagChange walkCancel,
		FlagChange dashCancel,
		FlagChange blockCancel)
	{
		atkCancel = attackCancel;
		dmgCancel = damageCancel;
		wlkCancel = walkCancel;
		dshCancel = dashCancel;
		blkCancel = blockCancel;
	}

	public override float Start(ActorController ctrl)
	{
		// Without a parent move, only isStarted is set.
		if (null == move)
		{
			return base.Start(ctrl);
		}

		// NONE leaves a flag as it is, so one step can change some cancels and keep the rest.
		if (atkCancel == FlagChange.TRUE)
		{
			move.canAttackCancel = true;
		}
		else if (atkCancel == FlagChange.FALSE)
		{
			move.canAttackCancel = false;
		}

		if (dmgCancel == FlagChange.TRUE)
		{
			move.canDamageCancel = true;
		}
		else if (dmgCancel == FlagChange.FALSE)
		{
			move.canDamageCancel = false;
		}

		if (wlkCancel == FlagChange.TRUE)
		{
			move.canWalkCancel = true;
		}
		else if (wlkCancel == FlagChange.FALSE)
		{
			move.canWalkCancel = false;
		}

		if (dshCancel == FlagChange.TRUE)
		{
			move.canDodgeCancel = true;
		}
		else if (dshCancel == FlagChange.FALSE)
		{
			move.canDodgeCancel = false;
		}

		if (blkCancel == FlagChange.TRUE)
		{
			move.canBlockCancel = true;
		}
		else if (blkCancel == FlagChange.FALSE)
		{
			move.canBlockCancel = false;
		}

		return base.Start(ctrl);
	}
}

public class CMAInvalidTarget : CombatMoveAction
{
	public CMAInvalidTarget(int invalidTargetDuration)
	{
		duration = 0.0f;
		frameDuration = invalidTargetDuration;
	}

	public CMAInvalidTarget(float invalidTargetDuration)
	{
		duration = invalidTargetDuration;
		frameDuration = -1;
	}

	public override float Start(ActorController ctrl)
	{
		base.Start(ctrl);

		if (frameDuration >= 0)
		{
			// With the frame constructor, the duration in seconds is worked out now from the
			// move's frameTime.
			duration = frameDuration * move.frameTime;
		}

		ctrl.isValidTarget = false;

		return duration;
	}

	public override void End(ActorController ctrl, bool naturalEnd)
	{
		base.End(ctrl, naturalEnd);

		// The target becomes valid again whenever End runs, whether the move ended naturally or
		// not.
		ctrl.isValidTarget = true;
	}

	protected float duration;
	protected int frameDuration;
}

//----------------------
// TECHNIQUE SPECIFIC

public class CMACastTechnique : CombatMoveAction
{
	public CMACastTechnique()
	{
	}

	public override float Start(ActorController ctrl)
	{
		PlayerController player = ctrl as PlayerController;

		// Casting needs a player with a current technique that is being cast; otherwise only a
		// warning is logged.
		if (player != null && player.CurrentTechnique != null && player.isCastingTechnique)
		{
			player.CurrentTechnique.OnCast();
		}
		else
		{
			Debug.LogWarning("CastTechnique without a technique");
		}

		return base.Start(ctrl);
	}

	public override void End(ActorController ctrl, bool naturalEnd)
	{
		base.End(ctrl, naturalEnd);

		// Only an interrupted end cancels the technique.
		if (!naturalEnd)
		{
			PlayerController player = ctrl as PlayerController;

			if (player != null && player.CurrentTechnique != null)
			{
				player.CurrentTechnique.Interrupt();
			}
		}
	}
}

public class CMAConsumeSpirit : CombatMoveAction
{
	public CMAConsumeSpirit(float spiritAmount)
	{
		this.spiritAmount = spiritAmount;
	}

	public override float Start(ActorController ctrl)
	{
		ctrl.CurSpirit -= spiritAmount;

		return base.Start(ctrl);
	}

	private float spiritAmount;
}
//----------------------
// ANIM SPECIFIC ACTION CODE

public class CMAHideMeshes : CombatMoveAction
{
    public CMAHideMeshes(int hiddenFrames = 0)
    {
        frameDur = hiddenFrames;
    }

	public override float Start(ActorController ctrl)
	{
		base.Start(ctrl);

        ctrl.HideVisibleMeshes();

        // With the default of 0 frames, this returns 0 and End does not show the meshes.
        return frameDur * move.frameTime;
	}

	public override void End(ActorController ctrl, bool naturalEnd)
	{
		base.End(ctrl, naturalEnd);

		// With zero frames the meshes stay hidden until OnMoveEnded or CMAShowHiddenMeshes runs.
		if (frameDur > 0)
		{
			ctrl.ShowHiddenMeshes();
		}
	}

	public override void OnMoveEnded(ActorController ctrl, bool naturalEnd)
	{
		base.OnMoveEnded(ctrl, naturalEnd);

		// Shows the meshes at every move end, so a hide never outlasts its move.
		ctrl.ShowHiddenMeshes();
	}

    int frameDur;
}

public class CMAShowHiddenMeshes : CombatMoveAction
{
	public CMAShowHiddenMeshes()
	{
	}

	public override float Start(ActorController ctrl)
	{
		ctrl.ShowHiddenMeshes();
		return base.Start(ctrl);
	}
}

public class CMAAnim : CombatMoveAction
{
	public CMAAnim(
		string animationName,
		float speedScale = 1.0f,
		int startOffset = 0,
		int endOffset = 0,
		int idleBlendEndOffset = 0,
		bool blendAnim = true,
		bool finishAnim = true,
		int blendFramesOverride = 3,
		bool freezeBlend = false,
		bool loopAnim = false,
		bool selfBlend = true)
	{
		// finishAnim sets isBlocking, so the move can be made to wait for this animation.
		isBlocking = finishAnim;
		anim = animationName;
		animSpeed = speedScale;
		startFrame     = startOffset;
		endFrameOffset = endOffset;
		idleBlendFrames = idleBlendEndOffset;
		doBlend = blendAnim;
		blendFrames = blendFramesOverride;
		blendFrozen = freezeBlend;
		loop = loopAnim;
		blendToSelf = selfBlend;
		blendCurve = AnimationBlendCurve.SCurve;
	}

	public CMAAnim(
		string animationName,
		float speedScale,
		int startOffset,
		int endOffset,
		int idleBlendEndOffset,
		bool blendAnim,
		bool finishAnim,
		int blendFramesOverride,
		bool freezeBlend,
		bool loopAnim,
		bool selfBlend,
		AnimationBlendCurve animBlendCurve)
	{
		isBlocking = finishAnim;
		anim = animationName;
		animSpeed = speedScale;
		startFrame = startOffset;
		endFrameOffset = endOffset;
		idleBlendFrames = idleBlendEndOffset;
		doBlend = blendAnim;
		blendFrames = blendFramesOverride;
		blendFrozen = freezeBlend;
		loop = loopAnim;
		blendToSelf = selfBlend;
		blendCurve = animBlendCurve;
	}

	public override float Start(ActorController ctrl)
	{
		// Frame offsets are turned into seconds with the parent move's frameTime.
		float start = startFrame * move.frameTime;
		float end = endFrameOffset * move.frameTime;
		float blendEnd = blendFrames * move.frameTime;
		float idleBlendEnd = idleBlendFrames * move.frameTime;

		idleBlendT = 0.0f;

		float dur = 0.0f;

		for (int i = 0; i < ctrl.animators.Length; ++i)
		{
			float newDur;

			// Every animator gets the clip, and the step's duration is the longest that any of
			// them returns.
			if (doBlend)
			{
				newDur = ctrl.animators[i].BlendTo(anim, animSpeed, start, end, loop, blendEnd, blendFrozen, blendToSelf, blendCurve);
			}
			else
			{
				newDur = ctrl.animators[i].Play(anim, animSpeed, start, end, loop);
			}

			if (newDur > dur)
			{
				dur = newDur;
			}
		}

		// Make sure there is always enough time left on the animation to blend out
		if (dur > 0.0f)
		{
			// The normalized time at which blending to idle begins. Example: dur 1.0 and an idle
			// blend of 0.25 give 0.75; a blend longer than the clip gives 0, which Update skips.
			idleBlendT = 1.0f - Mathf.Min(1.0f, idleBlendEnd / dur);
		}

		base.Start(ctrl);

		return dur;
	}

	public override bool Update(ActorController ctrl, float t)
	{
		base.Update(ctrl, t);

		// Once t passes idleBlendT, BlendTo toward the current idle animation is called on each
		// Update.
		if (idleBlendFrames > 0 && idleBlendT > 0.00001f && t >= idleBlendT)
		{
			for (int i = 0; i < ctrl.animators.Length; ++i)
			{
				float idleBlendDur = idleBlendFrames * move.frameTime;
				ctrl.animators[i].BlendTo(ctrl.idleAnim, 1.0f, 0.0f, 0.0f, true, idleBlendDur, false, false, AnimationBlendCurve.SCurve);
			}
		}

		return t >= 0.99999f;
	}

    public virtual float GetTimeRemaining(ActorController ctrl)
    {
        float timeRemaining = 0.0f;
        float idleBlendDur = idleBlendFrames * move.frameTime;
        for (int i = 0; i < ctrl.animators.Length; ++i)
        {
            // Animators not playing this clip are skipped. The result is the largest time left
            // minus the idle blend time, and it never goes below 0.
            if (!ctrl.animators[i].IsPlaying(anim)) continue;
            var state = ctrl.animators[i].GetBlendState(anim);
            float timeLeft = state.TimeRemaining();
            if (idleBlendFrames > 0)
            {
                timeLeft -= idleBlendDur;
            }
            timeRemaining = (timeLeft > timeRemaining) ? timeLeft : timeRemaining;
        }

        return timeRemaining;
    }

	protected string anim;
	protected float animSpeed;
	protected int startFrame;
	protected int endFrameOffset;

	protected int idleBlendFrames;
	protected bool isIdleBlending;
	protected bool doBlend;
	protected bool blendFrozen;
	protected int blendFrames;
	protected bool loop;
	protected bool blendToSelf;
	protected AnimationBlendCurve blendCurve;

	protected float idleBlendT;
}

public class CMAAnimPause : CombatMoveAction
{
	public CMAAnimPause(bool newPauseValue)
	{
		paused = newPauseValue;
	}

	public override float Start(ActorController ctrl)
	{
		// Pauses or resumes every animator on the actor together.
		foreach (AnimationBlender anim in ctrl.animators)
		{
			anim.SetPaused(paused);
		}

		return base.Start(ctrl);
	}

	private bool paused;
}
