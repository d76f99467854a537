/*
 * Per-object inputs read by ShadowBaking.CreateShadowsForObject, which also stores the projectors
 * it creates in the two lists so that the next run can destroy them.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShadowBakingSettings : MonoBehaviour
{
    public ShadowType type;
    public ShadowType wallType;
    public WallShadowDecals wallDecals;
    public float customWallYOffset;
    public float shadowSize = 1.5f;
    public float shadowThickness = 0.1f;
    public float wallSize = 1.2f;
    public float wallHeight = 0.5f;

    public List<GameObject> shadowFloorProjectors = new List<GameObject>();
    public List<GameObject> shadowWallProjectors = new List<GameObject>();

    public Vector3 optionalPositionOffset = Vector3.zero;
}
