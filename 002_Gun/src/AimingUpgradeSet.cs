/*
 * Draws a four-piece crosshair whose pieces are pushed outward from the centre by the larger of a
 * recoil-driven and a movement-driven spread, scaled by the current weapon's accuracy. Weapon
 * parameters are read from PlayerManager's PlayerWeapon, either at once or after its
 * initialization event, and again on every weapon switch. Update redraws only after that first
 * read. Setting TargetedEnemy turns the crosshair red for enemies and assigns a health bar to
 * enemies and allies. Sniper rifles hide the crosshair.
 */
using UnityEngine;
using UnityHelpers;

public class AimingUpgradeSet : MonoBehaviour {

	public AnimationCurve sightSizeCurve, 
												movementSightSizeCurve;

	public float Recoil, Movement, 
												MovementDecrease = 0.012f;

	public GameObject left, right, top, down;
	public UISprite[] aimSprites;
	public EnemyHealthBarManager enemyHealthBars, allyHealthBars;

	PlayerWeapon _playerWeapon;	
	bool _alert = false;
	float _currWeaponAccuracy = -1, 
				_minSize, 
				_maxSizeIncrease;

	Enemy _targetedEnemy = null;
	bool _update = false;

	void Start () {
		left.transform.localPosition = new Vector3(-_minSize, 0, 0);
		right.transform.localPosition = new Vector3(_minSize, 0, 0);
		top.transform.localPosition = new Vector3(0, _minSize, 0);
		down.transform.localPosition = new Vector3(0, -_minSize, 0);

		// Replaces any array set in the inspector, in the fixed order top, right, down, left.
		aimSprites = new UISprite[4];

		aimSprites[0] = top.GetComponent<UISprite>();
		aimSprites[1] = right.GetComponent<UISprite>();
		aimSprites[2] = down.GetComponent<UISprite>();
		aimSprites[3] = left.GetComponent<UISprite>();

		_playerWeapon = MonoSingleton<PlayerManager>.instance.playerWeapon;

		if (_playerWeapon == null)
		{
			DDebug.LogError("Cant get accuracy for curr weapon because PlayerWeapon is null");
		}
		else if (!_playerWeapon.Initialized)
		{
			// The weapon is not ready yet, so per-frame updates stay off until
			// OnPlayerWeaponInitialized reads its parameters.
			Evt.Register("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
		}
		else 
		{
			SetWeaponParams();
			_update = true;
		}
		
		Evt.Register<string>("PlayerWeapon.WeaponSwitch", OnWeaponSwitch);
	}

	public void OnDestroy()
	{
		Evt.Unregister("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
		Evt.Unregister<string>("PlayerWeapon.WeaponSwitch", OnWeaponSwitch);
	}

	void OnPlayerWeaponInitialized() 
	{	
		// Unregisters itself so a repeated initialization event does not run the setup twice.
		Evt.Unregister("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
		SetWeaponParams();
		_update = true;
	}

	void OnWeaponSwitch(string weaponKey) 
	{
		SetWeaponParams();
	}

	void SetWeaponParams() 
	{
		// if its a sniper don't show cross hair
		Show(_playerWeapon.CurrentWeapon.category != GearItem.GearItemCategory.SNIPER_RIFLE);

		_currWeaponAccuracy = _playerWeapon.CurrentWeapon.Accuracy;
		_minSize = _playerWeapon.CurrentWeapon.recoilParameters.sightMinSize;
		_maxSizeIncrease = _playerWeapon.CurrentWeapon.recoilParameters.sightMaxSizeIncrease;

		AdjustCrosshair();
	}

	void Update () 
	{
		if (_update)
		{
			// Redraws only while either spread input is positive. Recoil is not reduced here, only
			// Movement.
			if (Recoil > 0 || Movement > 0)
			{
				AdjustCrosshair();
			}

			if (Movement > 0)
			{
				// Linear decay per second: with the default MovementDecrease of 0.012, a Movement
				// of 0.06 reaches zero after 5 seconds. The subtraction is not clamped, so
				// Movement can end slightly below zero, which stops the redraws.
				Movement -= MovementDecrease * Time.deltaTime;
			}
		}
	}

	void AdjustCrosshair() 
	{
		// Each curve maps its input to a spread factor, and the larger of the two wins.
		float size = Mathf.Max(sightSizeCurve.Evaluate(Recoil), movementSightSizeCurve.Evaluate(Movement));

		// Accuracy scales the whole offset, minimum gap included. For example, with _minSize 10,
		// size 0.5, _maxSizeIncrease 20 and accuracy 1.2, the left piece sits at -(10 + 0.5 × 20)
		// × 1.2 = -24.
		left.transform.localPosition = new Vector3(-_minSize - size * _maxSizeIncrease, 0, 0) * _currWeaponAccuracy;
		right.transform.localPosition = new Vector3(_minSize + size * _maxSizeIncrease, 0, 0) * _currWeaponAccuracy;
		top.transform.localPosition = new Vector3(0, _minSize + size * _maxSizeIncrease, 0) * _currWeaponAccuracy;
		down.transform.localPosition = new Vector3(0, -_minSize - size * _maxSizeIncrease, 0) * _currWeaponAccuracy;
	}

	public void Show(bool show = true) 
	{
		float alpha = show ? 1 : 0;

		// Relies on aimSprites having been filled in Start.
		for (int i = 0; i < aimSprites.Length; ++i) {
			aimSprites[i].alpha = alpha;
		}  
	}

	public Enemy TargetedEnemy
	{
		get { return _targetedEnemy; }
		set
		{
			// The target is forced to null when the weapon is missing or not initialized, or when
			// a sniper rifle is not zoomed, so the crosshair cannot flag a target in those cases.
			if (_playerWeapon == null || !_playerWeapon.Initialized ||
			 (_playerWeapon.CurrentWeapon.category == GearItem.GearItemCategory.SNIPER_RIFLE && !_playerWeapon.IsInZoomMode))
			{
				value = null;
			}


			_targetedEnemy = value;

			if (_targetedEnemy != null)
			{
				// Only enemies turn the crosshair red. Allies get a health bar but no alert, and
				// other types get neither.
				if (_targetedEnemy.type == Enemy.Type.enemy)
				{
					Alert = true;
					enemyHealthBars.AssignHealthBar(_targetedEnemy, false);
				}
				else if (_targetedEnemy.type == Enemy.Type.ally)
				{
					Alert = false;
					allyHealthBars.AssignHealthBar(_targetedEnemy, false);
				}
				else 
				{
					Alert = false;
				}
			}
			else 
			{
				Alert = false;
			}
		}
	}

	public bool Alert 
	{
		get 
		{
			return _alert;
		}

		private set 
		{
			_alert = value;

			// Until the weapon is initialized only the flag is stored, and the sprite colours stay
			// unchanged.
			if (_playerWeapon != null && _playerWeapon.Initialized)
			{
				if (_playerWeapon.CurrentWeapon.category != GearItem.GearItemCategory.SNIPER_RIFLE)
				{
					if (_alert)
					{
						for (int i = 0; i < aimSprites.Length; ++i) {
							aimSprites[i].color = Color.red;
						}  
					}
					else 
					{
						for (int i = 0; i < aimSprites.Length; ++i) {			
							aimSprites[i].color = Color.white;
						}
					}
				}
				else 
				{
					for (int i = 0; i < aimSprites.Length; ++i) {			
						// Sniper rifles get fully transparent white whatever the alert state,
						// which keeps the crosshair hidden.
						aimSprites[i].color = new Color(1, 1, 1, 0);
					}
				}
			}
		}
	}
}
