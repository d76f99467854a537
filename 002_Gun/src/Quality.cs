/// <summary>
/// Older names of the quality levels, kept as constants of QualityController.QualityLevel.
/// </summary>
public static class Quality
{
    public const QualityController.QualityLevel PrettyHigh = QualityController.QualityLevel.HIGH;
}
