/*
 * Fills one scoreboard row with position, nickname, score, flag, medal count and, when a skin
 * matches, a weapon icon. Awake stores the base background color that SetData needs. Rows 1 to 3
 * count their medals up from 0 with staggered delays, and the other rows show the text at once.
 * Even positions get a darker background. colorVal picks the nickname color and the killer marker:
 * 0 white, 1 white with the marker, 2 yellow, 3 cyan.
 */
using UnityEngine;
using UnityHelpers;

public class PvPScoreEntry : MonoBehaviour {
	#region Public Fields
	[SerializeField]
	private UILabel _position;
	[SerializeField]
	private FlagTexture _flagIcon;
	[SerializeField]
	private UILabel _nickname;
	[SerializeField]
	private UILabel _score;
	[SerializeField]
	private UISprite _backgroundSprite;
	[SerializeField]
	private UILabel _medals;
	[SerializeField]
	private GameObject _killerMarker;
	[SerializeField]
	private GameObject _WeaponContainer;
	#endregion

	#region Private Fields
	private Color backgroundStartColor;
	private Color darkerBgColor;
	#endregion

	#region Public Methods
	void Awake() {
		backgroundStartColor = _backgroundSprite.color;
		// Multiplying by gray halves the RGB values and leaves alpha at 1.
		darkerBgColor = backgroundStartColor * Color.gray;
	}

	public void SetData(int position, string nickname, string score, string countryISOCode, WeaponItem primaryWeapon, string primarySkinKey, int colorVal = 0, string medals = "") {
		_position.text = position + ".";
		_nickname.text = nickname;
		_score.text = score;
		_flagIcon.SetFlagByISOCode(countryISOCode);

		if (_medals) {
			_medals.text = 0.ToString();

			// Row 1 starts counting after 0.7 s and row 3 after 2.1 s. medals must parse as an
			// integer here, which the default empty string does not.
			if (position < 4) {
				var medalCounter = _medals.gameObject.SafeComponent<UILabelCounter>();
				UnityHelpers.Delayed.Call(position * 0.7f, () => {
					medalCounter.CountFromTo(0, int.Parse(medals), 1.4f, 0.01f);
				}, gameObject);
			} else {
				_medals.text = medals;
			}

			// This row's medal label is cloned, reparented to the UI root and named
			// "MedalsToAnimate", so it can be found by name.
			if (colorVal == 3) {
				var tempClon = NGUITools.AddChild(_medals.gameObject, _medals.gameObject);
				tempClon.GetComponent<UILabel>().text = medals;
				tempClon.transform.SetParent(_medals.root.transform);
				tempClon.name = "MedalsToAnimate";
			}            
		}

		if (primaryWeapon != null) {
			var skin = primaryWeapon.GetSkinWithId(primarySkinKey);
			if (skin) {
				var preview = UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(_WeaponContainer);
				preview.Display2DIcon(primaryWeapon, skin, GearIconMode.SmallResolution, 0.7f, 13);
			}
		}
		Color result = backgroundStartColor;
		if (position % 2 == 0) {
			result = darkerBgColor;
		}
		//Normal
		if (colorVal == 0) {
			_nickname.color = Color.white;
			_backgroundSprite.color = result;
			_killerMarker.SetActive(false);
		}

		//Killer
		if (colorVal == 1) {
			_backgroundSprite.color = result;
			_nickname.color = Color.white;
			_killerMarker.SetActive(true);
		}

		//Player
		if (colorVal == 2) {
			_nickname.color = Color.yellow;
			_backgroundSprite.color = result;
			_killerMarker.SetActive(false);
		}

		//Player
		if (colorVal == 3) {
			_nickname.color = Color.cyan;
			_backgroundSprite.color = result;
			_killerMarker.SetActive(false);
		}
	}
	#endregion
}
