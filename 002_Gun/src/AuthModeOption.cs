/// <summary>
/// Authentication mode choices, each given an explicit integer value from 0 to 2.
/// </summary>
public enum AuthModeOption
{
    Auth = 0,
    AuthOnce = 1,
    AuthOnceWss = 2
}
