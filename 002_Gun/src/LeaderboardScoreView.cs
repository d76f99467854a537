/*
 * Fills one leaderboard row with the score's name, place and score. The local user gets a
 * highlight colour, and the icon slot shows a rank badge, an avatar image, or nothing with the
 * name moved left.
 */
using UnityEngine;

public class LeaderboardScoreView : MonoBehaviour
{
    public UILabel				placeLabel;
	public UILabel				nameLabel;
	public UILabel				scoreLabel;
    public UILabel				rankLevelLabel;
	public UITexture 			rankIcon;

    public void SetScore(LeaderboardScoresDownloader.Score score)
    {
        // RGB colour used for all three labels of the local user's row.
        Color greenColor = new Color(254f / 255f, 189f / 255f, 4f / 255f);

        if(score.isLocalUser)
        {
			nameLabel.text = Localization.Get("leaderboardLocalUser");
            nameLabel.color = greenColor;
            placeLabel.color = greenColor;
            scoreLabel.color = greenColor;
        }
        else
        {
            nameLabel.text = score.name;
            nameLabel.color = Color.white;
            placeLabel.color = Color.white;
            scoreLabel.color = Color.white;
        }

        scoreLabel.text = score.score;
        placeLabel.text = score.place + ".";

        // Rank 1 uses ranks[0], so the index is rank minus one. Once the texture loads, the icon
        // is re-anchored to a width of 50.
        if(score.rank > 0)
        {
            string rankTextureName = UnityHelpers.MonoSingleton<PersistentAssets>.instance.ranks.ranks[score.rank - 1].textureName;
            rankLevelLabel.text     = score.rank.ToString();
			TextureLoader.ActiveInstance.LoadAndSetTexture(rankIcon, rankTextureName, GameConsts.RANKS_BUNDLE_NAME, act:
			                                               () =>
			                                               {
				rankIcon.leftAnchor.absolute= -5;
				rankIcon.rightAnchor.absolute= rankIcon.leftAnchor.absolute + 50;
				rankIcon.Invalidate(true);
			}
			);
        }
        else
        if(score.image != null)
        {
            // An avatar replaces the rank badge, so the icon's child objects are hidden.
            for(int i = 0; i < rankIcon.transform.childCount; i++)
            {
                rankIcon.transform.GetChild(i).gameObject.SetActive(false);
            }
            rankIcon.mainTexture = score.image;
            // First sizes the icon to the image's pixel size. It then locks height to width and
            // sets width to 50, so the height follows the image's aspect ratio.
            rankIcon.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            rankIcon.MakePixelPerfect();
            rankIcon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
            rankIcon.width = 50;
        }
        else
        {
            Vector3 position = nameLabel.transform.position;
            // No rank and no image: the icon is hidden and the name label is anchored to the place
            // label to fill the gap.
            rankIcon.gameObject.SetActive(false);
            nameLabel.leftAnchor.target = placeLabel.transform;
            nameLabel.ResetAnchors();
        }
    }
}
