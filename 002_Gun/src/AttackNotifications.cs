/*
 * Shows on-screen indicators for attack threats and incoming hits. Static registration methods
 * record targets in a shared list and forward each call to every enabled instance. Each instance
 * gives each enemy or grenade its own pooled widget and hides it when the widget's callbacks fire.
 * A hit either flashes a random blood splatter plus a light, fog and clear-colour tint that fades
 * back to the values saved in Start, or, without splatters, adds a directional hit widget limited
 * by count and angle spacing. OnEnable creates the widget map, so it must run before Start or any
 * registration reaches an instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AttackNotifications : MonoBehaviour 
{
	public Camera PlayerCamera;
	public GameObject NotificationPrefabForShoot;
	public GameObject NotificationPrefabForGrenade;
	public GameObject[] HitNotificationPrefabs;
	public GameObject bloodSplatters;
	public GameObject cameraWithClearGo;

	public int MaxCountOfBloodSplattersOnScreen = 5;

	/// <summary>
	/// Shared by all instances and outlives them, so targets registered before an instance starts
	/// still get a widget in its Start.
	/// </summary>
	static List<GameObject> _enemies = new List<GameObject>();
	
	/// <summary>
	/// Holds every enabled instance, and the static calls fan out to each one. It stays null until
	/// the first OnEnable, which is why the static methods check it.
	/// </summary>
	static List<AttackNotifications> _instances = null;
	
	/// <summary>
	/// One widget per target. It is created fresh in OnEnable, so it exists before Start or any
	/// registration reaches this instance.
	/// </summary>
	Dictionary<GameObject, AttackNotificationWidget> _notifications;
	
	List<AttackNotificationWidget> enemiesNotificationsPool = new List<AttackNotificationWidget>();
	List<AttackNotificationWidget> grenadesNotificationsPool = new List<AttackNotificationWidget>();
	List<HitNotificationWidget> hitNotificationsPool = new List<HitNotificationWidget>();
	
	/// <summary>
	/// Hit widgets now on screen. Their count is checked against MaxCountOfBloodSplattersOnScreen,
	/// and their stored directions against MinAngleDifferenceToAddNewBloodSplatters.
	/// </summary>
	List<HitNotificationWidget> _hitNotifications = new List<HitNotificationWidget>();
	
	Camera _camera;
	
	Light aLight;
	/// <summary>
	/// Light, fog and clear-camera colours captured in Start; the splatter tint fades back to them.
	/// </summary>
	Color orgColor;
	float orgIntensity;
	Color orgFogColor;
	Color orgClearColor;

    /// <summary>
    /// The running tint fade. While it is non-null, misses are ignored, and the next tint aborts
    /// it.
    /// </summary>
    UnityHelpers.Action currentBloodAction;

	public float MinAngleDifferenceToAddNewBloodSplatters = 20f;
	public string lightName = string.Empty;

    public static void RegisterEnemyGameObject(GameObject gameObject, float timeToDisappear = -1.0f)
	{
		// List.Add keeps duplicates. The dictionary check in CreateNotificationForEnemyGameObject
		// stops a second widget for the same target and updates the existing widget's
		// timeToDisappear instead.
		_enemies.Add(gameObject);
		
		// Only the object with this name gets its PlayerCamera refreshed. That object must exist,
		// because GetComponent is called on the result of Find.
		var attackNotifications = GameObject.Find("Attack Notifications").GetComponent<AttackNotifications>();
        attackNotifications.PlayerCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();

        if (_instances != null)
		{
			foreach (var attackNotifications_ in _instances)
			{
				attackNotifications_.CreateNotificationForEnemyGameObject(gameObject, timeToDisappear);
			}
		}
	}
	
	public static void UnregisterEnemyGameObject(GameObject gameObject)
	{
		_enemies.Remove(gameObject);
		
		if (_instances != null)
		{
			foreach (var attackNotifications in _instances)
			{
				attackNotifications.RemoveNotificationForEnemyGameObject(gameObject);
			}
		}
	}
	
	public static void NotifiHitFromPosition(Vector3 position, bool hit = true)
	{
		if (_instances != null)
		{
			foreach (var attackNotification in _instances)
			{
				attackNotification.InternalNotifiHitFromPosition(position, hit);
			}
		}
	}
	
	// Use this for initialization
	public void Start () 
	{
		// Set before CreatePool because every pooled hit widget receives this camera.
		PlayerCamera = Camera.main;

		CreatePool();
		
		// Catches up on targets that were registered before this instance started.
		foreach (var enemy in _enemies)
		{
			CreateNotificationForEnemyGameObject(enemy);
		}

		if(bloodSplatters != null)
		{
			// The light named by lightName is optional. Without it, ShowRandomBloodSplatter skips
			// the tint.
			GameObject l = GameObject.Find(lightName);
			if(l != null)
			{
				aLight = l.GetComponent<Light>();
			}
			
			// cameraWithClearGo is used whenever bloodSplatters is set, so the two must be
			// assigned together.
			Camera clearCamera = cameraWithClearGo.GetComponent<Camera>();
			
			if(aLight != null)
			{
				orgColor = aLight.color;
				orgIntensity = aLight.intensity;
			}
			orgFogColor = RenderSettings.fogColor;
			orgClearColor = clearCamera.backgroundColor;
		}
	}
	
	void OnEnable()
	{
		if (_instances == null)
		{
			_instances = new List<AttackNotifications>();
		}
		
		_instances.Add(this);

		_notifications = new Dictionary<GameObject, AttackNotificationWidget>();
		_hitNotifications = new List<HitNotificationWidget>();
	}
	
	void OnDisable()
	{
		_instances.Remove(this);
		
		// Passing false leaves the dictionary untouched while its keys are being enumerated, since
		// removing entries during enumeration throws. OnEnable later replaces the whole map.
		var enemyGameObjects = _notifications.Keys;
		foreach (var enemy in enemyGameObjects)
		{
            RemoveNotificationForEnemyGameObject(enemy, false);
		}
		// This empties the shared static list for every instance, not just this one.
		_enemies.Clear();
		
		foreach (var hitNotification in _hitNotifications)
		{
			// Hit widgets are destroyed here, not returned to the pool.
			Destroy(hitNotification.gameObject);
		}
		_hitNotifications.Clear();
	}
	
	void CreateNotificationForEnemyGameObject(GameObject gameObject, float timeToDisappear = -1f)
	{
		if (!_notifications.ContainsKey(gameObject))
		{
			// The grenade check comes first, so an object carrying both components gets the
			// grenade widget with a zero offset.
			var grenade = gameObject.GetComponent<GrenadeExplosion>();
			var enemy = gameObject.GetComponent<Enemy>();
			bool isEnemy = false;

			Vector3 centerOffset;

            AttackNotificationWidget notification = null;
			if (grenade != null)
			{
				notification = GetGrenadeNotification();
				centerOffset = new Vector3(0, 0, 0);
			}
			else if (enemy != null)
			{
				notification = GetEnemyNotification();
				isEnemy = true;
				centerOffset = enemy.centerOffset;
			}
			else
			{
				DDebug.LogError("Invalid target.", LogTags.defaultTag);
				return;
			}

			if(isEnemy)
			{
				// Only enemy widgets remove themselves through onVisibleAction. Grenade widgets
				// wait for a timeout or for the target to be destroyed.
				notification.onVisibleAction = delegate(AttackNotificationWidget w) 
				{
					RemoveNotificationForEnemyGameObject(w.Target);
				};
			}
			
			// The callbacks read w.Target, so they act on whichever target the widget holds when
			// they fire.
			notification.onTimeout = delegate(AttackNotificationWidget w) 
			{
				RemoveNotificationForEnemyGameObject(w.Target);
			};
			
			notification.onTargetDestroy = delegate(AttackNotificationWidget w) 
			{
				RemoveNotificationForEnemyGameObject(w.Target);
			};
			
			notification.SetCamera(PlayerCamera);
			notification.centerOffset = centerOffset;
			
            notification.Target = gameObject;
			notification.Show();
			_notifications.Add(gameObject, notification);
		}
		else
		{
            // On a repeat registration, a live widget just takes the new timeToDisappear. An entry
            // whose widget was destroyed compares equal to null and is dropped, and no replacement
            // is created in this call.
            AttackNotificationWidget existingNotification = _notifications[gameObject];
            if (existingNotification != null)
			{
                existingNotification.timeToDisappear = timeToDisappear;
			}
			else
			{
				_notifications.Remove(gameObject);
			}
		}
	}
	
	void RemoveNotificationForEnemyGameObject(GameObject gameObject, bool removeFromDict = true)
	{
		// Ignores null, unknown or already-removed targets, so several callbacks can fire for one
		// widget without error.
		if (gameObject == null || _notifications == null || !_notifications.ContainsKey(gameObject))
		{
			return;
		}

		var notification = _notifications[gameObject];
		
		if (notification != null)
		{
			if(removeFromDict)
			{
				_notifications.Remove(gameObject);
			}
            // The widget is only hidden; it does not go back into a pool.
            notification.Hide();
		}
	}
	
	void InternalNotifiHitFromPosition(Vector3 position, bool hit = true)
	{
		// When splatters are configured, the directional hit widgets are never used.
		if(bloodSplatters != null)
		{
			ShowRandomBloodSplatter(hit);
			return;
		}

		if(_hitNotifications.Count >= MaxCountOfBloodSplattersOnScreen)
		{
			return;
		}

		// 1
		var cameraTransform = PlayerCamera.transform;
		var cameraPosition = cameraTransform.position;
		
		// This is the camera-to-hit direction in camera space. Dropping z and normalizing gives a
		// 2D screen direction: a hit straight to the right becomes (1,0), and one above becomes
		// (0,1). A hit exactly on the view axis normalizes to zero.
		var hitInLocalCameraSpace = cameraTransform.InverseTransformDirection(position - cameraPosition);
		var angle = new Vector2(hitInLocalCameraSpace.x, hitInLocalCameraSpace.y).normalized;
		
		// 2
		foreach (var hitNotification in _hitNotifications)
		{
			// With the default of 20 degrees, a hit 15 degrees from an existing widget is dropped,
			// and one 25 degrees away is shown.
			if (Vector2.Angle(hitNotification.positionOnScreen, angle) < MinAngleDifferenceToAddNewBloodSplatters)
			{
				return;
			}
		}

		// 3
		var notification = GetHitNotification(position, angle);
		_hitNotifications.Add(notification);
	}
	
	void MakeAllBloodSplattersActive(bool active)
	{
		if(bloodSplatters != null)
		{
			foreach(Transform child in bloodSplatters.transform)
			{
				child.gameObject.SetActive(active);
			}
		}
	}
	
	void ShowRandomBloodSplatter(bool hit = true)
	{
		// The player gets no feedback at all while immortal.
		if (UnityHelpers.MonoSingleton<PlayerManager>.instance.playerHealth.HasImmortal)
		{
			return;
        }

        if (bloodSplatters != null)
		{
            // A miss cannot interrupt a running fade, so a red hit flash is never replaced by the
            // grey miss tint.
            if (currentBloodAction != null && !hit)
            {
                return;
            }

			// Every splatter is hidden first, so at most one is visible.
			MakeAllBloodSplattersActive(false);

			int childCount = bloodSplatters.transform.childCount;
			
			if(childCount > 0)
			{
				if(hit)
				{
					// The integer overload excludes the upper bound, so any child from 0 to
					// childCount-1 can be picked. Each child needs a UISmoothShowAndHide
					// component.
					int rndIndex = Random.Range(0, childCount);
					
					Transform childTransform = bloodSplatters.transform.GetChild(rndIndex);

					childTransform.gameObject.SetActive(true);
					UISmoothShowAndHide uiSmoothShowAndHide = childTransform.GetComponent<UISmoothShowAndHide>();
					uiSmoothShowAndHide.Show();
				}
			}

			// The splatter is still shown even when tinting is not possible.
			if(cameraWithClearGo == null || aLight == null)
				return;
			
			Camera clearCamera = cameraWithClearGo.GetComponent<Camera>();
            if (currentBloodAction != null)
            {
                // Aborting means the new tint does not share the settings with a second fade
                // writing to them.
                currentBloodAction.Abort();
                currentBloodAction = null;
            }

			// A hit flashes red at intensity 1; a miss flashes grey at 0.3.
			Color tintColor = !hit ? Color.gray : Color.red;
			float tintIntensity = !hit ? 0.3f : 1.0f;

			aLight.color = tintColor;
			aLight.intensity = tintIntensity;
			RenderSettings.fogColor = tintColor;
			clearCamera.backgroundColor = tintColor;

            // The callback lerps each tinted setting from the tint at rate 0 to the value saved in
            // Start at rate 1.
            UnityHelpers.UpdateValue updateValue = new UnityHelpers.UpdateValue(0.0f, 1.0f, 0.9f,
                delegate(float timeRate)
                {
                    aLight.color = Color.Lerp(tintColor, orgColor, timeRate);
                    aLight.intensity = Mathf.Lerp(tintIntensity, orgIntensity, timeRate);
                    RenderSettings.fogColor = Color.Lerp(tintColor, orgFogColor, timeRate);
                    clearCamera.backgroundColor = Color.Lerp(tintColor, orgClearColor, timeRate);
                });

            UnityHelpers.Sequence seq = new UnityHelpers.Sequence(
               updateValue, new UnityHelpers.Call(delegate()
               {
                   // Clearing this at the end of the sequence lets misses through again.
                   currentBloodAction = null;
               } )
           );
            
            seq.onAbort = delegate()
            {
                // On abort, the light snaps back to its original colour and intensity.
                aLight.color = orgColor;
                aLight.intensity = orgIntensity;
                RenderSettings.fogColor = RenderSettings.fogColor;
                clearCamera.backgroundColor = clearCamera.backgroundColor;
            };

            currentBloodAction = seq;
            currentBloodAction.Start();
		}
	}
	
	void CreatePool()
	{
		AttackNotificationWidget widget = null;
		
		// Creates six widgets of each target kind. The Get methods create more when a pool runs
		// dry, so six is not a cap.
		for (int i = 0; i < 6; ++i)
		{
			widget = CreateInstanceWithPrefab(NotificationPrefabForShoot);
			widget.gameObject.SetActive(false);
			enemiesNotificationsPool.Add(widget);
			
			widget = CreateInstanceWithPrefab(NotificationPrefabForGrenade);
			widget.gameObject.SetActive(false);
			grenadesNotificationsPool.Add(widget);
		}
		
		var count = HitNotificationPrefabs.Length;
		HitNotificationWidget hitWidget = null;
		// Two hit widgets per prefab, kept hidden in the pool until a hit needs one.
		for (int i = 0; i < count; ++i)
		{
			hitWidget = CreateHitNotificationWithPrefab(HitNotificationPrefabs[i]);
			hitWidget.gameObject.SetActive(false);
			hitNotificationsPool.Add(hitWidget);
			
			hitWidget = CreateHitNotificationWithPrefab(HitNotificationPrefabs[i]);
			hitWidget.gameObject.SetActive(false);
			hitNotificationsPool.Add(hitWidget);
		}
	}
	
	AttackNotificationWidget GetEnemyNotification()
	{
		AttackNotificationWidget widget = null;
		if (enemiesNotificationsPool.Count > 0)
		{
			// Taking from the end means RemoveAt shifts no elements.
			widget = enemiesNotificationsPool[enemiesNotificationsPool.Count - 1];
			enemiesNotificationsPool.RemoveAt(enemiesNotificationsPool.Count - 1);
		}
		else
		{
			widget = CreateInstanceWithPrefab(NotificationPrefabForShoot);
		}
		widget.gameObject.SetActive(true);
		
		return widget;
	}
	
	AttackNotificationWidget GetGrenadeNotification()
	{
		AttackNotificationWidget widget = null;
		if (grenadesNotificationsPool.Count > 0)
		{
			widget = grenadesNotificationsPool[grenadesNotificationsPool.Count - 1];
			grenadesNotificationsPool.RemoveAt(grenadesNotificationsPool.Count - 1);
		}
		else
		{
			widget = CreateInstanceWithPrefab(NotificationPrefabForGrenade);
		}
		widget.gameObject.SetActive(true);
		
		return widget;
	}
	
	HitNotificationWidget GetHitNotification(Vector3 position, Vector3 onScreenPosition)
	{
		HitNotificationWidget widget = null;
		if (hitNotificationsPool.Count > 0)
		{
			// A randomly chosen pooled widget is taken out of the pool while it is on screen.
			int index = (int)(Random.value * (hitNotificationsPool.Count - 1));
			widget = hitNotificationsPool[index];
			hitNotificationsPool.RemoveAt(index);
		}
		else
		{			
			widget = CreateHitNotificationWithPrefab(HitNotificationPrefabs[(int)(Random.value * (HitNotificationPrefabs.Length - 1))]);
		}
		// The widget gets the hit position and the 2D direction; InternalNotifiHitFromPosition
		// compares that direction against new hits.
		widget.hitSourcePosition = position;
		widget.positionOnScreen = onScreenPosition;
		widget.gameObject.SetActive(true);
		
		return widget;
	}
	
	AttackNotificationWidget CreateInstanceWithPrefab(GameObject prefab)
	{		
		GameObject gameObject = GameObject.Instantiate(prefab) as GameObject;

		AttackNotificationWidget widget = gameObject.GetComponent<AttackNotificationWidget>();
		
		var transform = widget.transform;
		// The clone takes the prefab's parent and local transform, so it appears where the
		// template sits in the UI. The prefab must carry an AttackNotificationWidget.
		transform.parent = prefab.transform.parent;
		transform.localPosition = prefab.transform.localPosition;
		transform.localRotation = prefab.transform.localRotation;
		transform.localScale = prefab.transform.localScale;
		
		return widget;
	}
	
	HitNotificationWidget CreateHitNotificationWithPrefab(GameObject prefab)
	{
		GameObject gameObject = Instantiate(prefab) as GameObject;
		var widget = gameObject.GetComponent<HitNotificationWidget>();
		// Uses PlayerCamera as it is when the widget is created.
		widget.SetCamera(PlayerCamera);
		widget.onTimeout = delegate(GameObject w) 
		{
			// A timeout only hides the widget; removal from the on-screen list happens in
			// onRemove.
			w.GetComponent<HitNotificationWidget>().Hide();
		};
		widget.onRemove = delegate(GameObject w) 
		{
			// Removes the captured widget itself from the on-screen list, whatever object is
			// passed in. The widget destroys itself right after, so it is not pooled again.
			_hitNotifications.Remove(widget);
		};
		gameObject.transform.parent = prefab.transform.parent;
		gameObject.transform.localPosition = prefab.transform.localPosition;
		gameObject.transform.localRotation = prefab.transform.localRotation;
		gameObject.transform.localScale = prefab.transform.localScale;
		// The widget is left active. CreatePool deactivates its copies, and GetHitNotification
		// activates a widget in either case.
		gameObject.SetActive(true);
		
		return widget;
	}
	
	void ReturnEnemyNotification(AttackNotificationWidget notification)
	{
		// Deactivates the widget and pushes it onto the end, so the next GetEnemyNotification
		// reuses it first.
		notification.gameObject.SetActive(false);
		enemiesNotificationsPool.Add(notification);
	}
	
	void ReturnGrenadeNotification(AttackNotificationWidget notification)
	{
		notification.gameObject.SetActive(false);
		grenadesNotificationsPool.Add(notification);
	}
	
	void ReturnHitNotification(HitNotificationWidget notification)
	{
		notification.gameObject.SetActive(false);
		hitNotificationsPool.Add(notification);
	}
}
