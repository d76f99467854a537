/// <summary>
/// How an enemy fires: in series of serieDuration seconds, or in bursts of bulletsPerShoot.
/// </summary>
public enum ShootingMode
{
    series,
    burst
}
