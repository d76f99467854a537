// Stand-in for NGUI's UIDrawCall: nothing is drawn; holds the panel clipping modes.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping { None = 0, TextureMask = 1, SoftClip = 3, ConstrainButDontClip = 4 }
}
