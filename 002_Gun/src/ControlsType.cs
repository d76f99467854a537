/// <summary>
/// Two control schemes for the player: gyroscope or swipe input.
/// </summary>
public enum ControlsType
{
	GYRO,
	SWIPE
}
