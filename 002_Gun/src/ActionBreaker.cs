/*
 * Asks ActionManager to abort actions targeting this GameObject once it is destroyed.
 */
using UnityEngine;
using UnityHelpers;

public class ActionBreaker : MonoBehaviour
{
    void OnDestroy()
    {
        ActionManager.AbortTarget(this.gameObject);
    }
}
