/*
 * Shows a count badge: UpdateMirror hides the marker for counts of zero or below and stores 0,
 * otherwise shows the number and reapplies the invisible state. MakeInvisible fades this object's
 * UIWidget to alpha 0 or 1 and remembers the choice only when that widget exists.
 */
using UnityEngine;
using UnityHelpers;

public class MarkerMirror : MonoBehaviour
{
    [SerializeField] private UILabel counterLabel;
	
	[SerializeField] private GameObject markerGameObject;
	
	public int CurrentActiveCount { get; private set; }

	private UIWidget _widget;
	
	private bool _invisible = false;

	public void UpdateMirror(int activeCount)
	{
		if (activeCount > 0)
		{
			markerGameObject.SetActive(true);
			if (_invisible)
				MakeInvisible(true);

			counterLabel.text = activeCount.ToString();
			CurrentActiveCount = activeCount;
		}
		else
		{
			markerGameObject.SetActive(false);	
			CurrentActiveCount = 0;
		}
	}

	public void MakeInvisible(bool value)
	{
		if (_widget == null)
		{
			_widget = GetComponent<UIWidget>();
		}

		if (_widget != null)
		{
			_invisible = value;
			_widget.alpha = !value ? 1f : 0f;
		}
	}
}
