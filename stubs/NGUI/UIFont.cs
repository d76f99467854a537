// Stand-in for NGUI's UIFont (a bitmap font asset): referenced by labels and font pairs; renders nothing.
using UnityEngine;

public class UIFont : MonoBehaviour
{
    public int defaultSize = 16;
}
