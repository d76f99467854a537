/*
 * Shows menu tutorial popups one at a time through static state. A request is shown at once only
 * when nothing is shown and nothing is waiting; otherwise it is queued. Each shown popup gets
 * onLastPopupHide as its hide callback, which loads the next queued type. reset empties the queue
 * and detaches that callback so the chain stops.
 */
using System.Collections.Generic;
using UnityHelpers;

namespace PopupsHelper
{
	public class MenuTutorialPopupsQueue
	{
		private static Queue<MenuTutorialPopup.MenuTutorialPopupType> _popupsQueue = new Queue<MenuTutorialPopup.MenuTutorialPopupType>();

		/// <summary>
		/// True from the moment a popup is requested until its hide callback runs, including while
		/// the loader is still fetching it.
		/// </summary>
		private static bool _isAnyPopupShown = false;

		public static void showPopup(MenuTutorialPopup.MenuTutorialPopupType pPopupType)
		{
			if (_popupsQueue.Count == 0 && !_isAnyPopupShown)
			{
				PopupLoader.Instance.GetPopup<MenuTutorialPopup>(delegate(MenuTutorialPopup majorPopup)
				{
					MenuTutorialPopup menuTutorialPopup = majorPopup;
					MenuTutorialPopup.MenuTutorialPopupType pPopupType2 = pPopupType;
					MenuTutorialPopup.OnHide onHideDel = onLastPopupHide;
					menuTutorialPopup.Show(pPopupType2, onHideDel);
				});
				// Set right after requesting the popup, so a second showPopup call before the
				// loader callback fires is queued instead of shown twice.
				_isAnyPopupShown = true;
			}
			else
			{
				_popupsQueue.Enqueue(pPopupType);
			}
		}

		public static void showPopup(MenuTutorialPopup.MenuTutorialPopupType pPopupType, float pDelay)
		{
			// The queue check runs when the delay ends, not at call time.
			Delayed.Call(pDelay, delegate
			{
				showPopup(pPopupType);
			});
		}

		private static void onLastPopupHide()
		{
			_isAnyPopupShown = false;
			if (_popupsQueue != null && _popupsQueue.Count != 0)
			{
				// Each shown popup chains back here on hide; once the queue is empty the flag is
				// cleared.
				if (_popupsQueue.Count > 1)
				{
					PopupLoader.PopupDelegate<MenuTutorialPopup> pPopupDel = delegate(MenuTutorialPopup majorPopup)
					{
						MenuTutorialPopup menuTutorialPopup = majorPopup;
						// Dequeue happens inside the loader callback, so the type stays counted in
						// the queue until the popup is actually obtained.
						MenuTutorialPopup.MenuTutorialPopupType pPopupType = _popupsQueue.Dequeue();
						MenuTutorialPopup.OnHide onHideDel = onLastPopupHide;
						menuTutorialPopup.Show(pPopupType, onHideDel);
					};
					PopupLoader.Instance.GetPopup(pPopupDel);
				}
				else
				{
					PopupLoader.PopupDelegate<MenuTutorialPopup> pPopupDel2 = delegate(MenuTutorialPopup majorPopup)
					{
						majorPopup.Show(_popupsQueue.Dequeue(), onLastPopupHide);
					};
					PopupLoader.Instance.GetPopup(pPopupDel2);
				}
				_isAnyPopupShown = true;
			}
		}

		public static void reset()
		{
			_popupsQueue.Clear();
			PopupLoader.PopupDelegate<MenuTutorialPopup> pPopupDel = delegate(MenuTutorialPopup majorPopup)
			{
				// Without this, hiding the current popup would still call onLastPopupHide and show
				// whatever is queued later.
				majorPopup.onHideDel = null;
			};
			// Unity's bool conversion is false when the loader is missing or destroyed, so the
			// callback is skipped then.
			if ((bool)PopupLoader.Instance)
			{
				PopupLoader.Instance.GetPopup(pPopupDel);
			}
			_isAnyPopupShown = false;
		}
	}
}
