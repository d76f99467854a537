// Stand-in for Edelweiss Decal System's decal types (Edelweiss.DecalSystem): projectors and the decals mesh
// that collects them keep their data; no geometry is built.
using System.Collections.Generic;
using UnityEngine;

namespace Edelweiss.DecalSystem
{
    public class UVRectangle
    {
        public string name = string.Empty;
    }

    public class DecalProjector
    {
        public DecalProjector(Vector3 position, Quaternion rotation, Vector3 scale, float cullingAngle, float meshOffset, int uv1RectangleIndex, int uv2RectangleIndex)
        {
            Position = position;
            Rotation = rotation;
            Scale = scale;
            CullingAngle = cullingAngle;
            MeshOffset = meshOffset;
            UV1RectangleIndex = uv1RectangleIndex;
            UV2RectangleIndex = uv2RectangleIndex;
        }

        public Vector3 Position { get; private set; }
        public Quaternion Rotation { get; private set; }
        public Vector3 Scale { get; private set; }
        public float CullingAngle { get; private set; }
        public float MeshOffset { get; private set; }
        public int UV1RectangleIndex { get; private set; }
        public int UV2RectangleIndex { get; private set; }
    }

    public class DecalsMesh
    {
        public DecalsMesh(DS_Decals decals)
        {
            Decals = decals;
        }

        public DS_Decals Decals { get; private set; }
        public List<DecalProjector> Projectors { get; } = new List<DecalProjector>();
        // How many target meshes were handed over for the decals to lie on.
        public int TargetMeshCount { get; private set; }

        public void AddProjector(DecalProjector projector)
        {
            Projectors.Add(projector);
        }

        public void RemoveProjector(DecalProjector projector)
        {
            Projectors.Remove(projector);
        }

        public void Add(Mesh mesh, Matrix4x4 worldToLocalMatrix, Matrix4x4 localToWorldMatrix)
        {
            TargetMeshCount++;
        }

        public void OffsetActiveProjectorVertices()
        {
        }
    }

    public class DecalsMeshCutter
    {
        public void CutDecalsPlanes(DecalsMesh decalsMesh)
        {
        }
    }

    public static class ProjectorRotationUtility
    {
        // A projector projects along its local -Y; its local Z is turned as close to upwards as it can.
        public static Quaternion ProjectorRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 z = Vector3.ProjectOnPlane(upwards, forward);
            if (z.sqrMagnitude < 1e-6f)
            {
                z = Vector3.ProjectOnPlane(Vector3.forward, forward);
                if (z.sqrMagnitude < 1e-6f)
                {
                    z = Vector3.ProjectOnPlane(Vector3.right, forward);
                }
            }
            return Quaternion.LookRotation(z, -forward);
        }
    }
}
