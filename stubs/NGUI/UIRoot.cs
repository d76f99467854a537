// Stand-in for NGUI's UIRoot: the top of a UI hierarchy; works out the UI height for the screen and sends messages
// down its hierarchy.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }

    public static List<UIRoot> list = new List<UIRoot>();

    public Scaling scalingStyle = Scaling.Flexible;
    public int manualWidth = 1280;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;
    public bool fitWidth;
    public bool fitHeight = true;

    private bool constrained
    {
        get { return scalingStyle == Scaling.Constrained || (scalingStyle == Scaling.ConstrainedOnMobiles && Application.isMobilePlatform); }
    }

    // The screen height in UI units.
    public int activeHeight
    {
        get
        {
            int h = Mathf.Max(Screen.height, 2);
            if (!constrained) return Mathf.Clamp(h, minimumHeight, maximumHeight);
            float screenAspect = (float)Screen.width / h;
            float designAspect = (float)manualWidth / manualHeight;
            if (fitWidth && (!fitHeight || screenAspect < designAspect)) return Mathf.RoundToInt(manualWidth / screenAspect);
            // With neither fitWidth nor fitHeight this stub keeps manualHeight, while NGUI's
            // UIRoot then picks the height from the two aspect ratios.
            return manualHeight;
        }
    }

    // UI units per screen pixel.
    public float pixelSizeAdjustment
    {
        get { return (float)activeHeight / Mathf.Max(Screen.height, 2); }
    }

    public static float GetPixelSizeAdjustment(GameObject go)
    {
        UIRoot root = NGUITools.FindInParents<UIRoot>(go);
        return root != null ? root.pixelSizeAdjustment : 1f;
    }

    public static void Broadcast(string funcName)
    {
        foreach (UIRoot root in list.ToArray())
            if (root != null) root.BroadcastMessage(funcName, SendMessageOptions.DontRequireReceiver);
    }

    private void OnEnable()
    {
        list.Add(this);
    }

    private void OnDisable()
    {
        list.Remove(this);
    }
}
