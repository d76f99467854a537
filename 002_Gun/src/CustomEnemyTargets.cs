/*
 * Publishes a level's inspector-set enemy target list through a static field for as long as this
 * object lives.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomEnemyTargets : MonoBehaviour
{
    [System.Serializable]
    public class CustomEnemyTarget
    {
        public MortalGameObject target;
        public Transform aimPosition;
    }

    public List<CustomEnemyTarget> levelTargets;
    public static List<CustomEnemyTarget> targets = new List<CustomEnemyTarget>();

    void Awake()
    {
        targets = levelTargets;
    }

    void OnDestroy()
    {
        // After this, targets is null, so readers must check for null.
        targets.Clear();
        targets = null;
    }

}
