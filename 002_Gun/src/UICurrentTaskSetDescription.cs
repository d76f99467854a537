/*
 * Looks up the label, progress bar and score widgets for a task display when the object wakes. The
 * label comes from this object if present, otherwise from a child named "label" under the parent.
 * The slider and score come from children named "progresBar" and "score" under the parent, and
 * each stays null when not found.
 */
using UnityEngine;
using UnityHelpers;

public class UICurrentTaskSetDescription : MonoBehaviour
{
    private UILabel label;
    private UISlider slider;
    private UILabel score;

    private void Awake()
    {
        label = this.GetComponent<UILabel>();

        if (label == null)
        {
            var objTemp = GameObjectExtensions.FindGameObjectWithNameInChilds(transform.parent.gameObject, "label");
            if (objTemp != null)
            {
                label = objTemp.GetComponent<UILabel>();
            }
        }

        var progressBar = GameObjectExtensions.FindGameObjectWithNameInChilds(transform.parent.gameObject, "progresBar");
        if (progressBar != null)
        {
            slider = progressBar.GetComponent<UISlider>();
        }

        var scoreLabel = GameObjectExtensions.FindGameObjectWithNameInChilds(transform.parent.gameObject, "score");
        if (scoreLabel != null)
        {
            score = scoreLabel.GetComponent<UILabel>();
        }
    }
}
