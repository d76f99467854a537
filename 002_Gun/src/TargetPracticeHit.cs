/*
 * Holds one recorded hit: a 2D hit position and its score.
 */
using UnityEngine;

public class TargetPracticeHit
{
	public Vector2 hitPosition;

	public float score;
}
