/*
 * Plays a slow-motion bullet camera: the bullet flies toward bulletTargetPosition while a camera
 * rides along, then detaches and frames the enemy. Start scales timing thresholds by the shot
 * distance, parents and resets the camera, pauses enemies, and queues actions keyed to the
 * remaining distance. Update moves the bullet, eases Time.timeScale toward the target those
 * actions set, drives the camera and field of view, and fires each action once its distance is
 * passed. The last action hides the mesh, dispatches hit events, damages enemies caught by a
 * barrel blast and restores time. A cancel event resets time scale, detaches the camera and
 * destroys the bullet.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityHelpers;


public class UberEpicBullet : MonoBehaviour {

    #region Variables
    /// <summary>
    /// Static flag shared by all instances: set when the flight starts, cleared at impact or on
    /// cancel.
    /// </summary>
    public static bool isAnimating=false;

    /// <summary>
    /// Bullet speed in world units per scaled second; it is also the magnitude of bulletVelocity
    /// while the camera rides the bullet.
    /// </summary>
    public float bulletLerp = 100f;

    public GameObject bloodStainPrefab;

    public GameObject particlesPrefab;


    /// <summary>
    /// Sampled with unscaled elapsed time, these curves give the camera's local offset while it is
    /// parented to the bullet.
    /// </summary>
    public AnimationCurve cameraPositionX;
    public AnimationCurve cameraPositionY;
    public AnimationCurve cameraPositionZ;

    /// <summary>
    /// Replaces cameraPositionZ in Start when the target is closer than 2.5 units.
    /// </summary>
    public AnimationCurve cameraPositionZCloseKill;

    #region Variables for setup before animation

    /// <summary>
    /// These hidden fields are assigned by the spawner. Start reads them after its first yield,
    /// except bulletTargetPosition, which it reads immediately.
    /// </summary>
    [HideInInspector]
	public Vector3 bulletTargetPosition;

    [HideInInspector]
    public Vector3 bulletVelocity;

    /// <summary>
    /// Written by the actions and the delayed calls; Update moves Time.timeScale toward this target
    /// at timeScaleChangingSpeed per unscaled second.
    /// </summary>
    [HideInInspector]
	public float timeScaleTarget;
	[HideInInspector]
	public float timeScaleChangingSpeed;

    [HideInInspector]
	public Transform enemy;

    public GameObject mesh;

    [HideInInspector]
    public SmoothCameraMove attachedCamera;

    /// <summary>
    /// Set by the cancel handler; Start checks it after its one-frame wait and destroys the object
    /// instead of animating.
    /// </summary>
    bool cancel = false;

    /// <summary>
    /// Gates Update so that nothing moves until Start has finished setting up the camera.
    /// </summary>
    bool update = false;
    bool particlesCreated = false;

    float timeElapsed = 0;
    float timeElapsedUnscaled = 0;

    int currentAction = 0;

    /// <summary>
    /// Each action fires at most once, when the remaining distance falls below its distanceToEnemy.
    /// Several can fire in one frame, in list order, so a later time-scale entry overwrites an
    /// earlier one.
    /// </summary>
    List<CameraAction> actions;

#endregion

    float lastTimer;

    #region Distance for transitions
    float distanceToTarget;

    float betweenEnemyBarrelDist;
    #endregion
    
    #region Barrel variables

    public bool onBarrelShot;

    Transform barrelOnShot;

    public List<Enemy> enemiesHitByExplosion;

    #endregion

    /// <summary>
    /// Distance thresholds shared by the action list and by Update's field-of-view logic.
    /// </summary>
    float beforeHitSlow2Distance;

    float beforeHitFastenDistance;

    Camera[] cameras;

    #endregion
    #region Initialization
    void Awake()
  {
    timeElapsed = 0;
    timeElapsedUnscaled = 0;
    currentAction = 0;
    particlesCreated = false;
    actions = new List<CameraAction>();
		// Pairs with the unregister call in OnDestroy, so the handler lives only as long as the
		// bullet.
		Evt.Register ("CameraAnimations.DisableFinalKillCam",OnCancelAnim);
  }

    void OnDestroy()
    {
        EvtBase<EvtDelegate>.Unregister("CameraAnimations.DisableFinalKillCam", OnCancelAnim);
    }

    public IEnumerator Start()
	{
			transform.position = PlayerManager.instance.playerWeapon.ZoomedOutBulletSourcePosition;

			distanceToTarget = Vector3.Distance(transform.position, bulletTargetPosition);

			// Worked example for a 20-unit shot: timeScale1 = 2, time2 = 0.75, timeScale2 = 1.4,
			// time3 = 0.5, timeScale3 = 16, time4 = 40. The clamps keep very short shots at their
			// base values.
			var time1 = 0.04f;
			var timeScale1 = 1 * Mathf.Clamp(distanceToTarget / 10, 1, 10);
			var time2 = 0.75f * Mathf.Clamp(distanceToTarget / 30, 1, 3); ;
			var timeScale2 = 0.7f * Mathf.Clamp(distanceToTarget / 10, 1, 10); ;
			var time3 = 0.5f * Mathf.Clamp(distanceToTarget / 30, 1, 4);
			var timeScale3 = 8 * Mathf.Clamp(distanceToTarget / 10, 1, 15);
			var time4 = 40 * Mathf.Clamp(distanceToTarget / 35, 1, 3);
			var timeScale4 = 0.45f; ;
			var time5 = 40f;


			// Waits one frame. A cancel event raised in that time is honored by the check below.
			yield return null;


			float secondTimeChanger = distanceToTarget / 2;

			// For 20 units this is 4.35 + 1 = 5.35, and timeChangeer3 below becomes 3.75 + 0.67 ≈
			// 4.42.
			beforeHitSlow2Distance = 4.35f + Mathf.Clamp( distanceToTarget / 20, 0 , 5.5f );


			float timeChangeer3;

			timeChangeer3 = 3.75f + Mathf.Clamp(distanceToTarget / 30, 0, 1.75f);

			beforeHitFastenDistance = 3.35f;

			// Starting camera offset in bullet space; from the first Update on, the position
			// curves take over.
			Vector3 transitionStartPos = new Vector3(-3.790002f,3.19f, -8.750002f);

				if(cancel)
				{
					Destroy(gameObject);
				}
				else
				{
					isAnimating = true;
					update = true;

					transform.LookAt(bulletTargetPosition);

					if (distanceToTarget < 2.5f)
					{
						cameraPositionZ = cameraPositionZCloseKill;
					}

					bulletVelocity = transform.forward * bulletLerp;

					// The camera is parented and reset so that curve offsets are relative to the
					// bullet. LookAt keeps it aimed at the bullet.
					attachedCamera.transform.parent = transform;
					ResetAllTransforms(attachedCamera.transform);
					attachedCamera.transform.localPosition = transitionStartPos;
					LookAt lookAt = attachedCamera.gameObject.AddComponent<LookAt>();
					lookAt.target = transform;
					cameras = attachedCamera.GetComponentsInChildren<Camera>();

					foreach (var cam in cameras)
					{
						// Starts very narrow, and Update then eases the view toward
						// startFieldOfView. The zoom controller is removed so that it cannot
						// change the view during the shot.
						cam.fieldOfView = 15;
						Destroy(cam.GetComponent<CameraZoomController>());
					}

					PlayerManager.instance.playerWeapon.EnableMuzzle = false;
					PlayerManager.instance.PauseEnemies();
					PlayerManager.instance.PlayerSoundsEnabled = false;

					foreach (var singleBullet in PlayerManager.instance.playerWeapon.LastBullets)
					{
						singleBullet.SetActive(false);
					}

					betweenEnemyBarrelDist = Vector3.Distance(bulletTargetPosition, enemy.position);


					#region State of timing describe

					// Each entry is (distance, target scale, ramp speed). The first fires once the
					// bullet has moved at all, and the second after 0.08 units more. Close to the
					// target, time slows toward 0.05, then 0.04, and speeds toward 1.5 below
					// beforeHitFastenDistance.
					actions.Add(new ChangeTimeScale(distanceToTarget, timeScale1, time1));
					actions.Add(new ChangeTimeScale(distanceToTarget - .08f, timeScale1, time2));
					actions.Add(new ChangeTimeScale(secondTimeChanger, timeScale2, time3));
					actions.Add(new ChangeTimeScale(beforeHitSlow2Distance, 0.05f, timeScale3));
					actions.Add(new ChangeTimeScale(timeChangeer3, 0.04f, time4));
					actions.Add(new ChangeTimeScale(3.7f, 0.25f, timeScale4));
					actions.Add(new ChangeTimeScale(beforeHitFastenDistance, 1.5f, time5));

					#endregion

					// The camera detaches 2.5 units before impact on a normal shot, or at
					// beforeHitFastenDistance (3.35) on a barrel shot. After that, Update switches
					// to framing the enemy.
					if (!onBarrelShot)
					{
						actions.Add(new CallDelegate(2.5f,
						() =>
						{
							if (attachedCamera != null)
							{
								attachedCamera.transform.parent = null;
								PlayerManager.instance.ResumeEnemies();
								if (enemy != null)
								{
									attachedCamera.targetPosition = enemy.position + Vector3.up;
									attachedCamera.targetGaze = enemy.position;
								}
							}
						}));
					}
					else
					{
						actions.Add(new CallDelegate(beforeHitFastenDistance,
						() =>
						{
							if (attachedCamera != null)
							{
								attachedCamera.transform.parent = null;
								PlayerManager.instance.ResumeEnemies();
								if (enemy != null)
								{
									attachedCamera.targetPosition = enemy.position + Vector3.up;
									attachedCamera.targetGaze = enemy.position;
								}
							}
						}));
					}

					// The Epsilon threshold only passes when the distance is effectively zero.
					// MoveTowards lands exactly on the target, so this fires on arrival.
					actions.Add(new CallDelegate(Mathf.Epsilon, 
					()=>
						{
							mesh.GetComponent<MeshRenderer>().enabled = false;
							CameraAnimations.anyIsPlaying=false;
							isAnimating=false;
							Evt.Dispatch("endBulletAnimation");
							Evt.Dispatch("UberEpicHit");
							// Two chained delayed calls dip time toward 0.25 at speed 40, then
							// ease it back to 1.
							Delayed.Call(0.15f, 
							()=>
							{
								timeScaleTarget = 0.25f;
								timeScaleChangingSpeed = 40f;
								Delayed.Call(0.15f, 
								()=>
								{
									timeScaleTarget = 1.0f;
									timeScaleChangingSpeed = 1.5f;
								});
							});

							if(attachedCamera != null)
							{
								Destroy(attachedCamera.GetComponent<LookAt>()); 
								attachedCamera.enabled = true;
							}

							foreach(Enemy enemy in enemiesHitByExplosion)
							{
								if (enemy.alive && !enemy.immuneToBarrelDamage)
								{
									// A damage value of float.MaxValue makes the hit lethal for
									// every living, non-immune enemy caught in the blast.
									EnemyHitHelpers.HitEnemyLogic(enemy, float.MaxValue, enemy.transform.position + new Vector3(0f, 1.5f), true, 1f);
								}

								enemiesHitByExplosion = null;
							}

							Delayed.Call(0.3f,
							()=>
							{
								if(this.enemy != null)
								{
									// The blood stain follows the enemy, offset 0.1 units below
									// its pivot.
									GameObject go = Instantiate(bloodStainPrefab);
									FollowGameObject stain = go.GetComponent<FollowGameObject>();
									stain.target = this.enemy;
									stain.offset = Vector3.up * -0.1f;
								}
							}, gameObject);
							}));

					// Time nearly freezes at launch; the queued actions then set the target that
					// Update eases toward.
					Time.timeScale = 0.003f;
				}
		}
   
   private void Update()
    {
        #region Minimum and maximum speed and field of view values
        float startFieldOfView = 50;
        float startUpdateSpeed = 300;

        float finalUpdateSpeed = 5000;
        #endregion

        // While paused, or before setup is done, the bullet, time scale and camera are all left
        // untouched.
        if (PlayerManager.instance.paused || !update) return;

        // Measured before this frame's move, so action thresholds compare against the distance at
        // the start of the frame.
        float distanceToDefaultTarget = Vector3.Distance(transform.position, bulletTargetPosition);

        transform.position = Vector3.MoveTowards(transform.position, bulletTargetPosition, bulletLerp * Time.deltaTime);
	  
        // Uses unscaled time so the ramp rate does not depend on the slow motion itself.
        Time.timeScale = Mathf.MoveTowards(Time.timeScale, timeScaleTarget, Time.unscaledDeltaTime * timeScaleChangingSpeed);

	    timeElapsed += Time.deltaTime;
	    timeElapsedUnscaled += Time.unscaledDeltaTime;

        // Spawns the particle effect once, on the first frame in which scaled time has advanced.
        if( !particlesCreated && timeElapsed > 0.0001f )
        {
            particlesCreated = true;
            GameObject go = (GameObject)Instantiate(particlesPrefab);
            go.transform.position = transform.position;
        }

        if ( attachedCamera!=null && enemy!=null)
		{
            if ( attachedCamera.transform.parent == transform )
            {
                bulletVelocity = transform.forward * bulletLerp;

                attachedCamera.transform.localPosition = new Vector3(cameraPositionX.Evaluate(timeElapsedUnscaled), cameraPositionY.Evaluate(timeElapsedUnscaled), cameraPositionZ.Evaluate(timeElapsedUnscaled));

                // Between the two thresholds the view narrows to 20. For a 20-unit shot it changes
                // at 230 − 36 = 194 degrees per scaled second; below the fasten distance the rate
                // is 85.
                if (distanceToDefaultTarget <= beforeHitSlow2Distance && distanceToDefaultTarget> beforeHitFastenDistance )
                {
                    startFieldOfView = 20;
                    startUpdateSpeed = 230 - distanceToTarget * 1.8f;
                }
                else if (distanceToDefaultTarget < beforeHitFastenDistance)
                {
                    startUpdateSpeed = 85;
                }
        	}
            else
            {
                // Once detached, the camera is aimed 2 units above the enemy and 2 units back
                // along the bullet's direction.
                attachedCamera.targetPosition = enemy.position + Vector3.up * 2 - transform.forward * 2;
                attachedCamera.targetGaze = enemy.position - transform.forward * .3f;

                if (!onBarrelShot)
				{
					// Normal shot: the camera coasts on the bullet's velocity, which decays at
					// 5000 units per scaled second.
					bulletVelocity = Vector3.MoveTowards(bulletVelocity, Vector3.zero, Time.deltaTime * finalUpdateSpeed);
            		attachedCamera.transform.position += bulletVelocity * Time.unscaledDeltaTime;
				}
				else
				{
					// Barrel shot: the camera drifts backward only while inside clamp(2.5 +
					// 2.25·d, 4.5, distanceToTarget) of the enemy, where d is the gap between
					// barrel and enemy. For example, d = 2 gives 7.
					if (Vector3.Distance(attachedCamera.transform.position, enemy.position) <= Mathf.Clamp(2.5f + betweenEnemyBarrelDist * 2.25f, 4.5f, distanceToTarget))
					{
						bulletVelocity = Vector3.MoveTowards(bulletVelocity, -attachedCamera.transform.forward * 5, Time.unscaledDeltaTime * finalUpdateSpeed);
            			attachedCamera.transform.position += bulletVelocity * Time.unscaledDeltaTime;
					}
				}
            }

			foreach (var cam in cameras)
			{
				if (attachedCamera.transform.parent == transform)
				{
					cam.fieldOfView = Mathf.MoveTowards(cam.fieldOfView, startFieldOfView, Time.deltaTime * startUpdateSpeed);
				}
				else if (cam.fieldOfView < 35)
				{
					cam.fieldOfView = Mathf.MoveTowards(cam.fieldOfView, 35, Time.deltaTime * startUpdateSpeed);
				}
			}
		}

        for( int i = 0; i < actions.Count; ++i)
        {
            if( !actions[i].executed && actions[i].distanceToEnemy > distanceToDefaultTarget )
            {
                DDebug.Log("Distance Target = " + distanceToTarget, LogTags.defaultTag);
                actions[i].Execute(this);
                actions[i].executed = true;
            }
        }
    }
    #endregion
    #region SimpleCallMethodOnActions
    /// <summary>
    /// A step triggered once the bullet is within distanceToEnemy of its target.
    /// </summary>
    abstract class CameraAction
    {
        public float distanceToEnemy;

        public bool executed;

	    public abstract void Execute(UberEpicBullet bullet);
    }

	class ChangeTimeScale : CameraAction
	{
		float targetTimeScale;
		float changingSpeed;

		public ChangeTimeScale(float distanceToEnemy, float targetTimeScale, float changingSpeed)
		{
			this.distanceToEnemy = distanceToEnemy;
			this.targetTimeScale = targetTimeScale;
			this.changingSpeed = changingSpeed;
		}

		public override void Execute(UberEpicBullet bullet)
		{
			bullet.timeScaleTarget = targetTimeScale;
			bullet.timeScaleChangingSpeed = changingSpeed;
		}
	}

	class CallDelegate : CameraAction
	{
		System.Action action;

		public CallDelegate(float distanceToEnemy, System.Action action)
		{
			this.distanceToEnemy = distanceToEnemy;
			this.action = action;
		}

		public override void Execute(UberEpicBullet bullet)
		{
			action();
		}
	}
    #endregion

    /// <summary>
    /// Recursively zeroes local position and rotation and sets unit scale on the root and every
    /// descendant.
    /// </summary>
    void ResetAllTransforms(Transform root)
    {
      root.transform.localPosition = Vector3.zero;
      root.transform.localRotation = Quaternion.identity;
      root.transform.localScale = Vector3.one;
      foreach (Transform child in root.transform)
        ResetAllTransforms(child);
    }

		void OnCancelAnim()
		{
			cancel = true;
			isAnimating = false;
			// Time scale and the camera parent are restored only if the flight had started; the
			// object is destroyed either way.
			if (update)
			{
				update = false;
				Time.timeScale = 1f;
				if (attachedCamera != null)
				{
					attachedCamera.transform.parent = null;
				}
			}
			Destroy(this.gameObject);
		}
} //Class
