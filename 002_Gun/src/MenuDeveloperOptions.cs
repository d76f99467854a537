using UnityEngine;

/// <summary>
/// Developer panel reached through Instance: Toggle flips the first child's active state and writes
/// the current Autobalance.PlayerSkill into the label.
/// </summary>
public class MenuDeveloperOptions : MonoBehaviour
{
    public static MenuDeveloperOptions Instance;

    public UILabel skillLabel;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }
	public void Toggle()
	{
        gameObject.transform.GetChild(0).gameObject.SetActive(!gameObject.transform.GetChild(0).gameObject.activeSelf);

        skillLabel.text = "SKILL LEVEL: " + Autobalance.PlayerSkill;
    }
}
