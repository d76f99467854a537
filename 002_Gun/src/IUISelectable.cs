/*
 * Gives a UI item bound to a MonoBehaviour type a readable and writable selected flag.
 */
using UnityEngine;

public interface IUISelectable< T > where T : MonoBehaviour
{
	bool selected
	{
		get;
		set;
	}
}
