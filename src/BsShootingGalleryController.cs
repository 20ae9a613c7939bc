/*
 * Runs a shooting-gallery fight on top of the combat controller. Enemies go into numbered slots:
 * slot i pairs spawnPointsOnActivate[i], the retreat spot, with GalleryPositions[i], the fire
 * spot. RemainingSlots holds the free slot numbers; spawning removes a slot, and death, despawn or
 * a move gives one back. While active, Update keeps the player aimed at the nearest enemy.
 * SetActive switches the camera and colliders, overrides several player settings and restores them
 * later. The player's dodge and run targets are bent onto a line through StartPos.
 */
using System.Collections.Generic;

using UnityEngine;

public class BsShootingGalleryController : BsCombatController {

	public Transform[] GalleryPositions;
	public Collider[] GalleryOnlyColliders;
	public Buzzard[] Buzzards;
	public Transform StartPos;
	public bool StartInFront = false;

	private Vector2 LeftMostPoint;
	private Vector2 RightMostPoint;

	protected List<int> RemainingSlots;

	private Vector3 DefaultCamLookOffset;
	private Vector3 DefaultCamFollowOffset;

	private float LastTargetSwitchTime = 0;

	public float MinTargetSwitchTime = 1;
	private bool WasDiving = false;

	/// <summary>
	/// True to teleport player into place, false to run there.
	/// </summary>
	public bool TeleportToStart = true;
	private float prevLoseTargetDist = 0;
	private float prevFootprintStartRadius = 0;
	private float prevDefaultTurnSpeed;

	protected static string DodgeOverlayName1H = "OneHand/dodgeRocks";
	protected static string DodgeOverlayName2H = "TwoHand/dodgeRocks";

	public override BsTechnique.TechniqueTarget TechniquesFilter 
	{
		get 
		{
			return BsTechnique.TechniqueTarget.Gun | BsTechnique.TechniqueTarget.Self;
		}
	}

	public override bool canDoFragmentChallenge
	{
		get { return false; }
	}

	protected override void Update()
	{
		base.Update();

		//switch target every so often
		if (serializableStateSettings.isActive)
		{
			PlayerController player = PlayerController.Instance;
			// Retargets only when the player is alive, has no target and at least
			// MinTargetSwitchTime seconds have passed, e.g. last switch at 10.0 with a minimum of
			// 1 allows the next at 11.0. LastTargetSwitchTime starts at 0, so the first switch can
			// happen once Time.time reaches MinTargetSwitchTime.
			if (player.isAlive && !player.hasTarget && (LastTargetSwitchTime + MinTargetSwitchTime <= Time.time))
			{
				//find nearest enemy to player to switch to
				float closestSqrMag = float.MaxValue;
				ActorController closest = null;
				// A linear scan on squared distance avoids a square root and gives the same
				// ordering; on a tie the earlier enemy wins.
				foreach (StateControllerActor testEnemy in enemies)
				{
					float testMag = (testEnemy.ActorController.transform.position - player.transform.position).sqrMagnitude;
					
					if (testMag < closestSqrMag)
					{
						closest = testEnemy.ActorController;
						closestSqrMag = testMag;
					}
				}

				//switch to enemy if there is one.
				if (closest != null)
				{
					player.SetTarget(closest.TargetableInstance);
					LastTargetSwitchTime = Time.time;
				}
			}
		}
	}

	public override void OnStart()
	{
		// The two ends lie 50 units to the left and right of StartPos in its local space. They
		// bound the segment that PlayerInputProject clamps movement input onto.
		LeftMostPoint = StartPos.TransformPoint(Vector3.left * 50).To2D();
		RightMostPoint = StartPos.TransformPoint(Vector3.right * 50).To2D();

		// Every slot starts free before base.OnStart runs, e.g. 4 spawn points give {0,1,2,3}.
		RemainingSlots = new List<int>();
		for (int i = 0; i < spawnPointsOnActivate.Length; i++)
		{
			RemainingSlots.Add(i);
		}

		base.OnStart();

		foreach (Collider col in GalleryOnlyColliders)
		{
			// Gallery-only colliders stay off until SetActive(true) turns them on.
			col.gameObject.active = false;
		}

		PlayerController player = PlayerController.Instance;
		if (player.inputHandler != null)
		{
			prevLoseTargetDist = player.inputHandler.loseTargetDist;
		}


		if (Buzzards != null)
		{
			foreach (Buzzard buzz in Buzzards)
			{
				buzz.ParentController = this;
			}
		}
	}

	/// <summary>
	/// The new slot is drawn before the enemy's old slot goes back into the pool, so an enemy never
	/// moves into its own slot. List.Remove removes by value, so randomIndex is a slot number, not
	/// a list position.
	/// </summary>
	public void MoveEnemyToNewSlot(RangedAI enemyToMove)
	{
		if (RemainingSlots.Count > 0)
		{
			int randomIndex = GetRandomSlotIndex();
			RemainingSlots.Add(enemyToMove.SlotIndex);

			RemainingSlots.Remove(randomIndex);
			SetSlotInfo(enemyToMove, randomIndex);

			enemyToMove.transform.position = enemyToMove.RetreatPosition;
		}
	}

	public override void SetActive(bool active, bool forceSet)
	{
		// Re-activating while already current returns here. Otherwise the prev* fields would
		// capture the gallery's own overrides, and deactivation would restore those overrides
		// instead of the original values.
		if (active && ParentController.CurrentController == this)
		{
			return;
		}

		base.SetActive(active, forceSet);

		Camera cam = BsSceneController.Instance.CurrentCamera;

		CameraController camController = (cam != null)
											? cam.GetComponent<CameraController>()
											: null;
		PlayerController player = PlayerController.Instance;

		// If either is missing, base activation has already happened, but the camera mode, player
		// overrides and collider toggling are all skipped.
		if (camController == null || player == null)
		{
			return;
		}
		if (active)
		{
			camController.shootingGalleryCamera.ShootingGalleryStandPosition = StartPos;

			camController.CurrentCameraState = CameraController.CameraStateLabel.Gallery;

			// These callbacks reroute dodge and run destinations through PlayerInputProject while
			// the gallery is active.
			player.OnDodge = OnPlayerDodge;
			player.OnRun = OnPlayerRun;

			if (TeleportToStart)
			{
				player.transform.position = StartPos.position;

				// After the teleport, the collision state is reset.
				if (player.collisionInfo != null)
				{
					player.collisionInfo.Reset();
				}
			}
			else
			{
				player.InputEnabled = false;
				player.RunTo(StartPos.position, true, false);
			}
			player.moveModifiers.ShootingGallery = true;
			player.ResetMoves();

			// Each overridden value is saved first and written back in the deactivation branch.
			prevLoseTargetDist = player.inputHandler.loseTargetDist;
			player.inputHandler.loseTargetDist = 100;

			prevDefaultTurnSpeed = player.defaultTurnSpeed;
			player.defaultTurnSpeed = 250;

			prevFootprintStartRadius = player.footprintMoveStartPercent;
			player.footprintMoveStartPercent = 0.5f;
		}
		else
		{
			camController.CurrentCameraState = CameraController.CameraStateLabel.FollowTarget;
			player.OnDodge = null;
			player.OnRun = null;
			player.moveModifiers.ShootingGallery = false;
			player.ResetMoves();

			player.inputHandler.loseTargetDist = prevLoseTargetDist;

			player.defaultTurnSpeed = prevDefaultTurnSpeed;

			player.footprintMoveStartPercent = prevFootprintStartRadius;
		}

		foreach (Collider col in GalleryOnlyColliders)
		{
			col.gameObject.active = active;
		}
	}


	protected override void SetPlayerState(PlayerController player)
	{
		base.SetPlayerState(player);

		// Melee and block inputs are switched off, matching the gun-and-self TechniquesFilter.
		player.inputHandler.sendSlashInput = false;
		player.inputHandler.sendHaymakerInput = false;
		player.inputHandler.sendBlockInput = false;
	}

	protected override void SpawnInitialEnemies()
	{
		// Spawns one enemy per configured name and stops early once no slot is free. SpawnEnemy
		// claims the slot by matching the spawn position.
		for (int i = 0; i < inUseSettings.namesOfEnemiesToSpawn.Length; i++)
		{
			if (RemainingSlots.Count == 0)
			{
				break;
			}
			EnemyController enemySpawned = SpawnEnemy(
				inUseSettings.namesOfEnemiesToSpawn[i],
				spawnPointsOnActivate[GetRandomSlotIndex()].position,
				false,
				true
			);

			RangedAI asRangedAI = (enemySpawned.CurrentAI as RangedAI);

			// With StartInFront, a ranged enemy starts at its fire position instead of its spawn
			// point.
			if (asRangedAI != null && StartInFront)
			{
				asRangedAI.transform.position = asRangedAI.FirePosition;
			}
		}
	}

	protected override void SpawnNextWave()
	{
		// Names beyond the number of free slots are skipped, not queued.
		foreach (string enemyName in nextWave.enemyNames)
		{
			if (RemainingSlots.Count > 0)
			{
				SpawnEnemy(
					enemyName,
					spawnPointsOnActivate[GetRandomSlotIndex()].position,
					false,
					true
				);
			}
		}

		Debug.Log("Buffing wave index");
		// The index advances even if some names were skipped. After the last wave, nextWave
		// becomes null.
		nextWaveIndex++;
		// Get the next wave
		if (nextWaveIndex < inUseSettings.waves.Length)
		{
			nextWave = inUseSettings.waves[nextWaveIndex];
		}
		else
		{
			nextWave = null;
		}
	}

	/// <summary>
	/// Just used to put head up in the air when there are no enemies on the ground 
	/// </summary>
	public Vector3 GetGeneralEnemyPosition()
	{
		if (spawnPointsOnActivate.Length > 0)
		{
			//return it's the first spawn point on activate in shooting gallery
			return spawnPointsOnActivate[0].position;
		}
		
		return transform.position;
	}

	public override EnemyController SpawnEnemy(string prefabName, Vector3 spawnTransform, bool doSpawnMove, bool forceYZero)
	{
		// forceYZero is always passed as false, whatever the caller asked for.
		EnemyController enemySpawned = base.SpawnEnemy(prefabName, spawnTransform, doSpawnMove, false);

		if (enemySpawned != null)
		{
			RangedAI rAI = enemySpawned.CurrentAI as RangedAI;

			if (rAI != null)
			{
				int slotIndex = 0;

				// The slot is recovered by comparing positions, so if two spawn points share a
				// position, the lower index is taken. A position that matches no spawn point
				// claims no slot.
				while (slotIndex < spawnPointsOnActivate.Length && spawnPointsOnActivate[slotIndex].position != spawnTransform)
				{
					slotIndex++;
				}
				if (slotIndex < spawnPointsOnActivate.Length)
				{
					RemainingSlots.Remove(slotIndex);
					SetSlotInfo(rAI, slotIndex);
				}
			}

			enemySpawned.CurrentAI.TimedDisable(0);
		}
		else
		{
			Debug.LogError("No SG enemy spawned!");
		}

		return enemySpawned;
	}

	public override void DespawnEnemies()
	{
		base.DespawnEnemies();

		// Despawning returns every slot to the pool.
		RemainingSlots = new List<int>();
		for (int i = 0; i < spawnPointsOnActivate.Length; i++)
		{
			RemainingSlots.Add(i);
		}
	}

	public override void OnEnemyDiedInstant(EnemyController enemy)
	{
		base.OnEnemyDiedInstant(enemy);
		// A dead ranged enemy frees its slot so that later spawns and moves can reuse it.
		RangedAI rAI = enemy.gameObject.GetComponent<RangedAI>();

		if (rAI != null)
		{
			RemainingSlots.Add(rAI.SlotIndex);
		}
	}

	protected int GetRandomSlotIndex()
	{
		if (RemainingSlots.Count > 0)
		{
			// Random.Range with ints excludes the maximum, e.g. Count 3 picks list position 0, 1
			// or 2. The value returned is the slot number stored there.
			return RemainingSlots[Random.Range(0, RemainingSlots.Count)];
		}
		else
		{
			//Uh oh
			return -1;
		}
	}

	/// <summary>
	/// slotIndex indexes both spawnPointsOnActivate and GalleryPositions, so the two arrays must
	/// line up and be at least as long.
	/// </summary>
	protected void SetSlotInfo(RangedAI rAI, int slotIndex)
	{
		rAI.RetreatPosition = spawnPointsOnActivate[slotIndex].position;
		rAI.FirePosition = GalleryPositions[slotIndex].position;
		rAI.SlotIndex = slotIndex;
	}

	private Vector3 PlayerInputProject(Vector3 worldInputPos)
	{
		// The input point is clamped to the nearest point on the StartPos segment and lifted back
		// to 3D.
		Vector3 projectedMouse = BSUtil.ClosestPointToVec(LeftMostPoint, RightMostPoint, worldInputPos.To2D()).To3D(0);
		Transform playerTrans = player.ActorController.transform;

		// The player-local offset to that point is normalised and mapped back to world space. For
		// example, a point 5 units to the player's right becomes local (5,0,0), normalises to
		// (1,0,0) and ends one local unit to the right. A zero offset stays at the player's
		// position.
		Vector3 returnVec = playerTrans.TransformPoint(playerTrans.InverseTransformPoint(projectedMouse).normalized);
		return returnVec;
	}

	public bool OnPlayerDodge(ref Vector3 diveTo, ref bool exact)
	{
		exact = false;
		diveTo = PlayerInputProject(diveTo);

		return true;
	}

	public bool OnPlayerRun(ref Vector3 runTo, ref bool sweptCheck)
	{
		sweptCheck = false;
		runTo = PlayerInputProject(runTo);

		return true;
	}

	protected override void HandleMusicSwitch(MusicState state)
	{
		// The base only acts on Play or Stop. Start is therefore mapped to Play after the gallery
		// track is set, and Stop passes through, which clears the track.
		if(state == MusicState.Start) {
			this.backgroundMusic = "gallerycombatmusic";
			state = MusicState.Play;
		}

		base.HandleMusicSwitch(state);
	}

	protected override void DoFightHintUpdate()
	{
		if(BsPopupMessage.InstanceExists)
		{
			BsPopupMessage popup = BsPopupMessage.Instance;

			// The hint is centred horizontally at the popup's default hint height.
			Vector2 popupPos = new Vector2(Screen.width / 2, popup.DefaultHintY);

			ControlType playerControlType = ControlType.Touch1h;

			if(SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists &&
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TwoHandControls)
			{
				playerControlType = ControlType.Touch2h;
			}

			string popupMessage = null;
			switch (playerControlType)
			{
				case ControlType.Touch1h:
					popupMessage = "#TUT_HINT_DODGEDAMAGE_1h#";
					break;
				case ControlType.Touch2h:
					popupMessage = "#TUT_HINT_DODGEDAMAGE_2h#";
					break;
				case ControlType.Keyboard:
					popupMessage = "#TUT_HINT_DODGEDAMAGE_PC#";
					break;
			}
			
			// This one-time overlay needs the stronger player flag and both the block and dodge
			// tutorials finished. It also resets the player's count of unanswered hits.
			if (!HasDoneBigDerpReminder && PlayerController.Instance.IsPlayingLikeVeryStupid &&
				SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.BlockTutorialCompleted &&
                        SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.DodgeTutorialCompleted &&
				(SyberioExplicitSingletonComponent<BsGUIManager>.Instance.CurrentGUI as BsCombatHUD) != null)
			{
				if (!BsInventory.InstanceExists ||
					!BsInventory.Instance.IsVisible)
				{
					HasDoneBigDerpReminder = true;

					PlayerController.Instance.hitsSustainedWithoutResponse = 0;

					if (BsTutorialFullscreenOverlay.InstanceExists)
					{
						switch (playerControlType)
						{
							case ControlType.Touch1h:
								BsTutorialFullscreenOverlay.Instance.ShowOverlay(DodgeOverlayName1H);
								break;
							case ControlType.Touch2h:
								BsTutorialFullscreenOverlay.Instance.ShowOverlay(DodgeOverlayName2H);
								break;
						}					
					}
				}
			}

			// The regular hint needs the combat HUD and the block tutorial finished.
			if (PlayerController.Instance.IsPlayingLikeStupid &&
						SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.BlockTutorialCompleted &&
						(SyberioExplicitSingletonComponent<BsGUIManager>.Instance.CurrentGUI as BsCombatHUD) != null)
			{

				if(!BsInventory.InstanceExists || 
					!BsInventory.Instance.IsVisible)
				{
					if (!popup.Visible ||
						popup.VisibleMessage != popupMessage)
					{
						// The hint stays up at most MaxBlockReminders times across play. Each
						// controller adds to the count only on its first display, guarded by
						// HasDoneDerpReminder.
						if (SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.TimesBlockReminded <
							BsGame.Instance.GameplaySettings.HintSettings.MaxBlockReminders)
						{
							if (!HasDoneDerpReminder)
							{
								HasDoneDerpReminder = true;
								SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.TutorialState.TimesBlockReminded++;
							}

							Debug.Log("Showing dodge hint");
							popup.ShowMessage(popupMessage, popupPos, BsPopupMessage.ArrowDirection.None, false);
						}
					}
				}
				else if (popup.Visible &&
							popup.VisibleMessage == popupMessage)
				{
					popup.HideMessage();
				}
			}
			else if (popup.Visible &&
						popup.VisibleMessage == popupMessage)
			{
				popup.HideMessage();
			}
			// The base hint update runs only when a popup instance exists.
			base.DoFightHintUpdate();
		}
	}
}
