/*
 * Stamps bullet-hole decals onto surfaces that shots hit, using the Edelweiss decal system. Awake
 * instantiates the decals prefab and builds the DecalsMesh and cutter that every hit reuses. Each
 * surface-specific Create method first moves m_UVRectangleIndex to the next atlas rectangle whose
 * name contains that surface word. CreateBullet then finds a readable mesh for the hit collider
 * and builds a projector with that index. Projectors are kept in a first-in, first-out list capped
 * at maxBulletDecals.
 */
using System.Collections.Generic;
using Edelweiss.DecalSystem;
using UnityEngine;
using UnityHelpers;

public class PlayerBulletDecals : MonoBehaviour
{
	public GameObject decalsPrefab;
	public int maxBulletDecals = 80;

	/// <summary>
	/// Projectors live in creation order, so index 0 is always the oldest and the first to be
	/// evicted.
	/// </summary>
	List<DecalProjector> m_DecalProjectors = new List<DecalProjector>();
	DS_Decals m_Decals;
	DecalsMesh m_DecalsMesh;
	DecalsMeshCutter m_DecalsMeshCutter;

	/// <summary>
	/// This index is shared by every surface type and selects the atlas rectangle for the next
	/// projector.
	/// </summary>
	int m_UVRectangleIndex = 0;

	float decalProjectorOffset = 0.025f;
	Vector3 decalProjectorScale = new Vector3(0.2f, 2f, 0.2f);
	float cullingAngle = 80f;
	float meshOffset = 0.02f;

	/// <summary>
	/// Advances to the next rectangle and wraps to 0 after the last one.
	/// </summary>
	void NextUVRectangleIndex()
	{
		m_UVRectangleIndex++; // Current Uv rectangle index

		if (m_UVRectangleIndex >= m_Decals.CurrentUvRectangles.Length)
		{
			m_UVRectangleIndex = 0; // Reset Counter when it's over the maximum index
		}

	}

	/// <summary>
	/// The do-while advances at least once, so consecutive hits on the same surface cycle through
	/// all matching rectangles. For example, with rectangles Metal1, Wood1, Metal2 and the index at
	/// 0, searching "Metal" stops at 2. At least one rectangle name must contain the pattern for
	/// the loop to end.
	/// </summary>
	void NextUVRectangleIndexWithString(string pattern)
	{
		do
		{
			m_UVRectangleIndex++; // Current Uv rectangle index

			if (m_UVRectangleIndex >= m_Decals.CurrentUvRectangles.Length)
			{
				m_UVRectangleIndex = 0; // Reset Counter when it's over the maximum index
			}

		}
		while (!m_Decals.CurrentUvRectangles[m_UVRectangleIndex].name.Contains(pattern));
	}

	private void Awake()
	{
		GameObject decals = GameObject.Instantiate(decalsPrefab);
		m_Decals = decals.GetComponentInChildren<DS_Decals>();

		if (m_Decals == null)
		{
			DDebug.LogError("The 'decalsPrefab' does not contain a 'DS_Decals' instance!", LogTags.defaultTag);
			// On this early return m_DecalsMesh and the cutter stay unset.
			return;
		}

		m_DecalsMesh = new DecalsMesh(m_Decals);
		m_DecalsMeshCutter = new DecalsMeshCutter();
	}

	public void CreateMetalBullet(Vector3 position, Ray ray, RaycastHit hit)
	{
		NextUVRectangleIndexWithString("Metal");

		CreateBullet(position,ray, hit);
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
	/// The search goes in this order, accepting only readable meshes. First a MeshFilter on the
	/// collider or its children. Then the collider itself or a MeshCollider under it. Then a
	/// UVMesh's originalMesh, looking at the parent when the collider is a childless child. Then
	/// MeshColliders under the parent, and finally under the grandparent. It returns null if none
	/// is found.
	/// </summary>
	public static Mesh GetProperMesh(Collider collider)
	{
		MeshFilter filter = collider.gameObject.GetComponentOnSelfOrInChilds<MeshFilter>();
		if (filter != null && filter.sharedMesh != null && filter.sharedMesh.isReadable)
		{
			return filter.sharedMesh;
		}

		MeshCollider meshCollider = collider as MeshCollider;
		if (meshCollider == null)
		{
			meshCollider = collider.gameObject.GetComponentOnSelfOrInChilds<MeshCollider>();
		}

		if (meshCollider != null && meshCollider.sharedMesh != null && meshCollider.sharedMesh.isReadable)
		{
			return meshCollider.sharedMesh;
		}

		UVMesh uvMesh = collider.gameObject.GetComponentOnSelfOrInChilds<UVMesh>();

		if (uvMesh == null && collider.transform.childCount == 0 && collider.transform.parent != null)
		{
			uvMesh = collider.transform.parent.gameObject.GetComponentOnSelfOrInChilds<UVMesh>();
		}

		if (uvMesh != null && uvMesh.originalMesh != null && uvMesh.originalMesh.isReadable)
		{
			return uvMesh.originalMesh;
		}

		if (collider.transform.parent != null)
		{
			meshCollider = collider.transform.parent.gameObject.GetComponentOnSelfOrInChilds<MeshCollider>();
			if (meshCollider != null && meshCollider.sharedMesh != null && meshCollider.sharedMesh.isReadable)
			{
				return meshCollider.sharedMesh;
			}
		}

		if (collider.transform.parent != null && collider.transform.parent.parent != null)
		{
			meshCollider = collider.transform.parent.parent.gameObject.GetComponentOnSelfOrInChilds<MeshCollider>();
			if (meshCollider != null && meshCollider.sharedMesh != null && meshCollider.sharedMesh.isReadable)
			{
				return meshCollider.sharedMesh;
			}
		}

		return null;
	}

	private void CreateBullet(Vector3 position, Ray ray, RaycastHit hit)
	{
		if (hit.collider == null)
		{
			return;
		}

		Mesh mesh = GetProperMesh(hit.collider);
		if (mesh == null)
		{
			return;
		}

		// At the cap the oldest projector is evicted. For example, with a limit of 80, the 81st
		// hit removes the first decal from both the list and the mesh.
		if (m_DecalProjectors.Count >= maxBulletDecals)
		{
			DecalProjector projtectorToDelete = m_DecalProjectors[0];
			m_DecalProjectors.RemoveAt(0);
			m_DecalsMesh.RemoveProjector(projtectorToDelete);
		}

		// Subtracting the offset times the reversed normal places the projector 0.025 units out
		// from the surface, along the normal.
		Vector3 projectorPosition = position - decalProjectorOffset * -hit.normal;
		// The projector points into the surface. A random yaw about that axis varies the look of
		// repeated holes.
		Quaternion projectorRotation = ProjectorRotationUtility.ProjectorRotation(-hit.normal, Vector3.up);
		Quaternion randomRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
		projectorRotation = projectorRotation * randomRotation;

		// The same index is passed for both UV rectangle arguments, so one atlas rectangle is
		// used.
		DecalProjector newProjector = new DecalProjector(projectorPosition, projectorRotation, decalProjectorScale, cullingAngle, meshOffset, m_UVRectangleIndex, m_UVRectangleIndex);
		m_DecalProjectors.Add(newProjector);

		// Add projector
		m_DecalsMesh.AddProjector(newProjector);

		// World to local
		Matrix4x4 worldToLocalMatrix = hit.collider.transform.worldToLocalMatrix;

		// Local to world
		Matrix4x4 localToWorldMatrix = hit.collider.transform.localToWorldMatrix;

		// Add target mesh
		m_DecalsMesh.Add(mesh, worldToLocalMatrix, localToWorldMatrix);


		// Cut into existing decals
		m_DecalsMeshCutter.CutDecalsPlanes(m_DecalsMesh);


		// Offset active vertices of projectors
		m_DecalsMesh.OffsetActiveProjectorVertices();

		// Update Decals instance
		m_Decals.UpdateDecalsMeshes(m_DecalsMesh);
	}
}
