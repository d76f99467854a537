/*
 * Holds inspector-set references to an entry prefab, a container and a rotator, plus a list for
 * entry objects; OnEnable, Refresh and ClearLeaderboards have empty bodies.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Leaderboards for PvP sniper.
/// </summary>
public class PvPSniperLeaderboards : MonoBehaviour
{
    [SerializeField]
    private GameObject _leaderboardEntryPrefab;

    [SerializeField]
    private GameObject _leaderboardContainter;

    [SerializeField]
    private GameObject _connectingRotator;

    private List<GameObject> entries = new List<GameObject>();

    #region Monobehaviours

    private void OnEnable()
    {

    }

    #endregion Monobehaviours

    #region Main Methods

    /// <summary>
    /// Refresh this instance.
    /// </summary>
    public void Refresh()
    {

    }

    private void ClearLeaderboards()
    {
    }

    #endregion // Main Methods
}
