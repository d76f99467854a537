/*
 * Holds a scene name set in the inspector; no behaviour of its own.
 */
using UnityEngine;

public class SceneSelector : MonoBehaviour
{
    public string scene;
}
