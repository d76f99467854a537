/*
 * Marks its game object to survive scene loads when it awakes.
 */
using UnityEngine;
using DeltaDNA;
using UnityHelpers;

public class FyberInitializer : MonoBehaviour
{

	public void Awake(){
		DontDestroyOnLoad (this);
	}
}
