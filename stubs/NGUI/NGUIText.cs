// Stand-in for NGUI's NGUIText: only the text alignment enum the game sets on labels.
public static class NGUIText
{
    public enum Alignment { Automatic, Left, Center, Right, Justified }
}
