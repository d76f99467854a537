using UnityEngine;

/// <summary>
/// The bar under a mission's name in the briefing: how far the player is through the missions of
/// that kind, current out of total, with an optional "current/total" label.
/// </summary>
public class ProgressBarUnderMissionName : MonoBehaviour
{
    [SerializeField]
    private UIProgressBar progressBar;

    [SerializeField]
    private UILabel counterLabel;

    public void SetProgressBar(int current, int total)
    {
        if (progressBar == null)
        {
            progressBar = GetComponent<UIProgressBar>();
        }
        if (progressBar != null)
        {
            progressBar.value = total > 0 ? Mathf.Clamp01((float)current / total) : 0f;
        }
        if (counterLabel != null)
        {
            counterLabel.text = current + "/" + total;
        }
    }
}
