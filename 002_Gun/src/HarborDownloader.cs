using UnityHelpers;
using UnityEngine;

/// <summary>
/// Has empty Start and Update, so attaching it adds no behaviour.
/// </summary>
public class HarborDownloader:MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
