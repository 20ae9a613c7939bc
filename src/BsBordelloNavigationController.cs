using UnityEngine;


/// <summary>
/// This is basically a copy of the NavigationController with an additional field to trigger the burn away gizmo
/// </summary>
 [AddComponentMenu("Syberio/Scene Controllers/Bordello Navigation Controller")]
 public class BsBordelloNavigationController : BsNavigationController
 {
     public BurnAwayGroupController burnAwayController;
     public override void SetActive(bool active, bool forceSet)
     {
         base.SetActive(active, forceSet);
         if (active)
         {
             // special-purpose: play this state instantly for the city level
             if (SyberioExplicitSingletonComponent<BsSceneController>.Instance.LoadedPreviousSettings && burnAwayController != null && (Time.timeSinceLevelLoad < 1f))
                 burnAwayController.SetBurnFinished();
         }
     }
 }
