/*
 * Exposes a serialized GameObject list, creating an empty one on first access when null.
 */
using UnityEngine;
using System.Collections.Generic;

public class SomeComponent : MonoBehaviour
{
	[SerializeField]	
	public List<GameObject>	_items;
	
	public List<GameObject>	Items
	{
		get { return _items != null ? _items : (_items = new List<GameObject>()); }
	}
}
