/*
 * On each enable, shows the persisted score multiplier rounded to a whole number and followed by
 * '#'.
 */
using UnityEngine;

public class ScoreMultiplierListener : MonoBehaviour
{
    public UIText label;

    private void OnEnable()
    {
        if (label != null)
        {
            var scoreMultiplier = Mathf.RoundToInt(PersistentDataAccessors.ScoreMultiplier());
            label.text = scoreMultiplier.ToString() + "#";
        }
    }
}
