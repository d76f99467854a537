using UnityEngine;
using DeltaDNA;
using UnityHelpers;

public class FollowAlpha : MonoBehaviour
{

	public UIWidget parent;

	public UIWidget target;


	// Update is called once per frame
	void Update () 
	{
	// Copies the parent's alpha every frame, so the target's own alpha setting is overwritten.
	target.alpha = parent.alpha;	
	}
}
