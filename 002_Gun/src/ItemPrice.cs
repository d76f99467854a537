/// <summary>
/// Sale price of one shop item.
/// </summary>
public class ItemPrice
{
    public string itemKey;

    public int price;

    public bool currencyIsSoft;

    public ItemPrice(string itemKey, int price, bool currencyIsSoft)
    {
        this.itemKey = itemKey;
        this.price = price;
        this.currencyIsSoft = currencyIsSoft;
    }
}
