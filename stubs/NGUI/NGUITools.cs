// Stand-in for NGUI's NGUITools: hierarchy helpers on the engine stand-in's objects; sounds play on a silent source.
using UnityEngine;

public static class NGUITools
{
    public static float soundVolume = 1f;
    private static AudioSource mSource;

    public static AudioSource PlaySound(AudioClip clip)
    {
        return PlaySound(clip, 1f, 1f);
    }

    /// <summary>
    /// Sounds play from a source on a new object of their own here; NGUI plays them on the
    /// AudioListener's object and adds a listener to a camera when none is found.
    /// </summary>
    public static AudioSource PlaySound(AudioClip clip, float volume, float pitch = 1f)
    {
        volume *= soundVolume;
        if (clip == null || volume <= 0.01f) return null;
        if (mSource == null)
        {
            GameObject go = new GameObject("NGUI Sound");
            Object.DontDestroyOnLoad(go);
            mSource = go.AddComponent<AudioSource>();
        }
        mSource.pitch = pitch;
        mSource.PlayOneShot(clip, volume);
        return mSource;
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    public static void SetActiveChildren(GameObject go, bool state)
    {
        if (go == null) return;
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; ++i) t.GetChild(i).gameObject.SetActive(state);
    }

    // Unparents first so the object leaves the hierarchy at once (grids repositioned this frame no longer see it).
    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        if (obj is Transform) obj = ((Transform)obj).gameObject;
        GameObject go = obj as GameObject;
        if (go != null) go.transform.SetParent(null);
        Object.Destroy(obj);
    }

    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.SetParent(parent.transform, false);
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    public static T AddWidget<T>(GameObject go) where T : UIWidget
    {
        int depth = CalculateNextDepth(go);
        GameObject child = new GameObject(typeof(T).Name);
        child.layer = go.layer;
        child.transform.SetParent(go.transform, false);
        T widget = child.AddComponent<T>();
        widget.depth = depth;
        return widget;
    }

    public static int CalculateNextDepth(GameObject go)
    {
        int depth = -1;
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true))
            if (w.depth > depth) depth = w.depth;
        return depth + 1;
    }

    public static GameObject GetRoot(GameObject go)
    {
        if (go == null) return null;
        Transform t = go.transform;
        while (t.parent != null) t = t.parent;
        return t.gameObject;
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }
}
