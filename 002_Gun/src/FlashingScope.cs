/*
 * Fades this sprite by the angle between the enemy's and the enemy shooter's world positions, read
 * as direction vectors from the origin.
 */
using UnityEngine;

public class FlashingScope : MonoBehaviour
{

    private SpriteRenderer _Scope;

    [SerializeField]
    private Enemy enemy;
    [SerializeField]
    private EnemyShooting enemyShooting;

    // Use this for initialization
    void Start()
    {
        _Scope = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        float angle = Vector3.Angle(enemy.transform.position, enemyShooting.transform.position);
        // Vector3.Angle gives 0 to 180 degrees, so alpha runs from 1 at 0° to 2 at 180°.
        _Scope.color = new Color(1, 1, 1, (angle + 180) / 180);
        Debug.Log("Angle: " + angle);
    }
}
