/*
 * Holds a list of waves. Init ensures the list exists, and Destroy destroys each non-null wave,
 * empties the list and destroys itself, so Init must run before Destroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyWaveSet : ScriptableObject {
    [SerializeField][HideInInspector]
    public List<EnemyWave> _waves;
    
    public void Init() {
        if (_waves == null) {
            _waves = new List<EnemyWave>();   
        }
    }
    
    public void Destroy() {
        foreach (EnemyWave enemyWave in _waves) {
            if (enemyWave)
                enemyWave.Destroy();
        }
        _waves.Clear();
        Object.Destroy(this);
    }
}
