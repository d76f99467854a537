/*
 * Builds baked shadow decals for static scene objects. For each ShadowBakingSettings it first
 * destroys the projectors made on the previous run. It then creates one floor DS_DecalProjector
 * and zero, one, two or four wall projectors, sized from the object's mesh and renderer bounds and
 * parented under the floor or wall DS_Decals container. The containers are found by name and
 * cached in static fields by CheckShadowDecals, which each entry point runs first. One static UV
 * rectangle index is moved to the next atlas rectangle whose name matches the shadow type before
 * each group of projectors is made, and each creator copies that index, so the search must come
 * before the creator.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

public class ShadowBaking : MonoBehaviour
{
    /// <summary>
    /// Unity's == null is also true for a destroyed object, so CheckShadowDecals looks a container
    /// up again once it is gone.
    /// </summary>
    private static DS_Decals shadowWallDecals;
    private static DS_Decals shadowFloorDecals;

    /// <summary>
    /// Shared by the floor and wall searches: each search starts one past wherever the previous one
    /// stopped, so successive objects cycle through the matching rectangles.
    /// </summary>
    private static int m_UVRectangleIndex;

    /// <summary>
    /// Both getters run CheckShadowDecals first, so the cached container is looked up on first use.
    /// </summary>
    public static DS_Decals ShadowFloorDecals
    {
        get
        {
            CheckShadowDecals();
            return shadowFloorDecals;
        }
    }
    public static DS_Decals ShadowWallDecals
    {
        get
        {
            CheckShadowDecals();
            return shadowWallDecals;
        }
    }

    /// <summary>
    /// Destroys the GameObject of each DS_DecalProjector the helper returns for both containers;
    /// DestroyImmediate removes them at once rather than at the end of the frame.
    /// </summary>
    public static void CleanProjectors()
    {
        CheckShadowDecals();
        if (shadowWallDecals == null || shadowFloorDecals == null)
        {
            DDebug.LogError("No shadow decals available!");
            return;
        }

        List<DS_DecalProjector> allProjectors = shadowWallDecals.gameObject.GetComponentSOnSelfOrInChilds<DS_DecalProjector>();
        foreach (DS_DecalProjector pp in allProjectors)
        {
            DestroyImmediate(pp.gameObject);
        }

        allProjectors = shadowFloorDecals.gameObject.GetComponentSOnSelfOrInChilds<DS_DecalProjector>();
        foreach (DS_DecalProjector pp in allProjectors)
        {
            DestroyImmediate(pp.gameObject);
        }
    }

    /// <summary>
    /// Needs a GameObject named Static; each ShadowBakingSettings the helper returns under it is
    /// rebuilt in turn.
    /// </summary>
    public static void CreateShadowsForAllObjects()
    {
        GameObject groupParent = GameObject.Find("Static");
        List<ShadowBakingSettings> objSettingsList = groupParent.GetComponentSOnSelfOrInChilds<ShadowBakingSettings>();
        foreach (ShadowBakingSettings sbb in objSettingsList)
        {
            CreateShadowsForObject(sbb);
        }
    }

    /// <summary>
    /// Collapses the hard, medium and soft variants of the rectangle, square and gradient shapes to
    /// that shape's soft member, and maps any other value to circleSoft. Example: squareHard gives
    /// squareSoft.
    /// </summary>
    static ShadowType GetSoftType(ShadowType type)
    {
        ShadowType newType;
        switch (type)
        {
            case ShadowType.rectangleHard:
            case ShadowType.rectangleMedium:
            case ShadowType.rectangleSoft:

                newType = ShadowType.rectangleSoft;
                break;

            case ShadowType.squareHard:
            case ShadowType.squareMedium:
            case ShadowType.squareSoft:

                newType = ShadowType.squareSoft;
                break;

            case ShadowType.gradientHard:
            case ShadowType.gradientMedium:
            case ShadowType.gradientSoft:

                newType = ShadowType.gradientSoft;
                break;

            default:

                newType = ShadowType.circleSoft;
                break;
        }

        return newType;
    }
    public static void CreateShadowsForObject(ShadowBakingSettings settings)
    {
        CheckShadowDecals();
        if (shadowWallDecals == null || shadowFloorDecals == null)
        {
            DDebug.LogError("No shadow decals available!");
            return;
        }


        // Destroying the previous run's projectors and starting fresh lists makes a repeated bake
        // replace the shadows rather than add more.
        foreach (GameObject go in settings.shadowFloorProjectors)
        {
            DestroyImmediate(go);
        }
        settings.shadowFloorProjectors = new List<GameObject>();
        foreach (GameObject go in settings.shadowWallProjectors)
        {
            DestroyImmediate(go);
        }
        settings.shadowWallProjectors = new List<GameObject>();

        // Tilt and projector placement come from the parent transform, so the object must have a
        // parent. sharedMesh.bounds is in mesh space without scale, while mr.bounds is the
        // world-space box.
        Transform parentTransform = settings.gameObject.transform.parent;
        MeshFilter meshFilter = settings.gameObject.GetComponent<MeshFilter>();
        MeshRenderer mr = settings.gameObject.GetComponent<MeshRenderer>();

        ShadowType floorST = settings.type;
        ShadowType wallST = settings.wallType;
        bool isDecalPlacedInClinedSurface = false;

        Vector3 rotationVector = parentTransform.rotation.eulerAngles;
        // Euler angles come back in 0..360, so a tilt of more than 5 degrees either way on X or Z
        // counts as inclined: x = 358 (−2°) is level, x = 10 is inclined.
        if ((rotationVector.x > 5f && rotationVector.x < 355f) || (rotationVector.z > 5f && rotationVector.z < 355f))
        {
            isDecalPlacedInClinedSurface = true;
        }

        if (isDecalPlacedInClinedSurface)
        {
            floorST = GetSoftType(floorST);
            wallST = GetSoftType(wallST);
        }

        // Must run before CreateFloorProjector, which copies m_UVRectangleIndex. ToString gives
        // the enum member name, such as rectangleSoft, which is the substring looked for.
        NextFloorUVRectangleIndexWithString(floorST.ToString());
        settings.shadowFloorProjectors.Add(CreateFloorProjector(settings, parentTransform, meshFilter.sharedMesh.bounds, mr.bounds));

        NextWallUVRectangleIndexWithString(wallST.ToString());
        // fourDecals makes projectors on both X and both Z sides even on an inclined parent;
        // twoDecals and oneUltraSurround make none when the parent is inclined.
        if (settings.wallDecals == WallShadowDecals.fourDecals)
        {
            settings.shadowWallProjectors.Add(CreateWallProjectorX(settings, parentTransform, meshFilter.sharedMesh.bounds, mr.bounds, -1f));
            settings.shadowWallProjectors.Add(CreateWallProjectorX(settings, parentTransform, meshFilter.sharedMesh.bounds, mr.bounds, 1f));
            settings.shadowWallProjectors.Add(CreateWallProjectorZ(settings, parentTransform, meshFilter.sharedMesh.bounds, mr.bounds, -1f));
            settings.shadowWallProjectors.Add(CreateWallProjectorZ(settings, parentTransform, meshFilter.sharedMesh.bounds, mr.bounds, 1f));
        }
        else if (settings.wallDecals == WallShadowDecals.twoDecals)
        {
            if (!isDecalPlacedInClinedSurface)
            {
                settings.shadowWallProjectors.Add(CreateWallProjectorX(settings, parentTransform, meshFilter.sharedMesh.bounds, mr.bounds, -1f));
                settings.shadowWallProjectors.Add(CreateWallProjectorX(settings, parentTransform, meshFilter.sharedMesh.bounds, mr.bounds, 1f));
            }
        }
        else if (settings.wallDecals == WallShadowDecals.oneUltraSurround)
        {
            if (!isDecalPlacedInClinedSurface)
                settings.shadowWallProjectors.Add(CreateWallProjectorSurround(settings, parentTransform, meshFilter.sharedMesh.bounds, mr.bounds, -1f));
        }
    }

    static GameObject CreateFloorProjector(ShadowBakingSettings settings, Transform objectTransform, Bounds localBounds, Bounds globalBounds)
    {
        GameObject decalProjectorGO = new GameObject("Floor");
        DS_DecalProjector spp = decalProjectorGO.AddComponent<DS_DecalProjector>();
        spp.meshOffset = 0.02f;

        bool isDecalPlacedInClinedSurface = false;

        Vector3 position = objectTransform.position;
        Vector3 angles = objectTransform.rotation.eulerAngles;

        Vector3 dims;
        float areaDividor;
        float surroundOffset = settings.shadowSize - 1f;
        float shadowProj = 1f;

        if ((angles.x > 5f && angles.x < 355f) || (angles.z > 5f && angles.z < 355f))
        {
            isDecalPlacedInClinedSurface = true;
        }

        // On a level parent the projector stays at the parent's position, lifted by 0.015 when it
        // is at or below 0.015 and by 0.025 above that.
        if (!isDecalPlacedInClinedSurface)
        {
            if (objectTransform.position.y <= 0.015f)
            {
                position.y += 0.015f;
            }
            else
            {
                position.y += 0.025f;
            }

            // Both branches add the same absolute margin, surroundOffset times the shorter side,
            // to each horizontal size. Example: x = 2, z = 1 and shadowSize 1.5 give
            // surroundOffset 0.5 and areaDividor 2, so dims are 2 × 1.25 = 2.5 by 1 × 1.5 = 1.5,
            // each grown by 0.5.
            areaDividor = localBounds.size.x / localBounds.size.z;
            if (areaDividor > 1)
            {
                dims = new Vector3(localBounds.size.x * (1f + surroundOffset / areaDividor), settings.shadowThickness, localBounds.size.z * settings.shadowSize);
            }
            else
            {
                dims = new Vector3(localBounds.size.x * settings.shadowSize, settings.shadowThickness, localBounds.size.z * (1f + surroundOffset * areaDividor));
            }
        }
        else
        {
            // On an inclined parent the projector is centred on the world bounds at their bottom
            // height, floored at 0.015. Pitch and roll are then zeroed, so it lies level and keeps
            // only the yaw.
            position.x = globalBounds.center.x;
            position.z = globalBounds.center.z;
            if ((globalBounds.center.y - globalBounds.extents.y) <= 0.015f)
            {
                position.y = 0.015f;
            }
            else
            {
                position.y += 0.015f;
                position.y = (globalBounds.center.y - globalBounds.extents.y) + 0.015f;
            }

            angles.x = 0;
            angles.z = 0;
            // Same margin rule, applied to the world-space box instead of the mesh bounds.
            areaDividor = globalBounds.size.x / globalBounds.size.z;
            if (areaDividor > 1)
            {
                dims = new Vector3(globalBounds.size.x * (1f + surroundOffset / areaDividor), settings.shadowThickness, globalBounds.size.z * settings.shadowSize);
            }
            else
            {
                dims = new Vector3(globalBounds.size.x * settings.shadowSize, settings.shadowThickness, globalBounds.size.z * (1f + surroundOffset * areaDividor));
            }
        }

        decalProjectorGO.transform.position = position;
        decalProjectorGO.transform.rotation = Quaternion.Euler(angles);
        // Translate uses the projector's own axes, so the offset turns with its yaw.
        decalProjectorGO.transform.Translate(settings.optionalPositionOffset);

        dims *= shadowProj;
        decalProjectorGO.transform.localScale = dims;

        // Parenting after sizing keeps the world position and size, because the parent setter
        // preserves world placement.
        decalProjectorGO.transform.parent = shadowFloorDecals.transform;

        // Both UV channels use the rectangle picked by the search that ran just before.
        spp.uv1RectangleIndex = m_UVRectangleIndex;
        spp.uv2RectangleIndex = m_UVRectangleIndex;

        return decalProjectorGO;
    }

    static GameObject CreateWallProjectorX(ShadowBakingSettings settings, Transform objectTransform, Bounds localBounds, Bounds globalBounds, float sign)
    {
        GameObject decalProjectorGO;
        Vector3 position;

        decalProjectorGO = new GameObject("Wall X " + sign);
        DS_DecalProjector spp = decalProjectorGO.AddComponent<DS_DecalProjector>();
        spp.meshOffset = 0.02f;
        position = objectTransform.position;
        // Width follows the object's X extent times wallSize, thickness is shadowThickness and
        // depth is wallHeight.
        Vector3 dimensions = new Vector3(localBounds.size.x * settings.wallSize, settings.shadowThickness, settings.wallHeight);

        Vector3 angles = objectTransform.rotation.eulerAngles;
        bool isDecalPlacedInClinedSurface = false;
        if ((angles.x > 5f && angles.x < 355f) || (angles.z > 5f && angles.z < 355f))
        {
            isDecalPlacedInClinedSurface = true;
        }

        // On an inclined parent the projector moves to the bottom centre of the world bounds
        // before the offsets below are applied.
        if (isDecalPlacedInClinedSurface)
        {
            position.x = globalBounds.center.x;
            position.z = globalBounds.center.z;
            position.y = globalBounds.center.y - globalBounds.extents.y;
        }

        decalProjectorGO.transform.position = position;
        angles.x = 0;
        angles.z = 0;
        decalProjectorGO.transform.rotation = Quaternion.Euler(angles);
        decalProjectorGO.transform.Translate(settings.optionalPositionOffset);
        // The extra rotation stands the projector up. sign −1 gives (90, 0, 0) and +1 gives (90,
        // 180, 0), so the local Y push below points to opposite sides of the object along its Z
        // axis.
        decalProjectorGO.transform.rotation = decalProjectorGO.transform.rotation * Quaternion.Euler(90, sign * 90 + 90, 0);
        // Pushes the projector out by half the object's Z depth plus 0.05, and shifts it along
        // local Z by −0.25 plus customWallYOffset.
        decalProjectorGO.transform.Translate(0f, (localBounds.size.z / 2f) + 0.05f, -0.25f + settings.customWallYOffset);

        if (isDecalPlacedInClinedSurface)
        {
            // On an inclined parent the thickness is doubled.
            dimensions.y = dimensions.y * 2f;
        }

        decalProjectorGO.transform.localScale = dimensions;
        decalProjectorGO.transform.parent = shadowWallDecals.transform;

        spp.uv1RectangleIndex = m_UVRectangleIndex;
        spp.uv2RectangleIndex = m_UVRectangleIndex;

        return decalProjectorGO;
    }

    static GameObject CreateWallProjectorZ(ShadowBakingSettings settings, Transform objectTransform, Bounds localBounds, Bounds globalBounds, float sign)
    {
        GameObject decalProjectorGO;
        Vector3 position;

        decalProjectorGO = new GameObject("Wall Y " + sign);
        DS_DecalProjector spp = decalProjectorGO.AddComponent<DS_DecalProjector>();
        spp.meshOffset = 0.02f;
        position = objectTransform.position;
        // Mirrors CreateWallProjectorX a quarter turn round: the width follows the object's Z
        // extent.
        Vector3 dimensions = new Vector3(localBounds.size.z * settings.wallSize, settings.shadowThickness, settings.wallHeight);

        Vector3 angles = objectTransform.rotation.eulerAngles;
        bool isDecalPlacedInClinedSurface = false;
        if ((angles.x > 5f && angles.x < 355f) || (angles.z > 5f && angles.z < 355f))
        {
            isDecalPlacedInClinedSurface = true;
        }

        if (isDecalPlacedInClinedSurface)
        {
            position.x = globalBounds.center.x;
            position.z = globalBounds.center.z;
            position.y = globalBounds.center.y - globalBounds.extents.y;
        }

        decalProjectorGO.transform.position = position;
        angles.x = 0;
        angles.z = 0;
        decalProjectorGO.transform.position = position;
        decalProjectorGO.transform.rotation = Quaternion.Euler(angles);
        decalProjectorGO.transform.Translate(settings.optionalPositionOffset);
        // sign −1 gives a yaw of −90 and +1 a yaw of +90, so the two projectors sit on opposite X
        // sides, pushed out by half the object's X width plus 0.05.
        decalProjectorGO.transform.rotation = decalProjectorGO.transform.rotation * Quaternion.Euler(90, sign * 90, 0);
        decalProjectorGO.transform.Translate(0f, (localBounds.size.x / 2f) + 0.05f, -0.25f + settings.customWallYOffset);

        if (isDecalPlacedInClinedSurface)
        {
            dimensions.y = dimensions.y * 2f;
        }

        decalProjectorGO.transform.localScale = dimensions;
        decalProjectorGO.transform.parent = shadowWallDecals.transform;

        spp.uv1RectangleIndex = m_UVRectangleIndex;
        spp.uv2RectangleIndex = m_UVRectangleIndex;

        return decalProjectorGO;
    }

    /// <summary>
    /// Places a single wall projector the same way CreateWallProjectorX does, using the sign it is
    /// given (the caller passes −1), and also sets cullingAngle to 180.
    /// </summary>
    static GameObject CreateWallProjectorSurround(ShadowBakingSettings settings, Transform objectTransform, Bounds localBounds, Bounds globalBounds, float sign)
    {
        GameObject decalProjectorGO;
        Vector3 position;

        decalProjectorGO = new GameObject("Wall Surround " + sign);
        DS_DecalProjector spp = decalProjectorGO.AddComponent<DS_DecalProjector>();
        spp.meshOffset = 0.02f;
        position = objectTransform.position;
        Vector3 dimensions = new Vector3(localBounds.size.x * settings.wallSize, settings.shadowThickness, settings.wallHeight);

        Vector3 angles = objectTransform.rotation.eulerAngles;
        bool isDecalPlacedInClinedSurface = false;
        if ((angles.x > 5f && angles.x < 355f) || (angles.z > 5f && angles.z < 355f))
        {
            isDecalPlacedInClinedSurface = true;
        }

        if (isDecalPlacedInClinedSurface)
        {
            position.x = globalBounds.center.x;
            position.z = globalBounds.center.z;
            position.y = globalBounds.center.y - globalBounds.extents.y;
        }

        decalProjectorGO.transform.position = position;
        angles.x = 0;
        angles.z = 0;
        decalProjectorGO.transform.position = position;
        decalProjectorGO.transform.rotation = Quaternion.Euler(angles);
        decalProjectorGO.transform.Translate(settings.optionalPositionOffset);
        decalProjectorGO.transform.rotation = decalProjectorGO.transform.rotation * Quaternion.Euler(90, sign * 90 + 90, 0);
        decalProjectorGO.transform.Translate(0f, (localBounds.size.z / 2f) + 0.05f, -0.25f + settings.customWallYOffset);

        if (isDecalPlacedInClinedSurface)
        {
            dimensions.y = dimensions.y * 2f;
        }

        decalProjectorGO.transform.localScale = dimensions;
        decalProjectorGO.transform.parent = shadowWallDecals.transform;

        spp.uv1RectangleIndex = m_UVRectangleIndex;
        spp.uv2RectangleIndex = m_UVRectangleIndex;
        spp.cullingAngle = 180f;
        return decalProjectorGO;
    }

    static void CheckShadowDecals()
    {
        // Looks each container up by name only while its cache is null. Any object named
        // ShadowDecals is destroyed on every call.
        if (shadowFloorDecals == null)
        {
            shadowFloorDecals = GameObject.Find("FloorShadowDecals").GetComponent<DS_Decals>();
        }

        if (shadowWallDecals == null)
        {
            shadowWallDecals = GameObject.Find("WallShadowDecals").GetComponent<DS_Decals>();
        }

        GameObject floorShadowDecals = GameObject.Find("ShadowDecals");
        if (floorShadowDecals)
        {
            DestroyImmediate(floorShadowDecals);
        }
    }

    /// <summary>
    /// Steps forward from the shared index, wrapping to 0 past the end, and stops on the first
    /// rectangle whose name contains pattern; the slot one past the current index is checked first.
    /// Example: with 4 rectangles and index 3, the next candidate is 0. The loop ends only on a
    /// match, so the atlas must hold at least one.
    /// </summary>
    static void NextWallUVRectangleIndexWithString(string pattern)
    {
        if (shadowWallDecals == null)
        {
            return;
        }
        do
        {
            m_UVRectangleIndex++;
            if (m_UVRectangleIndex >= shadowWallDecals.CurrentUvRectangles.Length)
            {
                m_UVRectangleIndex = 0;
            }
        } while (!shadowWallDecals.CurrentUvRectangles[m_UVRectangleIndex].name.Contains(pattern));
    }

    /// <summary>
    /// Same search, run over the floor container's rectangles.
    /// </summary>
    static void NextFloorUVRectangleIndexWithString(string pattern)
    {
        if (shadowFloorDecals == null)
        {
            return;
        }
        do
        {
            m_UVRectangleIndex++;
            if (m_UVRectangleIndex >= shadowFloorDecals.CurrentUvRectangles.Length)
            {
                m_UVRectangleIndex = 0;
            }
        } while (!shadowFloorDecals.CurrentUvRectangles[m_UVRectangleIndex].name.Contains(pattern));
    }
}
