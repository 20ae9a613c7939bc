using UnityEngine;

/// <summary>
/// Allows to show a little message which is one of the tutorial methods but that can be used for debugging and other purpposes
/// </summary>
[AddComponentMenu("Syberio/Triggers/Notification trigger behaviour")]
public class BsShowNotificationTriggerBehaviour : BsTriggerBehavior {
	
  public string Notification;
  public string Image;
  public override void OnTriggerActivated()
  {
    // Display a notification.
    if ( SyberioExplicitSingletonComponent< NotificationBar > .InstanceExists )
    {
      // The message is shown only when a notification bar exists, and silently dropped otherwise.
      SyberioExplicitSingletonComponent< NotificationBar > .Instance.DisplayMessage(Notification, Image);
    }
  }
}
