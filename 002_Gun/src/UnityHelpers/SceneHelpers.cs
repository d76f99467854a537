/*
 * Compares the active scene's name with a given name, ignoring letter case.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityHelpers
{
	public class SceneHelpers : MonoBehaviour 
	{
		public static bool IsCurrentScene(string sceneName)
		{
			return SceneManager.GetActiveScene().name.ToLower() == sceneName.ToLower();
		}
	}
}
