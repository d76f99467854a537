// Stand-in for Unity's UnityEngine.UI ScrollRect and RectMask2D: components the game only adds, finds and enables; they scroll and clip nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
    }

    public class RectMask2D : UIBehaviour
    {
    }
}
