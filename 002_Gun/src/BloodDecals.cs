/*
 * Builds bullet-hole and blood decals with the Edelweiss decal system. Awake instantiates
 * decalsPrefab and sets up one DecalsMesh and one cutter. Each public Create method first picks a
 * UV rectangle, then CreateBullet projects it onto the hit collider's mesh. At most
 * maxBulletDecals projectors are kept, and the oldest is dropped first. The UV index is shared
 * state, so each call advances it from where the previous call left it.
 */
using System.Collections.Generic;
using UnityEngine;
using Edelweiss.DecalSystem;

public class BloodDecals : MonoBehaviour 
{
	public GameObject decalsPrefab;

	/// <summary>
	/// Set in Awake from the prefab instance; if the prefab has no DS_Decals, Awake returns early
	/// and the mesh and cutter stay null.
	/// </summary>
	DS_Decals m_Decals;
	DecalsMesh m_DecalsMesh;
	DecalsMeshCutter m_DecalsMeshCutter;
	/// <summary>
	/// Index into m_Decals.CurrentUvRectangles for the next decal; it starts at 0 and is advanced
	/// before each decal, so the first blood decal uses rectangle 1, or 0 when there is only one.
	/// </summary>
	int m_UVRectangleIndex;

    public int maxBulletDecals = 80;
    /// <summary>
    /// Projectors in creation order: new ones are appended and removal takes index 0, so index 0 is
    /// the oldest.
    /// </summary>
    List<DecalProjector> m_DecalProjectors = new List<DecalProjector>();

	/// <summary>
	/// With the default 0.5, a hit at (0,1,5) on a ray along +z puts the projector at (0,1,4.5),
	/// pulled back toward the ray's origin so the projection starts in front of the surface.
	/// </summary>
	public float decalProjectorOffset = 0.5f;
	public Vector3 decalProjectorScale = new Vector3(0.2f, 2f, 0.2f);

	float cullingAngle = 80f;
	public float meshOffset = 0.02f;

	/// <summary>
	/// Steps to the next rectangle in order with no name filter, wrapping to 0 after the last;
	/// blood decals use this.
	/// </summary>
	void NextUVRectangleIndex()
	{
		m_UVRectangleIndex++;
		if (m_UVRectangleIndex >= m_Decals.CurrentUvRectangles.Length)
		{
			m_UVRectangleIndex = 0;
		}
	}
    
    /// <summary>
    /// Advances at least once before testing, so it finds the next rectangle after the current one
    /// whose name contains pattern, wrapping past the end. With names Wood0, Metal0, Wood1 and the
    /// index at 0, a "Wood" search checks 1 and stops at 2; searched again from 2, it wraps to 0.
    /// </summary>
    void NextUVRectangleIndexWithString(string pattern)
    {
        do
        {
            m_UVRectangleIndex++;
            if (m_UVRectangleIndex >= m_Decals.CurrentUvRectangles.Length)
            {
                m_UVRectangleIndex = 0;
            }

        } while (!m_Decals.CurrentUvRectangles[m_UVRectangleIndex].name.Contains(pattern));
        
    }

	void Awake()
	{
		GameObject objectInstantiated = Instantiate(decalsPrefab) as GameObject;
		m_Decals = objectInstantiated.GetComponentInChildren<DS_Decals>();
		if (m_Decals == null)
		{
			DDebug.LogError("The 'decalsPrefab' does not contain a 'DS_Decals' instance!", LogTags.defaultTag);
			return;
		}

		m_DecalsMesh = new DecalsMesh(m_Decals);
		m_DecalsMeshCutter = new DecalsMeshCutter();
	}

    public void CreateBloodDecal(Vector3 position, Ray ray, RaycastHit hit)
    {
        NextUVRectangleIndex();
        CreateBullet(position, ray, hit);
    }

    public void CreateMetalBullet(Vector3 position, Ray ray, RaycastHit hit)
    {
        NextUVRectangleIndexWithString("Metal");
        CreateBullet(position, ray, hit);
    }

    public void CreateWoodenBullet(Vector3 position, Ray ray, RaycastHit hit)
    {
        NextUVRectangleIndexWithString("Wood");
        CreateBullet(position, ray, hit);
    }

    public void CreateConcreteBullet(Vector3 position, Ray ray, RaycastHit hit)
    {
        NextUVRectangleIndexWithString("Concrete");
        CreateBullet(position, ray, hit);
    }

    public void CreateGenericBullet(Vector3 position, Ray ray, RaycastHit hit)
    {
        NextUVRectangleIndexWithString("Generic");
        CreateBullet(position, ray, hit);
    }

	/// <summary>
	/// Every public Create method ends here after setting m_UVRectangleIndex; no decal is made when
	/// the hit has no collider or PlayerBulletDecals.GetProperMesh returns no mesh for it.
	/// </summary>
	void CreateBullet(Vector3 position, Ray ray, RaycastHit hit)
	{
        if (hit.collider == null)
        {
            return;
        }

        Mesh mesh = PlayerBulletDecals.GetProperMesh(hit.collider);
        
        if(mesh == null)
        {
            return;
        }
        
        // Keeps the count at maxBulletDecals: the oldest projector leaves both the list and the
        // decals mesh before the new one is added, so with 80 live decals the 81st replaces the
        // first.
        if (m_DecalProjectors.Count >= maxBulletDecals)
        {
            DecalProjector firstProjector = m_DecalProjectors[0];
            m_DecalProjectors.RemoveAt(0);

            m_DecalsMesh.RemoveProjector(firstProjector);
        }
        
		// The decals are computed using DecalProjectors. Here we create our projector
		Vector3 decalProjectorPosition = position - decalProjectorOffset * ray.direction.normalized;

		// The projector faces into the surface, against the hit normal, with world up as
		// reference. The random yaw, multiplied on the right, turns it 0 to 360 degrees about its
		// own local y axis, so repeated hits are not identical.
		Quaternion decalProjectorRotationAlignedWithSurfaceNormal = ProjectorRotationUtility.ProjectorRotation(-hit.normal, Vector3.up);
        
        Quaternion decalProjectorRotation =  decalProjectorRotationAlignedWithSurfaceNormal;
        Quaternion decalProjectorRotation2 = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
        decalProjectorRotation *= decalProjectorRotation2;

		if (mesh != null)
		{
			// AddProjector comes first; the target mesh added next, the plane cut and the vertex
			// offset then build this projector's decal before the result is pushed to m_Decals.
			DecalProjector decalProjector = new DecalProjector(decalProjectorPosition, decalProjectorRotation, decalProjectorScale, cullingAngle, meshOffset, m_UVRectangleIndex, m_UVRectangleIndex);
			m_DecalProjectors.Add(decalProjector);
			m_DecalsMesh.AddProjector(decalProjector);

			// We need to create the decal mesh which will be used to generate the final decals mesh. The decal mesh is generated for each target object
			// which the decals are created on.
			Matrix4x4 worldToLocalMatrix = hit.collider.transform.worldToLocalMatrix;
			// The collider's transform matrices place the target mesh in world space, so the decal
			// fits the hit object's current pose.
			Matrix4x4 localToWorldMatrix = hit.collider.transform.localToWorldMatrix;
			m_DecalsMesh.Add(mesh, worldToLocalMatrix, localToWorldMatrix);

			m_DecalsMeshCutter.CutDecalsPlanes(m_DecalsMesh);
			m_DecalsMesh.OffsetActiveProjectorVertices();
			m_Decals.UpdateDecalsMeshes(m_DecalsMesh);
		}
	}
}
