using UnityEngine;

/// <summary>
/// The marker over an enemy that is about to hit the player: shown, and reported to the HUD's
/// attack notifications, while a hit is due within showTime seconds.
/// </summary>
public class ShootNotificationSetter : MonoBehaviour
{
    public GameObject marker;
    public float showTime = 2f;
    public bool shootNotificationActive = true;

    private bool _shown;

    public void timeLeft(float time)
    {
        SetShown(shootNotificationActive && time > 0f && time <= showTime, time);
    }

    public void enemyKilled()
    {
        SetShown(false, 0f);
    }

    private void SetShown(bool shown, float time)
    {
        if (marker != null)
        {
            marker.SetActive(shown);
        }
        if (shown == _shown)
        {
            return;
        }
        _shown = shown;
        Enemy enemy = GetComponentInParent<Enemy>();
        if (enemy == null)
        {
            return;
        }
        if (shown)
        {
            AttackNotifications.RegisterEnemyGameObject(enemy.gameObject, time);
        }
        else
        {
            AttackNotifications.UnregisterEnemyGameObject(enemy.gameObject);
        }
    }

    private void OnDisable()
    {
        SetShown(false, 0f);
    }
}
