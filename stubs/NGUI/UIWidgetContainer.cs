// Stand-in for NGUI's UIWidgetContainer: the common base of buttons, grids, toggles and progress bars.
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}
