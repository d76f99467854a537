/*
 * Caches the sibling UIButtonDelegate on Start; its disconnect click handler has an empty body.
 */
using UnityEngine;

public class DisconnectFromLobbyButton : MonoBehaviour
{
    UIButtonDelegate _disconnectButton;

	// Use this for initialization
	void Start ()
	{
        _disconnectButton = GetComponent<UIButtonDelegate>();
	}

    void OnDisconnectClick()
    {
    }
}
