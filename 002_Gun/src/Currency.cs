/// <summary>
/// Currency kinds, with none first, so the enum's default value means no currency.
/// </summary>
public enum Currency
{
    none,
    hard,
    soft,
    real
}
