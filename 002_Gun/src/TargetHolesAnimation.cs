/*
 * Replays a finished shooting-range mission on a target, using the hit positions recorded by the
 * last started mission. For every other hit it spawns a hole, plays particles, a shake and a shot
 * sound, and counts the score and reward labels upward. After the loop the labels get their exact
 * final values. One second later the animator's ShowDecision trigger fires.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityHelpers;

public class TargetHolesAnimation : MonoBehaviour
{
	[SerializeField]
	private GameObject holePrefab;

	[SerializeField]
	private Animator mainAnimator;

	private const float TIME_BEETWEEN_HOLES = 0.06f;

	private const float SHAKE_ANGLE = 9f;

	public void AnimateTarget(UILabel scoreLabel, UILabel rewardLabel, int score, int reward, ShootingRangeLeaderboardScoreView.Score.ScoreFormatting formatting)
	{
		StartCoroutine(AnimateHolesCor((from x in ShootingRangeMissionBehaviour.LastStartedMission.RecordedHits
		select x.hitPosition).ToArray(), scoreLabel, rewardLabel, score, reward, formatting));
	}

	private IEnumerator AnimateHolesCor(Vector2[] holePositions, UILabel scoreLabel, UILabel rewardLabel, int score, int reward, ShootingRangeLeaderboardScoreView.Score.ScoreFormatting formatting)
	{
		AudioSource shootingSoundsSource = base.gameObject.AddComponent<AudioSource>();
		int i = 0;
		int j = 0;
		// With no recorded hits the loop is skipped, so the per-hit division below never divides
		// by zero.
		while (j < holePositions.Length)
		{
			Vector2 hole = holePositions[j];
			// i and j advance together, so only hits at even indices get a hole; with 5 hits,
			// indices 0, 2 and 4 are shown.
			if (i % 2 == 0)
			{
				// Maps hitPosition linearly onto a 320 by 500 area centred on this object: (0.5,
				// 0.5) gives (0, 0) and (0, 0) gives (-160, -250).
				Vector2 holeLocalPosition = new Vector2(hole.x * 320f - 160f, hole.y * 500f - 250f);
				GameObject target = Object.Instantiate(holePrefab);
				target.transform.parent = base.transform;
				target.transform.localScale = Vector3.one;
				target.transform.localPosition = holeLocalPosition;
				target.transform.Rotate(new Vector3(0f, 0f, Random.Range(0f, 360f)));
				GetComponentInChildren<ParticleSystem>().Play();
				StartCoroutine(ShakeTarget());
				shootingSoundsSource.PlayOneShot(MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeaponSounds.shootSounds[0]);
				// Integer division happens first. Score 1000 over 3 hits gives 333 per hit, so the
				// label reads 0 at index 0 and 666 at index 2. A score smaller than the hit count
				// stays 0 until the exact total is set after the loop.
				int scoreToSet = score / holePositions.Length * i;
				int rewardToSet = reward / holePositions.Length * i;
				if (formatting == ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.points)
				{
					scoreLabel.text = scoreToSet.ToString();
					rewardLabel.text = rewardToSet.ToString();
				}
				else
				{
					scoreLabel.text = ShootingRangeLeaderboardScoreView.FormatTimeScore(scoreToSet);
					rewardLabel.text = rewardToSet.ToString();
				}
				yield return new WaitForSeconds(TIME_BEETWEEN_HOLES);
			}
			i++;
			j++;
		}
		if (formatting == ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.points)
		{
			scoreLabel.text = score.ToString();
			rewardLabel.text = reward.ToString();
		}
		else
		{
			scoreLabel.text = ShootingRangeLeaderboardScoreView.FormatTimeScore(score);
			rewardLabel.text = reward.ToString();
		}
		yield return new WaitForSeconds(1f);
		mainAnimator.SetTrigger("ShowDecision");
	}

	private IEnumerator ShakeTarget()
	{
		// Tilts this whole object 9 degrees about X for 0.03 s, then restores the rotation saved
		// at the start; with holes spaced 0.06 s apart, the restore is due before the next shake
		// begins.
		Quaternion targetRotation = Quaternion.Euler(SHAKE_ANGLE, 0f, 0f);
		Quaternion localRotation = base.transform.localRotation;
		base.transform.localRotation = targetRotation;
		yield return new WaitForSeconds(0.03f);
		base.transform.localRotation = localRotation;
		yield return new WaitForSeconds(0.03f);
	}
}
