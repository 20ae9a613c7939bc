/*
 * Builds the player's whole move set from current equipment, upgrade levels, gunblade attributes
 * and run modifiers. It first turns those inputs into shared fields: the spirit drain,
 * blocked-damage and blade and gun damage multipliers. It also works out locals such as the blade
 * trail width. It then builds a graph of ComboEntry input nodes, puts the entry points into
 * inputMoves and links follow-ups with AddCombo. Finally it defines one CombatMove timeline per
 * move name and registers each with actions.AddMove plus style and damage-direction lookups;
 * timeline names match entry names, and frame-keyed CMAAddCombo and CMARemoveCombo actions change
 * which names a running move lists. The fields set at the top are read while the damage actions
 * are constructed, so they must be assigned before any move is built.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class PlayerController : ActorController, IFollowCameraHost
{
	/// <summary>
	/// Virtual, so a subclass can replace or extend the set. Damage amounts, trail widths and frame
	/// offsets are computed once here and handed to the action constructors as plain values, so a
	/// later change to an upgrade level is not reflected until this runs again. The method only
	/// adds to inputMoves, actions, moveDamageDirections and damageMoves; it clears none of them
	/// itself.
	/// </summary>
	public virtual void AddStandardMoves()
	{
		// Both lookups are read once and reused throughout. gunbladeAttributes supplies the trail
		// and damage scales, shot speed, the cone, double-shot and rifle-stance flags and the
		// charge time scale. shotInfo supplies the shot count, range, damage, stagger, timeouts
		// and reload speed for every revolver move.
		Gunblade.CombatAttributes gunbladeAttributes = this.GetGunbladeAttributes();
		PlayerController.ShotInfo shotInfo = this.GetShotInfo();
		// Owning Soulshank lowers spiritDrainMultiplier to 0.8. Otherwise it is set back to 1, so
		// a value left by an earlier call is overwritten either way.
		if (SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.HasEquipment(BsEquipmentItems.Soulshank))
		{
			this.spiritDrainMultiplier = 0.8f;
		}
		else
		{
			this.spiritDrainMultiplier = 1f;
		}
		// Each level is read as an int, and the switches below handle 0 through 3. quickDrawLevel
		// is only compared against 3, in the revolver finisher. chargedShotLevel gates the charge
		// entries and the CSS2 and CSS3 thresholds.
		int quickDrawLevel = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.RevolverQuickDraw);
		int stoppingPowerLevel = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.RevolverStoppingPower);
		int chargedShotLevel = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.RevolverChargedShot);
		int bladeMasterLevel = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.BladeBladeMaster);
		int bruteForceLevel = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.BladeBruteForce);
		int staticBarrierLevel = SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.GetUpgradeLevel(Upgrade.IronFistStaticBarrier);
		// Unlike the other levels, this one is not read from BSPlayerStats. At 3 it selects 10
		// damage in the haymaker switch further down and passes the haymakerLevel > 1 test that
		// links the up slash to the discharge entry.
		int haymakerLevel = 3;
		float bladeTrailWidth;
		// Blade Master picks the base trail width: level 0 gives 0.1, 1 gives 0.15, 2 gives 0.2
		// and 3 gives 0.3. Any other value falls back to 0.1.
		switch (bladeMasterLevel)
		{
		case 0:
			bladeTrailWidth = 0.1f;
			break;
		case 1:
			bladeTrailWidth = 0.15f;
			break;
		case 2:
			bladeTrailWidth = 0.2f;
			break;
		case 3:
			bladeTrailWidth = 0.3f;
			break;
		default:
			bladeTrailWidth = 0.1f;
			break;
		}
		// The gunblade trail scale multiplies the base; for example, level 2 with a scale of 1.5
		// gives 0.2 × 1.5 = 0.3. Every slash timeline except LF6 passes this value to its
		// CMABladeTrail.
		bladeTrailWidth *= gunbladeAttributes.bladeTrailScale;
		// Unrelenting Assault replaces the computed width outright, so neither the upgrade level
		// nor the gunblade scale matters while it is on.
		if (this.moveModifiers.UnrelentingAssault)
		{
			bladeTrailWidth = 0.45f;
		}
		// Static Barrier maps to blockedDamageModifier as 0.3, 0.1 and 0.05, then 0 at level 3.
		// There is no default case, so a level outside 0–3 leaves the field at whatever value it
		// already held.
		switch (staticBarrierLevel)
		{
		case 0:
			this.blockedDamageModifier = 0.3f;
			break;
		case 1:
			this.blockedDamageModifier = 0.1f;
			break;
		case 2:
			this.blockedDamageModifier = 0.05f;
			break;
		case 3:
			this.blockedDamageModifier = 0f;
			break;
		}
		// Brute Force sets the blade multiplier to 1, 1.15, 1.3 or 1.5. As with the barrier
		// switch, a level outside 0–3 matches no case and keeps the earlier value.
		switch (bruteForceLevel)
		{
		case 0:
			this.baseDamageModifierBlade = 1f;
			break;
		case 1:
			this.baseDamageModifierBlade = 1.15f;
			break;
		case 2:
			this.baseDamageModifierBlade = 1.3f;
			break;
		case 3:
			this.baseDamageModifierBlade = 1.5f;
			break;
		}
		// The gunblade's blade damage scale is folded in here, so each slash later multiplies its
		// base number by one combined factor. For example, level 2 with a scale of 1.2 gives 1.3 ×
		// 1.2 = 1.56, which turns a light slash's 6 into 9.36.
		this.baseDamageModifierBlade *= gunbladeAttributes.bladeDamageScale;
		// Stopping Power sets baseDamageModifierGun to 1, 1.5, 2 or 3, again with no default case.
		// The revolver moves below take their damage from shotInfo.
		switch (stoppingPowerLevel)
		{
		case 0:
			this.baseDamageModifierGun = 1f;
			break;
		case 1:
			this.baseDamageModifierGun = 1.5f;
			break;
		case 2:
			this.baseDamageModifierGun = 2f;
			break;
		case 3:
			this.baseDamageModifierGun = 3f;
			break;
		}
		// Each ComboEntry is an input node. It holds a name that the timelines below also use, an
		// input kind (swipe, tap, hold, release or doubleswipe), a direction vector and further
		// numeric settings. H and BD are both doubleswipe entries and differ only in direction, up
		// for H and down for BD, and in their sixth value, 3 against 25.
		PlayerController.ComboEntry haymakerEntry = new PlayerController.ComboEntry("H", "doubleswipe", new Vector2(0f, 1f), 181f, 0f, 3f, false, string.Empty);
		PlayerController.ComboEntry dischargeEntry = new PlayerController.ComboEntry("BD", "doubleswipe", new Vector2(0f, -1f), 181f, 0f, 25f, false, string.Empty);
		// Entries that share a name are still separate objects, because follow-ups are attached to
		// the node itself. rightLeftEntry and leftEntry are both named L, yet after linking only
		// rightLeftEntry leads to rightLeftL2Entry and rightLeftR2Entry, while leftEntry leads to
		// left2Entry and leftRightEntry. A variable name spells its path: rightLeft means R
		// followed by L.
		PlayerController.ComboEntry rightEntry = new PlayerController.ComboEntry("R", "swipe", new Vector2(1f, 0f), 50f, 0f, 2.75f, false, string.Empty);
		PlayerController.ComboEntry right2Entry = new PlayerController.ComboEntry("R2", "swipe", new Vector2(1f, 0f), 50f, 0f, 2.75f, false, string.Empty);
		PlayerController.ComboEntry right2ExtraEntry = null;
		PlayerController.ComboEntry right2LeftEntry = new PlayerController.ComboEntry("L", "swipe", new Vector2(-1f, 0f), 50f, 0f, 2.75f, false, string.Empty);
		PlayerController.ComboEntry rightLeftEntry = new PlayerController.ComboEntry("L", "swipe", new Vector2(-1f, 0f), 50f, 0f, 2.75f, false, string.Empty);
		PlayerController.ComboEntry rightLeftR2Entry = new PlayerController.ComboEntry("R2", "swipe", new Vector2(1f, 0f), 50f, 0f, 2.75f, false, string.Empty);
		PlayerController.ComboEntry rightLeftL2Entry = new PlayerController.ComboEntry("L2", "swipe", new Vector2(-1f, 0f), 50f, 0f, 2.75f, false, string.Empty);
		PlayerController.ComboEntry leftEntry = new PlayerController.ComboEntry("L", "swipe", new Vector2(-1f, 0f), 50f, 0f, 2.75f, false, string.Empty);
		PlayerController.ComboEntry left2Entry = new PlayerController.ComboEntry("L2", "swipe", new Vector2(-1f, 0f), 50f, 0f, 2.75f, false, string.Empty);
		PlayerController.ComboEntry left2ExtraEntry = null;
		PlayerController.ComboEntry left2RightEntry = new PlayerController.ComboEntry("R", "swipe", new Vector2(1f, 0f), 50f, 0f, 2.75f, false, string.Empty);
		PlayerController.ComboEntry leftRightEntry = new PlayerController.ComboEntry("R", "swipe", new Vector2(1f, 0f), 50f, 0f, 2.75f, false, string.Empty);
		PlayerController.ComboEntry leftRightL2Entry = new PlayerController.ComboEntry("L2", "swipe", new Vector2(-1f, 0f), 50f, 0f, 2.75f, false, string.Empty);
		PlayerController.ComboEntry leftRightR2Entry = new PlayerController.ComboEntry("R2", "swipe", new Vector2(1f, 0f), 50f, 0f, 2.75f, false, string.Empty);
		// The down, up and landing slashes and the two level-gated finishers use the names LF, RF,
		// RF4, RF5, RF6 and LF6. Their sixth value is 3 for the down pair, 3.5 for the up slash,
		// 2.75 for the landing slash and 5 for the finishers. Shot entries put shotRange in that
		// same slot.
		PlayerController.ComboEntry downSlashEntry = new PlayerController.ComboEntry("LF", "swipe", new Vector2(0f, -1f), 50f, 0f, 3f, false, string.Empty);
		PlayerController.ComboEntry downFinisherEntry = new PlayerController.ComboEntry("RF", "swipe", new Vector2(0f, -1f), 50f, 0f, 3f, false, string.Empty);
		PlayerController.ComboEntry upSlashEntry = new PlayerController.ComboEntry("RF4", "swipe", new Vector2(0f, 1f), 50f, 0f, 3.5f, false, string.Empty);
		PlayerController.ComboEntry landingSlashEntry = new PlayerController.ComboEntry("RF5", "swipe", new Vector2(0f, -1f), 50f, 0f, 2.75f, false, string.Empty);
		PlayerController.ComboEntry spinFinisherEntry = new PlayerController.ComboEntry("RF6", "swipe", new Vector2(1f, 0f), 50f, 0f, 5f, false, string.Empty);
		PlayerController.ComboEntry rendFinisherEntry = new PlayerController.ComboEntry("LF6", "swipe", new Vector2(-1f, 0f), 50f, 0f, 5f, false, string.Empty);
		// shotEntries holds the revolver string in firing order: T, then repeated T2, then TF.
		// With shotCount 6 and no Static Rounds the list is T, T2, T2, T2, T2, TF. With shotCount
		// 2 it is T, TF, and with shotCount 1 it is just T.
		List<PlayerController.ComboEntry> shotEntries = new List<PlayerController.ComboEntry>();
		PlayerController.ComboEntry firstShotEntry = new PlayerController.ComboEntry("T", "tap", Vector2.zero, 0f, 0f, shotInfo.shotRange, false, string.Empty);
		shotEntries.Add(firstShotEntry);
		// Static Rounds always adds exactly one T2, whatever shotCount is. TF is still appended
		// when shotCount is above 1, so shotCount 6 gives T, T2, TF.
		if (this.moveModifiers.StaticRounds)
		{
			shotEntries.Add(new PlayerController.ComboEntry("T2", "tap", Vector2.zero, 0f, 0f, shotInfo.shotRange, false, string.Empty));
		}
		else
		{
			// Runs shotCount − 2 times, leaving room for the first shot and the finisher. For
			// shotCount 0, 1 or 2 it does not run.
			for (int i = 1; i < shotInfo.shotCount - 1; i++)
			{
				shotEntries.Add(new PlayerController.ComboEntry("T2", "tap", Vector2.zero, 0f, 0f, shotInfo.shotRange, false, string.Empty));
			}
		}
		// Only a count above 1 ends the list in a finisher entry. A single-shot setup keeps T as
		// the last element, which matters for the Count − 1 loops below.
		if (shotInfo.shotCount > 1)
		{
			shotEntries.Add(new PlayerController.ComboEntry("TF", "tap", Vector2.zero, 0f, 0f, shotInfo.shotRange, false, string.Empty));
		}
		// The charge hold entry is the only one with true in the flag slot and a non-empty extra
		// string. That string, CSCL, is the name of a CombatMove built near the end. The three
		// release entries share names with the CSS1 to CSS3 shot moves.
		PlayerController.ComboEntry chargeEntry = new PlayerController.ComboEntry("CSC", "hold", Vector2.zero, 0f, 0f, 50f, true, "CSCL");
		PlayerController.ComboEntry chargedRelease1Entry = new PlayerController.ComboEntry("CSS1", "release", Vector2.zero, 0f, 0f, 50f, false, string.Empty);
		PlayerController.ComboEntry chargedRelease2Entry = new PlayerController.ComboEntry("CSS2", "release", Vector2.zero, 0f, 0f, 50f, false, string.Empty);
		PlayerController.ComboEntry chargedRelease3Entry = new PlayerController.ComboEntry("CSS3", "release", Vector2.zero, 0f, 0f, 50f, false, string.Empty);
		// Seven entries can become roots in inputMoves: haymaker, right, left, down slash, the
		// first shot, the up slash (only with Blade Master) and the charge (only with Charged
		// Shot). The haymaker root links to the up slash with no condition. The side slashes reach
		// the up slash only when bladeMasterLevel is above 0.
		this.inputMoves.Add(haymakerEntry);
		haymakerEntry.AddCombo(leftEntry);
		haymakerEntry.AddCombo(rightEntry);
		haymakerEntry.AddCombo(downSlashEntry);
		haymakerEntry.AddCombo(upSlashEntry);
		// Right chain: R leads to R2 or to L. R2 then leads to L, and R-then-L leads to L2 or R2.
		this.inputMoves.Add(rightEntry);
		rightEntry.AddCombo(right2Entry);
		rightEntry.AddCombo(rightLeftEntry);
		right2Entry.AddCombo(right2LeftEntry);
		if (right2ExtraEntry != null)
		{
			right2Entry.AddCombo(right2ExtraEntry);
		}
		rightLeftEntry.AddCombo(rightLeftL2Entry);
		rightLeftEntry.AddCombo(rightLeftR2Entry);
		// The left chain mirrors the right one. L leads to L2 or R, L2 leads to R, and L-then-R
		// leads to R2 or L2.
		this.inputMoves.Add(leftEntry);
		leftEntry.AddCombo(left2Entry);
		leftEntry.AddCombo(leftRightEntry);
		left2Entry.AddCombo(left2RightEntry);
		if (left2ExtraEntry != null)
		{
			left2Entry.AddCombo(left2ExtraEntry);
		}
		leftRightEntry.AddCombo(leftRightR2Entry);
		leftRightEntry.AddCombo(leftRightL2Entry);
		// Every shot except the last may be followed by either side slash. The − 1 leaves out the
		// final entry, which is TF when shotCount is above 1, so the finisher gets no slash links
		// here. With a one-element list the loop adds nothing.
		for (int j = 0; j < shotEntries.Count - 1; j++)
		{
			shotEntries[j].AddCombo(rightEntry);
			shotEntries[j].AddCombo(leftEntry);
		}
		// Unrelenting Assault turns the chains into loops. The third-step nodes and the down slash
		// link back to the root L and R entries: left2Right goes to L or R2, right2Left goes to L2
		// or R, and the four mixed third steps go to L or R. The side-slash chain therefore no
		// longer stops at its third swing.
		if (this.moveModifiers.UnrelentingAssault)
		{
			if (left2ExtraEntry != null)
			{
				left2Entry.AddCombo(leftEntry);
			}
			if (right2ExtraEntry != null)
			{
				right2Entry.AddCombo(rightEntry);
			}
			left2RightEntry.AddCombo(leftEntry);
			left2RightEntry.AddCombo(right2Entry);
			right2LeftEntry.AddCombo(left2Entry);
			right2LeftEntry.AddCombo(rightEntry);
			leftRightR2Entry.AddCombo(leftEntry);
			leftRightR2Entry.AddCombo(rightEntry);
			leftRightL2Entry.AddCombo(leftEntry);
			leftRightL2Entry.AddCombo(rightEntry);
			rightLeftR2Entry.AddCombo(leftEntry);
			rightLeftR2Entry.AddCombo(rightEntry);
			rightLeftL2Entry.AddCombo(leftEntry);
			rightLeftL2Entry.AddCombo(rightEntry);
			downSlashEntry.AddCombo(leftEntry);
			downSlashEntry.AddCombo(rightEntry);
			if (left2ExtraEntry != null)
			{
				left2ExtraEntry.AddCombo(left2Entry);
				left2ExtraEntry.AddCombo(rightEntry);
			}
			if (right2ExtraEntry != null)
			{
				right2ExtraEntry.AddCombo(right2Entry);
				right2ExtraEntry.AddCombo(leftEntry);
			}
		}
		// The down slash becomes a root whatever the upgrades are. Its follow-ups are added in the
		// sections below.
		this.inputMoves.Add(downSlashEntry);
		// Blade Master 1 and above unlock the up slash. It becomes reachable from all twelve
		// side-slash nodes, becomes a root itself and leads to the landing slash (RF5). At level 0
		// none of these links exist.
		if (bladeMasterLevel > 0)
		{
			rightEntry.AddCombo(upSlashEntry);
			right2Entry.AddCombo(upSlashEntry);
			rightLeftEntry.AddCombo(upSlashEntry);
			right2LeftEntry.AddCombo(upSlashEntry);
			rightLeftR2Entry.AddCombo(upSlashEntry);
			rightLeftL2Entry.AddCombo(upSlashEntry);
			leftEntry.AddCombo(upSlashEntry);
			left2Entry.AddCombo(upSlashEntry);
			leftRightEntry.AddCombo(upSlashEntry);
			left2RightEntry.AddCombo(upSlashEntry);
			leftRightL2Entry.AddCombo(upSlashEntry);
			leftRightR2Entry.AddCombo(upSlashEntry);
			this.inputMoves.Add(upSlashEntry);
			upSlashEntry.AddCombo(landingSlashEntry);
			// Shots except the last can go into the up slash, with the same Count − 1 bound as the
			// other shot loops.
			for (int k = 0; k < shotEntries.Count - 1; k++)
			{
				shotEntries[k].AddCombo(upSlashEntry);
			}
			// Under Unrelenting Assault the landing slash also loops back to L, R and the up
			// slash, continuing the endless chain.
			if (this.moveModifiers.UnrelentingAssault)
			{
				landingSlashEntry.AddCombo(leftEntry);
				landingSlashEntry.AddCombo(rightEntry);
				landingSlashEntry.AddCombo(upSlashEntry);
			}
			// haymakerLevel is 3 above, so this link to the discharge entry (BD) is made whenever
			// Blade Master is at least 1.
			if (haymakerLevel > 1)
			{
				upSlashEntry.AddCombo(dischargeEntry);
			}
			// Level 2 adds two finishers. The spin finisher (RF6) is reachable from R2,
			// right2Left, both rightLeft branches, left2Right, both leftRight branches and the up,
			// down and landing slashes. The down finisher (RF) is reachable only from the down and
			// landing slashes. R2 reaches the spin finisher, but L2 does not.
			if (bladeMasterLevel > 1)
			{
				right2Entry.AddCombo(spinFinisherEntry);
				right2LeftEntry.AddCombo(spinFinisherEntry);
				rightLeftR2Entry.AddCombo(spinFinisherEntry);
				rightLeftL2Entry.AddCombo(spinFinisherEntry);
				left2RightEntry.AddCombo(spinFinisherEntry);
				leftRightL2Entry.AddCombo(spinFinisherEntry);
				leftRightR2Entry.AddCombo(spinFinisherEntry);
				if (right2ExtraEntry != null)
				{
					right2ExtraEntry.AddCombo(spinFinisherEntry);
				}
				if (left2ExtraEntry != null)
				{
					left2ExtraEntry.AddCombo(spinFinisherEntry);
				}
				upSlashEntry.AddCombo(spinFinisherEntry);
				downSlashEntry.AddCombo(spinFinisherEntry);
				landingSlashEntry.AddCombo(spinFinisherEntry);
				downSlashEntry.AddCombo(downFinisherEntry);
				landingSlashEntry.AddCombo(downFinisherEntry);
				// Level 3 adds the rend finisher (LF6) on a mirrored set: L2 reaches it but R2
				// does not. So R-R ends in the spin and L-L in the rend, while the mixed third
				// steps and the up, down and landing slashes offer both.
				if (bladeMasterLevel > 2)
				{
					right2LeftEntry.AddCombo(rendFinisherEntry);
					rightLeftR2Entry.AddCombo(rendFinisherEntry);
					rightLeftL2Entry.AddCombo(rendFinisherEntry);
					left2Entry.AddCombo(rendFinisherEntry);
					left2RightEntry.AddCombo(rendFinisherEntry);
					leftRightL2Entry.AddCombo(rendFinisherEntry);
					leftRightR2Entry.AddCombo(rendFinisherEntry);
					if (right2ExtraEntry != null)
					{
						right2ExtraEntry.AddCombo(rendFinisherEntry);
					}
					if (left2ExtraEntry != null)
					{
						left2ExtraEntry.AddCombo(rendFinisherEntry);
					}
					downSlashEntry.AddCombo(rendFinisherEntry);
					upSlashEntry.AddCombo(rendFinisherEntry);
					landingSlashEntry.AddCombo(rendFinisherEntry);
				}
			}
			// With Blade Master, the down slash can also lead into the up slash.
			downSlashEntry.AddCombo(upSlashEntry);
		}
		// Each of the twelve side-slash nodes can go into the down slash, whatever the upgrade
		// levels.
		rightEntry.AddCombo(downSlashEntry);
		right2Entry.AddCombo(downSlashEntry);
		rightLeftEntry.AddCombo(downSlashEntry);
		right2LeftEntry.AddCombo(downSlashEntry);
		rightLeftR2Entry.AddCombo(downSlashEntry);
		rightLeftL2Entry.AddCombo(downSlashEntry);
		if (right2ExtraEntry != null)
		{
			right2ExtraEntry.AddCombo(downSlashEntry);
		}
		leftEntry.AddCombo(downSlashEntry);
		left2Entry.AddCombo(downSlashEntry);
		leftRightEntry.AddCombo(downSlashEntry);
		left2RightEntry.AddCombo(downSlashEntry);
		leftRightL2Entry.AddCombo(downSlashEntry);
		leftRightR2Entry.AddCombo(downSlashEntry);
		if (left2ExtraEntry != null)
		{
			left2ExtraEntry.AddCombo(downSlashEntry);
		}
		// Shots except the last can also go into the down slash.
		for (int l = 0; l < shotEntries.Count - 1; l++)
		{
			shotEntries[l].AddCombo(downSlashEntry);
		}
		// The first shot is the only shot entry made a root. Later shots are reached only through
		// the chain built next.
		this.inputMoves.Add(firstShotEntry);
		// The second shot links back to the first. With Static Rounds the list is T, T2,
		// optionally TF, so T and T2 link to each other and the shots can alternate. Without
		// Static Rounds the first T2 can restart the string at T.
		if (shotEntries.Count > 1)
		{
			shotEntries[1].AddCombo(shotEntries[0]);
		}
		// Chains each shot to the next in list order, T → T2 → … → TF. With one element the loop
		// does nothing, so a single-shot setup has no shot-to-shot link.
		for (int m = 1; m < shotEntries.Count; m++)
		{
			shotEntries[m - 1].AddCombo(shotEntries[m]);
		}
		// All twelve side-slash nodes, plus the down and landing slashes, lead to the first shot.
		// The up slash is not in this list.
		rightEntry.AddCombo(firstShotEntry);
		right2Entry.AddCombo(firstShotEntry);
		if (right2ExtraEntry != null)
		{
			right2ExtraEntry.AddCombo(firstShotEntry);
		}
		rightLeftEntry.AddCombo(firstShotEntry);
		right2LeftEntry.AddCombo(firstShotEntry);
		rightLeftR2Entry.AddCombo(firstShotEntry);
		rightLeftL2Entry.AddCombo(firstShotEntry);
		leftEntry.AddCombo(firstShotEntry);
		left2Entry.AddCombo(firstShotEntry);
		if (left2ExtraEntry != null)
		{
			left2ExtraEntry.AddCombo(firstShotEntry);
		}
		leftRightEntry.AddCombo(firstShotEntry);
		left2RightEntry.AddCombo(firstShotEntry);
		leftRightL2Entry.AddCombo(firstShotEntry);
		leftRightR2Entry.AddCombo(firstShotEntry);
		downSlashEntry.AddCombo(firstShotEntry);
		landingSlashEntry.AddCombo(firstShotEntry);
		// The same set of sources leads to the haymaker: the twelve side slashes plus the down and
		// landing slashes. The up slash leads to the discharge instead.
		rightEntry.AddCombo(haymakerEntry);
		right2Entry.AddCombo(haymakerEntry);
		if (right2ExtraEntry != null)
		{
			right2ExtraEntry.AddCombo(haymakerEntry);
		}
		rightLeftEntry.AddCombo(haymakerEntry);
		right2LeftEntry.AddCombo(haymakerEntry);
		rightLeftR2Entry.AddCombo(haymakerEntry);
		rightLeftL2Entry.AddCombo(haymakerEntry);
		leftEntry.AddCombo(haymakerEntry);
		left2Entry.AddCombo(haymakerEntry);
		if (left2ExtraEntry != null)
		{
			left2ExtraEntry.AddCombo(haymakerEntry);
		}
		leftRightEntry.AddCombo(haymakerEntry);
		left2RightEntry.AddCombo(haymakerEntry);
		leftRightL2Entry.AddCombo(haymakerEntry);
		leftRightR2Entry.AddCombo(haymakerEntry);
		downSlashEntry.AddCombo(haymakerEntry);
		landingSlashEntry.AddCombo(haymakerEntry);
		// Charged Shot level 1 or higher adds the hold as a root. It can release into the level-1
		// shot or go to either side slash, the down slash, the up slash or the first shot. Unlike
		// the other shot loops, this loop covers every shot including the last, so TF or a lone T
		// can also start a charge. Levels 2 and 3 each add one more release entry.
		if (chargedShotLevel > 0)
		{
			this.inputMoves.Add(chargeEntry);
			chargeEntry.AddCombo(chargedRelease1Entry);
			chargeEntry.AddCombo(rightEntry);
			chargeEntry.AddCombo(leftEntry);
			chargeEntry.AddCombo(downSlashEntry);
			chargeEntry.AddCombo(upSlashEntry);
			chargeEntry.AddCombo(firstShotEntry);
			for (int n = 0; n < shotEntries.Count; n++)
			{
				shotEntries[n].AddCombo(chargeEntry);
			}
			if (chargedShotLevel > 1)
			{
				chargeEntry.AddCombo(chargedRelease2Entry);
				if (chargedShotLevel > 2)
				{
					chargeEntry.AddCombo(chargedRelease3Entry);
				}
			}
		}
		// Shots except the last can also go into the haymaker.
		for (int i = 0; i < shotEntries.Count - 1; i++)
		{
			shotEntries[i].AddCombo(haymakerEntry);
		}
		// From here each move is a CombatMove timeline: a name, 0.04 as its second argument (the
		// shots and the charge scale this number), and actions keyed mostly by integer frame. For
		// R: frame 0 sets up the cancels, animation, turn speed and facing; frame 2 moves forward;
		// frame 3 starts the trail; frame 6 is the hit; frame 11 opens the follow-up names; frames
		// 18–19 reset input and turn on the attack and walk cancels.
		CombatMove combatMove = new CombatMove("R", 0.04f);
		combatMove.AddAction(0, new CMAResetInput());
		combatMove.AddAction(0, new CMASetDodgeCancel(true));
		combatMove.AddAction(0, new CMAAnim("R2", 1f, 0, 0, 4, true, true, 3, true, false, true));
		combatMove.AddAction(0, new CMASlowMo(1f, 0f, 0f, 0f));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 3, CMARotate.RotateReference.TARGET));
		// Under Unrelenting Assault, damage cancel is turned off from frame 0 of this slash.
		if (this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(0, new CMASetDamageCancel(false));
		}
		combatMove.AddAction(2, new CMAMove(new Vector2(0f, 1f), 3, CMAMove.MoveReference.SELF, true, 0));
		combatMove.AddAction(3, new CMABladeTrail(6, bladeTrailWidth, 2, 0));
		// Block cancel is false from the hit at frame 6 until frame 11, where it is set back to
		// true together with the follow-up names.
		combatMove.AddAction(6, new CMASetBlockCancel(false));
		combatMove.AddAction(6, new CMAPlaySound("swingmeleemedium", false, true));
		combatMove.AddAction(6, new CMACameraShake(1f, 0.07f, new Vector2(5f, -3f), 0.25f));
		if (this.moveModifiers.UnrelentingAssault)
		{
			// Unrelenting Assault swaps in the flat UnrelentingAssaultDamage, ignoring
			// baseDamageModifierBlade. It also passes false in the last argument instead of true
			// and adds a blur. Otherwise damage is 6 × baseDamageModifierBlade, for example 6 ×
			// 1.3 = 7.8 at Brute Force 2 with scale 1.
			combatMove.AddAction(6, new CMARadialDamage(this.moveModifiers.UnrelentingAssaultDamage, DamageType.LightMelee, 1, 15, 0.2f, 2.25f, -65f, 65f, 0, "hitbladesoft", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, false));
			combatMove.AddAction(6, new CMABlurDOF(0.6f));
		}
		else
		{
			combatMove.AddAction(6, new CMARadialDamage(6f * this.baseDamageModifierBlade, DamageType.LightMelee, 1, 15, 0.2f, 2.25f, -65f, 65f, 0, "hitbladesoft", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, true));
		}
		// At frame 11 the timeline lists the names that may follow, with HC and HNC beside H. RF,
		// RF6 and LF6 are listed only outside Unrelenting Assault. These names are kept per
		// running move, separate from the ComboEntry graph above.
		combatMove.AddAction(11, new CMASetBlockCancel(true));
		combatMove.AddAction(11, new CMAAddCombo("H"));
		combatMove.AddAction(11, new CMAAddCombo("HC"));
		combatMove.AddAction(11, new CMAAddCombo("HNC"));
		combatMove.AddAction(11, new CMAAddCombo("R2"));
		combatMove.AddAction(11, new CMAAddCombo("L"));
		combatMove.AddAction(11, new CMAAddCombo("L2"));
		combatMove.AddAction(11, new CMAAddCombo("T"));
		combatMove.AddAction(11, new CMAAddCombo("LF"));
		combatMove.AddAction(11, new CMAAddCombo("RF4"));
		if (!this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(11, new CMAAddCombo("RF"));
			combatMove.AddAction(11, new CMAAddCombo("RF6"));
			combatMove.AddAction(11, new CMAAddCombo("LF6"));
		}
		// The slow motion on the follow-up window is shared across the light slashes: R and R2
		// pass (0.35, 0.24, 0.04, 0.16), and L and L2 pass (0.35, 0.2, 0, 0.16).
		combatMove.AddAction(12, new CMASlowMo(0.35f, 0.24f, 0.04f, 0.16f));
		combatMove.AddAction(18, new CMAResetInput());
		combatMove.AddAction(19, new CMASetAttackCancel(true));
		combatMove.AddAction(19, new CMASetWalkCancel(true));
		// Each move is registered in three places: actions, the style lookup (RightSlash here) and
		// moveDamageDirections (StageLeft for R). Not every move gets a direction: LF, LF6, BD,
		// the three shots and the charge moves have none.
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("R", PlayerController.MoveStyle.RightSlash);
		this.moveDamageDirections.Add("R", ActorController.DamageDirection.StageLeft);
		// R2 follows R's pattern on a shifted schedule: trail at 1, forward move at 3, hit at 4,
		// follow-up names and slow motion at 9, input reset at 16 and cancels at 17. Its list
		// names R where R's list names R2, and its shake vector is (5, 3) against R's (5, −3).
		combatMove = new CombatMove("R2", 0.04f);
		combatMove.AddAction(0, new CMAResetInput());
		combatMove.AddAction(0, new CMASetDodgeCancel(true));
		combatMove.AddAction(0, new CMAAnim("R1", 1f, 0, 0, 8, true, true, 3, true, false, true));
		combatMove.AddAction(0, new CMASlowMo(1f, 0f, 0f, 0f));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 3, CMARotate.RotateReference.TARGET));
		if (this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(0, new CMASetDamageCancel(false));
		}
		combatMove.AddAction(1, new CMABladeTrail(6, bladeTrailWidth, 2, 0));
		combatMove.AddAction(3, new CMAMove(new Vector2(0f, 1f), 4, CMAMove.MoveReference.SELF, true, 0));
		combatMove.AddAction(4, new CMASetBlockCancel(false));
		combatMove.AddAction(4, new CMAPlaySound("swingmeleesoft", false, true));
		combatMove.AddAction(4, new CMACameraShake(1f, 0.07f, new Vector2(5f, 3f), 0.25f));
		if (this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(4, new CMARadialDamage(this.moveModifiers.UnrelentingAssaultDamage, DamageType.LightMelee, 1, 15, 0.2f, 2.25f, -65f, 65f, 0, "hitbladesoft", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, false));
			combatMove.AddAction(4, new CMABlurDOF(0.6f));
		}
		else
		{
			combatMove.AddAction(4, new CMARadialDamage(6f * this.baseDamageModifierBlade, DamageType.LightMelee, 1, 15, 0.2f, 2.25f, -65f, 65f, 0, "hitbladesoft", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, true));
		}
		combatMove.AddAction(9, new CMASetBlockCancel(true));
		combatMove.AddAction(9, new CMAAddCombo("H"));
		combatMove.AddAction(9, new CMAAddCombo("HC"));
		combatMove.AddAction(9, new CMAAddCombo("HNC"));
		combatMove.AddAction(9, new CMAAddCombo("L"));
		combatMove.AddAction(9, new CMAAddCombo("L2"));
		combatMove.AddAction(9, new CMAAddCombo("R"));
		combatMove.AddAction(9, new CMAAddCombo("T"));
		combatMove.AddAction(9, new CMAAddCombo("LF"));
		combatMove.AddAction(9, new CMAAddCombo("RF4"));
		if (!this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(9, new CMAAddCombo("RF"));
			combatMove.AddAction(9, new CMAAddCombo("RF6"));
			combatMove.AddAction(9, new CMAAddCombo("LF6"));
		}
		combatMove.AddAction(9, new CMASlowMo(0.35f, 0.24f, 0.04f, 0.16f));
		combatMove.AddAction(16, new CMAResetInput());
		combatMove.AddAction(17, new CMASetAttackCancel(true));
		combatMove.AddAction(17, new CMASetWalkCancel(true));
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("R2", PlayerController.MoveStyle.RightSlash);
		this.moveDamageDirections.Add("R2", ActorController.DamageDirection.StageLeft);
		// LF is the down slash. It hits at frame 8 for 7 × baseDamageModifierBlade as HeavyMelee,
		// with 2 in the slot where shots pass shotDamageLevel and ±45 bounds instead of ±65. Its
		// names open in stages: up slash and haymaker names at 13 (plus RF6 and LF6 outside
		// Unrelenting Assault), RF (also only outside it) with L and R at 16, and the shot T at
		// 19.
		combatMove = new CombatMove("LF", 0.04f);
		combatMove.AddAction(0, new CMAResetInput());
		combatMove.AddAction(0, new CMASetDodgeCancel(true));
		combatMove.AddAction(0, new CMAAnim("Combo_Finisher_3_L", 1f, 0, 0, 4, true, true, 3, true, false, true));
		combatMove.AddAction(0, new CMASlowMo(1f, 0f, 0f, 0f));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 3, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(2, new CMABladeTrail(11, bladeTrailWidth, 2, 0));
		combatMove.AddAction(3, new CMAMove(new Vector2(0f, 1f), 4, CMAMove.MoveReference.SELF, true, 0));
		combatMove.AddAction(8, new CMAPlaySound("swingmeleehard", false, true));
		combatMove.AddAction(8, new CMACameraShake(1f, 0.07f, new Vector2(0f, -8f), 0.25f));
		// Example: Brute Force 3 with scale 1 gives 7 × 1.5 = 10.5. The fifth value, 0.5, sits in
		// the slot the shots fill with shotStagger.
		combatMove.AddAction(8, new CMARadialDamage(7f * this.baseDamageModifierBlade, DamageType.HeavyMelee, 2, 10, 0.5f, 2.25f, -45f, 45f, 0, "hitbladehard", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, true));
		if (this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(8, new CMABlurDOF(0.6f));
		}
		combatMove.AddAction(13, new CMASetBlockCancel(true));
		combatMove.AddAction(13, new CMAAddCombo("RF4"));
		combatMove.AddAction(13, new CMAAddCombo("H"));
		combatMove.AddAction(13, new CMAAddCombo("HC"));
		combatMove.AddAction(13, new CMAAddCombo("HNC"));
		if (!this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(13, new CMAAddCombo("RF6"));
			combatMove.AddAction(13, new CMAAddCombo("LF6"));
			combatMove.AddAction(16, new CMAAddCombo("RF"));
		}
		combatMove.AddAction(16, new CMAAddCombo("L"));
		combatMove.AddAction(16, new CMAAddCombo("R"));
		// The slow motion at frame 18 is added only with Blade Master 1 or more.
		if (bladeMasterLevel > 0)
		{
			combatMove.AddAction(18, new CMASlowMo(0.35f, 0.24f, 0.04f, 0.16f));
		}
		combatMove.AddAction(19, new CMAAddCombo("T"));
		combatMove.AddAction(20, new CMAResetInput());
		combatMove.AddAction(21, new CMASetWalkCancel(true));
		// A backward drift of 0.5 over 8 frames starts at 22, one frame after the walk cancel.
		combatMove.AddAction(22, new CMAMove(new Vector2(0f, -0.5f), 8, CMAMove.MoveReference.SELF, true, 0));
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("LF", PlayerController.MoveStyle.DownSlash);
		// RF4 is the up slash. At frame 0 it sets the minimum damage-react level to 2 and turns
		// damage cancel off; damage cancel returns at 20 and the react level is set to 0 at 21. It
		// moves forward 2 over 4 frames, then 0.5 over 15 more, with jump smoke at 3 and land
		// smoke at 19.
		combatMove = new CombatMove("RF4", 0.04f);
		combatMove.AddAction(0, new CMAResetInput());
		combatMove.AddAction(0, new CMASetMinDamageReactLevel(2, false));
		combatMove.AddAction(0, new CMASetDamageCancel(false));
		combatMove.AddAction(0, new CMAAnim("Combo_Finisher_4", 1f, 0, 0, 5, true, true, 3, true, false, true));
		combatMove.AddAction(0, new CMASlowMo(1f, 0f, 0f, 0f));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 2, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(1, new CMABladeTrail(8, bladeTrailWidth, 2, 0));
		combatMove.AddAction(2, new CMAMove(new Vector2(0f, 2f), 4, CMAMove.MoveReference.SELF, true, 0));
		combatMove.AddAction(3, new CMAParticles("jumpSmoke", base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction(5, new CMAPlaySound("swingmeleehard", false, true));
		combatMove.AddAction(5, new CMACameraShake(1f, 0.07f, new Vector2(0f, 12f), 0.25f));
		// Hits at frame 5 for 6 × baseDamageModifierBlade as HeavyMelee, with 18 in the fourth
		// slot where the down slash passes 10.
		combatMove.AddAction(5, new CMARadialDamage(6f * this.baseDamageModifierBlade, DamageType.HeavyMelee, 2, 18, 0.15f, 2.25f, -45f, 45f, 0, "hitbladehard", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, false));
		if (this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(5, new CMABlurDOF(0.6f));
		}
		combatMove.AddAction(6, new CMAMove(new Vector2(0f, 0.5f), 15, CMAMove.MoveReference.SELF, true, 0));
		// RF5, the landing slash, is listed only from frame 8 until its removal at 19, so the
		// landing can follow only inside that span.
		combatMove.AddAction(8, new CMAAddCombo("RF5"));
		combatMove.AddAction(9, new CMASlowMo(0.35f, 0.25f, 0.04f, 0.16f));
		// BD is listed at 18 and removed at 20, leaving a two-frame window for the discharge.
		combatMove.AddAction(18, new CMAAddCombo("BD"));
		combatMove.AddAction(19, new CMARemoveCombo("RF5"));
		// Outside Unrelenting Assault, RF6 and LF6 are listed from 19 until they are removed at
		// 21, around the landing.
		if (!this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(19, new CMAAddCombo("RF6"));
			combatMove.AddAction(19, new CMAAddCombo("LF6"));
		}
		combatMove.AddAction(19, new CMAParticles("landSmoke", base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction(19, new CMASetDodgeCancel(true));
		combatMove.AddAction(19, new CMASetBlockCancel(true));
		combatMove.AddAction(20, new CMARemoveCombo("BD"));
		combatMove.AddAction(20, new CMASetDamageCancel(true));
		combatMove.AddAction(21, new CMASetMinDamageReactLevel(0, false));
		combatMove.AddAction(21, new CMASetWalkCancel(true));
		if (!this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(21, new CMARemoveCombo("RF6"));
			combatMove.AddAction(21, new CMARemoveCombo("LF6"));
		}
		combatMove.AddAction(22, new CMAResetInput());
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("RF4", PlayerController.MoveStyle.UpSlash);
		this.moveDamageDirections.Add("RF4", ActorController.DamageDirection.StageRight);
		// RF5 is the landing slash. From frame 0 it rotates with 6 and drifts forward 0.25 over 10
		// frames; the trail starts at 8, land smoke at 10, and the hit at 12 deals 7 ×
		// baseDamageModifierBlade as HeavyMelee. Names open at 14 (haymaker, L, R, RF4, and the
		// two finishers outside Unrelenting Assault), RF at 17 and T at 20.
		combatMove = new CombatMove("RF5", 0.04f);
		combatMove.AddAction(0, new CMAResetInput());
		combatMove.AddAction(0, new CMASetMinDamageReactLevel(2, false));
		combatMove.AddAction(0, new CMAAnim("Combo_Finisher_5", 1f, 0, 5, 5, true, true, 7, true, false, true));
		combatMove.AddAction(0, new CMASlowMo(1f, 0f, 0f, 0f));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 6, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(0, new CMAMove(new Vector2(0f, 0.25f), 10, CMAMove.MoveReference.SELF, true, 0));
		combatMove.AddAction(8, new CMABladeTrail(13, bladeTrailWidth, 2, 0));
		combatMove.AddAction(10, new CMAParticles("landSmoke", base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction(12, new CMAPlaySound("swingmeleehard", false, true));
		combatMove.AddAction(12, new CMACameraShake(1f, 0.07f, new Vector2(0f, -10f), 0.25f));
		combatMove.AddAction(12, new CMARadialDamage(7f * this.baseDamageModifierBlade, DamageType.HeavyMelee, 2, 10, 0.35f, 2.25f, -45f, 45f, 0, "hitbladehard", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, true));
		if (this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(5, new CMABlurDOF(0.6f));
		}
		combatMove.AddAction(14, new CMAAddCombo("H"));
		combatMove.AddAction(14, new CMAAddCombo("HC"));
		combatMove.AddAction(14, new CMAAddCombo("HNC"));
		combatMove.AddAction(14, new CMAAddCombo("L"));
		combatMove.AddAction(14, new CMAAddCombo("R"));
		combatMove.AddAction(14, new CMAAddCombo("RF4"));
		if (!this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(14, new CMAAddCombo("RF6"));
			combatMove.AddAction(14, new CMAAddCombo("LF6"));
		}
		combatMove.AddAction(14, new CMASetDodgeCancel(true));
		// This slow motion needs Blade Master 2, one level more than the down slash's.
		if (bladeMasterLevel > 1)
		{
			combatMove.AddAction(16, new CMASlowMo(0.35f, 0.24f, 0.04f, 0.16f));
		}
		combatMove.AddAction(17, new CMASetBlockCancel(true));
		if (!this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(17, new CMAAddCombo("RF"));
		}
		combatMove.AddAction(20, new CMAAddCombo("T"));
		combatMove.AddAction(23, new CMASetWalkCancel(true));
		combatMove.AddAction(26, new CMAResetInput());
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("RF5", PlayerController.MoveStyle.LandingSlash);
		this.moveDamageDirections.Add("RF5", ActorController.DamageDirection.StageLeft);
		// RF is the down finisher. It moves forward 1.5 at frame 1 and hits at 5 for 15 ×
		// baseDamageModifierBlade, which is 19.5 at Brute Force 2 with scale 1. The hit is
		// HeavyMelee with 3 in the level slot and ±55 bounds, followed by slow motion at 6 and the
		// dodge and block cancels at 8. It lists no follow-up names.
		combatMove = new CombatMove("RF", 0.04f);
		combatMove.AddAction(0, new CMAResetInput());
		combatMove.AddAction(0, new CMAAnim("Combo_Finisher_3", 1f, 0, 0, 4, true, true, 4, true, false, true));
		combatMove.AddAction(0, new CMASlowMo(1f, 0f, 0f, 0f));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 3, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(1, new CMAMove(new Vector2(0f, 1.5f), 4, CMAMove.MoveReference.SELF, true, 0));
		combatMove.AddAction(1, new CMABladeTrail(6, bladeTrailWidth, 2, 0));
		combatMove.AddAction(5, new CMAPlaySound("swingmeleehard", false, true));
		combatMove.AddAction(5, new CMABlurDOF(0.6f));
		combatMove.AddAction(5, new CMACameraShake(1f, 0.07f, new Vector2(0f, -12f), 0.35f));
		combatMove.AddAction(5, new CMARadialDamage(15f * this.baseDamageModifierBlade, DamageType.HeavyMelee, 3, 10, 0.5f, 2.25f, -55f, 55f, 0, "hitbladehard", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, true));
		combatMove.AddAction(6, new CMASlowMo(0.35f, 0.24f, 0.04f, 0.16f));
		combatMove.AddAction(8, new CMASetDodgeCancel(true));
		combatMove.AddAction(8, new CMASetBlockCancel(true));
		combatMove.AddAction(15, new CMAResetInput());
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("RF", PlayerController.MoveStyle.DownSlashFinisher);
		this.moveDamageDirections.Add("RF", ActorController.DamageDirection.StageRight);
		// RF6 is the spin finisher. At frame 0 CMAAdjustCancels passes TRUE for its last two
		// flags, and at 10 it passes FALSE for them; both calls pass NONE for the first three. The
		// react level is set to 2 at frames 0 and 23, dodge and block cancel return at 25, and
		// input resets at 35.
		combatMove = new CombatMove("RF6", 0.04f);
		combatMove.AddAction(0, new CMAResetInput());
		combatMove.AddAction(0, new CMASetMinDamageReactLevel(2, false));
		combatMove.AddAction(0, new CMAAnim("Combo_Finisher_6", 1f, 0, 0, 8, true, true, 3, true, false, true));
		combatMove.AddAction(0, new CMASlowMo(1f, 0f, 0f, 0f));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 3, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(0, new CMAAdjustCancels(CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.TRUE, CMAAdjustCancels.FlagChange.TRUE));
		combatMove.AddAction(6, new CMABladeTrail(18, bladeTrailWidth, 2, 0));
		combatMove.AddAction(10, new CMAAdjustCancels(CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.FALSE, CMAAdjustCancels.FlagChange.FALSE));
		combatMove.AddAction(12, new CMAMove(new Vector2(0f, 2.25f), 3, CMAMove.MoveReference.SELF, true, 0));
		combatMove.AddAction(15, new CMAPlaySound("swingmeleehard", false, true));
		combatMove.AddAction(15, new CMABlurDOF(0.6f));
		combatMove.AddAction(15, new CMACameraShake(1f, 0.07f, new Vector2(15f, 0f), 0.25f));
		// Deals 12 × baseDamageModifierBlade at frame 15, with the bounds −180 and 180 where the
		// light slashes pass −65 and 65.
		combatMove.AddAction(15, new CMARadialDamage(12f * this.baseDamageModifierBlade, DamageType.HeavyMelee, 3, 10, 0.5f, 2.25f, -180f, 180f, 0, "hitbladehard", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, false));
		combatMove.AddAction(17, new CMAParticles("spinSmoke", base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction(23, new CMASetMinDamageReactLevel(2, false));
		combatMove.AddAction(25, new CMASetDodgeCancel(true));
		combatMove.AddAction(25, new CMASetBlockCancel(true));
		combatMove.AddAction(35, new CMAResetInput());
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("RF6", PlayerController.MoveStyle.RightSlashFinisher);
		this.moveDamageDirections.Add("RF6", ActorController.DamageDirection.StageLeft);
		// LF6 first pulls back 0.45 over six frames, then lunges 2.25 from frame 6 and hits at 11
		// for 18 × baseDamageModifierBlade, the largest blade multiplier here. Its range slot is 2
		// rather than 2.25, and it passes 4 where the other slashes pass 0.
		combatMove = new CombatMove("LF6", 0.04f);
		combatMove.AddAction(0, new CMAResetInput());
		combatMove.AddAction(0, new CMASetMinDamageReactLevel(2, false));
		combatMove.AddAction(0, new CMAAnim("Rend_Assunder", 1f, 13, 0, 8, true, true, 3, true, false, true));
		combatMove.AddAction(0, new CMASlowMo(1f, 0f, 0f, 0f));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 3, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(0, new CMAMove(new Vector2(0f, -0.45f), 6, CMAMove.MoveReference.SELF, true, 0));
		combatMove.AddAction(6, new CMAMove(new Vector2(0f, 2.25f), 6, CMAMove.MoveReference.SELF, true, 0));
		// The trail width is a fixed 0.25 rather than bladeTrailWidth, so Blade Master, the
		// gunblade trail scale and Unrelenting Assault do not change it.
		combatMove.AddAction(6, new CMABladeTrail(11, 0.25f, 2, 0));
		combatMove.AddAction(11, new CMAPlaySound("stablunge", false, true));
		combatMove.AddAction(11, new CMABlurDOF(0.6f));
		combatMove.AddAction(11, new CMACameraShake(1f, 0.07f, new Vector2(-5f, 10f), 0.25f));
		combatMove.AddAction(11, new CMARadialDamage(18f * this.baseDamageModifierBlade, DamageType.HeavyMelee, 3, 10, 0.5f, 2f, -45f, 45f, 4, "hitbladehard", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, false));
		combatMove.AddAction(11, new CMAParticles("jumpSmoke", base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction(17, new CMASetDodgeCancel(true));
		combatMove.AddAction(23, new CMASetBlockCancel(true));
		combatMove.AddAction(35, new CMAResetInput());
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("LF6", PlayerController.MoveStyle.LeftSlashFinisher);
		// L mirrors R with a shake toward −5 and StageRight as its damage direction. Its names
		// open at frame 7 rather than 11, and in place of R's listed L it lists R.
		combatMove = new CombatMove("L", 0.04f);
		combatMove.AddAction(0, new CMAResetInput());
		combatMove.AddAction(0, new CMASetDodgeCancel(true));
		combatMove.AddAction(0, new CMAAnim("L1", 1f, 0, 0, 8, true, true, 3, true, false, true));
		combatMove.AddAction(0, new CMASlowMo(1f, 0f, 0f, 0f));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 3, CMARotate.RotateReference.TARGET));
		if (this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(0, new CMASetDamageCancel(false));
		}
		combatMove.AddAction(1, new CMABladeTrail(6, bladeTrailWidth, 2, 0));
		combatMove.AddAction(3, new CMAMove(new Vector2(0f, 1f), 3, CMAMove.MoveReference.SELF, true, 0));
		combatMove.AddAction(5, new CMASetBlockCancel(false));
		combatMove.AddAction(5, new CMAPlaySound("swingmeleemedium", false, true));
		combatMove.AddAction(5, new CMACameraShake(1f, 0.07f, new Vector2(-5f, -3f), 0.25f));
		if (this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(5, new CMARadialDamage(this.moveModifiers.UnrelentingAssaultDamage, DamageType.LightMelee, 1, 15, 0.25f, 2.25f, -65f, 65f, 0, "hitbladesoft", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, false));
			combatMove.AddAction(5, new CMABlurDOF(0.6f));
		}
		else
		{
			// Without Unrelenting Assault the stagger slot here is 0.5, against 0.2 on R and R2.
			// With it, the slot is 0.25 on both L and L2.
			combatMove.AddAction(5, new CMARadialDamage(6f * this.baseDamageModifierBlade, DamageType.LightMelee, 1, 15, 0.5f, 2.25f, -65f, 65f, 0, "hitbladesoft", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, true));
		}
		combatMove.AddAction(7, new CMASetBlockCancel(true));
		combatMove.AddAction(7, new CMAAddCombo("H"));
		combatMove.AddAction(7, new CMAAddCombo("HC"));
		combatMove.AddAction(7, new CMAAddCombo("HNC"));
		combatMove.AddAction(7, new CMAAddCombo("R"));
		combatMove.AddAction(7, new CMAAddCombo("R2"));
		combatMove.AddAction(7, new CMAAddCombo("L2"));
		combatMove.AddAction(7, new CMAAddCombo("T"));
		combatMove.AddAction(7, new CMAAddCombo("LF"));
		combatMove.AddAction(7, new CMAAddCombo("RF4"));
		if (!this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(7, new CMAAddCombo("RF"));
			combatMove.AddAction(7, new CMAAddCombo("RF6"));
			combatMove.AddAction(7, new CMAAddCombo("LF6"));
		}
		combatMove.AddAction(7, new CMASlowMo(0.35f, 0.2f, 0f, 0.16f));
		combatMove.AddAction(17, new CMAResetInput());
		combatMove.AddAction(18, new CMASetAttackCancel(true));
		combatMove.AddAction(18, new CMASetWalkCancel(true));
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("L", PlayerController.MoveStyle.LeftSlash);
		this.moveDamageDirections.Add("L", ActorController.DamageDirection.StageRight);
		// L2 follows L. Block cancel is set true at 8 and again at 14, dodge cancel again at 14,
		// and its list holds L and R beside R2.
		combatMove = new CombatMove("L2", 0.04f);
		combatMove.AddAction(0, new CMAResetInput());
		combatMove.AddAction(0, new CMASetDodgeCancel(true));
		combatMove.AddAction(0, new CMAAnim("L2", 1f, 0, 0, 8, true, true, 3, true, false, true));
		combatMove.AddAction(0, new CMASlowMo(1f, 0f, 0f, 0f));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 3, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(1, new CMABladeTrail(9, bladeTrailWidth, 2, 0));
		if (this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(0, new CMASetDamageCancel(false));
		}
		combatMove.AddAction(3, new CMAMove(new Vector2(0f, 1f), 3, CMAMove.MoveReference.SELF, true, 0));
		combatMove.AddAction(5, new CMASetBlockCancel(false));
		combatMove.AddAction(5, new CMAPlaySound("swingmeleemedium", false, true));
		combatMove.AddAction(5, new CMACameraShake(1f, 0.07f, new Vector2(-5f, 3f), 0.25f));
		if (this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(5, new CMARadialDamage(this.moveModifiers.UnrelentingAssaultDamage, DamageType.LightMelee, 1, 15, 0.25f, 2.25f, -65f, 65f, 0, "hitbladesoft", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, false));
			combatMove.AddAction(5, new CMABlurDOF(0.6f));
		}
		else
		{
			combatMove.AddAction(5, new CMARadialDamage(6f * this.baseDamageModifierBlade, DamageType.LightMelee, 1, 15, 0.5f, 2.25f, -65f, 65f, 0, "hitbladesoft", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, true));
		}
		combatMove.AddAction(8, new CMASetBlockCancel(true));
		combatMove.AddAction(8, new CMAAddCombo("H"));
		combatMove.AddAction(8, new CMAAddCombo("HC"));
		combatMove.AddAction(8, new CMAAddCombo("HNC"));
		combatMove.AddAction(8, new CMAAddCombo("L"));
		combatMove.AddAction(8, new CMAAddCombo("R"));
		combatMove.AddAction(8, new CMAAddCombo("R2"));
		combatMove.AddAction(8, new CMAAddCombo("T"));
		combatMove.AddAction(8, new CMAAddCombo("LF"));
		combatMove.AddAction(8, new CMAAddCombo("RF4"));
		if (!this.moveModifiers.UnrelentingAssault)
		{
			combatMove.AddAction(8, new CMAAddCombo("RF"));
			combatMove.AddAction(8, new CMAAddCombo("RF6"));
			combatMove.AddAction(8, new CMAAddCombo("LF6"));
		}
		combatMove.AddAction(9, new CMASlowMo(0.35f, 0.2f, 0f, 0.16f));
		combatMove.AddAction(14, new CMASetBlockCancel(true));
		combatMove.AddAction(14, new CMASetDodgeCancel(true));
		combatMove.AddAction(17, new CMAResetInput());
		combatMove.AddAction(18, new CMASetAttackCancel(true));
		combatMove.AddAction(18, new CMASetWalkCancel(true));
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("L2", PlayerController.MoveStyle.LeftSlash);
		this.moveDamageDirections.Add("L2", ActorController.DamageDirection.StageRight);
		// Haymaker damage by level is 2, 4, 6 or 10, with 2 as the fallback. haymakerLevel is 3,
		// so the charged haymaker gets 10; the uncharged one below passes a fixed 2.
		float damage;
		switch (haymakerLevel)
		{
		case 0:
			damage = 2f;
			break;
		case 1:
			damage = 4f;
			break;
		case 2:
			damage = 6f;
			break;
		case 3:
			damage = 10f;
			break;
		default:
			damage = 2f;
			break;
		}
		// HC is the charged haymaker. It builds charge particles on the left hand from frame 8,
		// runs CMAQTETriggerTest(3.25) at 9 and strikes at 11. The strike is two radial damage
		// actions on the same frame: one deals the level-based damage as ChargedHaymaker, and the
		// other deals 0 as HeavySpecial, carrying only the staticFistHaymakerHit effect name.
		combatMove = new CombatMove("HC", 0.04f);
		combatMove.AddAction(0, new CMASetDodgeCancel(true));
		combatMove.AddAction(0, new CMASetMinDamageReactLevel(2, false));
		combatMove.AddAction(0, new CMAAnim("Haymaker", 1f, 11, 0, 5, true, true, 5, true, false, true));
		combatMove.AddAction(0, new CMASlowMo(1f, 0f, 0f, 0f));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 3, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(4, new CMAMove(new Vector2(0f, 1.5f), 11, CMAMove.MoveReference.SELF, true, 0));
		combatMove.AddAction(8, new CMARepeatingParticles("staticFistCharge", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, 3));
		combatMove.AddAction(9, new CMAQTETriggerTest(3.25f));
		combatMove.AddAction(11, new CMAPlaySound("haymaker", false, true));
		combatMove.AddAction(11, new CMACameraShake(1f, 0.06f, new Vector2(8f, 6f), 0.4f));
		combatMove.AddAction(11, new CMABlurDOF(0.1f));
		combatMove.AddAction(11, new CMARadialDamage(damage, DamageType.ChargedHaymaker, 2, 3, 0.75f, 2.25f, -45f, 45f, 0, "hitmeleehard", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, false));
		combatMove.AddAction(11, new CMARadialDamage(0f, DamageType.HeavySpecial, 2, 3, 0.75f, 2.25f, -45f, 45f, 0, string.Empty, "staticFistHaymakerHit", string.Empty, string.Empty, false, false));
		combatMove.AddAction(11, new CMACustomEffect("shockFlashSmall", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, false, -1));
		// The react level raised at frame 0 is reset at the strike.
		combatMove.AddAction(11, new CMAResetMinDamageReactLevel());
		combatMove.AddAction(14, new CMASetBlockCancel(true));
		combatMove.AddAction(14, new CMAAddCombo("T"));
		combatMove.AddAction(14, new CMAAddCombo("R"));
		combatMove.AddAction(14, new CMAAddCombo("L"));
		combatMove.AddAction(14, new CMAAddCombo("LF"));
		combatMove.AddAction(14, new CMAAddCombo("RF4"));
		combatMove.AddAction(15, new CMAResetInput());
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("HC", PlayerController.MoveStyle.ChargedHaymaker);
		this.moveDamageDirections.Add("HC", ActorController.DamageDirection.StageLeft);
		// HNC is the uncharged haymaker. It shares the animation, movement and QTE test with HC
		// but has no charge particles and no react-level change. It deals a fixed 2 as Haymaker
		// with 1 in the level slot and true in the last flag, and it opens its names two frames
		// later, at 16.
		combatMove = new CombatMove("HNC", 0.04f);
		combatMove.AddAction(0, new CMASetDodgeCancel(true));
		combatMove.AddAction(0, new CMAAnim("Haymaker", 1f, 11, 0, 2, true, true, 5, true, false, true));
		combatMove.AddAction(0, new CMASlowMo(1f, 0f, 0f, 0f));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 3, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(4, new CMAMove(new Vector2(0f, 1.5f), 11, CMAMove.MoveReference.SELF, true, 0));
		combatMove.AddAction(9, new CMAQTETriggerTest(3.25f));
		combatMove.AddAction(11, new CMAPlaySound("haymaker", false, true));
		combatMove.AddAction(11, new CMACameraShake(1f, 0.06f, new Vector2(8f, 6f), 0.4f));
		combatMove.AddAction(11, new CMARadialDamage(2f, DamageType.Haymaker, 1, 3, 0.75f, 2.25f, -45f, 45f, 0, "hitmeleehard", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, true));
		combatMove.AddAction(11, new CMARadialDamage(0f, DamageType.HeavySpecial, 1, 3, 0.75f, 2.25f, -45f, 45f, 0, string.Empty, "staticFistHaymakerNonChargedHit", string.Empty, string.Empty, false, false));
		combatMove.AddAction(15, new CMASetBlockCancel(true));
		combatMove.AddAction(16, new CMAAddCombo("T"));
		combatMove.AddAction(16, new CMAAddCombo("R"));
		combatMove.AddAction(16, new CMAAddCombo("L"));
		combatMove.AddAction(16, new CMAAddCombo("LF"));
		combatMove.AddAction(16, new CMAAddCombo("RF4"));
		combatMove.AddAction(18, new CMAResetInput());
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("HNC", PlayerController.MoveStyle.Haymaker);
		this.moveDamageDirections.Add("HNC", ActorController.DamageDirection.StageLeft);
		// Static Barrier 3 raises the discharge's level slot from 2 to 3 and its stagger-slot
		// value from 0.75 to 1.5. Every lower level, including 0, gets 2 and 0.75.
		int dischargeLevel;
		float duration;
		if (staticBarrierLevel > 2)
		{
			dischargeLevel = 3;
			duration = 1.5f;
		}
		else
		{
			dischargeLevel = 2;
			duration = 0.75f;
		}
		combatMove = new CombatMove("BD", 0.04f);
		combatMove.AddAction(0, new CMASetDodgeCancel(true));
		combatMove.AddAction(0, new CMASetMinDamageReactLevel(2, false));
		combatMove.AddAction(0, new CMAAnim("Static_Discharge", 1f, 14, 0, 8, true, true, 8, true, false, true));
		combatMove.AddAction(0, new CMASlowMo(1f, 0f, 0f, 0f));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARepeatingParticles("staticFistCharge", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, 9));
		combatMove.AddAction(9, new CMAPlaySound("swingmeleehard", false, true));
		combatMove.AddAction(9, new CMABlurDOF(0.1f));
		combatMove.AddAction(9, new CMACameraShake(1.5f, 0.07f, new Vector2(0f, -17f), 0.45f));
		// The discharge deals a flat 8 HeavySpecial damage that no modifier scales, with a range
		// slot of 3.5 and bounds of −180 and 180. The ground-pound effect is placed at a fixed
		// offset from the right foot bone.
		combatMove.AddAction(9, new CMARadialDamage(8f, DamageType.HeavySpecial, dischargeLevel, 3, duration, 3.5f, -180f, 180f, 0, "hitmeleehard", "bloodSpraySlashLow", "blockedblade", "blockedHit", false, true));
		combatMove.AddAction(9, new CMACustomEffect("staticGroundPound1", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Foot_bone"), new Vector3(-0.02445045f, 0.009123633f, -0.05347781f), Quaternion.identity, false, -1));
		combatMove.AddAction(9, new CMACustomEffect("shockFlashLarge", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, false, -1));
		combatMove.AddAction(10, new CMAParticles("landSmoke", base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction(30, new CMASetMinDamageReactLevel(2, false));
		combatMove.AddAction(30, new CMASetBlockCancel(true));
		combatMove.AddAction(36, new CMAResetInput());
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("BD", PlayerController.MoveStyle.BarrierDischarge);
		// Shooting Gallery lowers stagger by 0.25 and clamps it at 0, so 0.6 becomes 0.35 and 0.2
		// becomes 0. Every shot move below reads the reduced shotInfo.shotStagger.
		if (this.moveModifiers.ShootingGallery)
		{
			shotInfo.shotStagger = Mathf.Max(0f, shotInfo.shotStagger - 0.25f);
		}
		// A cone shot uses muzzleFlashCharged2, any positive shotDamageLevel uses
		// muzzleFlashCharged1, and otherwise the plain flash is used. T and T2 swap in
		// muzzleFlashStatic under Static Rounds; TF always uses this choice.
		string muzzleFlash = "muzzleFlash";
		if (gunbladeAttributes.coneShot)
		{
			muzzleFlash = "muzzleFlashCharged2";
		}
		else if (gunbladeAttributes.shotDamageLevel > 0)
		{
			muzzleFlash = "muzzleFlashCharged1";
		}
		// shotFrame is the frame on which T fires: 3 by default, or 2 with rifle stance, Shooting
		// Gallery or Static Rounds.
		int shotFrame = 3;
		if (gunbladeAttributes.shotRifleStance)
		{
			shotFrame = 2;
		}
		else if (this.moveModifiers.ShootingGallery)
		{
			shotFrame = 2;
		}
		else if (this.moveModifiers.StaticRounds)
		{
			shotFrame = 2;
		}
		// comboFrame is when T lists T2 and TF. It is shotFrame + shotTimeout, or shotFrame + 1
		// under Static Rounds, plus 2 for a double shot. Example: shotFrame 3, shotTimeout 4 and a
		// double shot give 3 + 4 + 2 = 9.
		int comboFrame = shotFrame + shotInfo.shotTimeout;
		if (this.moveModifiers.StaticRounds)
		{
			comboFrame = shotFrame + 1;
		}
		if (gunbladeAttributes.doubleShot)
		{
			comboFrame += 2;
		}
		// cancelFrame is when the slash, haymaker and charge names open, six frames after the
		// shot. Rifle stance pushes both frames 9 later; for example, cancelFrame becomes 3 + 6 +
		// 9 = 18.
		int cancelFrame = shotFrame + 6;
		if (gunbladeAttributes.shotRifleStance)
		{
			cancelFrame += 9;
			comboFrame += 9;
		}
		float shotSpeedScale = gunbladeAttributes.shotSpeedScale;
		// The shots get their own second CombatMove argument, 0.04 divided by shotSpeedScale: a
		// scale of 1.25 gives 0.032, and 0.8 gives 0.05. The same scale is passed as the animation
		// speed below.
		float shotFrameTime = 0.04f * (1f / shotSpeedScale);
		combatMove = new CombatMove("T", shotFrameTime);
		combatMove.AddAction(0, new CMASetDodgeCancel(true));
		if (!gunbladeAttributes.shotRifleStance)
		{
			// The animation's third value is 6 − shotFrame, which is 3 by default or 4 when
			// shotFrame is 2.
			combatMove.AddAction(0, new CMAAnim("T1_long", shotSpeedScale, 6 - shotFrame, 0, 6, true, true, 2, true, false, true));
		}
		else
		{
			combatMove.AddAction(0, new CMAAnim("Charged_Shot3", shotSpeedScale, 0, 0, 6, true, true, 1, true, false, true));
		}
		combatMove.AddAction(0, new CMASlowMo(1f, 0f, 0f, 0f));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 1, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(0, new CMAResetInput());
		if (this.moveModifiers.StaticRounds)
		{
			combatMove.AddAction(0, new CMASetDamageCancel(false));
		}
		combatMove.AddAction(shotFrame, new CMAPlaySound((!this.moveModifiers.StaticRounds) ? "revolvershot" : "staticrevolvershot", false, true));
		// The shake grows with stoppingPower (sp): the vector is (0.5 + 0.15 sp, 1.5 + 0.2 sp) and
		// the last value is 0.15 + 0.1 sp. With sp 2 that gives (0.8, 1.9) and 0.35.
		combatMove.AddAction(shotFrame, new CMACameraShake(2f, 0.2f, new Vector2(0.5f + 0.15f * shotInfo.stoppingPower, 1.5f + 0.2f * shotInfo.stoppingPower), 0.15f + 0.1f * shotInfo.stoppingPower));
		// The muzzle effect attaches to MuzzlePoints[0] when the array has at least one element.
		// Otherwise it attaches to the right-hand bone found by name, with a small fixed offset.
		// The double shot's second flash uses MuzzlePoints[1] and falls back the same way when
		// there are fewer than two.
		if (this.MuzzlePoints != null && this.MuzzlePoints.Length > 0)
		{
			combatMove.AddAction(shotFrame, new CMAParticles((!this.moveModifiers.StaticRounds) ? muzzleFlash : "muzzleFlashStatic", this.MuzzlePoints[0], Vector3.zero, Quaternion.Euler(0f, 180f, -10f)));
		}
		else
		{
			combatMove.AddAction(shotFrame, new CMAParticles((!this.moveModifiers.StaticRounds) ? muzzleFlash : "muzzleFlashStatic", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0f), Quaternion.Euler(0f, 180f, -10f)));
		}
		// Static Rounds fire a targeted hit for StaticRoundsDamage at level 0, plus a zero-damage
		// DamageType.None hit that only carries the staticGunfire effect. A cone shot outside
		// Shooting Gallery becomes a radial hit with range shotRange + 3 and ±50 bounds. Any other
		// shot is a targeted hit for shotDamage at shotDamageLevel, with range 50 and ±15 bounds.
		if (this.moveModifiers.StaticRounds)
		{
			combatMove.AddAction(shotFrame, new CMATargetDamage(this.moveModifiers.StaticRoundsDamage, DamageType.LightRanged, 0, 5, shotInfo.shotStagger, 50f, -15f, 15f, "hitbullet", "bloodSprayShotLow", "blockedbullet", "blockedHit", true));
			combatMove.AddAction(shotFrame, new CMATargetDamage(0f, DamageType.None, 0, 0, 0f, 50f, -15f, 15f, string.Empty, "staticGunfire", string.Empty, string.Empty, true));
		}
		else if (gunbladeAttributes.coneShot && !this.moveModifiers.ShootingGallery)
		{
			combatMove.AddAction(shotFrame, new CMARadialDamage(shotInfo.shotDamage, DamageType.LightRanged, gunbladeAttributes.shotDamageLevel, 5, shotInfo.shotStagger, shotInfo.shotRange + 3f, -50f, 50f, 0, "hitbullet", "bloodSprayShotLow", "blockedbullet", "blockedHit", false, true));
		}
		else
		{
			combatMove.AddAction(shotFrame, new CMATargetDamage(shotInfo.shotDamage, DamageType.LightRanged, gunbladeAttributes.shotDamageLevel, 5, shotInfo.shotStagger, 50f, -15f, 15f, "hitbullet", "bloodSprayShotLow", "blockedbullet", "blockedHit", true));
		}
		// With a double shot, the second shot comes 4 frames later and cancelFrame moves by the
		// same amount. The animation restarts 2 frames before the second shot, where
		// CMAForceEntryIsCombo(true) is also added. shotFrame now holds the second shot's frame,
		// so the reload and reset offsets below count from it.
		if (gunbladeAttributes.doubleShot)
		{
			shotFrame += 4;
			cancelFrame += 4;
			combatMove.AddAction(shotFrame - 2, new CMAAnim("T1_long", shotSpeedScale, 4, 0, 6, true, true, 1, true, false, true));
			combatMove.AddAction(shotFrame - 2, new CMAForceEntryIsCombo(true));
			combatMove.AddAction(shotFrame, new CMAPlaySound((!this.moveModifiers.StaticRounds) ? "revolvershot" : "staticrevolvershot", false, true));
			if (this.MuzzlePoints != null && this.MuzzlePoints.Length > 1)
			{
				combatMove.AddAction(shotFrame, new CMAParticles((!this.moveModifiers.StaticRounds) ? muzzleFlash : "muzzleFlashStatic", this.MuzzlePoints[1], Vector3.zero, Quaternion.Euler(0f, 180f, -10f)));
			}
			else
			{
				combatMove.AddAction(shotFrame, new CMAParticles((!this.moveModifiers.StaticRounds) ? muzzleFlash : "muzzleFlashStatic", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0f), Quaternion.Euler(0f, 180f, -10f)));
			}
			if (this.moveModifiers.StaticRounds)
			{
				combatMove.AddAction(shotFrame, new CMATargetDamage(this.moveModifiers.StaticRoundsDamage, DamageType.LightRanged, 0, 5, shotInfo.shotStagger, 50f, -15f, 15f, "hitbullet", "bloodSprayShotLow", "blockedbullet", "blockedHit", true));
				combatMove.AddAction(shotFrame, new CMATargetDamage(0f, DamageType.None, 0, 0, 0f, 50f, -15f, 15f, string.Empty, "staticGunfire", string.Empty, string.Empty, true));
			}
			else if (gunbladeAttributes.coneShot && !this.moveModifiers.ShootingGallery)
			{
				combatMove.AddAction(shotFrame, new CMARadialDamage(shotInfo.shotDamage, DamageType.LightRanged, gunbladeAttributes.shotDamageLevel, 5, shotInfo.shotStagger, shotInfo.shotRange + 3f, -50f, 50f, 0, "hitbullet", "bloodSprayShotLow", "blockedbullet", "blockedHit", false, true));
			}
			else
			{
				combatMove.AddAction(shotFrame, new CMATargetDamage(shotInfo.shotDamage, DamageType.LightRanged, gunbladeAttributes.shotDamageLevel, 5, shotInfo.shotStagger, 50f, -15f, 15f, "hitbullet", "bloodSprayShotLow", "blockedbullet", "blockedHit", true));
			}
		}
		// With a single-shot cylinder, T also reloads. The reload animation and sound start two
		// frames after the last shot (skipped in rifle stance), and input resets two frames later.
		// CSC and the block and walk cancels come at reloadTimeout − 1, and the melee names and
		// damage cancel at reloadTimeout. reloadTimeout is an absolute frame, not an offset from
		// the shot.
		if (shotInfo.shotCount == 1)
		{
			if (!gunbladeAttributes.shotRifleStance)
			{
				combatMove.AddAction(shotFrame + 2, new CMAAnim("Reload", shotInfo.reloadSpeed, 30, 0, 6, true, true, 6, true, false, true));
				combatMove.AddAction(shotFrame + 2, new CMAPlaySound("gunreload", false, true));
			}
			combatMove.AddAction(shotFrame + 4, new CMAResetInput());
			combatMove.AddAction(shotInfo.reloadTimeout - 1, new CMAAddCombo("CSC"));
			combatMove.AddAction(shotInfo.reloadTimeout - 1, new CMASetBlockCancel(true));
			combatMove.AddAction(shotInfo.reloadTimeout - 1, new CMASetWalkCancel(true));
			combatMove.AddAction(shotInfo.reloadTimeout, new CMAAddCombo("H"));
			combatMove.AddAction(shotInfo.reloadTimeout, new CMAAddCombo("HC"));
			combatMove.AddAction(shotInfo.reloadTimeout, new CMAAddCombo("HNC"));
			combatMove.AddAction(shotInfo.reloadTimeout, new CMAAddCombo("R"));
			combatMove.AddAction(shotInfo.reloadTimeout, new CMAAddCombo("L"));
			combatMove.AddAction(shotInfo.reloadTimeout, new CMAAddCombo("LF"));
			combatMove.AddAction(shotInfo.reloadTimeout, new CMAAddCombo("RF4"));
			combatMove.AddAction(shotInfo.reloadTimeout, new CMASetDamageCancel(true));
		}
		else
		{
			// With several shots, T2 and TF are listed from comboFrame, and CSC is listed too in
			// rifle stance. Two frames after the shot, input resets and the last two cancel flags
			// are set true. The slash, haymaker and charge names open at cancelFrame.
			combatMove.AddAction(comboFrame, new CMAAddCombo("T2"));
			combatMove.AddAction(comboFrame, new CMAAddCombo("TF"));
			if (gunbladeAttributes.shotRifleStance)
			{
				combatMove.AddAction(comboFrame, new CMAAddCombo("CSC"));
			}
			combatMove.AddAction(shotFrame + 2, new CMAResetInput());
			combatMove.AddAction(shotFrame + 2, new CMAAdjustCancels(CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.TRUE, CMAAdjustCancels.FlagChange.TRUE));
			if (this.moveModifiers.ShootingGallery)
			{
				// Shooting Gallery allows a walk cancel four frames after the shot, earlier than
				// the usual cancelFrame + 6.
				combatMove.AddAction(shotFrame + 4, new CMASetWalkCancel(true));
			}
			combatMove.AddAction(cancelFrame, new CMAAddCombo("H"));
			combatMove.AddAction(cancelFrame, new CMAAddCombo("HC"));
			combatMove.AddAction(cancelFrame, new CMAAddCombo("HNC"));
			combatMove.AddAction(cancelFrame, new CMAAddCombo("R"));
			combatMove.AddAction(cancelFrame, new CMAAddCombo("L"));
			combatMove.AddAction(cancelFrame, new CMAAddCombo("LF"));
			combatMove.AddAction(cancelFrame, new CMAAddCombo("RF4"));
			combatMove.AddAction(cancelFrame, new CMAAddCombo("CSC"));
			// Example with cancelFrame 9: block cancel at 13, walk cancel at 15, T2 removed at 20
			// and input reset at 22. TF is not removed, so it stays listed.
			combatMove.AddAction(cancelFrame + 4, new CMASetBlockCancel(true));
			combatMove.AddAction(cancelFrame + 6, new CMASetWalkCancel(true));
			combatMove.AddAction(cancelFrame + 11, new CMARemoveCombo("T2"));
			combatMove.AddAction(cancelFrame + 13, new CMAResetInput());
		}
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("T", PlayerController.MoveStyle.RevolverShot);
		// T2 fires on frame 2 whatever T used.
		shotFrame = 2;
		comboFrame = shotFrame + shotInfo.shotTimeout;
		if (this.moveModifiers.StaticRounds)
		{
			comboFrame = shotFrame + 1;
		}
		if (gunbladeAttributes.doubleShot)
		{
			comboFrame += 2;
		}
		// comboFrame ends up as 2 + (shotTimeout, or 1 under Static Rounds) + 2 for a double shot.
		// Example: shotTimeout 4 without a double shot gives 6, with cancelFrame 8; rifle stance
		// adds 9 to both.
		comboFrame = shotFrame + ((!this.moveModifiers.StaticRounds) ? shotInfo.shotTimeout : 1) + ((!gunbladeAttributes.doubleShot) ? 0 : 2);
		cancelFrame = shotFrame + 6;
		if (gunbladeAttributes.shotRifleStance)
		{
			cancelFrame += 9;
			comboFrame += 9;
		}
		// T2's timeline follows T's multi-shot layout and has no reload actions; only a
		// single-shot T and TF reload.
		combatMove = new CombatMove("T2", shotFrameTime);
		combatMove.AddAction(0, new CMASetDodgeCancel(true));
		if (!gunbladeAttributes.shotRifleStance)
		{
			combatMove.AddAction(0, new CMAAnim("T1_long", shotSpeedScale, 4, 0, 6, true, true, 1, true, false, true));
		}
		else
		{
			combatMove.AddAction(0, new CMAAnim("Charged_Shot3", shotSpeedScale, 0, 0, 6, true, true, 1, true, false, true));
		}
		combatMove.AddAction(0, new CMASlowMo(1f, 0f, 0f, 0f));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 1, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(0, new CMAResetInput());
		combatMove.AddAction(2, new CMAPlaySound((!this.moveModifiers.StaticRounds) ? "revolvershot" : "staticrevolvershot", false, true));
		combatMove.AddAction(2, new CMACameraShake(2f, 0.2f, new Vector2(0.5f + 0.15f * shotInfo.stoppingPower, 1.5f + 0.2f * shotInfo.stoppingPower), 0.15f + 0.1f * shotInfo.stoppingPower));
		if (this.MuzzlePoints != null && this.MuzzlePoints.Length > 0)
		{
			combatMove.AddAction(shotFrame, new CMAParticles((!this.moveModifiers.StaticRounds) ? muzzleFlash : "muzzleFlashStatic", this.MuzzlePoints[0], Vector3.zero, Quaternion.Euler(0f, 180f, -10f)));
		}
		else
		{
			combatMove.AddAction(shotFrame, new CMAParticles((!this.moveModifiers.StaticRounds) ? muzzleFlash : "muzzleFlashStatic", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0f), Quaternion.Euler(0f, 180f, -10f)));
		}
		if (this.moveModifiers.StaticRounds)
		{
			combatMove.AddAction(shotFrame, new CMATargetDamage(this.moveModifiers.StaticRoundsDamage, DamageType.LightRanged, 0, 5, shotInfo.shotStagger, 50f, -15f, 15f, "hitbullet", "bloodSprayShotLow", "blockedbullet", "blockedHit", true));
			combatMove.AddAction(shotFrame, new CMATargetDamage(0f, DamageType.None, 0, 0, 0f, 50f, -15f, 15f, string.Empty, "staticGunfire", string.Empty, string.Empty, true));
		}
		else if (gunbladeAttributes.coneShot && !this.moveModifiers.ShootingGallery)
		{
			combatMove.AddAction(shotFrame, new CMARadialDamage(shotInfo.shotDamage, DamageType.LightRanged, gunbladeAttributes.shotDamageLevel, 5, shotInfo.shotStagger, 5f, -50f, 50f, 0, "hitbullet", "bloodSprayShotLow", "blockedbullet", "blockedHit", false, true));
		}
		else
		{
			combatMove.AddAction(shotFrame, new CMATargetDamage(shotInfo.shotDamage, DamageType.LightRanged, gunbladeAttributes.shotDamageLevel, 5, shotInfo.shotStagger, 50f, -15f, 15f, "hitbullet", "bloodSprayShotLow", "blockedbullet", "blockedHit", true));
		}
		if (gunbladeAttributes.doubleShot)
		{
			shotFrame += 4;
			cancelFrame += 4;
			combatMove.AddAction(shotFrame - 2, new CMAAnim("T1_long", shotSpeedScale, 4, 0, 6, true, true, 1, true, false, true));
			combatMove.AddAction(shotFrame, new CMAPlaySound((!this.moveModifiers.StaticRounds) ? "revolvershot" : "staticrevolvershot", false, true));
			if (this.MuzzlePoints != null && this.MuzzlePoints.Length > 1)
			{
				combatMove.AddAction(shotFrame, new CMAParticles((!this.moveModifiers.StaticRounds) ? muzzleFlash : "muzzleFlashStatic", this.MuzzlePoints[1], Vector3.zero, Quaternion.Euler(0f, 180f, -10f)));
			}
			else
			{
				combatMove.AddAction(shotFrame, new CMAParticles((!this.moveModifiers.StaticRounds) ? muzzleFlash : "muzzleFlashStatic", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0f), Quaternion.Euler(0f, 180f, -10f)));
			}
			if (this.moveModifiers.StaticRounds)
			{
				combatMove.AddAction(shotFrame, new CMATargetDamage(this.moveModifiers.StaticRoundsDamage, DamageType.LightRanged, 0, 5, shotInfo.shotStagger, 50f, -15f, 15f, "hitbullet", "bloodSprayShotLow", "blockedbullet", "blockedHit", true));
				combatMove.AddAction(shotFrame, new CMATargetDamage(0f, DamageType.None, 0, 0, 0f, 50f, -15f, 15f, string.Empty, "staticGunfire", string.Empty, string.Empty, true));
			}
			else if (gunbladeAttributes.coneShot && !this.moveModifiers.ShootingGallery)
			{
				combatMove.AddAction(shotFrame, new CMARadialDamage(shotInfo.shotDamage, DamageType.LightRanged, gunbladeAttributes.shotDamageLevel, 5, shotInfo.shotStagger, shotInfo.shotRange + 3f, -50f, 50f, 0, "hitbullet", "bloodSprayShotLow", "blockedbullet", "blockedHit", false, true));
			}
			else
			{
				combatMove.AddAction(shotFrame, new CMATargetDamage(shotInfo.shotDamage, DamageType.LightRanged, gunbladeAttributes.shotDamageLevel, 5, shotInfo.shotStagger, 50f, -15f, 15f, "hitbullet", "bloodSprayShotLow", "blockedbullet", "blockedHit", true));
			}
		}
		// Under Static Rounds, T2 lists T instead of T2 and TF. This matches the graph, where T
		// and T2 link to each other.
		if (this.moveModifiers.StaticRounds)
		{
			combatMove.AddAction(comboFrame, new CMAAddCombo("T"));
		}
		else
		{
			combatMove.AddAction(comboFrame, new CMAAddCombo("T2"));
			combatMove.AddAction(comboFrame, new CMAAddCombo("TF"));
		}
		if (gunbladeAttributes.shotRifleStance)
		{
			combatMove.AddAction(comboFrame, new CMAAddCombo("CSC"));
		}
		combatMove.AddAction(shotFrame + 2, new CMAResetInput());
		combatMove.AddAction(shotFrame + 2, new CMAAdjustCancels(CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.TRUE, CMAAdjustCancels.FlagChange.TRUE));
		if (this.moveModifiers.ShootingGallery)
		{
			combatMove.AddAction(shotFrame + 4, new CMASetWalkCancel(true));
		}
		combatMove.AddAction(cancelFrame, new CMAAddCombo("H"));
		combatMove.AddAction(cancelFrame, new CMAAddCombo("HC"));
		combatMove.AddAction(cancelFrame, new CMAAddCombo("HNC"));
		combatMove.AddAction(cancelFrame, new CMAAddCombo("R"));
		combatMove.AddAction(cancelFrame, new CMAAddCombo("L"));
		combatMove.AddAction(cancelFrame, new CMAAddCombo("LF"));
		combatMove.AddAction(cancelFrame, new CMAAddCombo("RF4"));
		combatMove.AddAction(cancelFrame, new CMAAddCombo("CSC"));
		combatMove.AddAction(cancelFrame + 4, new CMASetBlockCancel(true));
		combatMove.AddAction(cancelFrame + 6, new CMASetWalkCancel(true));
		combatMove.AddAction(cancelFrame + 11, new CMARemoveCombo("T2"));
		combatMove.AddAction(cancelFrame + 13, new CMAResetInput());
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("T2", PlayerController.MoveStyle.RevolverShot);
		shotFrame = 2;
		comboFrame = shotFrame + shotInfo.shotTimeout;
		if (this.moveModifiers.StaticRounds)
		{
			comboFrame = shotFrame + 1;
		}
		if (gunbladeAttributes.doubleShot)
		{
			comboFrame += 2;
		}
		comboFrame = shotFrame + ((!this.moveModifiers.StaticRounds) ? shotInfo.shotTimeout : 1) + ((!gunbladeAttributes.doubleShot) ? 0 : 2);
		cancelFrame = shotFrame + 6;
		if (gunbladeAttributes.shotRifleStance)
		{
			cancelFrame += 9;
			comboFrame += 9;
		}
		// TF, the revolver finisher, fires from frame 2 using shotFinishDamage and
		// shotFinishDamageLevel. Static Rounds change nothing in it. After firing it reloads on
		// the same reloadTimeout schedule as a single-shot T.
		combatMove = new CombatMove("TF", shotFrameTime);
		combatMove.AddAction(0, new CMASetDodgeCancel(true));
		// Quick Draw 3 turns damage cancel off from frame 0 until reloadTimeout, where it is set
		// back on.
		if (quickDrawLevel == 3)
		{
			combatMove.AddAction(0, new CMASetDamageCancel(false));
		}
		if (!gunbladeAttributes.shotRifleStance)
		{
			combatMove.AddAction(0, new CMAAnim("T1_long", shotSpeedScale, 4, 0, 0, true, true, 1, true, false, true));
		}
		else
		{
			combatMove.AddAction(0, new CMAAnim("Charged_Shot3", shotSpeedScale, 0, 0, 0, true, true, 1, true, false, true));
		}
		combatMove.AddAction(0, new CMASlowMo(1f, 0f, 0f, 0f));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 1, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(0, new CMAResetInput());
		combatMove.AddAction(2, new CMAPlaySound("revolvershot", false, true));
		// The finisher's shake uses 2.1 + 0.2 sp for both components, with 1.8 and 0.08 as its
		// first two values. With sp 2 that gives (2.5, 2.5) and 0.35.
		combatMove.AddAction(2, new CMACameraShake(1.8f, 0.08f, new Vector2(2.1f + 0.2f * shotInfo.stoppingPower, 2.1f + 0.2f * shotInfo.stoppingPower), 0.15f + 0.1f * shotInfo.stoppingPower));
		if (this.MuzzlePoints != null && this.MuzzlePoints.Length > 0)
		{
			combatMove.AddAction(shotFrame, new CMAParticles(muzzleFlash, this.MuzzlePoints[0], Vector3.zero, Quaternion.Euler(0f, 180f, -10f)));
		}
		else
		{
			combatMove.AddAction(shotFrame, new CMAParticles(muzzleFlash, BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0f), Quaternion.Euler(0f, 180f, -10f)));
		}
		// A cone finisher keeps LightRanged, range 5 and the unmodified stagger. The targeted
		// finisher uses HeavyRanged, shotStagger + 0.2 and shotFinishBlockable as its last flag.
		if (gunbladeAttributes.coneShot && !this.moveModifiers.ShootingGallery)
		{
			combatMove.AddAction(shotFrame, new CMARadialDamage(shotInfo.shotFinishDamage, DamageType.LightRanged, shotInfo.shotFinishDamageLevel, 10, shotInfo.shotStagger, 5f, -50f, 50f, 0, "hitbullet", "bloodSprayShotLow", "blockedbullet", "blockedHit", false, true));
		}
		else
		{
			combatMove.AddAction(shotFrame, new CMATargetDamage(shotInfo.shotFinishDamage, DamageType.HeavyRanged, shotInfo.shotFinishDamageLevel, 10, shotInfo.shotStagger + 0.2f, 50f, -15f, 15f, "hitbullet", "bloodSprayShotLow", "blockedbullet", "blockedHit", shotInfo.shotFinishBlockable));
		}
		if (gunbladeAttributes.doubleShot)
		{
			shotFrame += 4;
			cancelFrame += 4;
			combatMove.AddAction(shotFrame - 2, new CMAAnim("T1_long", shotSpeedScale, 4, 0, 6, true, true, 1, true, false, true));
			combatMove.AddAction(shotFrame, new CMAPlaySound("revolvershot", false, true));
			if (this.MuzzlePoints != null && this.MuzzlePoints.Length > 1)
			{
				combatMove.AddAction(shotFrame, new CMAParticles(muzzleFlash, this.MuzzlePoints[1], Vector3.zero, Quaternion.Euler(0f, 180f, -10f)));
			}
			else
			{
				combatMove.AddAction(shotFrame, new CMAParticles(muzzleFlash, BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.057f, -0.02f, 0f), Quaternion.Euler(0f, 180f, -10f)));
			}
			if (gunbladeAttributes.coneShot && !this.moveModifiers.ShootingGallery)
			{
				combatMove.AddAction(shotFrame, new CMARadialDamage(shotInfo.shotFinishDamage, DamageType.LightRanged, shotInfo.shotFinishDamageLevel, 10, shotInfo.shotStagger, 5f, -50f, 50f, 0, "hitbullet", "bloodSprayShotLow", "blockedbullet", "blockedHit", false, true));
			}
			else
			{
				combatMove.AddAction(shotFrame, new CMATargetDamage(shotInfo.shotFinishDamage, DamageType.HeavyRanged, shotInfo.shotFinishDamageLevel, 10, shotInfo.shotStagger + 0.2f, 50f, -15f, 15f, "hitbullet", "bloodSprayShotLow", "blockedbullet", "blockedHit", shotInfo.shotFinishBlockable));
			}
		}
		// The reload follows the last shot, two frames after it: frame 4, or frame 8 after a
		// double shot. Rifle stance skips it.
		if (!gunbladeAttributes.shotRifleStance)
		{
			combatMove.AddAction(shotFrame + 2, new CMAAnim("Reload", shotInfo.reloadSpeed, 30, 0, 6, true, true, 6, true, false, true));
			combatMove.AddAction(shotFrame + 2, new CMAPlaySound("gunreload", false, true));
		}
		combatMove.AddAction(shotFrame + 4, new CMAResetInput());
		// As in a single-shot T, reloadTimeout is an absolute frame. CSC and the block and walk
		// cancels come one frame before it, and the melee names and damage cancel come on it.
		combatMove.AddAction(shotInfo.reloadTimeout - 1, new CMAAddCombo("CSC"));
		combatMove.AddAction(shotInfo.reloadTimeout - 1, new CMASetBlockCancel(true));
		combatMove.AddAction(shotInfo.reloadTimeout - 1, new CMASetWalkCancel(true));
		combatMove.AddAction(shotInfo.reloadTimeout, new CMAAddCombo("H"));
		combatMove.AddAction(shotInfo.reloadTimeout, new CMAAddCombo("HC"));
		combatMove.AddAction(shotInfo.reloadTimeout, new CMAAddCombo("HNC"));
		combatMove.AddAction(shotInfo.reloadTimeout, new CMAAddCombo("R"));
		combatMove.AddAction(shotInfo.reloadTimeout, new CMAAddCombo("L"));
		combatMove.AddAction(shotInfo.reloadTimeout, new CMAAddCombo("LF"));
		combatMove.AddAction(shotInfo.reloadTimeout, new CMAAddCombo("RF4"));
		combatMove.AddAction(shotInfo.reloadTimeout, new CMASetDamageCancel(true));
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("TF", PlayerController.MoveStyle.RevolverFinisher);
		// The charge hold uses 0.04 × shotChargeTimeScale as its second argument; a scale of 1.5
		// gives 0.06. Its thresholds at frames 23, 52 and 80 are counted with this value.
		float chargeFrameTime = 0.04f * gunbladeAttributes.shotChargeTimeScale;
		// CSC is the held charge. From frame 0 to 5 it lists T, R, L, LF and RF4, so those moves
		// can still follow; at frame 6 they are removed and the flame particles start. It then
		// lists one release at a time: CSS1 at 23, replaced by CSS2 at 52 with level 2, and CSS2
		// replaced by CSS3 at 80 with level 3.
		combatMove = new CombatMove("CSC", chargeFrameTime);
		// Charged Shot 3 turns damage cancel off in CSC, CSCL and the three release moves.
		if (chargedShotLevel == 3)
		{
			combatMove.AddAction(0, new CMASetDamageCancel(false));
		}
		combatMove.AddAction(0, new CMAPlaySound("chargedshotloop1", true, true));
		combatMove.AddAction(0, new CMAAnim("Charged_Shot1", 1f, 0, 0, 0, true, false, 4, true, false, true));
		combatMove.AddAction(0, new CMASetTurnSpeed(350f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 4, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(0, new CMAAddCombo("T"));
		combatMove.AddAction(0, new CMAAddCombo("R"));
		combatMove.AddAction(0, new CMAAddCombo("L"));
		combatMove.AddAction(0, new CMAAddCombo("LF"));
		combatMove.AddAction(0, new CMAAddCombo("RF4"));
		combatMove.AddAction(6, new CMARemoveCombo("T"));
		combatMove.AddAction(6, new CMARemoveCombo("R"));
		combatMove.AddAction(6, new CMARemoveCombo("L"));
		combatMove.AddAction(6, new CMARemoveCombo("LF"));
		combatMove.AddAction(6, new CMARemoveCombo("RF4"));
		if (this.MuzzlePoints != null && this.MuzzlePoints.Length > 0)
		{
			combatMove.AddAction(6, new CMARepeatingParticles("flameCharge0", this.MuzzlePoints[0], Vector3.zero, Quaternion.identity, 17));
		}
		else
		{
			combatMove.AddAction(6, new CMARepeatingParticles("flameCharge0", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, 17));
		}
		// At frame 23 the animation switches to Charged_Shot2 with the same flags the CSCL move
		// uses. A camera shake, flash and the level-1 particles mark the first threshold.
		combatMove.AddAction(23, new CMAAnim("Charged_Shot2", 1f, 0, 0, 0, false, false, 0, false, true, true));
		combatMove.AddAction(23, new CMACameraShake(1f, 0.05f, new Vector2(3f, -3f), 0.35f));
		if (this.MuzzlePoints != null && this.MuzzlePoints.Length > 0)
		{
			combatMove.AddAction(23, new CMAParticles("flameChargeLevelPop1", this.MuzzlePoints[0], Vector3.zero, Quaternion.identity));
			combatMove.AddAction(23, new CMACustomEffect("fireFlashSmall", this.MuzzlePoints[0], Vector3.zero, Quaternion.identity, false, -1));
			combatMove.AddAction(23, new CMARepeatingParticles("flameCharge1", this.MuzzlePoints[0], Vector3.zero, Quaternion.identity, 29));
		}
		else
		{
			combatMove.AddAction(23, new CMAParticles("flameChargeLevelPop1", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
			combatMove.AddAction(23, new CMACustomEffect("fireFlashSmall", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, false, -1));
			combatMove.AddAction(23, new CMARepeatingParticles("flameCharge1", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, 29));
		}
		combatMove.AddAction(23, new CMAAddCombo("CSS1"));
		// Each higher threshold first removes the previous release name, so only one CSS name is
		// listed at a time.
		if (chargedShotLevel > 1)
		{
			combatMove.AddAction(52, new CMARemoveCombo("CSS1"));
			combatMove.AddAction(52, new CMACameraShake(1f, 0.05f, new Vector2(5f, -5f), 0.4f));
			if (this.MuzzlePoints != null && this.MuzzlePoints.Length > 0)
			{
				combatMove.AddAction(52, new CMAParticles("flameChargeLevelPop2", this.MuzzlePoints[0], Vector3.zero, Quaternion.identity));
				combatMove.AddAction(52, new CMACustomEffect("fireFlashSmall", this.MuzzlePoints[0], Vector3.zero, Quaternion.identity, false, -1));
				combatMove.AddAction(52, new CMARepeatingParticles("flameCharge2", this.MuzzlePoints[0], Vector3.zero, Quaternion.identity, 29));
			}
			else
			{
				combatMove.AddAction(52, new CMAParticles("flameChargeLevelPop2", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
				combatMove.AddAction(52, new CMACustomEffect("fireFlashSmall", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, false, -1));
				combatMove.AddAction(52, new CMARepeatingParticles("flameCharge2", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, 29));
			}
			combatMove.AddAction(52, new CMAAddCombo("CSS2"));
			if (chargedShotLevel > 2)
			{
				combatMove.AddAction(80, new CMARemoveCombo("CSS2"));
				combatMove.AddAction(80, new CMACameraShake(1f, 0.05f, new Vector2(7f, -7f), 0.45f));
				if (this.MuzzlePoints != null && this.MuzzlePoints.Length > 0)
				{
					combatMove.AddAction(80, new CMAParticles("flameChargeLevelPop3", this.MuzzlePoints[0], Vector3.zero, Quaternion.identity));
					combatMove.AddAction(80, new CMACustomEffect("fireFlashLarge", this.MuzzlePoints[0], Vector3.zero, Quaternion.identity, false, -1));
				}
				else
				{
					combatMove.AddAction(80, new CMAParticles("flameChargeLevelPop3", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity));
					combatMove.AddAction(80, new CMACustomEffect("fireFlashLarge", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, false, -1));
				}
				combatMove.AddAction(80, new CMAAddCombo("CSS3"));
			}
		}
		this.actions.AddMove(combatMove);
		// CSCL is the name carried by the charge entry's extra string. It plays Charged_Shot2 with
		// its own sound and lists the release that matches chargedShotLevel from frame 0: CSS1,
		// CSS2 or CSS3 for levels 1, 2 and 3. For any other level it lists none.
		combatMove = new CombatMove("CSCL", 0.04f);
		combatMove.AddAction(0, new CMAPlaySound("chargedshotloop2", true, true));
		if (chargedShotLevel == 3)
		{
			combatMove.AddAction(0, new CMASetDamageCancel(false));
		}
		combatMove.AddAction(0, new CMAAnim("Charged_Shot2", 1f, 0, 0, 0, false, false, 0, false, true, true));
		if (chargedShotLevel == 1)
		{
			if (this.MuzzlePoints != null && this.MuzzlePoints.Length > 0)
			{
				combatMove.AddAction(0, new CMARepeatingParticles("flameCharge1", this.MuzzlePoints[0], Vector3.zero, Quaternion.identity, 29));
			}
			else
			{
				combatMove.AddAction(0, new CMARepeatingParticles("flameCharge1", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, 29));
			}
			combatMove.AddAction(0, new CMAAddCombo("CSS1"));
		}
		else if (chargedShotLevel == 2)
		{
			if (this.MuzzlePoints != null && this.MuzzlePoints.Length > 0)
			{
				combatMove.AddAction(0, new CMARepeatingParticles("flameCharge2", this.MuzzlePoints[0], Vector3.zero, Quaternion.identity, 29));
			}
			else
			{
				combatMove.AddAction(0, new CMARepeatingParticles("flameCharge2", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, 29));
			}
			combatMove.AddAction(0, new CMAAddCombo("CSS2"));
		}
		else if (chargedShotLevel == 3)
		{
			if (this.MuzzlePoints != null && this.MuzzlePoints.Length > 0)
			{
				combatMove.AddAction(0, new CMARepeatingParticles("flameCharge3", this.MuzzlePoints[0], Vector3.zero, Quaternion.identity, 29));
			}
			else
			{
				combatMove.AddAction(0, new CMARepeatingParticles("flameCharge3", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, 29));
			}
			combatMove.AddAction(0, new CMAAddCombo("CSS3"));
		}
		this.actions.AddMove(combatMove);
		// CSS1 does everything at frame 0: animation, sound, blur, shake, muzzle effects and a
		// sphere-cast hit for 10 + 2 × shotDamage as HeavyRanged with 2 in the level slot. For
		// example, shotDamage 3 gives 16. Input resets and the last two cancel flags are set at 4,
		// and damage cancel returns at 20.
		combatMove = new CombatMove("CSS1", 0.04f);
		if (chargedShotLevel == 3)
		{
			combatMove.AddAction(0, new CMASetDamageCancel(false));
		}
		combatMove.AddAction(0, new CMAAnim("Charged_Shot3", 1f, 0, 0, 4, true, true, 0, true, false, true));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 4, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(0, new CMAPlaySound("revolvershot", false, true));
		combatMove.AddAction(0, new CMABlurDOF(0.1f));
		// The shake's second value shrinks as stopping power grows: 0.08 − 0.0075 sp, so sp 4
		// gives 0.05. Both vector components are 2.5 + 0.15 sp.
		combatMove.AddAction(0, new CMACameraShake(1f, 0.08f - shotInfo.stoppingPower * 0.0075f, new Vector2(2.5f + 0.15f * shotInfo.stoppingPower, 2.5f + 0.15f * shotInfo.stoppingPower), 0.15f));
		if (this.MuzzlePoints != null && this.MuzzlePoints.Length > 0)
		{
			combatMove.AddAction(0, new CMAParticles("muzzleFlashCharged1", this.MuzzlePoints[0], Vector3.zero, Quaternion.Euler(0f, 180f, -10f)));
			combatMove.AddAction(0, new CMACustomEffect("fireFlashSmall", this.MuzzlePoints[0], Vector3.zero, Quaternion.Euler(0f, 180f, -10f), false, -1));
		}
		else
		{
			combatMove.AddAction(0, new CMAParticles("muzzleFlashCharged1", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.Euler(0f, 180f, -10f)));
			combatMove.AddAction(0, new CMACustomEffect("fireFlashSmall", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, false, -1));
		}
		combatMove.AddAction(0, new CMASphereCastDamage(10f + shotInfo.shotDamage * 2f, DamageType.HeavyRanged, 2, 10, 0.5f, 50f, 0.25f, 0, "hitbullet", "impactCharged1", string.Empty, string.Empty, false, false));
		combatMove.AddAction(4, new CMAResetInput());
		combatMove.AddAction(4, new CMAAdjustCancels(CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.TRUE, CMAAdjustCancels.FlagChange.TRUE));
		combatMove.AddAction(20, new CMASetDamageCancel(true));
		combatMove.AddAction(21, new CMAResetInput());
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("CSS1", PlayerController.MoveStyle.ChargedShot);
		// CSS2 deals 20 + 5 × shotDamage with 3 in the level slot, so shotDamage 3 gives 35. Apart
		// from its muzzleFlashCharged2 effect, it matches CSS1.
		combatMove = new CombatMove("CSS2", 0.04f);
		if (chargedShotLevel == 3)
		{
			combatMove.AddAction(0, new CMASetDamageCancel(false));
		}
		combatMove.AddAction(0, new CMAAnim("Charged_Shot3", 1f, 0, 0, 4, true, true, 0, true, false, true));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 4, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(0, new CMAPlaySound("revolvershot", false, true));
		combatMove.AddAction(0, new CMABlurDOF(0.1f));
		combatMove.AddAction(0, new CMACameraShake(1f, 0.08f - shotInfo.stoppingPower * 0.0075f, new Vector2(2.5f + 0.15f * shotInfo.stoppingPower, 2.5f + 0.15f * shotInfo.stoppingPower), 0.15f));
		if (this.MuzzlePoints != null && this.MuzzlePoints.Length > 0)
		{
			combatMove.AddAction(0, new CMAParticles("muzzleFlashCharged2", this.MuzzlePoints[0], Vector3.zero, Quaternion.Euler(0f, 180f, -10f)));
			combatMove.AddAction(0, new CMACustomEffect("fireFlashSmall", this.MuzzlePoints[0], Vector3.zero, Quaternion.Euler(0f, 180f, -10f), false, -1));
		}
		else
		{
			combatMove.AddAction(0, new CMAParticles("muzzleFlashCharged2", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.Euler(0f, 180f, -10f)));
			combatMove.AddAction(0, new CMACustomEffect("fireFlashSmall", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, false, -1));
		}
		combatMove.AddAction(0, new CMASphereCastDamage(20f + shotInfo.shotDamage * 5f, DamageType.HeavyRanged, 3, 10, 0.5f, 50f, 0.25f, 0, "hitbullet", "impactCharged1", string.Empty, string.Empty, false, false));
		combatMove.AddAction(4, new CMAResetInput());
		combatMove.AddAction(4, new CMAAdjustCancels(CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.TRUE, CMAAdjustCancels.FlagChange.TRUE));
		combatMove.AddAction(20, new CMASetDamageCancel(true));
		combatMove.AddAction(21, new CMAResetInput());
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("CSS2", PlayerController.MoveStyle.ChargedShot);
		// CSS3 deals 35 + 11 × shotDamage, so shotDamage 3 gives 68. It sets damage cancel off at
		// frame 0 at every Charged Shot level, not only at 3. Its animation passes false where
		// CSS1 and CSS2 pass true.
		combatMove = new CombatMove("CSS3", 0.04f);
		if (chargedShotLevel == 3)
		{
			combatMove.AddAction(0, new CMASetDamageCancel(false));
		}
		combatMove.AddAction(0, new CMASetDamageCancel(false));
		combatMove.AddAction(0, new CMAAnim("Charged_Shot3", 1f, 0, 0, 4, false, true, 0, true, false, true));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMARotate(0f, 4, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(0, new CMAPlaySound("revolvershot", false, true));
		combatMove.AddAction(0, new CMABlurDOF(0.1f));
		combatMove.AddAction(0, new CMACameraShake(1f, 0.08f - shotInfo.stoppingPower * 0.0075f, new Vector2(2.5f + 0.15f * shotInfo.stoppingPower, 2.5f + 0.15f * shotInfo.stoppingPower), 0.15f));
		if (this.MuzzlePoints != null && this.MuzzlePoints.Length > 0)
		{
			combatMove.AddAction(0, new CMAParticles("muzzleFlashCharged3", this.MuzzlePoints[0], Vector3.zero, Quaternion.Euler(0f, 180f, -10f)));
			combatMove.AddAction(0, new CMACustomEffect("fireFlashSmall", this.MuzzlePoints[0], Vector3.zero, Quaternion.Euler(0f, 180f, -10f), false, -1));
		}
		else
		{
			combatMove.AddAction(0, new CMAParticles("muzzleFlashCharged3", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.Euler(0f, 180f, -10f)));
			combatMove.AddAction(0, new CMACustomEffect("fireFlashSmall", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:R_Hand_Rotate"), new Vector3(-0.0368f, -0.0102f, 0.0061f), Quaternion.identity, false, -1));
		}
		combatMove.AddAction(0, new CMASphereCastDamage(35f + shotInfo.shotDamage * 11f, DamageType.HeavyRanged, 3, 10, 0.5f, 50f, 0.25f, 0, "hitbullet", "impactCharged1", string.Empty, string.Empty, false, false));
		combatMove.AddAction(4, new CMAResetInput());
		combatMove.AddAction(4, new CMAAdjustCancels(CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.TRUE, CMAAdjustCancels.FlagChange.TRUE));
		combatMove.AddAction(20, new CMASetDamageCancel(true));
		combatMove.AddAction(21, new CMAResetInput());
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("CSS3", PlayerController.MoveStyle.ChargedShot);
		// techcast disables damage at frame 0 and casts the technique at 14, with a blur and a
		// closing sound. It then turns the cancels back on one per frame: dodge at 31, block at
		// 32, attack at 33 and damage at 34. It has no style lookup.
		combatMove = new CombatMove("techcast", 0.04f);
		combatMove.AddAction(0, new CMADisableDamage(true));
		combatMove.AddAction(0, new CMAPlaySound("generictechcaststart", false, true));
		combatMove.AddAction(0, new CMAAnim("SecondWind_Technique_Cast", 1f, 0, 0, 6, true, true, 3, true, false, true));
		combatMove.AddAction(0, new CMASetDamageCancel(false));
		combatMove.AddAction(14, new CMABlurDOF(0.6f));
		combatMove.AddAction(14, new CMACastTechnique());
		combatMove.AddAction(14, new CMAPlaySound("generictechcastend", false, true));
		combatMove.AddAction(14, new CMAResetInput());
		combatMove.AddAction(31, new CMASetDodgeCancel(true));
		combatMove.AddAction(32, new CMASetBlockCancel(true));
		combatMove.AddAction(33, new CMASetAttackCancel(true));
		combatMove.AddAction(34, new CMASetDamageCancel(true));
		this.actions.AddMove(combatMove);
		// The field starts as the holstered idle. The idle moves change it later through
		// CMASetIdleAnim: draw and idle set it to idle, while idlenav and holster set it to
		// Idle_No_Gun.
		this.idleAnim = "Idle_No_Gun";
		combatMove = new CombatMove("idlenav", 0.04f);
		combatMove.AddAction(0, new CMASetIdleAnim("Idle_No_Gun"));
		combatMove.AddAction(0, new CMAAnim("Idle_No_Gun", 1f, 0, 0, 0, true, true, 8, false, false, false));
		combatMove.AddAction(0, new CMAHolsterWeapon());
		combatMove.AddAction(0, new CMAResetTurnSpeed(8));
		this.actions.AddMove(combatMove);
		// The nav moves holster the weapon on entry. Their combat-stance counterparts further down
		// (idle, walkforward, walkback, walkleft, walkright) draw it instead.
		combatMove = new CombatMove("walkforwardnav", 0.04f);
		if (this.moveModifiers.MolassesSpeedUp)
		{
			combatMove.AddAction(0, new CMAAnim("Jog_Forward_No_Gun", this.moveModifiers.MolassesSpeedBoostValue, 0, 0, 0, true, true, 2, false, false, false));
		}
		else
		{
			combatMove.AddAction(0, new CMAAnim("Jog_Forward_No_Gun", 1f, 0, 0, 0, true, true, 2, false, false, false));
		}
		combatMove.AddAction(0, new CMAHolsterWeapon());
		combatMove.AddAction(0, new CMASetTurnSpeed((!this.moveModifiers.MolassesSpeedUp) ? 150f : 1000f, 0));
		// Molasses Speed Up scales the forward jog. The animation speed uses
		// MolassesSpeedBoostValue, turn speed becomes 1000 instead of 150, and the footstep frames
		// are multiplied by MolassesSpeedInverseBoost and rounded. An inverse boost of 0.8 moves
		// frames 5 and 15 to 4 and 12. Mathf.RoundToInt rounds halves to the even integer, so 2.5
		// becomes 2.
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 5 : Mathf.RoundToInt(5f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 5 : Mathf.RoundToInt(5f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 15 : Mathf.RoundToInt(15f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 15 : Mathf.RoundToInt(15f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		this.actions.AddMove(combatMove);
		// The slow forward, backward and strafe nav moves keep fixed timings whether or not
		// Molasses Speed Up is on. Each plays a footstep sound and a dust particle at two frames.
		combatMove = new CombatMove("walkforwardnavslow", 0.04f);
		combatMove.AddAction(0, new CMAAnim("walk_forward_slow_no_gun", 1f, 0, 0, 0, true, true, 5, false, false, false));
		combatMove.AddAction(0, new CMAHolsterWeapon());
		combatMove.AddAction(0, new CMASetTurnSpeed(135f, 0));
		combatMove.AddAction(16, new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction(16, new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction(32, new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction(32, new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		this.actions.AddMove(combatMove);
		combatMove = new CombatMove("walkbacknav", 0.04f);
		combatMove.AddAction(0, new CMAAnim("walk_backward", 1f, 0, 0, 0, true, true, 5, false, false, false));
		combatMove.AddAction(0, new CMAHolsterWeapon());
		combatMove.AddAction(0, new CMASetTurnSpeed(1200f, 2));
		combatMove.AddAction(8, new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction(8, new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction(18, new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction(18, new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		this.actions.AddMove(combatMove);
		combatMove = new CombatMove("walkleftnav", 0.04f);
		combatMove.AddAction(0, new CMAAnim("Strafe_Left", 1f, 0, 0, 0, true, true, 5, false, false, false));
		combatMove.AddAction(0, new CMAHolsterWeapon());
		combatMove.AddAction(0, new CMASetTurnSpeed(1200f, 2));
		combatMove.AddAction(10, new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction(10, new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction(20, new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction(20, new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		this.actions.AddMove(combatMove);
		combatMove = new CombatMove("walkrightnav", 0.04f);
		combatMove.AddAction(0, new CMAAnim("Strafe_Right", 1f, 0, 0, 0, true, true, 5, false, false, false));
		combatMove.AddAction(0, new CMAHolsterWeapon());
		combatMove.AddAction(0, new CMASetTurnSpeed(1200f, 2));
		combatMove.AddAction(8, new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction(8, new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction(19, new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction(19, new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		this.actions.AddMove(combatMove);
		// draw plays its animation, then at frame 8 draws the weapon and switches the idle
		// animation to idle. holster does the reverse at frame 15.
		combatMove = new CombatMove("draw", 0.04f);
		combatMove.AddAction(0, new CMAPlaySound("drawweapon", false, true));
		combatMove.AddAction(0, new CMAAnim("Draw_Weapon", 1f, 0, 0, 0, true, true, 8, true, false, true));
		combatMove.AddAction(0, new CMAResetTurnSpeed(8));
		combatMove.AddAction(8, new CMADrawWeapon());
		combatMove.AddAction(8, new CMASetIdleAnim("idle"));
		this.actions.AddMove(combatMove);
		combatMove = new CombatMove("holster", 0.04f);
		combatMove.AddAction(0, new CMAPlaySound("holsterweapon", false, true));
		combatMove.AddAction(0, new CMAAnim("Holster_Weapon", 1f, 0, 0, 0, true, true, 8, true, false, true));
		combatMove.AddAction(0, new CMAResetTurnSpeed(8));
		combatMove.AddAction(15, new CMAHolsterWeapon());
		combatMove.AddAction(15, new CMASetIdleAnim("Idle_No_Gun"));
		this.actions.AddMove(combatMove);
		// idle draws the weapon and picks the Shooting Gallery idle animation when that modifier
		// is on.
		combatMove = new CombatMove("idle", 0.04f);
		combatMove.AddAction(0, new CMASetIdleAnim("idle"));
		combatMove.AddAction(0, new CMAAnim((!this.moveModifiers.ShootingGallery) ? "idle" : "Idle_ShootingGallery", 1f, 0, 0, 0, true, true, 8, false, false, true));
		combatMove.AddAction(0, new CMADrawWeapon());
		combatMove.AddAction(0, new CMAResetTurnSpeed(8));
		this.actions.AddMove(combatMove);
		// The combat-stance walks apply Molasses Speed Up to animation speed and footstep frames,
		// but their turn speed stays 1200 with 2 either way. An inverse boost of 0.8 moves frames
		// 8 and 16 to 6 and 13.
		combatMove = new CombatMove("walkforward", 0.04f);
		combatMove.AddAction(0, new CMAAnim("walk_forward", (!this.moveModifiers.MolassesSpeedUp) ? 1f : this.moveModifiers.MolassesSpeedBoostValue, 0, 0, 0, true, true, 5, false, false, false));
		combatMove.AddAction(0, new CMADrawWeapon());
		combatMove.AddAction(0, new CMASetTurnSpeed(1200f, 2));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 8 : Mathf.RoundToInt(8f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 8 : Mathf.RoundToInt(8f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 16 : Mathf.RoundToInt(16f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 16 : Mathf.RoundToInt(16f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		this.actions.AddMove(combatMove);
		combatMove = new CombatMove("walkback", 0.04f);
		combatMove.AddAction(0, new CMAAnim("walk_backward", (!this.moveModifiers.MolassesSpeedUp) ? 1f : this.moveModifiers.MolassesSpeedBoostValue, 0, 0, 0, true, true, 5, false, false, false));
		combatMove.AddAction(0, new CMADrawWeapon());
		combatMove.AddAction(0, new CMASetTurnSpeed(1200f, 2));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 8 : Mathf.RoundToInt(8f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 8 : Mathf.RoundToInt(8f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 18 : Mathf.RoundToInt(18f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 18 : Mathf.RoundToInt(18f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		this.actions.AddMove(combatMove);
		combatMove = new CombatMove("walkleft", 0.04f);
		combatMove.AddAction(0, new CMAAnim("Strafe_Left", (!this.moveModifiers.MolassesSpeedUp) ? 1f : this.moveModifiers.MolassesSpeedBoostValue, 0, 0, 0, true, true, 5, false, false, false));
		combatMove.AddAction(0, new CMADrawWeapon());
		combatMove.AddAction(0, new CMASetTurnSpeed(1200f, 2));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 10 : Mathf.RoundToInt(10f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 10 : Mathf.RoundToInt(10f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 20 : Mathf.RoundToInt(20f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 20 : Mathf.RoundToInt(20f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		this.actions.AddMove(combatMove);
		combatMove = new CombatMove("walkright", 0.04f);
		combatMove.AddAction(0, new CMAAnim("Strafe_Right", (!this.moveModifiers.MolassesSpeedUp) ? 1f : this.moveModifiers.MolassesSpeedBoostValue, 0, 0, 0, true, true, 5, false, false, false));
		combatMove.AddAction(0, new CMADrawWeapon());
		combatMove.AddAction(0, new CMASetTurnSpeed(1200f, 2));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 8 : Mathf.RoundToInt(8f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 8 : Mathf.RoundToInt(8f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 19 : Mathf.RoundToInt(19f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction((!this.moveModifiers.MolassesSpeedUp) ? 19 : Mathf.RoundToInt(19f * this.moveModifiers.MolassesSpeedInverseBoost), new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		this.actions.AddMove(combatMove);
		// dive plays Dodge at double speed, sets collision priority to 5 and turn speed to 0, and
		// disables damage and damage cancel at frame 0. Input resets and the 4-unit move start at
		// 2, and a 0.25 drift with a turn-speed reset follows at 12. At 14 the second Dodge
		// segment starts, damage is enabled and the block and walk cancels return; attack cancel
		// follows at 15 and dodge at 16.
		combatMove = new CombatMove("dive", 0.04f);
		combatMove.AddAction(0, new CMAAnim("Dodge", 2f, 0, 5, 0, true, false, 3, true, false, false));
		combatMove.AddAction(0, new CMASetCollisionPriority(5));
		combatMove.AddAction(0, new CMASetTurnSpeed(0f, 0));
		combatMove.AddAction(0, new CMADisableDamage(true));
		combatMove.AddAction(0, new CMASetDamageCancel(false));
		combatMove.AddAction(0, new CMAPlaySound("divewilliam", false, true));
		combatMove.AddAction(2, new CMAResetInput());
		combatMove.AddAction(2, new CMAMove(new Vector2(0f, 4f), 10, CMAMove.MoveReference.SELF, false, 0));
		combatMove.AddAction(2, new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction(10, new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction(10, new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction(12, new CMAMove(new Vector2(0f, 0.25f), 3, CMAMove.MoveReference.SELF, false, 0));
		combatMove.AddAction(12, new CMAResetTurnSpeed(3));
		combatMove.AddAction(13, new CMAPlaySound("stepspurs", false, true));
		combatMove.AddAction(13, new CMAConditionalParticles(new CMAConditionalParticles.GetParticleName(this.GetDustName), base.transform, Vector3.zero, Quaternion.identity));
		combatMove.AddAction(14, new CMAAnim("Dodge", 1f, 28, 0, 6, false, false, 0, true, false, false));
		combatMove.AddAction(14, new CMAEnableDamage());
		combatMove.AddAction(14, new CMASetBlockCancel(true));
		combatMove.AddAction(14, new CMASetWalkCancel(true));
		combatMove.AddAction(15, new CMASetAttackCancel(true));
		combatMove.AddAction(16, new CMASetDodgeCancel(true));
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("dive", PlayerController.MoveStyle.Dodge);
		combatMove = new CombatMove("block", 0.04f);
		combatMove.AddAction(0, new CMAAnim("Block", 1f, 0, 0, 0, true, false, 2, true, true, true));
		combatMove.AddAction(0, new CMASetTurnSpeed(450f, 4));
		// The static-fist sound and repeating particles are added only with Static Barrier 1 or
		// higher. Level 0 gets a plain block with turn speed 450.
		if (staticBarrierLevel > 0)
		{
			combatMove.AddAction(0, new CMAPlaySound("ironfistblocked", true, true));
			combatMove.AddAction(0, new CMARepeatingParticles("staticFistBlock", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, 60));
		}
		combatMove.AddAction(25, new CombatMoveAction());
		this.actions.AddMove(combatMove);
		// blockedhit adds the static-fist hit effects only with Static Barrier 1 or higher. Unlike
		// block, it gets a style lookup (BlockedHit).
		combatMove = new CombatMove("blockedhit", 0.04f);
		combatMove.AddAction(0, new CMAAnim("Block_Hit", 1f, 0, 0, 0, true, true, 2, true, false, true));
		combatMove.AddAction(0, new CMASetTurnSpeed(100f, 0));
		if (staticBarrierLevel > 0)
		{
			combatMove.AddAction(0, new CMARepeatingParticles("staticFistBlock", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, 60));
			combatMove.AddAction(0, new CMAPlaySound("ironfisthit", false, true));
			combatMove.AddAction(0, new CMAParticles("staticFistBlockHit", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity));
			combatMove.AddAction(0, new CMACustomEffect("shockFlashSmall", BSUtil.FindChildTransform(base.gameObject, "Skeleton_Nulls_Root:L_Hand_Rotate"), Vector3.zero, Quaternion.identity, false, -1));
		}
		this.actions.AddMove(combatMove);
		this.AddMoveStyleLookup("blockedhit", PlayerController.MoveStyle.BlockedHit);
		// hitsoft keys most of its actions with float values, 0 and 0.3, through the float
		// AddAction overload. At 0.3 only the last cancel flag is set true. It is the only name
		// this method adds to damageMoves.
		combatMove = new CombatMove("hitsoft", 0.04f);
		combatMove.AddAction(0f, new CMAAnim("flinch", 1f, 0, 0, 0, true, true, 2, true, false, true));
		combatMove.AddAction(0, new CMASetTurnSpeed(90f, 2));
		combatMove.AddAction(0f, new CMARotate(0f, 0, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(0f, new CMAPlaySound("vocalhitwilliam", false, true));
		combatMove.AddAction(0.3f, new CMAAdjustCancels(CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.NONE, CMAAdjustCancels.FlagChange.TRUE));
		this.actions.AddMove(combatMove);
		this.damageMoves.Add("hitsoft");
		// dead plays take_damage, turns toward the target and plays the death vocal. It sets no
		// cancels.
		combatMove = new CombatMove("dead", 0.04f);
		combatMove.AddAction(0f, new CMAAnim("take_damage", 1f, 0, 0, 0, true, true, 4, false, false, true));
		combatMove.AddAction(0f, new CMARotate(0f, 0, CMARotate.RotateReference.TARGET));
		combatMove.AddAction(0f, new CMAPlaySound("vocaldiewilliam", false, true));
		this.actions.AddMove(combatMove);
	}
}
