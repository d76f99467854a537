using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches objects with the UIToggle on its object: while the toggle is on, activate are on and
/// deactivate are off, and the other way round.
/// </summary>
public class ToggleActivator : MonoBehaviour
{
    public List<GameObject> activate = new List<GameObject>();

    public List<GameObject> deactivate = new List<GameObject>();

    private UIToggle toggle;

    private void Awake()
    {
        toggle = GetComponent<UIToggle>();
        if (toggle != null)
        {
            EventDelegate.Add(toggle.onChange, OnToggle);
        }
    }

    public void OnToggle()
    {
        if (toggle == null)
        {
            return;
        }
        bool value = toggle.value;
        foreach (GameObject go in activate)
        {
            if (go != null)
            {
                NGUITools.SetActive(go, value);
            }
        }
        foreach (GameObject go in deactivate)
        {
            if (go != null)
            {
                NGUITools.SetActive(go, !value);
            }
        }
    }
}
