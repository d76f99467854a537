/*
 * Scores a pop-up target. A hit while the board is up takes the struck collider's score and time
 * bonus, lowers the board, records the hit in board-relative coordinates, leaves a decal and
 * dispatches TARGET_SHOT. Show drives the animator and decides whether hits count, and
 * CleanTargetBoard moves the decals back to the pool's instantiateLocation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AnimatedTargetBoard : AbstractTargetBoard
{
    /// <summary>
    /// Score credited, and seconds added to the mission timer, when this collider is hit.
    /// </summary>
    [Serializable]
    public class TargetBoardCollider
    {
        public Collider collider;
        public float score;
        public float timeModification;
    }

    private readonly int showAnimHash = Animator.StringToHash("Show");

    public bool showOnStart;
    public Animator animator;
    public List<TargetBoardCollider> colliders;
    public Transform bottomLeftCorner;
    public Transform topRightCorner;

    private bool takenDown;
    private List<Transform> decalTransforms = new List<Transform>();

    public bool CanShootDown { get; private set; }
    public TargetPracticeHit hit { get; private set; }

    public float MaxScore
    {
        // Linq Max throws on an empty list, so at least one collider entry is required.
        get { return colliders.Max(x => x.score); }
    }

    private void Start()
    {
        takenDown = false;
        Show(showOnStart);
    }

    public void Show(bool show = true)
    {
        animator.SetBool(showAnimHash, show);
        CanShootDown = show;
    }

    public override void MakeHit(float damage, Ray ray, Collider collider, Vector3 hitPosition, string shooterID)
    {
        float aux = 0f;
        float modifier = 0f;
        if (CanShootDown)
        {
            // A collider that is not listed leaves score and modifier at 0, yet the board still
            // goes down and reports 0.
            var item = colliders.FirstOrDefault(x => x.collider == collider);
            if (item != null)
            {
                aux = item.score;
                modifier = item.timeModification;
            }

            takenDown = true;
            // This clears CanShootDown, so later hits are ignored until Show(true) is called.
            Show(false);

            if (!Mathf.Approximately(modifier, 0))
            {
                MissionTimer.ActiveInstance.Time += modifier;
            }

            hit = new TargetPracticeHit
            {
                hitPosition = hitPositionToLocalRelativeCoords(hitPosition),
                score = aux,
            };

            // The decal is parented to the board and tracked so that CleanTargetBoard can detach
            // it.
            decalTransforms.Add(DynamicDecalPool.instance.ShowDecal(hitPosition, gameObject.transform));
            Evt<float, GameObject, string>.Dispatch(Events.TARGET_SHOT, aux, gameObject, shooterID);
        }
    }

    public void CleanTargetBoard()
    {
        foreach (var tr in decalTransforms)
        {
            tr.parent = null;
            tr.position = DynamicDecalPool.instance.instantiateLocation;
        }
        decalTransforms.Clear();
    }

    private Vector2 hitPositionToLocalRelativeCoords(Vector3 hitPosition)
    {
        if (bottomLeftCorner == null || topRightCorner == null)
        {
            // Without both corners, the result is a random point within 0.25–0.75 across and
            // 0.3–0.95 up.
            return new Vector2(UnityEngine.Random.Range(0.25f, 0.75f), UnityEngine.Random.Range(0.3f, 0.95f));
        }

        var blCorner = transform.InverseTransformPoint(bottomLeftCorner.position);
        var trCorner = transform.InverseTransformPoint(topRightCorner.position);
        // The cast drops local z, and InverseLerp clamps to 0–1. For example, corners at x -1 and
        // 1 with a hit at x 0.5 give 0.75.
        var localCoord = (Vector2)transform.InverseTransformPoint(hitPosition);

        var yMin = blCorner.y;
        var yMax = trCorner.y;

        var xMin = blCorner.x;
        var xMax = trCorner.x;

        return new Vector2(
            Mathf.InverseLerp(xMin, xMax, localCoord.x),
            Mathf.InverseLerp(yMin, yMax, localCoord.y));
    }
}
