/*
 * Moves pieces from one player rig onto another: it copies a component's public fields onto a
 * matching component, and reparents a weapon's named bullet-source and aiming transforms onto a
 * bone found by name in the destination hierarchy.
 */
using UnityEngine;

using System.Reflection;
using UnityHelpers;

public class PlayerRigCopyScript : MonoBehaviour  {
	
	public GameObject sourceOldPlayerModel;
	public GameObject destinationNewPlayerModel;
	
	public void CopyComponent(Component oldComponent, GameObject newGameObject)
	{
		var newComponent = newGameObject.GetComponent(oldComponent.GetType());
		if (newComponent == null)
			newComponent = newGameObject.AddComponent(oldComponent.GetType());
		
		// GetFields without flags returns only public fields, so private state and properties are
		// not copied.
		foreach (var field in oldComponent.GetType().GetFields())
		{
			field.SetValue(newComponent, field.GetValue(oldComponent));
		}
		
		// Transform exposes position and rotation as properties, which the field loop skips, so
		// they are copied here in world space.
		if ((oldComponent as Transform))
		{			
			(newComponent as Transform).position = (oldComponent as Transform).position;
			(newComponent as Transform).rotation = (oldComponent as Transform).rotation;
		}
	}
	
	void CopyWeapon(Transform src, Transform dst, string weaponKey, string boneName)
	{
		Transform weaponBulletSource = FindRecursively(src, weaponKey + "_bulletSource");
		Transform weaponBulletSourceZoom = FindRecursively(src, weaponKey + "_bulletSourceZoom");
		Transform bone = FindRecursively(dst, boneName);
		Transform weaponAiming = FindRecursively(src, weaponKey + "_aiming");
		
		// Setting parent keeps each transform's world pose, so the pieces stay in place and from
		// then on follow the bone.
		weaponBulletSource.parent = bone;
		weaponBulletSourceZoom.parent = bone;
		if (weaponAiming != null)
		{
			weaponAiming.parent = bone;
		}
	}
	
	/// <summary>
	/// Searches depth-first in child order, never compares the parent itself, and returns the first
	/// match.
	/// </summary>
	Transform FindRecursively(Transform parent, string searchedName)
	{
		for (int i = 0; i < parent.childCount; ++i)
		{
			Transform child = parent.GetChild(i);
			if (child.name == searchedName)
			{
				return child;
			}
			Transform inner = FindRecursively(child, searchedName);
			if (inner != null)
			{
				return inner;
			}
		}
		return null;
	}
}
