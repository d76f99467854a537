/*
 * Fades a UI texture in and out when a bonus whose itemKey matches the assigned boost is
 * activated, or when the optional additionEvent fires. The handlers are registered while the
 * object is enabled and removed when it is disabled.
 */
using UnityEngine;

public class EffectLayer : MonoBehaviour
{
  public string additionEvent = string.Empty;
  private UITexture texture;
  public GearItem boost;

  private void Awake()
  {
    this.texture = this.GetComponent<UITexture>();
    this.texture.enabled = false;
  }

  private void OnEnable()
  {
    EvtBase<EvtDelegate<GearItem>>.Register("activateBonus", new EvtDelegate<GearItem>(this.HandleItem));
    if (string.IsNullOrEmpty(this.additionEvent))
      return;
    EvtBase<EvtDelegate>.Register(this.additionEvent, new EvtDelegate(this.Handle));
  }

  private void OnDisable()
  {
    EvtBase<EvtDelegate<GearItem>>.Unregister("activateBonus", new EvtDelegate<GearItem>(this.HandleItem));
    if (string.IsNullOrEmpty(this.additionEvent))
      return;
    EvtBase<EvtDelegate>.Unregister(this.additionEvent, new EvtDelegate(this.Handle));
  }

  private void HandleItem(GearItem item)
  {
    // A null item or an unset boost is ignored, and only a matching itemKey triggers the effect.
    if (!((Object) item != (Object) null) || !((Object) this.boost != (Object) null) || !(item.itemKey == this.boost.itemKey))
      return;
    this.Handle();
  }

  private void Handle()
  {
    // The texture stays enabled until the sequence's final Call, so events that arrive
    // mid-animation don't restart it.
    if (this.texture.enabled)
      return;
    this.texture.enabled = true;
    // Starting from zero alpha makes the first fade step begin from invisible.
    this.texture.alpha = 0.0f;
    new UnityHelpers.Sequence((UnityHelpers.FiniteTimeAction) new UnityHelpers.EaseExponentialOut((UnityHelpers.ActionInterval) new UnityHelpers.FadeUIWidgetTo(0.8f, 1f)), (UnityHelpers.FiniteTimeAction) new UnityHelpers.FadeUIWidgetTo(0.1f, 0.5f), (UnityHelpers.FiniteTimeAction) new UnityHelpers.FadeUIWidgetTo(0.8f, 0.5f), (UnityHelpers.FiniteTimeAction) new UnityHelpers.EaseExponentialOut((UnityHelpers.ActionInterval) new UnityHelpers.FadeUIWidgetTo(0.0f, 1f)), (UnityHelpers.FiniteTimeAction) new UnityHelpers.Call((UnityHelpers.Call.Delegate) (() => this.texture.enabled = false))).Start(this.gameObject);
  }
}
