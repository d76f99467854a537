/*
 * Weighted pick list of prefabs. keysList and valuesList are parallel lists holding each prefab's
 * percentage weight, and objects gives the order used for picking. RandomObject rolls between 0
 * and 100 and walks the cumulative weights, recursing into nested sets. Distribute rescales the
 * weights to a new total.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityHelpers;

public class SpawnSet : MonoBehaviour {
    [SerializeField]
    private List<GameObject> objects = new List<GameObject>();
    [SerializeField]
    private List<GameObject> keysList = new List<GameObject>();
    [SerializeField]
    private List<float> valuesList = new List<float>();

    public List<GameObject> Objects {
        get {
            return objects;
        }
    }

    public bool ContainsPrefab(GameObject prefab) {
        return keysList.IndexOf(prefab) != -1;
    }

    /// <summary>
    /// An unknown key reads as 0, and writing to an unknown key is ignored.
    /// </summary>
    public float this[GameObject key]
    {
        get {
            return GetValue(key);
        }
        set {
            SetValue(key, value);
        }
    }

    private float GetValue(GameObject key) {
        int index = keysList.IndexOf(key);
        return (index != -1) ? valuesList[index] : 0;
    }

    /// <summary>
    /// Changes only existing entries; use Add to insert.
    /// </summary>
    private void SetValue(GameObject key, float val) {
        int index = keysList.IndexOf(key);
        if (index != -1) {
            valuesList[index] = val;
        }
    }

    /// <summary>
    /// A key already present is ignored, so its weight stays unchanged.
    /// </summary>
    public void Add(GameObject key, float data) {
        int index = keysList.IndexOf(key);
        if (index == -1) {
            this.objects.Add(key);
            this.keysList.Add(key);
            this.valuesList.Add(data);
        }
    }

    public void Remove(GameObject key) {
        int index = keysList.IndexOf(key);
        if (index != -1) {
            this.objects.Remove(key);
            this.keysList.RemoveAt(index);
            this.valuesList.RemoveAt(index);
        }
    }

    public float Total() {
        float summ = 0.0f;
        int index = 0;

        while(index < valuesList.Count) {
            var data = valuesList[index];
            summ += data;
            index++;
        }
        return summ;
    }

    /// <summary>
    /// The part of 100 percent not yet assigned; it is negative if the weights exceed 100.
    /// </summary>
    public float Free() {
        return 100.0f - Total();
    }

    /// <summary>
    /// Scales each weight in proportion to toDistribute and rounds it, then spreads the rounding
    /// leftover over the first entries. Weights [1,1,1] to 100 become 33 each with 1 left over, so
    /// the result is [34,33,33].
    /// </summary>
    public void Distribute(float toDistribute) {
        float total = Total();
        float prevDistributed = toDistribute;

        for (var i = 0; i < valuesList.Count; i++) {
            var val = valuesList[i];
            var koef = val / total;
            var distributed = koef * toDistribute;
            distributed = Mathf.Round(distributed);
            prevDistributed -= distributed;
            valuesList[i] = distributed;
        }

        var size = Mathf.RoundToInt(Mathf.Abs(prevDistributed));
        for (int i = 0, len=size; i < len; i++) {
            valuesList[i] += prevDistributed / size;
        }
    }

    /// <summary>
    /// With weights [30,70] and a roll of 45, the first fails because 45 is over 30, and the second
    /// matches at a cumulative 100. If the weights total less than the roll, null is returned.
    /// </summary>
    public GameObject RandomObject() {
        var rand = Random.Range(0, 100.0f);
        var sum = 0.0f;

        foreach (var key in objects) {
            if (rand <= (sum+=this[key])) {
                var spawnSet = key.GetComponent<SpawnSet>();

                if (spawnSet) return spawnSet.RandomObject();

                return GetChallengePrefab(key);
            }
        }

        return null;
    }

    /// <summary>
    /// When grenade or bazooka enemies are forced and this set's name has one of the marked
    /// substrings, it returns the prefab if it throws grenades or bazookas. Otherwise it returns
    /// the first such object in the set, and otherwise the original prefab.
    /// </summary>
    public GameObject GetChallengePrefab(GameObject prefab) {
        if (ChallengeBalance.instance.forceGrenadeOrBazooka) {
            if (name.Contains("WithB&G") || name.Contains("WithBazooka") || name.Contains("WidthGrenade")) {
                EnemyShooting es = prefab.GetComponent<EnemyShooting>();
                if (es != null && (es.grenadeThrower || es.bazookaThrower)) {
                    return prefab;
                }

                for (int i=0,len=objects.Count;i<len;++i) {
                    var obj = objects[i];
                    EnemyShooting esLocal = obj.GetComponent<EnemyShooting>();
                    if (esLocal != null && (esLocal.grenadeThrower || esLocal.bazookaThrower)) {
                        return obj;
                    }
                }
            }
        }
        return prefab;
    }
}
