/// <summary>
/// The game's own label type for scenes and prefabs; it behaves as NGUI's UILabel.
/// </summary>
public class UILabelExt : UILabel
{
}
