using UnityEngine;

/// <summary>
/// Scene of a shooting range challenge: the mission that plays it, whether it is scored in points
/// or by time, and the icon the shooting range screen shows for it.
/// </summary>
public class ShootingRangeMissionScene : MissionScene
{
    public enum Type
    {
        points,
        time
    }

    public Type missionType;

    public string missionSpriteName;

    public ChallengeMission mission;

    public ChallengeMissionSet set
    {
        get { return mission.missionSet; }
    }

    /// <summary>
    /// How the leaderboards show this mission's scores: points as they are, times as a clock.
    /// </summary>
    public ShootingRangeLeaderboardScoreView.Score.ScoreFormatting ScoreFormatting
    {
        get
        {
            return missionType == Type.points
                ? ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.points
                : ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.time;
        }
    }
}
