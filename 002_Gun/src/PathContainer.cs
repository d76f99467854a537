/*
 * Holds the serialized lists of enemy waves and wave sets for a scene object and destroys their
 * entries along with itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class PathContainer : MonoBehaviour
{
    [SerializeField, HideInInspector]
    public List<EnemyWave> _waves;

    [SerializeField, HideInInspector]
    public List<EnemyWaveSet> _sets;

    /// <summary>
    /// Call this before adding entries; it creates either list only if it is still null.
    /// </summary>
    public void Init()
    {
        if (_waves == null) _waves = new List<EnemyWave>();
        if (_sets == null) _sets = new List<EnemyWaveSet>();
    }

	void OnDestroy()
	{
		if(_waves != null && _waves.Count > 0)
		{
			foreach(var wave in _waves)
			{
				// The bool check skips entries that are null or already destroyed Unity objects.
				if(wave)
				{
					wave.Destroy();
				}
			}
			_waves.Clear();
		}
		if(_sets != null && _sets.Count > 0)
		{
			foreach(var set in _sets)
			{
				if(set)
				{
					set.Destroy();
				}
			}
			_sets.Clear();
		}
	}
}
