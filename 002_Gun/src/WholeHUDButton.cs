/*
 * A full-HUD button that is hidden by default and stays active while any activation is
 * outstanding. It reports clicks as an event. Activations are counted, so it hides only after one
 * deactivation per activation, and the deactivate listener is attached only while the count is
 * above zero.
 */
using UnityEngine;
using UnityHelpers;

public class WholeHUDButton : MonoBehaviour 
{
	public struct Events
	{
		public const string ACTIVATE = "WholeHUDButton.ACTIVATE";
		public const string DEACTIVATE = "WholeHUDButton.DEACTIVATE";
		public const string CLICKED = "WholeHUDButton.CLICKED";
	}

	private int _numActivations;

	public void Awake()
	{
		_numActivations = 0;
		// The button starts hidden, and the activate listener is registered after that.
		this.gameObject.SetActive(false);
		Evt.Register(Events.ACTIVATE, OnActivate);
	}

	public void OnDestroy()
	{
		Evt.Unregister(Events.ACTIVATE, OnActivate);
		Evt.Unregister(Events.DEACTIVATE, OnDeactivate);
	}

	private void OnClick()
	{
		Evt.Dispatch(Events.CLICKED);
	}

	private void OnActivate()
	{
		if (_numActivations++ == 0)
			Evt.Register(Events.DEACTIVATE, OnDeactivate);
		this.gameObject.SetActive(true);
	}

	private void OnDeactivate()
	{
		if (--_numActivations <= 0)
		{
			Evt.Unregister(Events.DEACTIVATE, OnDeactivate);
			_numActivations = 0;
			this.gameObject.SetActive(false);
		}
	}
}
