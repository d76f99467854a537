/*
 * Asset holding a list of text strings that can be edited in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class RandomBossTexts : ScriptableObject
{
	public string[] texts;
}
