// Stand-in for NGUI's UICamera: the UI event camera; keeps the static input state and delivers event messages
// (OnClick, OnPress ...) to objects, as tests and the game send them; no device input.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public static List<UICamera> list = new List<UICamera>();
    public static UICamera current;
    public static int currentTouchID = -100;
    public static Vector2 lastTouchPosition = Vector2.zero;
    public static GameObject hoveredObject;
    public static GameObject selectedObject;
    public static GameObject genericEventHandler;
    public static bool isDragging;

    public static void Notify(GameObject go, string funcName, object obj)
    {
        Send(go, funcName, obj);
        if (genericEventHandler != null && genericEventHandler != go) Send(genericEventHandler, funcName, obj);
    }

    private static void Send(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy) return;
        if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
        else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    private void OnEnable()
    {
        list.Add(this);
        if (current == null) current = this;
    }

    private void OnDisable()
    {
        list.Remove(this);
        if (current == this) current = list.Count > 0 ? list[0] : null;
    }
}
