/*
 * Shows and hides a highlight object in response to named global events and an optional cancel
 * button. Awake subscribes ShowReminder and HideReminder to whichever event names are set, and
 * OnDestroy removes those same subscriptions. Showing moves the highlight onto the target object's
 * position. Both showing and hiding do nothing unless the highlight carries an Animation
 * component.
 */
using UnityEngine;

public class FastReminder : MonoBehaviour {

	public string showEventName;
	public string hideEventName;

	[SerializeField]
	private UIButtonDelegate _cancelingButton;

	[SerializeField]
	protected GameObject _itemToHighlight;
	[SerializeField]
	protected GameObject _highlightningItem;

	private void Awake(){
		RegisterEvents();
	}

	private void OnDestroy(){
		UnregisterEvents();
	}

	/// <summary>
	/// A null or empty event name is skipped, so either event can be left unset in the inspector.
	/// </summary>
	private void RegisterEvents(){
		if(!string.IsNullOrEmpty(showEventName))
			EvtBase<EvtDelegate>.Register(showEventName, ShowReminder);
		if(!string.IsNullOrEmpty(hideEventName))
			EvtBase<EvtDelegate>.Register(hideEventName, HideReminder);

		if(_cancelingButton)
			_cancelingButton.onClickHandler += HideReminder;
	}

	private void UnregisterEvents(){
		if(!string.IsNullOrEmpty(showEventName))
			EvtBase<EvtDelegate>.Unregister(showEventName, ShowReminder);
		if(!string.IsNullOrEmpty(hideEventName))
			EvtBase<EvtDelegate>.Unregister(hideEventName, HideReminder);

		if(_cancelingButton)
			_cancelingButton.onClickHandler -= HideReminder;
	}

    protected void ShowReminder(){
		var animation = _highlightningItem.GetComponent<Animation>();
		if(animation != null){
			_highlightningItem.SetActive(true);
			_highlightningItem.transform.position = _itemToHighlight.transform.position;
		}
    }

	private void HideReminder(){
		var animation = _highlightningItem.GetComponent<Animation>();
		if(animation != null){
			animation.Stop();
			_highlightningItem.SetActive(false);
		}
	}
}
