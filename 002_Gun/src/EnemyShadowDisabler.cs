using UnityEngine;

/// <summary>
/// Sits on an enemy's blob shadow; hides it when the enemy dies and shows it again on respawn.
/// </summary>
public class EnemyShadowDisabler : MonoBehaviour
{
    public void Disable()
    {
        SetVisible(false);
    }

    public void Enable()
    {
        SetVisible(true);
    }

    private void SetVisible(bool visible)
    {
        foreach (Renderer shadowRenderer in GetComponentsInChildren<Renderer>(true))
        {
            shadowRenderer.enabled = visible;
        }
    }
}
