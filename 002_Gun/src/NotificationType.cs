/// <summary>
/// What a menu notification marker stands for; All addresses every marker.
/// </summary>
public enum NotificationType
{
    All,
    ProfileMenuButton,
    DailyCrateFreeBonus,
    OffersMenuButton,
    StarBonus,
    NewSpecops,
    ArsenalPromotion,
    ChallangeWeaponTrial,
    DailyTasks,
    PvpLeagues,
    PvpNotification
}
