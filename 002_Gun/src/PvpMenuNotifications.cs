/// <summary>
/// What the PvP menu badge needs to know: it invites to PvP until the player has opened a PvP lobby
/// in this session.
/// </summary>
public static class PvpMenuNotifications
{
	public static bool HavePlayedPvpThisSession { get; set; }
}
