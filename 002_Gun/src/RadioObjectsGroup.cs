/*
 * Makes one object of a group look selected: it sets the alpha of every UI widget on or under all
 * group members to zero, then sets the chosen object's widgets back to one.
 */
using System.Collections.Generic;

using System.Linq;

using UnityEngine;

using UnityHelpers;



public class RadioObjectsGroup : MonoBehaviour

{

	public GameObject[] radioButtonObjects;



	void DeselectAll()

	{

		for(int i = 0; i < radioButtonObjects.Length; i++)

		{

			var widgets = radioButtonObjects[i].GetComponentSOnSelfOrInChilds<UIWidget>();

			SetWidgetAlpha(widgets, 0);

		}

	}

	/// <summary>
	/// Widgets whose own object has a BoxCollider are skipped, so clickable parts stay visible
	/// while only the other widgets fade.
	/// </summary>
	void SetWidgetAlpha(List<UIWidget> widgets, float value)

	{

		var widgetsCount = widgets.Count();

		for(int i = 0; i < widgetsCount; i++)

		{

			UIWidget widget = widgets[i];

			if(widget != null 

				&& widget.gameObject.GetComponent<BoxCollider>() == null)

			{

				widget.alpha = value;

			}

		}

	}

	/// <summary>
	/// Returns false and changes nothing when the array is null or the object is not one of its
	/// members.
	/// </summary>
	public bool SelectObject(GameObject go)

	{

		if(radioButtonObjects != null 

			&& radioButtonObjects.Contains(go))

		{

			DeselectAll();

			SetWidgetAlpha(go.GetComponentSOnSelfOrInChilds<UIWidget>(), 1);

			return true;

		}

		return false;

	}



	public bool SelectIndex(int index)

	{

		// Valid indices run from 0 to Length-1. For example, index 3 in a three-element array
		// returns false.
		if(radioButtonObjects != null && index < radioButtonObjects.Length && index > -1)

		{

			DeselectAll();

			SelectObject(radioButtonObjects[index]);

			return true;

		}

		return false;

	}

}
