/*
 * Moves a fight into and out of a quick-time event. Start hides every other EnemyController and
 * snaps the player, the QTE enemy and the camera-animation root to one node. It also narrows and
 * freezes the camera and switches off combat collision. OnMoveEnded undoes these steps, places the
 * player where its animated child ended, and then either kills the enemy or pushes it away. Both
 * calls share the hidden-enemy list and the player offset, so OnMoveEnded must follow a Start on
 * the same instance.
 */
using UnityEngine;
using System.Collections.Generic;


public class CMAQTETransition : CombatMoveAction
{
    string cameraAnimationsRoot;
    string playerTransformRoot;
    /// <summary>
    /// The negated position of the playerTransformRoot child in the player's local space. It is
    /// measured at Start and added back at the end; if the child is missing, the value from an
    /// earlier run is kept.
    /// </summary>
    Vector3 playerTransformRootOffset;
    /// <summary>
    /// Filled by Start and walked by OnMoveEnded to bring each hidden enemy back. It is null until
    /// Start has run.
    /// </summary>
    List<EnemyController> hiddenEnemies; // being hidden - kind of like pooled, except they're still enemies, just hidden



    public CMAQTETransition( string cameraAnimationsRoot, string playerTransformRoot )
    {
        this.cameraAnimationsRoot = cameraAnimationsRoot;
        this.playerTransformRoot = playerTransformRoot;
    }

    public override float Start( ActorController ctrl )
    {   
        
        Camera mainCam = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera;
        // The QTE enemy must already be set on the controller, because it is the only enemy left
        // active.
        EnemyController selectedQTEEnemy = SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.enemy as EnemyController; 

        EnemyController[] allEnemies = (EnemyController[]) UnityEngine.Object.FindObjectsOfType( typeof( EnemyController ) );
        hiddenEnemies = new List<EnemyController>();

        // disable all enemies, except for the chosen one for this QTE
        foreach (EnemyController enemy in allEnemies)
        {
            if (selectedQTEEnemy != enemy)
            {
                enemy.SetActive( false, true );
                hiddenEnemies.Add( enemy );
            }
        }


        // Move the character and enemy into their appropriate positions
        Transform qteTransform = selectedQTEEnemy.transform; // position to move both the player and enemies to 

        // The node comes from the enemy's combat controller: its QTE node, else its
        // ActivationTrigger child (with a warning), else the enemy's own transform when there is
        // no controller.
        if (selectedQTEEnemy.currentCombatController == null)
            qteTransform = selectedQTEEnemy.transform;
        else if (!selectedQTEEnemy.currentCombatController.HasQTENode())
        {
            Debug.LogWarning("No QTE node defined for this combat", selectedQTEEnemy.currentCombatController);
            qteTransform = selectedQTEEnemy.currentCombatController.transform.FindChild("ActivationTrigger");
        }
        else
			qteTransform = selectedQTEEnemy.currentCombatController.GetQTENode();
		
		qteTransform.SetY( PlayerController.Instance.transform.position.y);

        
        // move the player to where it thinks it is 
        Transform playerActualPosition = BSUtil.FindChildTransform(PlayerController.Instance.gameObject, playerTransformRoot);
        if (playerActualPosition != null)
            playerTransformRootOffset = -PlayerController.Instance.transform.InverseTransformPoint(playerActualPosition.position);

        PlayerController.Instance.transform.position = qteTransform.position; 
        PlayerController.Instance.transform.rotation = qteTransform.rotation;       

        selectedQTEEnemy.transform.position = qteTransform.position; 
        selectedQTEEnemy.transform.rotation = qteTransform.rotation;

        CameraController cameraController = mainCam != null ? mainCam.GetComponent<CameraController>() : null;
        if (cameraController != null)
        {
            // For the QTE the camera snaps to a field of view of 35 and its normal behaviour is
            // switched off. OnMoveEnded restores 55 and switches the behaviour back on.
            cameraController.SnapFOV( 35.0f );
            cameraController.enableBehaviour = false;
		}
        else
            Debug.LogError( "No CameraController found" );

        

        Transform animatedCamObject = QuickTimeEventController.CameraAnimations.transform.FindChild( cameraAnimationsRoot );

        animatedCamObject.position = qteTransform.position;
        animatedCamObject.rotation = qteTransform.rotation;
       
        // Combat collision stays off until OnMoveEnded turns it on again.
        if ( SyberioExplicitSingletonComponent<CombatCollision>.InstanceExists )
            SyberioExplicitSingletonComponent<CombatCollision>.Instance.enabled = false;

        // The enemy's mesh takes its QTE scale here, and OnMoveEnded puts back DefaultScale.
        if (selectedQTEEnemy.qteParameters.shouldScaleForQTE)
            selectedQTEEnemy.qteParameters.meshToScale.transform.localScale = selectedQTEEnemy.qteParameters.QTEScale;

        return base.Start( ctrl );
	}
  
	public override void OnMoveEnded(ActorController ctrl, bool naturalEnd)
	{
		Camera mainCam = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera;
		PlayerController player = PlayerController.Instance;
		EnemyController enemy = SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.enemy as EnemyController; 

		// Moves the player root to where its animated child ended up, plus the offset stored at
		// Start. The root keeps its own height and takes only the child's yaw.
		Transform playerActualPosition = BSUtil.FindChildTransform(player.gameObject, playerTransformRoot);
		if (playerActualPosition != null) {
			Vector2 playerPosition = (playerActualPosition.position + playerTransformRootOffset).To2D();
			player.transform.position = playerPosition.To3D(player.transform.position.y);

			if (player.collisionInfo != null)
				player.collisionInfo.Reset();

			Vector3 playerRotation = playerActualPosition.eulerAngles;
			playerRotation.x = 0;
			playerRotation.z = 0;
			player.transform.eulerAngles = playerRotation;

			// Keeps curLookAngle in step with the new yaw.
			player.curLookAngle = playerRotation.y;
		} else
			Debug.LogError("Player transform '" + playerTransformRoot + "' not found! Typo?");
	
        player.PlayIdleAnim();


        
       
        // A natural end means the QTE played through. The enemy is marked dead with zero health
        // and can no longer be targeted, and the player's target is cleared.
        if (naturalEnd)
        {
            enemy.lastDamageSource = PlayerController.Instance.gameObject;
            // kill the enemy
            enemy.isAlive = false;
            enemy.CurHealth = 0.0f;
            enemy.isValidTarget = false;
            enemy.curLookAngle = enemy.transform.eulerAngles.y; //needed by bounce script that checks bounce limits
            
            player.curTarget = null;
            player.hasTarget = false;
        }
        else
        {   
            // unnatural end means we broke out - flick reset enemy away
            enemy.transform.position = player.transform.position + player.transform.forward * (enemy.GetCollisionRadius() + player.GetCollisionRadius()) ;
            if (enemy.collisionInfo != null)
                enemy.collisionInfo.Reset();

            // The pushed enemy sits ahead of the player at the sum of both collision radii (for
            // example, 0.5 + 0.5 gives 1 unit) and then turns to face the player.
            enemy.RotateTo( player.transform.position );
        }


		if (mainCam != null) { 
			CameraController cameraController = mainCam.GetComponent<CameraController>();	
			if (cameraController) {
				// Field of view goes back to 55. SnapToPlayer is passed true only when the QTE was
				// broken out of.
				cameraController.SnapFOV( 55.0f );
				cameraController.SnapToPlayer( !naturalEnd );
                cameraController.enableBehaviour = true;
            }
            else
                Debug.LogError( "No CameraController found" );
        }

        if ( SyberioExplicitSingletonComponent<CombatCollision>.InstanceExists )
            SyberioExplicitSingletonComponent<CombatCollision>.Instance.enabled = true;


        if (enemy.qteParameters.shouldScaleForQTE)
            enemy.qteParameters.meshToScale.transform.localScale = enemy.qteParameters.DefaultScale;

        // Each hidden enemy comes back with its AI off, set to switch on after 1.5 seconds. Its
        // current move is ended as not natural, and its state is reset to the default before it
        // turns to face the player.
        foreach (EnemyController enmy in hiddenEnemies)
        {
            enmy.SetActive( true, true );
            enmy.CurrentAI.enabled = false;
            enmy.ScheduleSwitchOnAI( 1.5f );
            if( enmy.actions.curMove != null )
            {
                enmy.actions.curMove.End(enmy,false);
                enmy.actions.curMove = null;
            }
            
            enmy.PlayIdleAnim();
            enmy.stateCatalog.ForceStateChange( enmy.defaultStateName );
            enmy.isValidTarget = true; 
            
            enmy.RotateTo(PlayerController.Instance.transform.position);
        }

        player.ResetInputFlags();

	}
}
