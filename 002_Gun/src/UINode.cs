/*
 * One screen in the UIMap tree: its view, a receiver for custom data, and flags for hiding the
 * parent, forced init and history. UIMap.Link fixes parent, while ShowNode sets tmpParent as a
 * one-shot override.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UINode : MonoBehaviour
{
	public GameObject view;

	[NonSerialized]
	public UINode parent;

	[NonSerialized]
	public UINode tmpParent;

	public MonoBehaviour receiver;

	public bool hideParent;

	public bool forceInit;

	public bool trackHistory;

	public List<UINode> trackHistoryExceptions;

	public UINode getParent
	{
		get
		{
			return (!(tmpParent != null)) ? parent : tmpParent;
		}
	}

	public UINode popParent
	{
		// Returns the temporary parent once and clears it; later calls return parent.
		get
		{
			if (tmpParent)
			{
				UINode result = tmpParent;
				tmpParent = null;
				return result;
			}
			return parent;
		}
	}
}
