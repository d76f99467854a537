using UnityEngine;

/// <summary>
/// The pause menu of a mission. Its main panel is hidden while the settings opened from it are
/// shown, and shown again when they close.
/// </summary>
public class GamePausedPopup : AbstractPopup
{
    public GameObject mainPanel;

    public void Show()
    {
        // The pause menu goes over whatever else is shown, it is never queued.
        base.Show(false);
        gameObject.SetActive(true);
        mainPanel.SetActive(true);
        OnIntroFinish();
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
        OnOutroFinish();
    }
}
