using UnityEngine;

// ReSharper disable once CheckNamespace
public class SelectSensitivity : MonoBehaviour
{
    /// <summary>
    /// Only a truthy target is touched; its CameraController receives this object's sensitivity
    /// value each time the handler runs for an active toggle.
    /// </summary>
    public GameObject target;
    public float sensitivity = 1f;
    
    /// <summary>
    /// Reapplies the current toggle state on enable, so an already selected toggle pushes its
    /// sensitivity without needing a click.
    /// </summary>
    void OnEnable()
    {
        UIToggle toggle = GetComponent<UIToggle>();
        if (toggle != null)
        {
            OnActivate(toggle.value);
        }
    }

    void OnActivate(bool isActive)
    {
        if (target && isActive)
        {
           target.GetComponent<CameraController>().sensitivity = sensitivity;
        }
    }
}
