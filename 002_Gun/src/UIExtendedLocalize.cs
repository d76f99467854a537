/// <summary>
/// The NGUI-label name of the extended localizer: UUIExtendedLocalize already localizes UILabel
/// widgets (as well as uGUI texts), so this only gives scenes the name they use.
/// </summary>
public class UIExtendedLocalize : UUIExtendedLocalize
{
}
