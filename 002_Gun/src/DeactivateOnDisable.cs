/*
 * When this component is disabled, calls SetActive(false) on each listed object.
 */
using UnityEngine;

public class DeactivateOnDisable : MonoBehaviour {
    public GameObject[] objects;

    void OnDisable() {
        foreach (var obj in objects){
            obj.SetActive(false);
        }
    }
}
