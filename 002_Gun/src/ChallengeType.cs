/// <summary>
/// Older names of mission types, kept as constants of ChallengeMission.Type.
/// </summary>
public static class ChallengeType
{
    public const ChallengeMission.Type SURVIVE = ChallengeMission.Type.survival;
}
