/// <summary>
/// Names of the app's feature toggles.
/// </summary>
public static class Toggles
{
    public const string MAIN_REWARD_BUFF = "MAIN_REWARD_BUFF";
}
