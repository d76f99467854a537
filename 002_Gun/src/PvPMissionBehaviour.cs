/*
 * Base for PvP duels. Local shots are reported through a shooting notifier. Shots received from
 * the other player are replayed by a virtual shooter, and subclasses handle the resulting hits in
 * ProcessVirtualShooterShotResults. Points are summed per player name and pushed to a HUD score
 * display if one exists, and at the end the top score or a draw is dispatched as PvP_RESULT. Awake
 * sets up its collaborators before registering events, and OnDestroy unregisters them.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class PvPMissionBehaviour : CustomMissionBehaviour
{
    [SerializeField]
    private GameObject _VirtualShooterGO;
    /// <summary>
    /// Points per player name; created in Awake before any event handler can add to it.
    /// </summary>
    protected Dictionary<string, float> _scores;

    protected IVirtualShooter _virtualShooter;
    protected IShootingNotifier _shootingNotifier;

    protected IPvPScore _scoreDisplay;

    #region EVENTS
    public struct Events
    {
        public const string SCORE_CHANGE = "PvPMissionBehaviour.SCORE_CHANGE";
        public const string PvP_RESULT = "PvPMissionBehaviour.PvP_RESULT";
    }
    #endregion

    #region UNITY_CALLBACKS
    public void Awake()
    {
        // The virtual shooter comes from the referenced object and the notifier from this one, so
        // each object must carry its component.
        _virtualShooter = _VirtualShooterGO.GetComponent<IVirtualShooter>();
        _shootingNotifier = GetComponent<IShootingNotifier>();
        _scores = new Dictionary<string, float>();

        // Instantiate score display
        LoadScoreDisplay();

        RegisterEvents();
    }

    public void Start()
    {
        if (MultiplayerMatch.Instance != null)
        {
            var o = MultiplayerMatch.Instance.Opponent;
            // Owner ID becomes the opponent's name, or "Opponent" when the match has no opponent
            // set.
            _virtualShooter.SetOwnerID(o == null ? "Opponent" : o.name);
        }
    }

    public void OnDestroy()
    {
        UnregisterEvents();
    }
    #endregion

    #region ABSTRACT_METHODS

    public override void InitializeBehaviour()
    {
    }

    public override void DestroyBehaviour()
    {

    }

    protected override void RegisterEvents()
    {
        EvtBase<EvtDelegate<Ray, Vector3, GameObject>>.Register("PlayerWeapon.ShotFired", OnPlayerShoot);
        EvtBase<EvtDelegate<PlayerShootPackage>>.Register("pvp.packageReceivedEvent", OnPlayerShootPackageReceived);
    }

    protected override void UnregisterEvents()
    {
        EvtBase<EvtDelegate<Ray, Vector3, GameObject>>.Unregister("PlayerWeapon.ShotFired", OnPlayerShoot);
        EvtBase<EvtDelegate<PlayerShootPackage>>.Unregister("pvp.packageReceivedEvent", OnPlayerShootPackageReceived);
    }

    #endregion

    #region EVENT_HANDLERS

    private void OnPlayerShoot(Ray ray, Vector3 destinationPoint, GameObject hitObject)
    {
        // Only the ray is passed on; the hit point and hit object are not used.
        _shootingNotifier.NotifyShotFired(ray);
    }

    private void OnPlayerShootPackageReceived(PlayerShootPackage package)
    {
        Vector3 destinationPoint;
        // The received origin and direction are replayed locally, and whatever the shot hits goes
        // to the subclass hook.
        var hitObject = _virtualShooter.TakeAShot(
            new Ray(package.bulletOrigin, package.bulletDirection), 
            out destinationPoint);
        ProcessVirtualShooterShotResults(hitObject, destinationPoint);
    }

    #endregion

    #region PROPERTIES

    #endregion

    #region METHODS

    protected virtual void ProcessVirtualShooterShotResults(GameObject hitObject, Vector3 bulletDestination)
    {
    }

    protected void AddPoints(float numPoints, string nick)
    {
        // The first points for a name create its entry, and later ones add to it. Every call
        // refreshes the display.
        if (_scores.ContainsKey(nick))
        {
            _scores[nick] += numPoints;
        }
        else
        {
            _scores.Add(nick, numPoints);
        }

        DisplayPoints();
    }

    protected virtual void DisplayPoints()
    {
        // Without a score display (no GameHud was found), this does nothing.
        if(_scoreDisplay != null)
        {
            _scoreDisplay.SetScore(_scores);
        }
    }

    protected virtual void LoadScoreDisplay()
    {
        var hudComponents = GameObject.FindObjectOfType<GameHud>();
        
        if (hudComponents != null)
        {
            _scoreDisplay = hudComponents.LoadPvPDuelScoreDisplay();
        }
    }

    /// <summary>
    /// Picks the highest score; a later score equal to the current best marks the result as a draw.
    /// With all scores at zero, the first comparison against 0 already yields "DRAW". The result
    /// goes out as PvP_RESULT, empty when there are no scores.
    /// </summary>
    protected override void FinishMission()
    {
        string winner = string.Empty;
        float points = 0;


        foreach(var score in _scores)
        {
            // Example: enumerating A=3 then B=5 gives "WINNER: B". A=5 then B=5 gives "DRAW", and
            // a later C=7 would replace that draw with "WINNER: C".
            if (_scores[score.Key] > points)
            {
                winner = "WINNER: " + score.Key;
                points = score.Value;
            }
            else if(_scores[score.Key] == points)
            {
                winner = "DRAW";
            }
        }

        Evt<string>.Dispatch(Events.PvP_RESULT, winner);
        base.FinishMission();
    }

    #endregion


}
