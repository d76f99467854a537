/*
 * On click, dispatches the MenuHubController close-hub event.
 */
using UnityEngine;

public class CloseMenuHubOnClick : MonoBehaviour
{
    private void OnClick()
    {
        Evt.Dispatch(MenuHubController.CLOSE_HUB_EVENT_NAME);
    }
}
