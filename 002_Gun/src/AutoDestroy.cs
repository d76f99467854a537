/*
 * Destroys its own GameObject as soon as Start runs.
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour
{

    void Start ()
    {
        Destroy(this.gameObject);
    }
}
