/*
 * Opens a UIMap screen when clicked, and lets UIMap mark the button selected while its screen is
 * on the shown path. Awake registers the button under its ViewName when it has a selectable, and
 * copies IsEnabled to a UIButton on the same object. OnClick chooses between the detailed view, a
 * back navigation and the plain view.
 */
using System;
using Gun.Map;
using UnityEngine;

public class UIMapButton : MonoBehaviour, IUISelectable<UIMapButton>
{
	[SerializeField]
	private BackButtonManager backButtonManager;

	[SerializeField]
	private UISelectBase selectable;

	[SerializeField]
	private bool goBack;

	[Range(-1f, 3f), Tooltip("If -1 do not set the world")]
	[SerializeField]
	private int setWorld = -1;

	[SerializeField]
	private string viewName = string.Empty;

	[SerializeField]
	private string detailedViewName = string.Empty;

	[SerializeField]
	private bool isEnabled = true;

	public string StartingViewName
	{
		get;
		private set;
	}

	public bool selected
	{
		get
		{
			return selectable && selectable.selected;
		}
		set
		{
			if (selectable)
			{
				selectable.selected = value;
			}
		}
	}

	public string ViewName
	{
		get
		{
			return this.viewName;
		}
		set
		{
			// Records the name from before the first change; while that record is empty, each
			// later change records again.
			if (string.IsNullOrEmpty(StartingViewName))
			{
				StartingViewName = this.viewName;
			}
			this.viewName = value;
		}
	}

	public bool IsEnabled
	{
		get
		{
			return this.isEnabled;
		}
		set
		{
			this.isEnabled = value;
		}
	}

	protected virtual void Awake()
	{
		// Without a selectable there is nothing to highlight, so the button is not registered.
		if (selectable)
		{
			UIMap.RegisterButton(this);
		}
		if (GetComponent<UIButton>())
		{
			GetComponent<UIButton>().isEnabled = IsEnabled;
		}
	}

	public virtual void OnClick()
	{
		if (!base.gameObject.activeInHierarchy || !IsEnabled)
		{
			return;
		}
		// detailedViewName takes priority. setWorld and goBack apply only on the ViewName path,
		// and the world is set even when going back.
		if (!string.IsNullOrEmpty(detailedViewName))
		{
			UIMap.Show(detailedViewName, null);
		}
		else if (!string.IsNullOrEmpty(ViewName))
		{
			if (setWorld >= 0)
			{
				MapView.CurrentWorld = setWorld;
				MapView.OverrideCurrentWorld = true;
			}
			if (goBack)
			{
				backButtonManager.GoBack();
			}
			else
			{
				UIMap.Show(ViewName, null);
			}
		}
	}
}
