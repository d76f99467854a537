/*
 * Extends the NGUI UIButton with a sticky selected state. Once selected, hover, press, drag,
 * select and disable events are swallowed, so the pressed look stays. Each state change also shows
 * only the label matching that state. Code, a UIToggle callback or the toggle's value at Start can
 * drive selection, and disabling can reset both.
 */
using UnityEngine;

public class UISelectableButton : UIButton, IUISelectable<UISelectableButton>
{
	public UILabel mNormalLabel;

	public UILabel hoverLabel;

	public UILabel pressedLabel;

	public UILabel disabledLabel;

	public bool deselectOnDisable;

	public bool onHover;

	protected bool _selected;

	public bool requireCollider = true;

	public bool selected
	{
		get
		{
			return _selected;
		}
		set
		{
			// Calls OnHover or OnPress before setting _selected, because those overrides return
			// early once it is true. Deselecting clears the flag first for the same reason, so
			// OnSelect(false) reaches the base.
			if (value)
			{
				if (onHover)
				{
					OnHover(value);
				}
				else
				{
					OnPress(value);
				}
				_selected = value;
			}
			else
			{
				_selected = value;
				OnSelect(false);
			}
		}
	}

	public void SetSelected()
	{
		Select();
		// Forces the Pressed state and its label after selecting, not immediately.
		SetState(UIButtonColor.State.Pressed, false);
	}

	protected override void SetState(UIButtonColor.State state, bool immediate)
	{
		base.SetState(state, immediate);
		switch (state)
		{
		case UIButtonColor.State.Normal:
			SetLabel(mNormalLabel);
			break;
		case UIButtonColor.State.Hover:
			SetLabel(hoverLabel);
			break;
		case UIButtonColor.State.Pressed:
			SetLabel(pressedLabel);
			break;
		case UIButtonColor.State.Disabled:
			SetLabel(disabledLabel);
			break;
		}
	}

	protected void SetLabel(UILabel label)
	{
		// A null target changes nothing, so a state without its own label keeps the current label
		// visible.
		if (label != null)
		{
			if (mNormalLabel != null)
			{
				NGUITools.SetActive(mNormalLabel.gameObject, mNormalLabel == label);
			}
			if (hoverLabel != null)
			{
				NGUITools.SetActive(hoverLabel.gameObject, hoverLabel == label);
			}
			if (pressedLabel != null)
			{
				NGUITools.SetActive(pressedLabel.gameObject, pressedLabel == label);
			}
			if (disabledLabel != null)
			{
				NGUITools.SetActive(disabledLabel.gameObject, disabledLabel == label);
			}
		}
	}

	public void Select()
	{
		selected = true;
	}

	public void Unselect()
	{
		selected = false;
	}

	public void ToggeCallback()
	{
		// Mirrors the UIToggle that must sit on the same object.
		selected = GetComponent<UIToggle>().value;
	}

	/// <summary>
	/// These overrides do nothing while selected, keeping the look that selection set.
	/// </summary>
	protected override void OnDragOut()
	{
		if (_selected)
		{
			return;
		}
		base.OnDragOut();
	}

	protected override void OnDragOver()
	{
		if (_selected)
		{
			return;
		}
		base.OnDragOver();
	}

	protected override void OnHover(bool isOver)
	{
		if (_selected)
		{
			return;
		}
		base.OnHover(isOver);
	}

	protected override void OnPress(bool isPressed)
	{
		if (_selected)
		{
			return;
		}
		base.OnPress(isPressed);
	}

	protected override void OnSelect(bool isSelected)
	{
		if (_selected)
		{
			return;
		}
		base.OnSelect(isSelected);
	}

	protected override void OnDisable()
	{
		if (deselectOnDisable)
		{
			selected = false;
			if (GetComponent<UIToggle>() != null)
			{
				UIToggle component = GetComponent<UIToggle>();
				bool optionCanBeNone = component.optionCanBeNone;
				// optionCanBeNone is raised briefly so the toggle can be switched off, then
				// restored.
				component.optionCanBeNone = true;
				component.value = false;
				component.optionCanBeNone = optionCanBeNone;
			}
			if (GetComponent<ToggleActivator>() != null)
			{
				GetComponent<ToggleActivator>().OnToggle();
			}
		}
		// With deselectOnDisable the flag is already cleared here; otherwise a selected button
		// skips the base OnDisable.
		if (_selected)
		{
			return;
		}
		base.OnDisable();
	}

	protected override void Start()
	{
		base.Start();
		UIToggle component = GetComponent<UIToggle>();
		// A toggle that starts on makes the button start selected.
		if (component != null && component.value)
		{
			selected = true;
		}
	}

	public override bool isEnabled
	{
		get
		{
			// With requireCollider the base enabled logic is used; without it the component's
			// enabled flag takes its place.
			if (requireCollider)
			{
				return base.isEnabled;
			}
			return base.enabled;
		}
		set
		{
			if (requireCollider)
			{
				base.isEnabled = value;
			}
			else
			{
				base.enabled = value;
			}
		}
	}
}
