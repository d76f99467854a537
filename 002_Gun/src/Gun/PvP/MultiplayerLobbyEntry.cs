/*
 * Shows one player slot in the PvP lobby list, which starts out waiting with a localized
 * placeholder and waiting colors. Callers fill it through SetPlayer, SetCountry, SetRank and the
 * weapon setter, and clear it with ResetSlot, whose effect depends on the lobby state held by
 * PhotonMultiplayerManager. Connection status sets the border and fill colors and drives the
 * loading animation's text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityHelpers;

namespace Gun.PvP
{
    public class MultiplayerLobbyEntry : MonoBehaviour
    {
        public enum PlayerConnectionStatus
        {
            READY,
            LOADING,
            DISCONNECTED
        }
        
        [SerializeField]
        private Image _flagIcon;

        [SerializeField]
        private Text _playerName;

        [SerializeField]
        private Text _playerStatus;

        [SerializeField]
        private Text _rank;

        [SerializeField]
        private Image _entryBorder;

        [SerializeField]
        private Image _entryFill;

        [SerializeField]
        private Image _primaryWeapon;

        [SerializeField]
        private Image _secondaryWeapon;

        [SerializeField]
        private Image _primaryWeaponGlow;

        [SerializeField]
        private Image _secondaryWeaponGlow;

        [SerializeField]
        private Color _borderReady;

        [SerializeField]
        private Color _fillReady;

        [SerializeField]
        private Color _borderWaiting;

        [SerializeField]
        private Color _fillWaiting;

        [SerializeField]
        private GameObject _waitingAnim;

        [SerializeField]
        private Gun.SimpleComponents.WaitingAnim _bigWaitingAnim;

        [SerializeField]
        private SimpleComponents.WaitingAnim _LoadingAnim;

        [SerializeField]
        private GameObject _Ready;

        /// <summary>
        /// True once SetPlayer has filled the slot; ResetSlot clears it only while the lobby is
        /// still waiting for players.
        /// </summary>
        private bool _isSet;
        /// <summary>
        /// Replaced in Awake by the localized waiting text with an ellipsis appended.
        /// </summary>
        private string placeholder = "Waiting...";

        public string PlayerName
        {
            get
            {
                return _playerName.text;
            }
        }

        public bool IsSet
        {
            get
            {
                return _isSet;
            }
        }

        /// <summary>
        /// Gives the slot its empty look: placeholder text, every icon hidden, the waiting
        /// animation on, the ready marker off and the waiting colors applied.
        /// </summary>
        private void Awake()
        {
            placeholder = Localization.Get("waiting", true) + "...";

            _playerName.text = placeholder;
            _rank.text = placeholder;

            _flagIcon.gameObject.SetActive(false);
            _primaryWeapon.gameObject.SetActive(false);
            _secondaryWeapon.gameObject.SetActive(false);
            _primaryWeaponGlow.gameObject.SetActive(false);
            _secondaryWeaponGlow.gameObject.SetActive(false);
            _waitingAnim.SetActive(true);
            _Ready.SetActive(false);

            _entryBorder.color = _borderWaiting;
            _entryFill.color = _fillWaiting;
        }

        public void SetCountry(string countryISOCode)
        {
            // Flag textures load from Resources at FlagTexture.FLAGS_PATH followed by the ISO
            // code; an unknown code leaves the flag hidden.
            Texture2D countryTexture = Resources.Load<Texture2D>(FlagTexture.FLAGS_PATH + countryISOCode);

            if (!countryTexture)
                return;
            _flagIcon.gameObject.SetActive(true);

            // Builds a sprite that covers the whole texture and uses the flag image's pivot.
            _flagIcon.sprite = Sprite.Create(
                countryTexture, 
                new Rect(0, 0, countryTexture.width, countryTexture.height), 
                _flagIcon.rectTransform.pivot);
        }

        public void SetRank(PvPRank rank)
        {
            _rank.text = rank.name;
            _rank.color = rank.color;
        }

        /// <summary>
        /// Marks the slot as taken and stops the small waiting animation; the local player's name
        /// is drawn in cyan and everyone else's in white.
        /// </summary>
        public void SetPlayer(string playerName, PlayerConnectionStatus status, bool isMe)
        {
            _playerName.text = playerName;
            SetPlayerConnectionStatus(status);
            _playerName.color = isMe ? Color.cyan : Color.white;
            _isSet = true;
            _waitingAnim.SetActive(false);
        }

        public string GetPlayer()
        {
            return _playerName.text;
        }

        public void ResetSlot()
        {
            // Relies on the order of LobbyState: states up to WAITING_FOR_PLAYERS free the slot
            // for a new player, while any later state keeps the name and shows the player as
            // disconnected.
            if (PhotonMultiplayerManager.Instance.currentGameState <= PhotonMultiplayerManager.LobbyState.WAITING_FOR_PLAYERS)
            {
                _isSet = false;
                _waitingAnim.SetActive(true);
                // Dots are trimmed from the localized text before it is passed to the big waiting
                // animation.
                _bigWaitingAnim.StartAnimation(Localization.Get("waiting", true).Trim(new char[] { '.' }));
                _playerName.text = placeholder;
                _playerStatus.text = placeholder;
                _rank.text = placeholder;

                _flagIcon.gameObject.SetActive(false);
                _primaryWeapon.gameObject.SetActive(false);
                _secondaryWeapon.gameObject.SetActive(false);
                _primaryWeaponGlow.gameObject.SetActive(false);
                _secondaryWeaponGlow.gameObject.SetActive(false);
            }
            else
            {
                SetPlayerConnectionStatus(PlayerConnectionStatus.DISCONNECTED);
            }
        }

        public void HideSlot()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// READY hides the status text and shows the ready marker; LOADING and DISCONNECTED keep
        /// the status text and only recolor it.
        /// </summary>
        private void SetPlayerConnectionStatus(PlayerConnectionStatus status)
        {
            switch (status)
            {
                case PlayerConnectionStatus.READY:
                    _playerStatus.color = Color.green;

                    _entryBorder.color = _borderReady;
                    _entryFill.color = _fillReady;

                    _LoadingAnim.StopAnimation(Localization.Get("ready", true).ToUpper());
                    _Ready.SetActive(true);
                    _playerStatus.gameObject.SetActive(false);
                    break;
                case PlayerConnectionStatus.LOADING:
                    _playerStatus.color = Color.yellow;
                    _entryBorder.color = _borderWaiting;
                    _entryFill.color = _fillWaiting;
                    _LoadingAnim.StartAnimation(Localization.Get("loading", true).Trim(new char[] { '.' }));
                    break;
                case PlayerConnectionStatus.DISCONNECTED:
                    _playerStatus.color = Color.red;
                    // DISCONNECTED leaves the border and fill colors unchanged.
                    _LoadingAnim.StopAnimation(Localization.Get("disconnected", true).ToUpper());
                    break;
                // Reached only by values outside the three named members, such as a cast integer.
                default:
                    _playerStatus.color = Color.white;
                    _entryBorder.color = _borderWaiting;
                    _entryFill.color = _fillWaiting;
                    break;

            }
        }

        /// <summary>
        /// If either preview image is already active the call is ignored, so previews that were set
        /// earlier stay in place.
        /// </summary>
        public void SetPrimaryAndSeconadryWeapon(string infoPrimaryWeapon, string infoPrimarySkin, string infoSecondaryWeapon, string infoSecondarySkin)
        {
            if (_primaryWeapon.IsActive())
                return;

            if (_secondaryWeapon.IsActive())
                return;

            SetWeaponPreview(infoPrimaryWeapon, infoPrimarySkin, _primaryWeapon, _primaryWeaponGlow);
            SetWeaponPreview(infoSecondaryWeapon, infoSecondarySkin, _secondaryWeapon, _secondaryWeaponGlow);
        }

        private void SetWeaponPreview(string weaponKey, string weaponSkinKey, Image weaponImage, Image glowImage)
        {
            // Looks up the weapon and its skin by key, then requests a small icon with glow for
            // the skin's in-game material.
            WeaponItem weaponItem = EquipmentManager.Instance.GetWeaponByItemKey(weaponKey);
            WeaponSkin weaponSkin = weaponItem.GetSkinWithId(weaponSkinKey);

            MonoSingleton<GearPreviewMeister>.instance.GetGearIcon(weaponItem, weaponSkin.inGameMaterialName, GearIconMode.SmallResolution | GearIconMode.Glow, delegate(Texture2D weapon, Texture2D glow)
            {
                // A null weapon texture leaves both images hidden; the glow image is shown only
                // when a glow texture is returned.
                if (weapon == null)
                {
                    return;
                }

                weaponImage.gameObject.SetActive(true);
                // The sprite covers the whole texture and uses a zero pivot.
                weaponImage.sprite = Sprite.Create(weapon, new Rect(0f, 0f, (float)weapon.width, (float)weapon.height), Vector3.zero);

                if (glow != null)
                {
                    glowImage.gameObject.SetActive(true);
                    glowImage.sprite = Sprite.Create(glow, new Rect(0f, 0f, (float)glow.width, (float)glow.height), Vector3.zero);
                }
            }, null);
        }
    }
}
