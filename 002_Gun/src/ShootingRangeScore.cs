using UnityEngine;

/// <summary>
/// Points of a shooting range run: adds up the points of every target shot between its enable and
/// disable events and shows the total.
/// </summary>
public class ShootingRangeScore : MonoBehaviour
{
    public const string enableEvent = "ShootingRangeScore.enable";
    public const string disableEvent = "ShootingRangeScore.disable";

    public GameObject content;
    public UILabel scoreLabel;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, like MissionTimer's.
    /// </summary>
    public static ShootingRangeScore ActiveInstance { get; private set; }

    public float Score { get; private set; }

    void Awake()
    {
        ActiveInstance = this;

        Evt.Register(enableEvent, OnEnableEvent);
        Evt.Register(disableEvent, OnDisableEvent);
    }

    void OnDestroy()
    {
        if (ActiveInstance == this)
            ActiveInstance = null;

        Evt.Unregister(enableEvent, OnEnableEvent);
        Evt.Unregister(disableEvent, OnDisableEvent);
        Evt<float, GameObject, string>.Unregister("AbstractTargetBoard.TARGET_SHOT", OnTargetShot);
    }

    /// <summary>
    /// A run starts from zero.
    /// </summary>
    void OnEnableEvent()
    {
        Score = 0f;
        if (content)
            content.SetActive(true);
        UpdateLabel();

        Evt<float, GameObject, string>.Register("AbstractTargetBoard.TARGET_SHOT", OnTargetShot);
    }

    void OnDisableEvent()
    {
        Evt<float, GameObject, string>.Unregister("AbstractTargetBoard.TARGET_SHOT", OnTargetShot);
        if (content)
            content.SetActive(false);
    }

    void OnTargetShot(float points, GameObject target, string shooterID)
    {
        Score += points;
        UpdateLabel();
    }

    void UpdateLabel()
    {
        if (scoreLabel)
            scoreLabel.text = Mathf.FloorToInt(Score).ToString();
    }
}
