using UnityEngine;

/// <summary>
/// The mark over an opponent's scope telling the player he is being aimed at; it follows its
/// target and shows only while enabled.
/// </summary>
public class SniperAimNotifier : MonoBehaviour
{
    public GameObject notifier;
    public Vector3 offset;

    private GameObject _target;

    public void SetTarget(GameObject target)
    {
        _target = target;
        LateUpdate();
    }

    public void EnableNotifier()
    {
        SetShown(true);
    }

    public void DisableNotifier()
    {
        SetShown(false);
    }

    private void SetShown(bool shown)
    {
        if (notifier != null)
        {
            notifier.SetActive(shown);
        }
    }

    private void LateUpdate()
    {
        if (_target != null)
        {
            transform.position = _target.transform.position + offset;
        }
    }
}
