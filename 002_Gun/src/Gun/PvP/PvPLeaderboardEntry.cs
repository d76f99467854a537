/*
 * One leaderboard row: it writes position, nickname, points and rank name into its labels and
 * colors the rank label with the rank's color.
 */
using UnityEngine;

namespace Gun.PvP
{
    public class PvPLeaderboardEntry : MonoBehaviour
    {
        [SerializeField] private UILabel position;
        [SerializeField] private UILabel nickName;
        [SerializeField] private UILabel rank;
        [SerializeField] private UILabel points;

        public void SetData(string position, string nickName, PvPRank rankData, string points, bool isCurrentPlayer)
        {
            this.position.text = position;
            this.nickName.text = nickName;
            this.rank.text = rankData.name;
            this.points.text = points;
            this.rank.color = rankData.color;

            // Setting white in the other branch clears a highlight left by an earlier SetData call
            // on the same row.
            if (isCurrentPlayer)
            {
                this.nickName.color = Color.cyan;
            }
            else
            {
                this.nickName.color = Color.white;
            }
        }
    }
}
