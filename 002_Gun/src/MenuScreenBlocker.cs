/*
 * Static Block and Unblock toggle a child named "Blocker" that Awake finds. They do nothing before
 * Awake runs, or while Lock holds until Unlock is called. IsBlocked reads the child directly.
 */
using UnityEngine;

public class MenuScreenBlocker : MonoBehaviour
{
    static GameObject blocker;
    static bool _isLocked = false;

    public static bool IsBlocked { get { return blocker.activeSelf; } }

    void Awake()
    {
        blocker = transform.Find("Blocker").gameObject;
    }

    public static void Block()
    {
        if (blocker && !_isLocked)
        {
            blocker.SetActive(true);
        }
    }

    public static void Unblock()
    {
        if (blocker && !_isLocked)
        {
            blocker.SetActive(false);
        }
    }

    public static void Lock()
    {
        _isLocked = true;
    }

    public static void Unlock()
    {
        _isLocked = false;
    }
}
