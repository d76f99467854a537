/*
 * Shared keys and tables: upgrade names, asset bundle names, weapon slot keys and lists of scene
 * paths. GetUpgradeUnit maps an upgrade name to the short unit shown next to its value.
 */
using UnityEngine;

public class GameConsts {
    public static readonly string UPGRADE_NAME_DURATION = "duration";
    public static readonly string UPGRADE_NAME_HEALTH = "health";
    public static readonly string UPGRADE_NAME_RELOAD_TIME = "reload";
    public static readonly string UPGRADE_NAME_RESIST_HIT_COUNT = "resistHitCount";
    /// <summary>
    /// These upgrade names are const rather than static readonly, because only constants can be
    /// case labels in GetUpgradeUnit.
    /// </summary>
    public const string UPGRADE_NAME_ACCURACY = "accuracy";
    public const string UPGRADE_NAME_CLIP_CAPACITY = "clipCapacity";
    public const string UPGRADE_NAME_FIRE_RATE = "fireRate";
    public const string UPGRADE_NAME_COOLDOWN = "cooldown";
    public const string UPGRADE_NAME_ZOOM = "zoom";
    public static readonly string WEAPON_ICONS_BUNDLE_NAME = "weaponicons";
    public static readonly string RANKS_BUNDLE_NAME = "ranks-bundle";
    public static readonly string NOTIFICATION_EVENT_SUFIX = "NotificationEvent.";
    public static readonly int SURVIVAL_ENEMIES_COUNT = 20;

    /// <summary>
    /// Keys naming the two weapon slots.
    /// </summary>
    public const string SECOND_SLOT_KEY = "pistol";
    public const string FIRST_SLOT_KEY = "weapon";
    public const string WEAPON_BUNDLE_PREFIX = "weapon_";

    /// <summary>
    /// For example, "zoom" gives "X". Any name not listed, including duration, health, reload and
    /// resistHitCount, gives a single space.
    /// </summary>
    public static string GetUpgradeUnit(string upgrade_name) {
        switch (upgrade_name) {
            case UPGRADE_NAME_ACCURACY:
                return "%";
            case UPGRADE_NAME_CLIP_CAPACITY:
                return "RNDS";
            case UPGRADE_NAME_FIRE_RATE:
                return "RDS";
            case UPGRADE_NAME_COOLDOWN:
                return "S";
            case UPGRADE_NAME_ZOOM:
                return "X";
        }
        return " ";
    }

    /// <summary>
    /// Scene paths are written in lowercase under assets/_game/scenes.
    /// </summary>
    public static readonly string[] MenuScenesPaths = { "assets/_game/scenes/minisplashscene.unity",
                                     "assets/_game/scenes/splashscene.unity",
                                     "assets/_game/scenes/mainmenu.unity",
                                     "assets/_game/scenes/pvplobby.unity"};

    public static readonly string[] UnbundledScenesPaths = { "assets/_game/scenes/sharedscene.unity",
                                        "assets/_game/scenes/missions/harbor/tutorial.unity",
                                        "assets/_game/scenes/missions/harbor/survivalmissionallinone.unity",
                                        "assets/_game/scenes/missions/harbor/survivalmissionallinone2.unity",
                                        "assets/_game/scenes/missions/harbor/survivalmissionallinone3.unity",
                                        "assets/_game/scenes/missions/harbor/shootingrange_1.unity",
                                        "assets/_game/scenes/missions/harbor/bossmission1.unity",
                                        "assets/_game/scenes/missions/harbor/specmission1.unity"};

    /// <summary>
    /// Besides general bundles, this lists weapon bundles named with WEAPON_BUNDLE_PREFIX and the
    /// ranks bundle.
    /// </summary>
    public static readonly string[] BundledBundles = {"resources", "popup-bundle", "harbor-ui-bundle", "gamemusic",
                                     "weapon_magnum044", "weapon_uzi", "weapon_ssg08", "weapon_hkg36", "weapon_ak-47", RANKS_BUNDLE_NAME};
}
