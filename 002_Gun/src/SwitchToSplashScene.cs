/*
 * DeleteAll destroys every active GameObject that FindObjectsOfType returns, this one included.
 */
using UnityEngine;

public class SwitchToSplashScene : MonoBehaviour 
{
	void Awake()
	{
	}

	public void DeleteAll()
	{
		foreach(GameObject objectToDestroy in GameObject.FindObjectsOfType<GameObject>())
		{
			Destroy(objectToDestroy);
		}
	}
}
