/*
 * PvP target mission that turns its GameObject on when the activate event is dispatched, and
 * finishes once as many shots as there are targets have been counted.
 */
using UnityEngine;

public class PvPCommonTargetsDuel : PvPMissionWithTargets {
	public const string ACTIVATE_PVP_COMMON_TARGETS_DUEL = "PvPCommonTargetsDuel.Activate";
	private int _numTargetsShot;

	public override void InitializeBehaviour() {
		base.InitializeBehaviour ();
		EvtBase<EvtDelegate>.Register (ACTIVATE_PVP_COMMON_TARGETS_DUEL, OnInitialize);
	}

	public override void DestroyBehaviour() {
		base.DestroyBehaviour ();
		EvtBase<EvtDelegate>.Unregister (ACTIVATE_PVP_COMMON_TARGETS_DUEL, OnInitialize);
	}
	private void OnInitialize() {
		gameObject.SetActive(true);
	}

	private void ShowTarget(AbstractTargetBoard target) {
		ShowTargetFromUnderGround (target.transform, 0f, 0.3f);
	}

	protected override void OnTargetShot (float points, GameObject target, string shooterID)
	{
		base.OnTargetShot (points, target, shooterID);
		// The counter grows on every call of this override: with 5 targets, the fifth call
		// finishes the mission.
		if (++_numTargetsShot >= _targets.Length) {
			FinishMission ();
		}
	}
}
