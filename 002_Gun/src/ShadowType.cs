/// <summary>
/// Shape and edge of a baked blob shadow.
/// </summary>
public enum ShadowType
{
    rectangleHard,
    rectangleMedium,
    rectangleSoft,
    squareHard,
    squareMedium,
    squareSoft,
    gradientHard,
    gradientMedium,
    gradientSoft,
    circleSoft
}
