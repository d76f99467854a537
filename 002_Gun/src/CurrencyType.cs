/// <summary>
/// Currency names as engage campaigns give them.
/// </summary>
public static class CurrencyType
{
    public const string COIN = GameAnalytics.SOFT_CURRENCY_NAME;
}
