/*
 * Colors a map navigation button as selected or unselected each time it is enabled, based on the
 * UIMap singleton's current view.
 */
using UnityEngine;

public class CurrentButtonView : MonoBehaviour
{
	[SerializeField]
	private Color selectedButtonColor;
	[SerializeField]
	private Color selectedTextAndIconColor;
	[SerializeField]
	private Color unselectedButtonColor;
	[SerializeField]
	private Color unselectedTextAndIconColor;
	[SerializeField]
	private UISprite buttonSprite;
	[SerializeField]
	private UILabel textLabel;
	[SerializeField]
	private UISprite iconSprite;	
	[SerializeField]
	private UIMapButton mapButton;

	private void SetButtonColor()
	{
		// The button counts as selected when the current view is this button's view, or when the
		// current view's parent is either this button's view or its starting view.
		if (UnityHelpers.MonoSingleton<UIMap>.instance.CurrentView == mapButton.ViewName || UnityHelpers.MonoSingleton<UIMap>.instance.CurrentViewParent == mapButton.ViewName || UnityHelpers.MonoSingleton<UIMap>.instance.CurrentViewParent == mapButton.StartingViewName)
		{
			buttonSprite.color = selectedButtonColor;
			textLabel.color = selectedTextAndIconColor;
			iconSprite.color = selectedTextAndIconColor;
			// Only the selected branch forces the button sprite to refresh.
			buttonSprite.Invalidate(false);
		}
		else
		{
			buttonSprite.color = unselectedButtonColor;
			textLabel.color = unselectedTextAndIconColor;
			iconSprite.color = unselectedTextAndIconColor;
		}
	}

	private void OnEnable()
	{
		SetButtonColor();
	}
}
