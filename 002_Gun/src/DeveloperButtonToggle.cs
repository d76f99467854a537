/*
 * Destroys its own GameObject in Awake; its click handler has an empty body.
 */
using UnityEngine;

public class DeveloperButtonToggle : MonoBehaviour
{
    void Awake()
    {
        Object.Destroy(gameObject);
    }

    void OnClick()
    {

    }
}
