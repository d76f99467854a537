/*
 * Escape broadcasts OnClick through this object's hierarchy only when it is the most recently
 * enabled instance on a shared static stack.
 */
using UnityEngine;
using System.Collections.Generic;

public class OnClickOnBackButton : MonoBehaviour
{
	void OnEnable()
	{
		instancesStack.Push(this);
	}

	void OnDisable()
	{
		instancesStack.Pop();
	}

	void Update ()
	{
		if(Input.GetKeyDown(KeyCode.Escape) && instancesStack.Peek() == this)
		{
			gameObject.BroadcastMessage("OnClick");
		}
	}

	static Stack<OnClickOnBackButton> instancesStack = new Stack<OnClickOnBackButton>();
}
