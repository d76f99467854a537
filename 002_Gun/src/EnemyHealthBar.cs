/*
 * Positions a pooled NGUI health bar over one assigned enemy and animates it. The owning manager
 * calls Refresh every frame. Refresh projects the enemy's offset position through the game camera
 * into screen space and back through the UI camera. It shows the bar while the bar is wanted or
 * the enemy is targeted, and smooths the slider toward the enemy's health fraction. A bar stays
 * bound until its enemy is deactivated, or has died and the hide countdown has run out; it then
 * drains, fades and deactivates itself. AssignEnemy binds a living enemy and seeds the values that
 * HealthHasChanged compares against.
 */
using System;
using JsonFx.Json;
using UnityEngine;
using UnityHelpers;

public class EnemyHealthBar : MonoBehaviour {

	public UISlider slider;
	public Camera gameCamera;
	public Camera uiCamera;
	public AimingUpgradeSet crosshair;

	public UILabel enemyNameLabel;
	public FlagTexture flagTexture;
	public UISprite icon;

	/// <summary>
	/// Animator parameter hashes are computed once, so the per-frame SetBool and SetTrigger calls
	/// skip string lookups.
	/// </summary>
	private readonly int showAnimHash = Animator.StringToHash("Show");
	private readonly int damageTakeAnimHash = Animator.StringToHash("DamageTaken");

	private UIWidget widget;
	private Animator animator;
	private Enemy enemy;
	private float currentHealth;  //local simulation of current enemy's hp
	private float targetHealth;  //hp according to enemy
	private float healthBarSpeed = 0f;
	private float hideDelayCountdown = 0f;

	/// <summary>
	/// When true, the bar shows whenever the enemy is in front of the camera; the global show/hide
	/// events and AssignEnemy set it.
	/// </summary>
	private bool dontHide;

	private const float smoothTime = 0.1f, hideDelay = 0.3f, hideAfterDeathDelay = 0.05f;
	
	public Enemy Enemy {get {return enemy;}}
	
	public struct Events
	{
		public const string SHOW_ALL_HEALTHBARS = "EnemyHealthBar.ShowAllHealthbars";
		public const string HIDE_ALL_HEALTHBARS = "EnemyHealthBar.HideAllHealthbars";
	}
	
	
	void Awake()
	{
		SetFlagAttached(false, string.Empty);
		animator = GetComponent<Animator>();
		widget = GetComponent<UIWidget>();
	}
	
	
	void Start()
	{
		Evt.Register(Events.SHOW_ALL_HEALTHBARS, ShowHealthBar);
		Evt.Register(Events.HIDE_ALL_HEALTHBARS, HideHealthBar);
	}
	
	void OnDestroy()
	{
		Evt.Unregister(Events.SHOW_ALL_HEALTHBARS, ShowHealthBar);
		Evt.Unregister(Events.HIDE_ALL_HEALTHBARS, HideHealthBar);
	}
	
	private void ShowHealthBar()
	{
		dontHide = true;
	}
	
	private void HideHealthBar()
	{
		dontHide = false;
	}
	
	public void Refresh(EnemyHealthBarManager manager)
	{
		// The countdown runs every frame, even when no enemy is bound, and goes negative once it
		// expires.
		hideDelayCountdown -= Time.deltaTime;

		if(enemy != null)
		{
			if(!enemy.gameObject.activeSelf)
			{
				enemy = null;
				return;
			}
			
			if(enemy.currentHp > 0f)
			{
				var screenposition = gameCamera.WorldToScreenPoint(enemy.transform.position + enemy.healthBarPositionOffset);
				// A z of 1 or less means the point is behind the camera or within 1 unit of it, so
				// dontHide alone does not force the bar visible.
				bool infrontOfTheCamera = screenposition.z > 1f;

				transform.position = uiCamera.ScreenToWorldPoint(new Vector3(screenposition.x, screenposition.y, 2f));
				// This parses as (in front and dontHide) or targeted, so the crosshair target
				// keeps the bar up even behind the camera. Each visible frame rearms the 0.3 s
				// hide delay.
				if(infrontOfTheCamera && dontHide || crosshair.TargetedEnemy == enemy)
				{
					hideDelayCountdown = hideDelay;
					animator.SetBool(showAnimHash, true);
				}
				else if(hideDelayCountdown < 0)
				{
					animator.SetBool(showAnimHash, false);
				}

				if(HealthHasChanged)
				{
					hideDelayCountdown = hideAfterDeathDelay;
					targetHealth = enemy.currentHp;
					animator.SetTrigger(damageTakeAnimHash);
				}

				// Example: Hp 100 and currentHp 40 give a target of 0.4, approached with a
				// smoothing time of 0.1 s.
				slider.value = Mathf.SmoothDamp(slider.value, enemy.currentHp / enemy.Hp, ref healthBarSpeed, smoothTime);
				// This reactivates a bar that deactivated itself while it was unassigned.
				gameObject.SetActive(true);
			}
			else
			{
				if(HealthHasChanged)
				{
					targetHealth = enemy.currentHp;
					animator.SetTrigger(damageTakeAnimHash);
				}

				// Aiming slightly below zero lets SmoothDamp reach empty in finite time, instead
				// of only approaching it.
				slider.value = Mathf.SmoothDamp(slider.value, -0.1f, ref healthBarSpeed, smoothTime);
				if(hideDelayCountdown < 0)
				{
					animator.SetBool(showAnimHash, false);
					enemy = null;
				}
			}
		}
		else
		{
			slider.value = Mathf.SmoothDamp(slider.value, -0.1f, ref healthBarSpeed, smoothTime);

			// The manager treats a null enemy as a free bar at once; here the bar only waits for
			// the hide animation to fade the widget before deactivating.
			if(widget.alpha < hideAfterDeathDelay)
			{
				//Pool
				gameObject.SetActive(false);
			}
			else
			{
				animator.SetBool(showAnimHash, false);
			}
		}
	}

	public void SetFlagAttached(bool value, string countryISOCode = "")
	{
		if(flagTexture == null || (value && countryISOCode == string.Empty))
		{
			return;
		}

		flagTexture.gameObject.SetActive(value);

		if(value)
		{
			flagTexture.SetFlagByISOCode(countryISOCode);
		}

		AlignNameLabel();
	}

	public void SetRevengeIconAttached(bool value)
	{
		if(icon == null)
		{
			return;
		}

		icon.gameObject.SetActive(value);
		AlignNameLabel();
	}

	public void SetEnemyName(string name)
	{
		enemyNameLabel.text = name;
	}

	/// <summary>
	/// Dead enemies are ignored, and the bar's current binding stays unchanged.
	/// </summary>
	public void AssignEnemy(Enemy enemy, bool dontHide)
	{
		if(enemy.alive)
		{
			this.enemy = enemy;
			this.dontHide = dontHide;
			if(String.IsNullOrEmpty(enemy.customHealthBarName))
			{
				SetEnemyName(EnemyNameRandomizer.NextRandomName);
			}
			else
			{
				SetEnemyName(enemy.customHealthBarName);
			}

			// Enemy.currentBossHp is shared across instances and written by the hit code, so a
			// persistent boss's bar starts at its remaining hp rather than full.
			if(enemy.persistentBossHp)
			{
				currentHealth = Enemy.currentBossHp;
				targetHealth = Enemy.currentBossHp;
				slider.value = Enemy.currentBossHp / enemy.Hp;
			}
			else
			{
				if(MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.pvp_sniper)
				{
					currentHealth = 10f;
					targetHealth = 10f;	
				}
				else
				{	
					currentHealth = enemy.Hp;
					// Seeding targetHealth with the live hp keeps HealthHasChanged false until new
					// damage arrives.
					targetHealth = enemy.currentHp;
				}
				slider.value = 1f;
			}
		}
	}

	/// <summary>
	/// Differences of 0.5 hp or less are ignored. This reads enemy, so it needs an enemy bound.
	/// </summary>
	bool HealthHasChanged {get{return Mathf.Abs(targetHealth - enemy.currentHp) > 0.5f;}}

	/// <summary>
	/// Example: a flag 40 wide shifts the label to x = 24, and an icon 30 wide shifts it to x =
	/// -19. With both or neither shown, the label is centered at 0.
	/// </summary>
	void AlignNameLabel()
	{
		Vector3 localPosition = enemyNameLabel.transform.localPosition;
		if(flagTexture.gameObject.activeSelf && icon.gameObject.activeSelf)
		{
			localPosition.x = 0;
		}
		else if(flagTexture.gameObject.activeSelf)
		{
			localPosition.x = Mathf.Round((flagTexture.width + 8f) / 2f);
		}
		else if(icon.gameObject.activeSelf)
		{
			localPosition.x = Mathf.Round((-icon.width - 8f) / 2f);
		}
		else
		{
			localPosition.x = 0;
		}

		enemyNameLabel.transform.localPosition = localPosition;
	}
}
