/*
 * Fills one leaderboard row from a Score record: place, name, score text, weapon icon and rank
 * icon. Colours depend on whether the row belongs to the local user and whether it sits in a
 * popup, where the background is hidden. Time-format scores hold milliseconds as text and are
 * shown through FormatTimeScore. The list view also calls that static formatter to record the
 * local user's score.
 */
using System.Linq;
using Gun.GameModes.ShootingRange;
using UnityEngine;
using UnityHelpers;

public class ShootingRangeLeaderboardScoreView : MonoBehaviour
{
    /// <summary>
    /// Plain data for one row; score is kept as text so it can hold either points or milliseconds.
    /// </summary>
    public class Score
    {
        public enum ScoreFormatting
        {
            points,
            time
        }

        public const int unknown = -1;

        public bool isLocalUser;
        public int place = unknown;
        public string name = string.Empty;
        public string score = string.Empty;
        public string weapon = string.Empty;
        public string skin = string.Empty;
        public int rank = -1;
    }

    public UILabel placeLabel;
    public UILabel nameLabel;
    public UILabel scoreLabel;
    public UILabel rankLevelLabel;
    public UITexture rankIcon;
    public UITexture weaponIcon;
    public UISprite background;
    public bool popupScore = false;

    [SerializeField] private Color evenRowColor = new Color(31f/255f, 57/255f, 92f/255f);
    [SerializeField] private Color oddRowColor = new Color(16f / 255f, 31 / 255f, 52f / 255f);

    public void SetScore(ShootingRangeLeaderboardScoreView.Score score, Score.ScoreFormatting formatting)
    {
        Color localScoreColor = Color.white;
        Color scoreColor = new Color(160f / 255f, 180f / 255f, 189f / 255f);
        if (popupScore)
        {
            localScoreColor = (Color) PredefinedColor.GetColor(PredefinedColor.COLOR.SPECIAL_YELLOW);
        }
        if (popupScore)
        {
            scoreColor = Color.white;
        }

        if (background != null)
        {
            // Odd places get oddRowColor and even ones evenRowColor, so rows alternate; an unknown
            // place of −1 also counts as odd, since −1 % 2 is −1.
            background.color = score.place %2 != 0 ? oddRowColor : evenRowColor;
            if (popupScore)
            {
                background.enabled = false;
            }
        }

        if (score.isLocalUser)
        {
            nameLabel.text = Localization.Get("leaderboardLocalUser");
            nameLabel.color = localScoreColor;
            placeLabel.color = localScoreColor;
            scoreLabel.color = localScoreColor;
        }
        else
        {
            nameLabel.text = score.name;
            nameLabel.color = scoreColor;
            placeLabel.color = scoreColor;
            scoreLabel.color = scoreColor;
        }
        placeLabel.text = score.place + ".";

        if (formatting == Score.ScoreFormatting.time)
        {
            int miliseconds = 0;
            // Non-numeric score text is shown as is instead of being formatted.
            if (int.TryParse(score.score, out miliseconds))
            {
                scoreLabel.text =  FormatTimeScore(miliseconds);
            }
            else
            {
                scoreLabel.text = score.score;
            }
        }
        else
        {
            scoreLabel.text = score.score;
        }

        // The weapon is matched by gear name; with no match the weapon icon is left unchanged.
        WeaponItem weapon = EquipmentManager.Instance.GetAllAvailableWeapons().FirstOrDefault(x => x.gearName == score.weapon);
        if (weapon != null)
        {
            WeaponSkin skin = weapon.GetSkinWithId(score.skin);
            string iconTextureName = (skin != null) ? skin.iconTextureName : weapon.availableSkins.First().iconTextureName;
            GearPreview gearPreview = UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(weaponIcon.gameObject);
            gearPreview.Display2DIcon(weapon, skin, GearIconMode.SmallResolution);
        }

        // Rank is clamped into the rank table and shown 1-based: with five ranks, −1 becomes index
        // 0 shown as "1", and 7 becomes index 4 shown as "5". The clamped value is written back
        // into the Score.
        score.rank = Mathf.Clamp(score.rank, 0, MonoSingleton<PersistentAssets>.instance.ranks.ranks.Count - 1);
        string textureName = MonoSingleton<PersistentAssets>.instance.ranks.ranks[score.rank].textureName;
        rankLevelLabel.text = System.Convert.ToString(score.rank + 1);
        // Once the texture is loaded, the icon's left anchor offset becomes −5 and its right
        // anchor offset 45 (−5 + 50), then the icon is invalidated so the layout updates.
        TextureLoader.ActiveInstance.LoadAndSetTexture(rankIcon, textureName, GameConsts.RANKS_BUNDLE_NAME, 50, 50, () =>
        {
            rankIcon.leftAnchor.absolute = -5;
            rankIcon.rightAnchor.absolute = rankIcon.leftAnchor.absolute + 50;
            rankIcon.Invalidate(true);
        });         
    }


    /// <summary>
    /// Uses the TimeSpan's Minutes, Seconds and Milliseconds components, with hundredths truncated.
    /// For example, 83456 gives "1:23.45s", where seconds are padded to two digits once minutes
    /// show, and 9050 gives "9.05s".
    /// </summary>
    public static string FormatTimeScore(int miliseconds)
    {
        System.TimeSpan timespan = new System.TimeSpan(0, 0, 0, 0, miliseconds);
        string r = string.Empty;
        if (timespan.Minutes > 0)
        {
            r += timespan.Minutes + ":";
            r += timespan.Seconds.ToString("D2") + "." + Mathf.FloorToInt(timespan.Milliseconds / 10).ToString("D2");
        }
        else
        {
            r += timespan.Seconds + "." + Mathf.FloorToInt(timespan.Milliseconds / 10).ToString("D2");
        }

        return r + "s";
    }
}
