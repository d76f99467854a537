/*
 * At start, sets this object active to the enable flag when the current mission is a sniper
 * mission or requires a sniper rifle; otherwise it leaves the object unchanged.
 */
using UnityEngine;

public class EnabledOnSniperMission : MonoBehaviour
{
  public bool enable;

  private void Start()
  {
    if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType != ChallengeMission.Type.sniper && UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.requiredGearItemCategory != GearItem.GearItemCategory.SNIPER_RIFLE)
      return;
    this.gameObject.SetActive(this.enable);
  }
}
