/// <summary>
/// Menu views shown by UIMap; each name is the view's node name.
/// </summary>
public enum UIMapScreens
{
    worldView
}
