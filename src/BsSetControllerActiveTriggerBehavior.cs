using UnityEngine;

/// <summary>
/// Allows to set state controllers for the given object gorup either activate or deativate
/// </summary>
[AddComponentMenu("Syberio/Triggers/Activate Controller Behavior")]
public class BsSetControllerActiveTriggerBehavior : BsTriggerBehavior
{
		public BsSceneStateController sceneController;
		public bool forceSet 				= false;
		
		public item[] 				   itemControllers;
		
		public bool controllerActive = true;
			
        /// Called from the OnTriggerEnter method of the BsTrigger class on this object when
        /// the trigger has a state of TriggerState.Active
        public override void OnTriggerActivated()
        {
			// The scene controller is changed only when it is not already the current one of its
			// parent.
			if( sceneController != null && sceneController.ParentController.CurrentController != sceneController )
			{
			  sceneController.SetActive(controllerActive, forceSet );
			}
			
			// A null itemControllers array or an item with no controller throws here.
			for( int i = 0; i < itemControllers.Length; i++)
			{
			  itemControllers[i].itemController.SetActive(itemControllers[i].controllerActive, itemControllers[i].forceSet );
			}
			
        }
		
		[System.Serializable]
		public class item
		{
           	public BsItemStateController itemController;
		    public bool 			   	 forceSet 				= false;
		    public bool 				 controllerActive = true;
		}
}
