namespace Galnovia.Aspects
{
    /// <summary>
    /// One buyable upgrade step of a gear item: which item, which of its parameters
    /// ("fireRate", "damage" ...) and the step itself with its price.
    /// </summary>
    public class GearUpgradeData
    {
        public GearItem item;
        public string parameter;
        public GearItemUpgrade upgrade;

        public GearUpgradeData(GearItem item, string parameter, GearItemUpgrade upgrade)
        {
            this.item = item;
            this.parameter = parameter;
            this.upgrade = upgrade;
        }
    }
}
