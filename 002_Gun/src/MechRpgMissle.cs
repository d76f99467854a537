/*
 * Gives each instance's Animator a random playback speed between the two fields when it starts.
 */
using UnityEngine;

public class MechRpgMissle : MonoBehaviour
{
    public float minRotationSpeed;
	public float maxRotationSpeed;

    private Animator animator;

    void Start ()
    {
        animator = this.GetComponent<Animator>();

        animator.speed = Random.Range(minRotationSpeed, maxRotationSpeed);
    }
}
