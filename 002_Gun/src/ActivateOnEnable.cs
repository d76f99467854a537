/*
 * Each time this component is enabled, it activates every GameObject in its objects array.
 */
using UnityEngine;

public class ActivateOnEnable : MonoBehaviour {
    public GameObject[] objects;

    void OnEnable() {
        foreach(GameObject gameObject in objects) {
            gameObject.SetActive(true);
        }
    }
}
