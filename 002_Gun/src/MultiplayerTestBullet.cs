/*
 * Each frame moves the object toward destination at speed units per second, destroying it on
 * arrival.
 */
using UnityEngine;

public class MultiplayerTestBullet : MonoBehaviour
{
	public Vector3 destination;

	public float speed;

	void Update()
	{
		transform.position = Vector3.MoveTowards(transform.position, destination, this.speed * Time.deltaTime);

		if ((transform.position - destination).sqrMagnitude < 0.001f)
		{
			Destroy(this.gameObject);
		}
	}
}
