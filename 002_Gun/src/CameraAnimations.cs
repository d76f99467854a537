/*
 * Plays cinematic kill cameras in response to enemy deaths, last target board hits, explosive
 * barrel shots and grenade explosions. Each handler chooses between two cameras. The final-kill
 * camera is used when the victim is judged the last enemy of the last wave or of the mission's
 * kill task. The standard kill camera covers bosses, forced kills and target boards. OnEnter swaps
 * the main camera rig for a spawned movie camera, hides the HUD and turns on bullet time. The
 * standard path then runs one action Sequence on that camera, ending in OnExit and
 * OnExitTimeScale, and handlers return early while the static anyIsPlaying is set.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

public class CameraAnimations : MonoBehaviour
{
	public static bool anyIsPlaying; // not used to prevent two animations from being played at the same time,
	//only used to attach/detach FirstPersonsController in PlayerCameraController
	public static bool isUberEpicBulletPlaying;
	public GameObject killanimCameraPrefab;
	public GameObject uberEpicBulletCameraPrefab;
	public GameObject uberEpicGrenadeCameraPrefab;
	public GameObject uberEpicBulletPrefab;
	private bool waitingForExitTimeScale;
	private GameObject movieCamera; //actual instance of killanimCameraPrefab
	private GameObject originalCamera; //original camera(Camera - Main)
    /// <summary>
    /// Children of the main camera's parent that were already inactive when OnEnter ran, so OnExit
    /// leaves them off.
    /// </summary>
    private List<Transform> disabledCameras;

	private const float cameraSpeed = 90.0f;
	public SoundAsset bulletTimeSound;
	private AmbientSoundManager soundManager;
    private bool onBarrelShot;
    private bool onGrenadeThrown;
	/// <summary>
	/// Filled by BulletEmitter while scanning an exploding object's blast;
	/// lastEnemyInExplosionRadius must be set for OnExplosiveBarrelShot to play anything.
	/// </summary>
	public Enemy lastEnemyInExplosionRadius;
	public List<Enemy> enemiesInExplosionRadius;
	private bool immortalityApplied;
	/// <summary>
	/// Cleared by the CameraAnimations.DisableFinalKillCam event; nothing here sets it back to
	/// true.
	/// </summary>
	public bool finalKillCamEnabled = true;

	void Start()
	{
		// The main camera is only looked up when a kill cam prefab is assigned, yet OnEnter and
		// the animations dereference originalCamera.
		if (killanimCameraPrefab != null) {
			originalCamera = GameObject.Find ("Camera - Main");
			if (originalCamera == null) {
				DDebug.LogError ("Cant find Camera - Main");
			}
		}
		// Registered in Start and removed in OnDestroy, unlike the handlers below, so the disable
		// request is still received while the component is disabled.
		Evt.Register("CameraAnimations.DisableFinalKillCam", DisableFinalKillCam);
	}

	void OnEnable() {
		Evt.Register<List<Enemy>, float, Transform>("HandGrenade.Explode", OnGrenadeThrown);
		Evt.Register<Transform>("PlayerWeapon.ExplodingObjectHit", OnExplosiveBarrelShot);
		Evt.Register<Enemy, float>("enemyDie", OnHitEnemy);
		Evt.Register<AbstractTargetBoard>("ShootingRangeWave.willHitLastTargetEvent", OnHitTargetBoard);
	}

	void OnDisable() {
		Evt.Unregister<List<Enemy>, float, Transform>("HandGrenade.Explode", OnGrenadeThrown);
		Evt.Unregister<Transform>("PlayerWeapon.ExplodingObjectHit", OnExplosiveBarrelShot);
		Evt.Unregister<Enemy, float>("enemyDie", OnHitEnemy);
		Evt.Unregister<AbstractTargetBoard>("ShootingRangeWave.willHitLastTargetEvent", OnHitTargetBoard);
	}

	void DisableFinalKillCam() {
		this.finalKillCamEnabled = false;
	}

	void OnEnter(GameObject cameraPrefab)
	{
		// The copy starts at the main camera's exact pose so the switch to it is not visible.
		movieCamera = Instantiate(cameraPrefab);
		movieCamera.transform.position = originalCamera.transform.position;
		movieCamera.transform.rotation = originalCamera.transform.rotation;
		movieCamera.SetActive(true);

		// Turns off every child of the main camera's parent, recording in a fresh disabledCameras
		// list the ones that were already off.
		EnableChildrens (originalCamera.transform.parent.gameObject, false, disabledCameras = new List<Transform>());

		UIManager.Instance.HideHUD ();
		TimeScaleController.BulletTimeAnim = true;
		anyIsPlaying = true;
		PlayerWeapon playerWeapon = MonoSingleton<PlayerManager>.instance.CameraControllerOwner.GetComponent<PlayerWeapon>();
		if (playerWeapon.ContinousShooting) {
			playerWeapon.ShootStop();
		}
		immortalityApplied = true;
		if (soundManager == null)
			soundManager = MonoSingleton<PlayerManager>.instance.GetComponent<AmbientSoundManager>();
		if (bulletTimeSound != null)
			MonoSingleton<PlayerManager>.instance.audioSource.PlayOneShot(bulletTimeSound.clip, bulletTimeSound.volume);
	}


	/// <summary>
	/// Hides the movie camera rather than destroying it, restores the rig and HUD and notifies
	/// listeners; waitingForExitTimeScale stays true until OnExitTimeScale, and a new kill in that
	/// window aborts the remaining actions on movieCamera.
	/// </summary>
	void OnExit()
	{
		movieCamera.SetActive(false);
		EnableChildrens (originalCamera.transform.parent.gameObject, true, disabledCameras);
		waitingForExitTimeScale = true;
		anyIsPlaying = false;
		UIManager.Instance.ShowHUD ();
		TimeScale.scale = 1.0f;
		Evt.Dispatch ("endBulletAnimation");
		Evt.Dispatch ("EnableNavigation");
	}

	/// <summary>
	/// Last step of the standard sequence: ends bullet time and clears the waiting flag so later
	/// kills need not abort anything.
	/// </summary>
	void OnExitTimeScale()
	{
		TimeScaleController.BulletTimeAnim = false;
		waitingForExitTimeScale = false;
		TimeScale.scale = 1.0f;
		if (immortalityApplied) {
			immortalityApplied = false;
		}
	}

	void OnDestroy()
	{
		anyIsPlaying = false;
		Evt.Unregister("CameraAnimations.DisableFinalKillCam", DisableFinalKillCam);
	}

	void OnHitEnemy(Enemy enemy, float distance)
	{
		if (anyIsPlaying) {
			return;
		}
		// If the previous standard cam is still ramping time back up, its remaining actions on
		// movieCamera are aborted before a new one starts.
		if (waitingForExitTimeScale) {
			waitingForExitTimeScale = false;
			ActionManager.AbortTarget(movieCamera);
		}
		
		if (!anyIsPlaying) {
			TaskKill lastEnemyToKillMission = MonoSingleton<ChallengeBalance>.instance.currentMission.MainTask as TaskKill;
			// Final-kill test: either exactly one enemy is left in the wave, it is a ground enemy
			// and this is the last wave, or the mission's main task is a TaskKill reporting this
			// enemy as the last to kill; it takes precedence over the boss cam.
			bool isLastEnemyKilledConditional1 =
				MonoSingleton<PlayerManager>.instance.EnemiesLeftInCurrentWave == 1 &&
				enemy.type == BaseEnemy.EnemyType.Ground &&
				MonoSingleton<PlayerManager>.instance.IsOnLastWave;
			bool isLastEnemyKilledConditional2 = (lastEnemyToKillMission != null) ? lastEnemyToKillMission.IsLastEnemyToKill(enemy) : false;
			if (finalKillCamEnabled) {
				if (isLastEnemyKilledConditional1 || isLastEnemyKilledConditional2) {
					OnEnter(uberEpicBulletCameraPrefab);
					LastEnemyKillCam(enemy);
					return;
				}
			} 
			if (enemy.boss || enemy.forceKillAnimation) {
				OnEnter (killanimCameraPrefab);
				// Flight time is distance over cameraSpeed: an enemy 45 units away gives 45 / 90 =
				// 0.5.
				StandardKillCam (enemy, distance / cameraSpeed);
			}
		}
	}


	void OnHitTargetBoard(AbstractTargetBoard board)
	{
		if (anyIsPlaying) {
			return;
		}
		if (waitingForExitTimeScale) {
			waitingForExitTimeScale = false;
			ActionManager.AbortTarget(movieCamera);
		}
		if (!anyIsPlaying) {
			float distance = Vector3.Distance (board.transform.position, MonoSingleton<PlayerManager>.instance.cameraController.CameraZoomController.transform.position);

			OnEnter (killanimCameraPrefab);
			Evt.Dispatch ("OnHitTargetBoard");
			StandardKillCamAnim (board.transform.position, board.transform.position, distance / cameraSpeed);
		}
	}

	/// <summary>
	/// Plays only when BulletEmitter flagged a final kill in the blast; onBarrelShot makes
	/// StartUberEpicBulletAnimation hand over the enemies in range.
	/// </summary>
	void OnExplosiveBarrelShot(Transform barrel) {
		if (anyIsPlaying || !this.lastEnemyInExplosionRadius) {
			return;
		}
		if (waitingForExitTimeScale) {
			waitingForExitTimeScale = false;
			ActionManager.AbortTarget(movieCamera);
		}
		if(!anyIsPlaying) {
            this.onBarrelShot = true;
			OnEnter(uberEpicBulletCameraPrefab);
			LastEnemyKillCam(lastEnemyInExplosionRadius, null);
		}
	}

	void OnGrenadeThrown(List<Enemy> enemiesHit, float damage, Transform grenade) {
		foreach(Enemy item in enemiesHit) {

			Enemy enemyInArray = item.gameObject.GetComponent<Enemy>();

			// Only enemies this grenade's damage would take to zero HP or below are considered,
			// e.g. 30 HP against 40 damage gives -10.
			if (enemyInArray != null && enemyInArray.alive && enemyInArray.currentHp - damage <= 0) {
				TaskKill lastEnemyToKillMission = MonoSingleton<ChallengeBalance>.instance.currentMission.MainTask as TaskKill;
				// Compares the enemies left with the count of every enemy hit: 3 left and 3 hit
				// passes.
				bool isLastEnemyKilledConditional1 =
					MonoSingleton<PlayerManager>.instance.EnemiesLeftInCurrentWave <= enemiesHit.Count &&
					enemyInArray.type == BaseEnemy.EnemyType.Ground &&
					MonoSingleton<PlayerManager>.instance.IsOnLastWave;
				bool isLastEnemyKilledConditional2 = (lastEnemyToKillMission != null) ? lastEnemyToKillMission.IsLastEnemyToKill(enemyInArray) : false;

					if(finalKillCamEnabled) {
						if (isLastEnemyKilledConditional1 || isLastEnemyKilledConditional2) {
							// An animation already running ends the whole scan, not just this
							// enemy.
							if (anyIsPlaying) {
								return;
							}
							if (waitingForExitTimeScale) {
								waitingForExitTimeScale = false;
								ActionManager.AbortTarget(movieCamera);
							}
							onGrenadeThrown = true;
							OnEnter (uberEpicGrenadeCameraPrefab);
							LastEnemyKillCam (enemyInArray, grenade);
							break;
						}
					}
				}
		}
	}

	void LastEnemyKillCam(Enemy enemy, Transform grenade = null)
	{
		// The neck bone is the camera target when present, else the enemy root;
		// removeBodyAfterDeath is cleared so the body stays for the shot.
		GameObject neckGameObject = enemy.gameObject.FindGameObjectWithNameInChilds("Base HumanNeck");
		GameObject shootNotification = enemy.gameObject.FindGameObjectWithNameInChilds("shootNotification");
		shootNotification.SetActive(false);
		enemy.removeBodyAfterDeath = false;

		// onGrenadeThrown, set by OnGrenadeThrown, picks the grenade variant and is reset inside
		// StartUberEpicGrenadeAnimation.
		if(!this.onGrenadeThrown)
			StartUberEpicBulletAnimation((neckGameObject == null) ? enemy.transform : neckGameObject.transform);
		else
			StartUberEpicGrenadeAnimation((neckGameObject == null) ? enemy.transform : neckGameObject.transform, grenade);
	}

	void StartUberEpicBulletAnimation(Transform target)
	{
		MonoSingleton<PlayerManager>.instance.playerWeapon.ForceCorrectPositionForKillCam ();
		UberEpicBullet uberEpicBullet = Instantiate (uberEpicBulletPrefab).GetComponent<UberEpicBullet> ();
		// The spawned bullet starts at the weapon's zoomed-out source, aims at the first recorded
		// hit position and is given the movie camera's SmoothCameraMove.
		uberEpicBullet.transform.position = MonoSingleton<PlayerManager>.instance.playerWeapon.ZoomedOutBulletSourcePosition;
		uberEpicBullet.bulletTargetPosition = MonoSingleton<PlayerManager>.instance.playerWeapon.LastBulletHitPosition [0];
		uberEpicBullet.attachedCamera = movieCamera.GetComponent<SmoothCameraMove> ();
		uberEpicBullet.enemy = target;
		if (onBarrelShot) {
			// The barrel's enemy list passes to the bullet and the field is cleared, along with
			// onBarrelShot.
			uberEpicBullet.enemiesHitByExplosion = this.enemiesInExplosionRadius;
			this.enemiesInExplosionRadius = null;
            this.onBarrelShot = false;
		}
		Evt.Dispatch ("CameraAnimations.OnLastEnemyKillCam");
	}

	void StartUberEpicGrenadeAnimation(Transform target, Transform grenade) {
		onGrenadeThrown = false;
		MonoSingleton<PlayerManager>.instance.playerWeapon.ForceCorrectPositionForKillCam ();
		
		// The grenade variant spawns no bullet; it configures the UberEpicGrenade component on the
		// movie camera instance.
		movieCamera.GetComponent<UberEpicGrenade> ().enemy = target;
		movieCamera.GetComponent<UberEpicGrenade> ().grenadePosition = grenade.position;
		Evt.Dispatch ("CameraAnimations.OnLastEnemyKillCam");
	}

	void StandardKillCam(Enemy enemy, float time)
	{
		GameObject neckGameObject = enemy.gameObject.FindGameObjectWithNameInChilds ("Base HumanNeck");
		GameObject shootNotification = enemy.gameObject.FindGameObjectWithNameInChilds ("shootNotification");
		if(shootNotification!=null) {
			shootNotification.SetActive(false);
		}

		// Without a neck bone both the target and the look point fall back to one unit above the
		// enemy root.
		Vector3 targetPosition = (neckGameObject != null) ? neckGameObject.transform.position : enemy.transform.position + Vector3.up;
		Vector3 lookAtPoint = (neckGameObject != null) ? neckGameObject.transform.position + Vector3.up * 0.00f : enemy.transform.position + Vector3.up;

		Evt.Dispatch ("OnHitStart");

		StandardKillCamAnim (targetPosition, lookAtPoint, time);
	}

	void StandardKillCamAnim(Vector3 targetPosition, Vector3 lookAtPoint, float time)
	{
		Vector3 sourcePosition = movieCamera.transform.position;
		Vector3 targetVector = targetPosition - sourcePosition;
		Vector3 sideDirection = Vector3.Cross (targetVector, Vector3.up) * ((Random.Range (0, 2) != 0) ? -1.0f : 1.0f);
		sideDirection.Normalize ();
 
		Vector3 frontDirection = targetVector;
		frontDirection.Normalize ();

		// Point A is 3 units short of the target along the line from the camera, raised 0.3; B is
		// 1 unit further on, so with the target 10 units ahead A sits 7 units out and B 8.
		Vector3 cameraPoint_A = sourcePosition + targetVector + Vector3.up * 0.3f + sideDirection * 0.0f - frontDirection * 3.0f;
		Vector3 cameraPoint_B = cameraPoint_A + frontDirection;
		float destTimeScale = 0.01f;
		float startTimeScale = 0.3f;

		// Time stops at the start; the first phase then eases it from 0.3 down to 0.01.
		TimeScale.scale = 0.0f;

		const float standardEffectLengthShift = 1.0f;
		// Scales the flight time by (distance - 0.5) / distance, with the numerator floored at 1:
		// time 0.5 and distance 10 give 0.5 * 9.5 / 10 = 0.475.
		float timeConstant = time * Mathf.Max(standardEffectLengthShift, (targetVector - frontDirection * 0.5f).magnitude) / targetVector.magnitude;
		ActionInterval action10 = new MoveTo(cameraPoint_A, timeConstant * 1.0f, false);
		ActionInterval action11 = new UpdateValue(0.0f, 1.0f, timeConstant, delegate(float timeRate) {
			movieCamera.transform.LookAt(lookAtPoint);
		});

		ActionInterval action_Timescale_1 = new EaseSine01Concave (new UpdateValue (0.0f, 1.0f, timeConstant, delegate (float timeRate) {
			TimeScale.scale = startTimeScale * (1.0f - timeRate) + destTimeScale * timeRate;
		}));

		ActionInterval action12 = new Simultaneity(action10, action11, action_Timescale_1);
		// The final 1-unit push lasts half the time divided by distance: 0.5 * 0.5 / 10 = 0.025.
		float timeConstant1 = (time * 0.5f) / targetVector.magnitude;
		ActionInterval action13 = new MoveTo(cameraPoint_B, timeConstant1, false);
		ActionInterval action14 = new UpdateValue(0.0f, 1.0f, timeConstant1, delegate(float timeRate) {
			movieCamera.transform.LookAt(lookAtPoint);
		});
		
		ActionInterval action15 = new Simultaneity(action13, action14);

		// Later phases are timed from dieTimeScale 0.4: the hold lasts 0.36 and the return 0.28,
		// split into 0.084 for the first half of the path and 0.196 for the second.
		float dieTimeScale = 0.40f;
		Call actionX1 = new Call (delegate {
			TimeScale.scale = dieTimeScale;
		});
		ActionInterval action16 = new UpdateValue(0.0f, 1.0f, 0.9f * dieTimeScale, delegate(float timeRate) {
			movieCamera.transform.LookAt(lookAtPoint);
		});
		float time_CameraReturBackExponential = 0.7f * dieTimeScale;
		ActionInstant OnEndReturnBackAnim = new Call( ()=> {
			UIManager.Instance.ShowSwipeHUDControls();});

		ActionInterval action17 = new EaseExponentialIn(new UpdateValue(0.0f, 0.5f, time_CameraReturBackExponential * 0.3f, delegate(float timeRate) {
			movieCamera.transform.position = Vector3.Lerp(cameraPoint_B, sourcePosition, timeRate);
		}));

		ActionInterval action18 = new EaseExponentialOut(new UpdateValue(0.5f, 1.0f, time_CameraReturBackExponential * 0.7f, delegate(float timeRate) {
			movieCamera.transform.position = Vector3.Lerp(cameraPoint_B, sourcePosition, timeRate);
		}));

		ActionInterval action19 = new UpdateValue(0.5f, 1.0f, time_CameraReturBackExponential * 0.7f, delegate(float timeRate) {
			// Maps timeRate 0.5..1 to 0..1 and slerps each camera under "container" toward the
			// same-named camera in the original rig, so orientations match when OnExit swaps back.
			float rotationTimeRate = (timeRate - 0.5f) * 2.0f;
			GameObject movieCameraContainer = movieCamera.FindGameObjectWithNameInChilds("container");
			foreach (Transform childCamera in movieCameraContainer.transform) {

				GameObject originalCameraContainer = originalCamera.transform.parent.gameObject.FindGameObjectWithNameInChilds(childCamera.gameObject.name);
				childCamera.rotation = Quaternion.Slerp(childCamera.rotation, originalCameraContainer.transform.rotation, rotationTimeRate);
			}
		});

		ActionInterval action20 = new Simultaneity(action18, action19);

		ActionInstant action22 = new Call (OnExit);

		// Ramps the time scale from 0.4 back to 1 over 0.15 before OnExitTimeScale.
		ActionInterval action23 = new UpdateValue (dieTimeScale, 1.0f, 0.15f, delegate (float timeRate) {
			TimeScale.scale = timeRate;	
		}, true);

		ActionInstant action24 = new Call (OnExitTimeScale);

		Call callStopEnemies = new Call (delegate {
			MonoSingleton<PlayerManager>.instance.PauseEnemies ();
		});

		Call callResumeEnemies = new Call (delegate {
			MonoSingleton<PlayerManager>.instance.ResumeEnemies ();

		});
		// Order matters: enemies pause only during the approach, OnExit runs before the time-scale
		// ramp, and OnExitTimeScale comes last to end bullet time.
		Action action = new Sequence(callStopEnemies, action12, action15, callResumeEnemies, actionX1, action16, action17, OnEndReturnBackAnim, action20, action22, action23, action24);
		action.Start(movieCamera);
	}



	/// <summary>
	/// Disabling records children that are already inactive; enabling skips exactly those, so the
	/// rig comes back as it was.
	/// </summary>
	void EnableChildrens(GameObject obj, bool enable, List<Transform> objectsAlreadyDisabled)
	{
		if (!enable && objectsAlreadyDisabled == null) {
			objectsAlreadyDisabled = new List<Transform> ();
		}
		foreach (Transform child in obj.transform) {
			if (!enable && !child.gameObject.activeSelf) {
				objectsAlreadyDisabled.Add (child);
			} else if (enable && objectsAlreadyDisabled != null && objectsAlreadyDisabled.Contains (child)) {
				continue;
			}
			child.gameObject.SetActive (enable);
		}
	}



}
