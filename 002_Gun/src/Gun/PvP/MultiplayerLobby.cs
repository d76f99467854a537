/*
 * Drives the PvP lobby screen. On enable it moves the PvP mixer to its Calm snapshot, keeps the
 * device awake and running in the background, and hooks up the change-map and disconnect buttons
 * and the SHOW_NEXT_MAP event. Only the master client can cycle maps: it advances
 * PhotonMultiplayerManager.NextMap, dispatches MAP_HAS_BEEN_CHANGED and shows the matching preview
 * locally. ShowNextMap also runs whenever SHOW_NEXT_MAP is dispatched with an index.
 */
using Gun.PvP;
using UnityHelpers;
using UnityEngine;
using UnityEngine.UI;

namespace Gun.PvP
{
public class MultiplayerLobby : MonoBehaviour
{
    public struct Events
    {
        public const string SHOW_NEXT_MAP = "MultiplayerLobby.SHOW_NEXT_MAP";
        public const string MAP_HAS_BEEN_CHANGED = "MultiplayerLobby.MAP_HAS_BEEN_CHANGED";
    }

    [SerializeField]
    private System.Collections.Generic.List<Sprite> _mapPreviewsTexture;

    [SerializeField]
    private GameObject _nextMapGO;

    [SerializeField]
    private Text _nextMapLabel;

    [SerializeField]
    private Image _nextMapTexture;

    [SerializeField]
    private Button _changeMap;

    [SerializeField]
    private Button _disconnect;

    private void OnEnable()
    {
        if (MonoSingleton<PersistentAssets>.instance.pvpAudioMixer)
            MonoSingleton<PersistentAssets>.instance.pvpAudioMixer.FindSnapshot("Calm").TransitionTo(0.5f);

        PvpMenuNotifications.HavePlayedPvpThisSession = true;
        SetApplicationSettings();
        RegisterEvents();

        _changeMap.onClick.AddListener(ChangeMap);
        _disconnect.onClick.AddListener(DisconnectFromLobby);
    }

    private void OnDestroy()
    {
        Evt<int>.Unregister(Events.SHOW_NEXT_MAP, ShowNextMap);
    }

    private void OnDisable()
    {
        Evt<int>.Unregister(Events.SHOW_NEXT_MAP, ShowNextMap);
        _changeMap.onClick.RemoveListener(ChangeMap);
        _disconnect.onClick.RemoveListener(DisconnectFromLobby);
    }

    private void SetApplicationSettings()
    {
        Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;
        Application.runInBackground = true;
    }

    private void RegisterEvents()
    {
        Evt<int>.Register(Events.SHOW_NEXT_MAP, ShowNextMap);
    }

    private void DisconnectFromLobby()
    {
        // Records a localized no-internet reason before disconnecting, then loads the main menu
        // and destroys this lobby.
        PhotonMultiplayerManager.Instance.SetDisconnectedReason(Localization.Get("downloadnointernetheader", true));
        PhotonMultiplayerManager.Instance.Disconnect();
        SceneLoader.Instance.LoadMainMenu("overview", true);
        Destroy(gameObject);
    }

    private void ChangeMap()
    {
        if (!PhotonNetwork.isMasterClient)
            return;

        PhotonMultiplayerManager instance = PhotonMultiplayerManager.Instance;
        instance.NextMap++;
        // Wraps to 0 after the last PvP mission: with 3 missions, index 2 becomes 3, which is not
        // below 3, so it resets to 0.
        instance.NextMap = instance.NextMap < MonoSingleton<PersistentAssets>.instance.allWorldsMissions.GetNumOfPvPMissions() ? instance.NextMap : 0;

        Evt<int>.Dispatch(Events.MAP_HAS_BEEN_CHANGED, instance.NextMap);
        ShowNextMap(instance.NextMap);
    }

    private void ShowNextMap(int nextMap)
    {
        _nextMapGO.SetActive(true);
        // nextMap indexes the preview list directly, so it must be below the list's count; the
        // label then shows the name of the sprite's texture.
        _nextMapTexture.sprite = _mapPreviewsTexture[nextMap];
        _nextMapLabel.text = _nextMapTexture.mainTexture.name;
    }
}
}
