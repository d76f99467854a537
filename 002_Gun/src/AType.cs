/*
 * Logs the hidden text field on Start, in edit mode as well as play mode, when it isn't null.
 */
using UnityEngine;

using Debug = DDebug;

[ExecuteInEditMode]
public class AType : MonoBehaviour {
    [HideInInspector]
    public int variable;

    [HideInInspector]
    public string text;

    void Start() {
        if (text != null) {
            Debug.Log("AType start working: " + text, LogTags.defaultTag);
        }
    }
}
