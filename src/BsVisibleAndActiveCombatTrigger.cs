using Code.Core;
using Code.Game.Core;
using UnityEngine;

public class BsVisibleAndActiveCombatTrigger : BsTriggerBehavior
{
    public BsCombatController CombatController;
    public Transform PlayerLocation;

    /// <summary>
    /// Throws if no combat controller is set. With a PlayerLocation the player is moved and faces
    /// its yaw.
    /// </summary>
    public override void OnTriggerActivated()
    {
        Camera lCamera = BsSceneController.Instance.CurrentCamera;
        if (null == CombatController)
        {
            throw new UnityException("Combat Controller not set.");
        }
        CombatController.SetVisible(true);
        CombatController.SetActive(true, false);
        if(PlayerLocation != null)
        {
            PlayerController.Instance.SetLookAngle(PlayerLocation.eulerAngles.y);
            PlayerController.Instance.transform.position = PlayerLocation.position;
            if(lCamera != null)
            { // player goes to the location but the camera rests where it is currently (and then promptly will snap back when combat starts)
                Camera.main.GetComponent<CameraController>().SnapToPlayer(false);
            }
        }
    }
}
