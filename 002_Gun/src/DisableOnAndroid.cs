/*
 * Deactivates its GameObject in Awake; no platform check is made here.
 */
using UnityEngine;

public class DisableOnAndroid : MonoBehaviour
{
    void Awake()
    {
        gameObject.SetActive(false);
    }
}
