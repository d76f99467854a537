/*
 * Keeps one animator in a static field so that Play and Stop can set or clear its go2 parameter
 * from anywhere.
 */
using UnityEngine;

public class cashMoveAnim2 : MonoBehaviour 
{	
	public static Animator anim;
	
	void Awake()
	{
		try
		{
			anim = GetComponent<Animator>();
		}
		catch(System.Exception ex)
		{
			Debug.LogWarning("Animator doesen't exist, error: " + ex);
		}
	}

	public static void Play()
	{
	    anim.SetTrigger("go2");
	}
	
	public static void Stop()
	{
		anim.SetBool("go2", false);
	}
}
