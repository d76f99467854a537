/*
 * Destroys its game object on Start when it has no parent transform.
 */
using UnityEngine;

public class CheckParentOnStart : MonoBehaviour
{
    private void Start()
    {
        if (((Transform)base.transform).parent == null)
        {
            Object.Destroy(((Component)this).gameObject);
        }
    }
}
