// Stand-in for Edelweiss Decal System's DS_Decals and DS_DecalProjector components: keep the atlas
// rectangles, the projector settings and the decals meshes handed over; draw nothing.
using System.Collections.Generic;
using Edelweiss.DecalSystem;
using UnityEngine;

public class DS_Decals : MonoBehaviour
{
    public UVRectangle[] uvRectangles = new UVRectangle[0];

    public UVRectangle[] CurrentUvRectangles { get { return uvRectangles; } }

    public List<DecalsMesh> DecalsMeshes { get; } = new List<DecalsMesh>();

    public void UpdateDecalsMeshes(DecalsMesh decalsMesh)
    {
        if (!DecalsMeshes.Contains(decalsMesh))
        {
            DecalsMeshes.Add(decalsMesh);
        }
    }
}

public class DS_DecalProjector : MonoBehaviour
{
    public float meshOffset;
    public float cullingAngle = 90f;
    public int uv1RectangleIndex;
    public int uv2RectangleIndex;
}
