/*
 * Fills a scroll view with one entry per PvP rank each time the object is enabled, and destroys
 * those entries on disable so re-enabling starts from an empty list.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Gun.PvP {
    public class PvPRankDisplayer : MonoBehaviour {
        [SerializeField]
        GameObject scrollViewContainer;
        [SerializeField]
        private UIGrid grid;

        private List<GameObject> currentlyDisplayedPositions = new List<GameObject>();
        [SerializeField]
        private GameObject rankRewardPrefab;

        void OnEnable() {
            List<PvPRank> ranks = PvPRankManager.Instance.GetRanks();
            // Sorts into a new list with the highest requirement first, leaving the manager's list
            // order as it was.
            ranks = ranks.OrderByDescending(arg => arg.req).ToList();
            for (int i = 0; i < ranks.Count; i++) {
                GameObject rewardObject = Instantiate(rankRewardPrefab);
                rewardObject.transform.SetParent(scrollViewContainer.transform);
                // Resets scale after parenting, because SetParent keeps the world transform and
                // can leave a changed local scale.
                rewardObject.transform.localScale = Vector3.one;
                NextRankController nextRankController = rewardObject.GetComponent<NextRankController>();
                nextRankController.SetRankRewards(ranks[i]);
                currentlyDisplayedPositions.Add(rewardObject);
            }
            // The grid lays out its children only after all of them exist.
            grid.enabled = true;
            grid.Reposition();
        }

        void OnDisable() {
            for (int i = 0; i < currentlyDisplayedPositions.Count; i++) {
                DestroyImmediate(currentlyDisplayedPositions[i]);
            }
            currentlyDisplayedPositions.Clear();
        }
    }
}
