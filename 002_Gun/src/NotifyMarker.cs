/*
 * Dispatches the deactivation event for its type each time it is enabled.
 */
using UnityEngine;

public class NotifyMarker : MonoBehaviour
{
	[SerializeField] NotificationType type;
	
	private void OnEnable ()
	{
		Evt.Dispatch (NotificationMarkersController.GetNotificationDeavtivationEventName(type));
	}
}
