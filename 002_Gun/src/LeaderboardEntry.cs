/*
 * Fills one leaderboard row with place, name and score, tints the text yellow for first place and
 * alternates the row background by place parity.
 */
using UnityEngine;

public class LeaderboardEntry : MonoBehaviour
{
    [SerializeField]
    private UISprite sprite;
    [SerializeField]
    private UILabel placeNo;
    [SerializeField]
    private UILabel placeName;
    [SerializeField]
    private UILabel scores;

    public void SetData(int placeNo, string placeName, int scores)
    {
        // SetData never resets text colors, so a reused row keeps yellow until SetColor is called.
        if (placeNo == 1)
        {
            SetWinnerColor();
        }
        // Even places get the darker background and odd places the lighter one; e.g. place 1 is
        // lighter and place 2 is darker.
        SetBgColor(placeNo % 2);
        this.placeNo.text = placeNo.ToString();
        this.placeName.text = placeName;
        this.scores.text = scores.ToString();
    }

    public void SetColor(Color color)
    {
        placeNo.color = color;
        placeName.color = color;
        scores.color = color;
    }

    private void SetWinnerColor()
    {
        placeNo.color = Color.yellow;
        placeName.color = Color.yellow;
        scores.color = Color.yellow;
    }

    private void SetBgColor(int variant)
    {
        if (variant == 0)
        {
            sprite.color = new Color(16f / 255f, 31f / 255f, 52f / 255f, 1f);
        }
        else
        {
            sprite.color = new Color(38f / 255f, 68f / 255f, 109f / 255f, 1f);
        }
    }
}
