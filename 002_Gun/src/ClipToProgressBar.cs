/*
 * Narrows a UIPanel's clip region to the fraction of its starting width given by a progress bar,
 * so only that share of the content shows. Awake records the starting view size; each Refresh call
 * applies the current bar value and logs an error when the bar or panel is missing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ClipToProgressBar : MonoBehaviour
{
    public UIProgressBar progressBar;

    private UIPanel panel;

    private Vector2 startingSize;

    private void Awake()
    {
        panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            startingSize = panel.GetViewSize();
        }
        else
        {
            DDebug.LogError("Get component did not found UIPanel, check if UIPanel is added to " + ((Object)((Component)this).gameObject).name + " in scene " + SceneManager.GetActiveScene().name, LogTags.defaultTag);
        }
    }

    public void Refresh()
    {
        if (progressBar != null)
        {
            if (panel == null)
            {
                DDebug.LogError("Get component did not found UIPanel, check if UIPanel is added to " + ((Object)((Component)this).gameObject).name + " in scene " + SceneManager.GetActiveScene().name, LogTags.defaultTag);
                return;
            }
            // Below 5 percent the panel is switched off rather than clipped to a sliver.
            if (progressBar.value < 0.05f)
            {
                ((Component)panel).gameObject.SetActive(false);
                return;
            }
            ((Component)panel).gameObject.SetActive(true);
            Vector4 baseClipRegion = panel.baseClipRegion;
            baseClipRegion.z = startingSize.x * progressBar.value;
            panel.baseClipRegion = baseClipRegion;
            Vector2 clipOffset = panel.clipOffset;
            // Shifting by half the removed width keeps the left edge fixed: with width 200 and
            // value 0.5, the region becomes 100 wide and moves by -50.
            clipOffset.x = (baseClipRegion.z - startingSize.x) * 0.5f;
            panel.clipOffset = clipOffset;
        }
        else
        {
            DDebug.LogError("Progress bar is null, check if it is added in the inspector in gameObject " + ((Object)((Component)this).gameObject).name + " in scene " + SceneManager.GetActiveScene().name, LogTags.defaultTag);
        }
    }
}
