/*
 * Moves the player to a stored start position and yaw when an exterior scene loads after an
 * interior, then calls the manager's ResetForNewGame.
 */
using UnityEngine;
using SyberioAssets;
using SyberioConverter;
using SyberioGL;
using TK_AssetManagement;
using P31RestKit;

public partial class PlayerController : ActorController, IFollowCameraHost {

    public void SetPositionIfLoadedFromInterior() {
        PlayerStartPositionManager startPositionManager = SyberioExplicitSingletonComponent<PlayerStartPositionManager>.Instance;
        if (startPositionManager == null) {
            Debug.LogError("You are missing a PersistentObjectManager in the scene.");
            return;
        }
        // Vector3.zero serves as the no-stored-position marker, so a stored start exactly at the
        // origin is ignored.
        if (!SyberioExplicitSingletonComponent<BsSceneController>.Instance.isInterior && startPositionManager.LoadedFromInterior && startPositionManager.StartPosition != Vector3.zero) {
            var startPos = startPositionManager.StartPosition;
            // Height is forced to zero, so only the stored X and Z carry over.
            startPos.y = 0;
            transform.position = startPos;
            SetLookAngle(startPositionManager.StartRotate.y);
            startPositionManager.ResetForNewGame();
        }
    }

}
