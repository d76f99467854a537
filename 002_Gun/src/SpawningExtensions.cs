/*
 * Pools enemy instances per prefab. SpawnEnemy reuses the last pooled instance for that prefab or
 * instantiates a new one, then activates it and sets its prefab link and uniform scale.
 * DespawnEnemy only deactivates the object.
 */
using System.Collections.Generic;
using UnityEngine;

public static class SpawningExtensions
{
    public static GameObject SpawnEnemy(this GameObject prefab)
    {
        // A list is created the first time a prefab is seen, so the lookup below always finds one.
        if (!EnemiesPool.instance.prespawnedEnemies.ContainsKey(prefab))
        {
            EnemiesPool.instance.prespawnedEnemies.Add(prefab, new List<GameObject>());
        }

        var list = EnemiesPool.instance.prespawnedEnemies[prefab];
        GameObject enemy = null;

        if (list.Count > 0)
        {
            // Taking from the end of the list avoids shifting its elements.
            enemy = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
        }
        else
        {
            enemy = Object.Instantiate(prefab);
        }

        enemy.SetActive(true);
        var enemyScript = enemy.GetComponent<Enemy>();
        enemyScript.prefabReference = prefab;
        enemyScript.transform.localScale = new Vector3(enemyScript.prefabScale, enemyScript.prefabScale, enemyScript.prefabScale);

        return enemy;
    }

    public static void DespawnEnemy(this GameObject spawn)
    {
        spawn.SetActive(false);
    }
}
