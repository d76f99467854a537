/*
 * Draws an enemy's laser beam each frame from this object toward its shooting opponent's head plus
 * a wandering offset, ending at the first raycast hit. A coroutine picks a new target offset every
 * 3 seconds, and setting TargetEnemy picks one at once. Update eases the current offset toward
 * that target with SmoothDamp, widely when not targeting and tightly when targeting.
 */
using UnityEngine;
using System.Collections;

public class LaserSight : MonoBehaviour
{
    private bool targetEnemy;

    public bool TargetEnemy
    {
        get { return targetEnemy; }
        set
        {
            // Assigned before SetRandomOffset, which reads TargetEnemy to choose the offset
            // ranges.
            targetEnemy = value;
            SetRandomOffset();
        }
    }

    /// <summary>
    /// Used when not targeting: each axis gets its own random sign, so the beam drifts 1 to 4 units
    /// to either side and 0.5 to 2 above or below the head point.
    /// </summary>
    private Vector3 randomOffsetMin = new Vector3(1f, 0.5f, 1f);
    private Vector3 randomOffsetMax = new Vector3(4f, 2f, 4f);

    /// <summary>
    /// When targeting, y stays positive (0.1–0.11, or 1–1.05 for a custom target), and x and z stay
    /// within ±0.02 (±0.05 for a custom target).
    /// </summary>
    private Vector3 playerOffsetMin = new Vector3(0f, 0.1f, 0f);
    private Vector3 playerOffsetMax = new Vector3(0.02f, 0.11f, 0.02f);

    private Vector3 customTargetOffsetMin = new Vector3(0f, 1f, 0f);
    private Vector3 customTargetOffsetMax = new Vector3(0.05f, 1.05f, 0.05f);

    private Vector3 headOffset = Vector3.up * 0.5f;
    private const float changeRandomOffsetInterval = 3f;
    private const float randomOffsetSmooth = 3f;
    private const float targetPlayerSmooth = 1f;

    public Enemy enemy;
    public EnemyShooting enemyShooting;

    private LineRenderer lineRenderer;
    private Vector3 currentRandomOffset;
    private Vector3 targetRandomOffset;
    private Vector3 randomOffsetChangeVelocity;

    private const float maxLength = 1.5f;

    int RandomSign
    {
        get { return Random.value > 0.5 ? -1 : 1; }
    }


    // Use this for initialization
    void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
        // Runs SetRandomOffset with TargetEnemy false, a branch that never touches enemyShooting.
        TargetEnemy = false;
    }


    void OnEnable()
    {
        // Unity stops this coroutine when the object is disabled, so each enable starts a fresh
        // loop.
        StartCoroutine(UpdateRandomOffset());
    }

    // Update is called once per frame
    void Update()
    {
        Transform targetTransform = enemyShooting.Oponent.transform;
        if (targetTransform == null) return;

        Vector3 targetPoint = targetTransform.position + headOffset + currentRandomOffset;

        Vector3 direction = (targetPoint - transform.position).normalized;
        // The fallback end lies 1.5 times the target distance along the beam; e.g. a target 10
        // units away gives 15 units when nothing is hit.
        Vector3 end = transform.position + direction * (targetTransform.position - transform.position).magnitude * maxLength;
        if (!enemy.alive)
        {
            gameObject.SetActive(false);
        }

        RaycastHit hit;

        // The ray has no length limit, so any hit becomes the end, nearer or farther than the
        // fallback.
        if (Physics.Raycast(transform.position, direction, out hit))
        {
            end = hit.point;
        }

        lineRenderer.SetPosition(0, transform.position);
        lineRenderer.SetPosition(1, end);

        // Smooth time is 3 seconds while wandering and 1 second when targeting, so the beam
        // settles on the target faster.
        currentRandomOffset = Vector3.SmoothDamp(currentRandomOffset, targetRandomOffset, ref randomOffsetChangeVelocity, !TargetEnemy ? randomOffsetSmooth : targetPlayerSmooth);
    }

    IEnumerator UpdateRandomOffset()
    {
        while (true)
        {
            SetRandomOffset();
            yield return new WaitForSeconds(changeRandomOffsetInterval);
        }
    }

    void SetRandomOffset()
    {
        if (TargetEnemy)
        {
            if (enemyShooting.HasCustomTarget)
            {
                targetRandomOffset = new Vector3(
                Random.Range(customTargetOffsetMin.x, customTargetOffsetMax.x) * RandomSign,
                Random.Range(customTargetOffsetMin.y, customTargetOffsetMax.y),
                Random.Range(customTargetOffsetMin.z, customTargetOffsetMax.z) * RandomSign);
            } else
            {
                targetRandomOffset = new Vector3(
                            Random.Range(playerOffsetMin.x, playerOffsetMax.x) * RandomSign,
                            Random.Range(playerOffsetMin.y, playerOffsetMax.y),
                            Random.Range(playerOffsetMin.z, playerOffsetMax.z) * RandomSign);
            }
        }
        else
        {
            targetRandomOffset = new Vector3(
                Random.Range(randomOffsetMin.x, randomOffsetMax.x) * RandomSign,
                Random.Range(randomOffsetMin.y, randomOffsetMax.y) * RandomSign,
                Random.Range(randomOffsetMin.z, randomOffsetMax.z) * RandomSign);
        }
    }
}
