/*
 * Forwards enable, disable and click messages to assignable delegates, passing the owning
 * GameObject.
 */
using System;
using UnityEngine;

public class MonoBehaviourDispatcher : MonoBehaviour
{
	public Action<GameObject> onEnable;
	public Action<GameObject> onDisable;
	public Action<GameObject> onClick;

	public void OnEnable()
	{
		// Unity's overloaded null check makes this false for a destroyed component.
		if (onEnable != null && this != null)
		{
			onEnable(gameObject);
		}
	}

	public void OnDisable()
	{
		if (onDisable != null && this != null)
		{
			onDisable(gameObject);
		}
	}

	void OnClick()
	{
		if (onClick != null && this != null)
		{
			onClick(gameObject);
		}
	}
}
