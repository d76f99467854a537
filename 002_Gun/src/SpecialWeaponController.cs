/// <summary>
/// A weapon with its own firing logic (the minigun's spin-up): PlayerWeapon tells it what the
/// player does and asks it whether a shot may go.
/// </summary>
public interface SpecialWeaponController
{
    bool CanShoot { get; }

    void SetItem(WeaponItem value, WeaponSoundsSet sounds);

    void OnShootingStart();

    void OnShoot();

    void OnShootingStop();

    void OnWeaponHide();

    void OnWeaponShow();

    void OnReload();
}
