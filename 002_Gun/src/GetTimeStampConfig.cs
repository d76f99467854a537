/*
 * ScriptableObject asset holding the URL that GetTimeStamp requests for server Unix time.
 */
using UnityEngine;

[System.Serializable]
public class GetTimeStampConfig : ScriptableObject
{
	[SerializeField]
	public string url = string.Empty;
}
