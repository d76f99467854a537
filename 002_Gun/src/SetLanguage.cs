/*
 * Sets the localization language when the object receives an NGUI OnClick message.
 */
using UnityEngine;

public class SetLanguage : MonoBehaviour {

    public string language;

    void OnClick()
    {
        Localization.language = language;
    }

}
