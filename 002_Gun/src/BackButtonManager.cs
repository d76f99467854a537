/*
 * Records each change of the UIMap current view in a static history list, checked every frame.
 * GoBack drops the newest entry and shows the one before it, setting _lastView first so the next
 * Update sees no change when CurrentView matches it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

public class BackButtonManager : MonoBehaviour {

	public static List<string> viewHistoryList = new List<string>();
	public static string _lastView = string.Empty;

	void Start () {

	}

	void Update () {
		if(_lastView != UnityHelpers.MonoSingleton<UIMap>.instance.CurrentView) {
			viewHistoryList.Add(UnityHelpers.MonoSingleton<UIMap>.instance.CurrentView);
			_lastView = UnityHelpers.MonoSingleton<UIMap>.instance.CurrentView;

			if(viewHistoryList.Count > 10) {
				// At 11 entries this removes the oldest 8, keeping only the 3 newest.
				viewHistoryList.RemoveRange(0, viewHistoryList.Count-3);
			}
		}
	}

	public void GoBack() {
		if(viewHistoryList.Count > 1) {
			string prevView = viewHistoryList[viewHistoryList.Count-2];
			viewHistoryList.RemoveAt(viewHistoryList.Count-1);
			_lastView = prevView;

			UIMap.Show(prevView);
		}
	}
}
