/*
 * Draws a weapon's slot icon with its equipped skin. It gets or creates the GearPreview for Icon
 * through the GearPreviewMeister singleton and displays it as a big-resolution, glowing 2D icon.
 */
using UnityEngine;

public class WeaponSlotButton : MonoBehaviour
{
    [SerializeField]
    private GameObject Icon;
    [SerializeField]
    private UIWidget IconWrapper;

    public void SetIcon(WeaponItem weapon)
    {
        WeaponSkin skin = PersistentDataAccessors.GetEquippedSkinItem(weapon);
        GearPreview gp = UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(Icon);
		gp.Display2DIcon(weapon, skin, GearIconMode.BigResolution | GearIconMode.Glow);
    }
}
