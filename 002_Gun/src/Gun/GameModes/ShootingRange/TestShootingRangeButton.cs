/*
 * Fills one shooting-range mission row: setting ShootingRange writes the scene and checkpoint
 * names into the label and makes the play button start a playtest of that mission.
 */
using UnityEngine;

namespace Gun.GameModes.ShootingRange
{
	public class TestShootingRangeButton : MonoBehaviour
	{
		public UILabel missionName;

		public UIButtonDelegate playButton;

		private ShootingRangeMissionScene shootingRange;

		public ShootingRangeMissionScene ShootingRange
		{
			set
			{
				shootingRange = value;
				missionName.text = shootingRange.sceneName + " " + shootingRange.checkpointName;
				playButton.onClickHandler = delegate
				{
					PlayShootingRangeScreen.StartPlaytest(shootingRange);
				};
			}
		}
	}
}
