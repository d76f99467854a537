/*
 * Day indicator that switches between a text label and a claim label; showing one hides the other,
 * so the last call decides which is visible.
 */
using UnityEngine;


public class DailyTasksScreenCurrentDayIndicator : DailyTasksScreenDayIndicator
{
    public GameObject Button;
    public GameObject ClaimLabel;

    public void SetLebel(string labelText)
    {
        ClaimLabel.SetActive(false);
        dayLabel.gameObject.SetActive(true);
        dayLabel.text = labelText;
    }

    public void SetClaimLabel()
    {
        dayLabel.gameObject.SetActive(false);
        ClaimLabel.SetActive(true);
    }
}
