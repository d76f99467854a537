/*
 * Base for components showing a selected state, so UIMapButton can toggle it without knowing the
 * visuals.
 */
using UnityEngine;

public abstract class UISelectBase : MonoBehaviour, IUISelectable<UISelectBase>
{
	public abstract bool selected { get; set; }
}
