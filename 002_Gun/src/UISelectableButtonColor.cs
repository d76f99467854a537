public class UISelectableButtonColor : UIButtonColor, IUISelectable<UISelectableButtonColor>
{
	protected bool _selected;

	public bool selected
	{
		get
		{
			return _selected;
		}
		set
		{
			// Call the base OnPress directly so the visual press is applied even though the
			// press override below ignores presses while selected.
			_selected = value;
			base.OnPress(value);
		}
	}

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
}
