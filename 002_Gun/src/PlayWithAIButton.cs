/*
 * Gets the UIButtonDelegate on this object in Start and sets OnPlayWithAIButton as its click
 * handler.
 */
using Gun.Map;
using UnityEngine;

public class PlayWithAIButton : MonoBehaviour
{
    UIButtonDelegate _delegate;

    // Use this for initialization
    void Start()
    {
        _delegate = GetComponent<UIButtonDelegate>();
        _delegate.onClickHandler = OnPlayWithAIButton;
    }

    void OnPlayWithAIButton()
    {
    }
}
