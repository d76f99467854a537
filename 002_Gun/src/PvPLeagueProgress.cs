/*
 * Popup showing a frame for every PvP rank but the last. The current rank gets a progress frame,
 * and ranks already passed get a claimable or completed frame depending on whether their reward
 * was taken. All other ranks get a future frame. Frames are built once in Awake, laid out by the
 * grid, and the view is centred on the current rank one frame later. A REWARD_CLAIMED event closes
 * the popup, and Hide releases the canvas block taken in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PvPLeagueProgress : AbstractPopup
{
    public struct Events
    {
        public const string REWARD_CLAIMED = "PvPLeagueProgress.RewardClaimed";
    }

    [SerializeField]
    private Transform leagueFrameContainer;

    [SerializeField]
    private Gun.PvP.PvPLeagueCompletedReward completedFrame;

    [SerializeField]
    private Gun.PvP.PvPLeagueCurrentProgress currentFrame;

    [SerializeField]
    private Gun.PvP.PvPClaimableReward claimableFrame;

    [SerializeField]
    private Gun.PvP.PvPLeagueFutureReward futureFrame;

    [SerializeField]
    private UIButtonDelegate closeBtn;

    [SerializeField]
    private UIGrid grid;

    List<GameObject> rankInstances = new List<GameObject>();

    private void Awake()
    {
        closeBtn.onClickHandler = Hide;
        GenerateFrames();
        // Block is paired with Unblock in Hide, where the event registration is also undone.
        PopupCanvasBlocker.Block();
        EvtBase<EvtDelegate>.Register(Events.REWARD_CLAIMED, RefreshView);
    }

    public override void Hide()
    {
        EvtBase<EvtDelegate>.Unregister(Events.REWARD_CLAIMED, RefreshView);
        PopupCanvasBlocker.Unblock();
        PopupLoader.Instance.UnloadPopup<PvPLeagueProgress>();
    }

    private void GenerateFrames()
    {
        int mRank = UserPreferences.PvPScore;
        Gun.PvP.PvPRank currentPvPRank = Gun.PvP.PvPRankManager.Instance.GetCurrentRankData();
        Gun.PvP.PvPRank nextPvPRank = Gun.PvP.PvPRankManager.Instance.GetNextRankData();

        List<Gun.PvP.PvPRank> ranks = Gun.PvP.PvPRankManager.Instance.GetRanks();

        GameObject toCenterOn = null;
        GameObject instanceRank = null;

        // Walks from the second-to-last rank down to the first. The last rank in the list
        // therefore gets no frame, and frames are added in descending index order.
        for (int i = ranks.Count - 2; i >= 0; i--)
        {
            var taken = Gun.PvP.PvPRankManager.Instance.RankHasBeenTaken(ranks[i]);

            // Reference comparison: only the exact object returned as the current rank gets the
            // progress frame, and that frame is kept for centring.
            if ((object)ranks[i] == (object)currentPvPRank)
            {
                toCenterOn = GameObject.Instantiate(currentFrame.gameObject, leagueFrameContainer) as GameObject;
                toCenterOn.transform.localScale = Vector3.one;
                var current = toCenterOn.GetComponent<Gun.PvP.PvPLeagueCurrentProgress>();
                current.SetRank(ranks[i]);
                rankInstances.Add(toCenterOn);
            }
            else if (mRank > ranks[i].req)
            {
                // Reached only when the score is strictly above the rank's requirement; a score
                // equal to it falls through to the future frame.
                if (taken)
                {
                    instanceRank = GameObject.Instantiate(completedFrame.gameObject, leagueFrameContainer) as GameObject;
                    instanceRank.transform.localScale = Vector3.one;
                    var completed = instanceRank.GetComponent<Gun.PvP.PvPLeagueCompletedReward>();
                    completed.SetRank(ranks[i]);
                    rankInstances.Add(instanceRank);
                }
                else
                {
                    instanceRank = GameObject.Instantiate(claimableFrame.gameObject, leagueFrameContainer) as GameObject;
                    instanceRank.transform.localScale = Vector3.one;
                    var claimable = instanceRank.GetComponent<Gun.PvP.PvPClaimableReward>();
                    claimable.SetRank(ranks[i]);
                    rankInstances.Add(instanceRank);
                }
            }
            else
            {
                instanceRank = GameObject.Instantiate(futureFrame.gameObject, leagueFrameContainer) as GameObject;
                instanceRank.transform.localScale = Vector3.one;
                var current = instanceRank.GetComponent<Gun.PvP.PvPLeagueFutureReward>();
                current.SetRank(ranks[i]);
                rankInstances.Add(instanceRank);
            }
        }

        // The grid is enabled and repositioned right after the frames are added, so they are laid
        // out before centring.
        grid.enabled = true;
        grid.Reposition();

        StartCoroutine(CenterOnCurrentRank(toCenterOn));
    }

    IEnumerator CenterOnCurrentRank(GameObject currentRankFrame)
    {
        if (currentRankFrame != null)
        {
            // Waits one frame after the grid was repositioned before centring on the frame. With
            // no current-rank frame, nothing happens.
            yield return null;

            leagueFrameContainer.GetComponent<UICenterOnChild>().CenterOn(currentRankFrame.transform);
        }
    }

    private void RefreshView()
    {
        // Closes the popup rather than rebuilding it.
        Hide();
    }
}
