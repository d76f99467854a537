/*
 * Energy popup variant that keeps its own object active and shows or hides itself by toggling its
 * children.
 */
using UnityEngine;

public class MissionNotEnoughEnergyPopup : NotEnoughEnergyPopup
{
  private bool topBarOldState;

  public override bool Show(int energy)
  {
    // When the base refuses, the children stay hidden.
    if (!base.Show(energy))
      return false;

    gameObject.SetActive(true);

    for (int i = 0; i < transform.childCount; i++)
    {
      transform.GetChild(i).gameObject.SetActive(true);
    }
    return true;
  }

  protected override void Awake()
  {
    // Registers itself as the shared popup instance, starts with its children hidden and fills
    // requiredEagles with the refill price.
    NotEnoughEnergyPopup.instance = this;
    gameObject.SetActive(true);
    panel = GetComponent<UIPanel>();
    for (int i = 0; i < transform.childCount; i++)
    {
      transform.GetChild(i).gameObject.SetActive(false);
    }
    requiredEagles.text = DailyChallengeController.refillPrice.ToString();
  }

  public override void Hide()
  {
    for (int i = 0; i < transform.childCount; i++)
    {
      transform.GetChild(i).gameObject.SetActive(false);
    }
    base.Hide();
  }
}
