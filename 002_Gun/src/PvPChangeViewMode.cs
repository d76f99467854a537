using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Cycles through possibleViews on click, showing exactly one.
/// </summary>
public class PvPChangeViewMode : MonoBehaviour 
{
	//---------------public and editor variables----------------
	[SerializeField] private List<GameObject> possibleViews;


	//---------------private variables-------------------
	private int currentView = 0;
	private UIButtonDelegate btn;
	//---------------default functions-------------------
	
	void Start()
	{
		// Requires a UIButtonDelegate on the same object.
		btn = GetComponent<UIButtonDelegate>();
		btn.onClickHandler = ChangeView;
	}
	//---------------myMethods-----------------
	
	private void ChangeView()
	{
		currentView++;
		// Wraps to the first view; with an empty list the index goes out of range.
		if (currentView == possibleViews.Count)
		{
			currentView = 0;
		}
		//disable all views
		possibleViews.ForEach(arg => { arg.SetActive(false);});
		
		//enable current view
		possibleViews[currentView].SetActive(true);
	}
}
