using System.Collections;
using UnityEngine;

namespace Galnovia.Interfaces
{
	/// <summary>
	/// Something that runs coroutines for objects that aren't MonoBehaviours (tutorial states, store
	/// managers). Every MonoBehaviour already has both methods.
	/// </summary>
	public interface ICoroutable
	{
		Coroutine StartCoroutine(IEnumerator routine);
		void StopCoroutine(Coroutine routine);
	}
}
