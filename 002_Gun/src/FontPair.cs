/*
 * Asset holding an array of pairs, each pairing a font with a mini font.
 */
using UnityEngine;

[System.Serializable]
public class FontPair : ScriptableObject
{
	[System.Serializable]
	public class Pair
	{
		public UIFont font;
		public UIFont fontMini;
	}

	[SerializeField]
	public Pair[] pairs;
}
