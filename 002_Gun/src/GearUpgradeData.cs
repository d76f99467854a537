/// <summary>
/// One upgrade level of a weapon stat: which stat and the upgrade bought for it.
/// </summary>
public class GearUpgradeData
{
	public string statName;
	public GearItemUpgrade upgrade;

	public GearUpgradeData(string statName, GearItemUpgrade upgrade)
	{
		this.statName = statName;
		this.upgrade = upgrade;
	}
}
