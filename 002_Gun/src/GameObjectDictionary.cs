/*
 * Serializable key and GameObject pair that can be edited as a list in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class GameObjectDictionary
{
    public string key;
    public GameObject gameObject;
}
