/// <summary>
/// Camera input sources, plus NotSet and a requirements-not-met state, numbered from zero.
/// </summary>
public enum CameraBehavior
{
    NotSet,
    RequirementsNotMet,
    EditorMouse,
    AndroidCompass,
    AndroidGyro,
    AndroidGyroCompass,
    IOSGyro
}
