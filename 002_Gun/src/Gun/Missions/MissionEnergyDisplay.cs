using UnityEngine;

namespace Gun.Missions
{
    /// <summary>
    /// The energy a mission costs, shown in its briefing; hidden for no mission or a free one. The
    /// cost turns notEnoughColor while the player has less energy than that.
    /// </summary>
    public class MissionEnergyDisplay : MonoBehaviour
    {
        [SerializeField]
        private UILabel energyLabel;

        [SerializeField]
        private Color notEnoughColor = Color.red;

        private Color? normalColor;

        public void SetEnergy(ChallengeMission mission)
        {
            if (mission == null || mission.energyRequired <= 0)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
            if (energyLabel == null)
            {
                return;
            }
            if (!normalColor.HasValue)
            {
                normalColor = energyLabel.color;
            }
            energyLabel.text = mission.energyRequired.ToString();
            energyLabel.color = DailyChallengeController.GetCurrentEnergy() < mission.energyRequired ? notEnoughColor : normalColor.Value;
        }
    }
}
