/// <summary>
/// Base for daily-task rewards: it holds the icon name, amount label and display name, and each
/// subclass implements Claim.
/// </summary>
public abstract class TaskReward {
  public const string WEAPON_ICON_SEPARATOR = "#weapon";

  public string iconName;
  public string amountLabel;
  public string rewardName;

  public TaskReward(string iconName = "", string label = ""){
    this.iconName = iconName;
    amountLabel = label;
  }

  public abstract void Claim(string reason);

}
