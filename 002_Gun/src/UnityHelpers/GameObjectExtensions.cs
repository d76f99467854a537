/*
 * Extension helpers that walk a GameObject's transform hierarchy recursively, depth-first and in
 * child order, to find objects by tag, name, name substring or component type, to enumerate them
 * lazily, and to apply a setting to a whole subtree. Every search checks the starting object
 * before its children; the single-result searches stop at the first match, while the list variants
 * gather every match in that same order. Small helpers for reparenting, getting or adding
 * components, and formatting colors sit alongside.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;

namespace UnityHelpers
{
	public static class GameObjectExtensions
	{
		public static GameObject FindGameObjectWithTagInChilds(this GameObject gameObject, string tag)
		{
			// The tag is compared with string Equals, so the match is exact and case-sensitive.
			if (gameObject.tag.Equals(tag))
			{
				return gameObject;
			}
			foreach (var transform in gameObject.transform)
			{
				GameObject result = (((Transform)transform).gameObject).FindGameObjectWithTagInChilds(tag);
				if (result != null)
				{
					return result;
				}
			}
			return null;
		}

		public static GameObject FindGameObjectWithNameInChilds(this GameObject gameObject, string name)
		{
			if (gameObject.name.Equals(name))
			{
				return gameObject;
			}
			foreach (var transform in gameObject.transform)
			{
				GameObject result = (((Transform)transform).gameObject).FindGameObjectWithNameInChilds(name);
				if (result != null)
				{
					return result;
				}
			}
			return null;
		}

		public static List<GameObject> FindAllGameObjectsWithNameInChilds(this GameObject gameObject, string name)
		{
			List<GameObject> allResults = new List<GameObject>();
			// Duplicates are kept: every object with the name is collected, parents before their
			// children.
			if (gameObject.name.Equals(name))
			{
				allResults.Add(gameObject);
			}

			foreach (var transform in gameObject.transform)
			{
				allResults.AddRange((((Transform)transform).gameObject).FindAllGameObjectsWithNameInChilds(name));
			}

			return allResults;
		}

		public static List<GameObject> FindAllGameObjectsContainingStringInChilds(this GameObject gameObject, string name)
		{
			List<GameObject> allResults = new List<GameObject>();
			// This is a case-sensitive substring match, so every name that contains the text is
			// collected, not only exact ones.
			if (gameObject.name.Contains(name))
			{
				allResults.Add(gameObject);
			}
			
			foreach (var transform in gameObject.transform)
			{
				allResults.AddRange((((Transform)transform).gameObject).FindAllGameObjectsContainingStringInChilds(name));
			}
			
			return allResults;
		}

		static public List<T> FindAllGameObjectsWithComponentInChilds<T>(this GameObject gameObject) where T : Component
		{
			List<T> allResults = new List<T>();

			T component = (T)gameObject.GetComponent(typeof(T));
			if (component != null)
			{
				allResults.Add(component);
			}

			foreach (var transform in gameObject.transform)
			{
				allResults.AddRange((((Transform)transform).gameObject).FindAllGameObjectsWithComponentInChilds<T>());
			}

			return allResults;
		}

		static public T FindGameObjectWithComponentInChilds<T>(this GameObject gameObject) where T : Component
		{
			T result = (T)gameObject.GetComponent(typeof(T));
			if (result != null)
			{
				return result;
			}

			foreach (var transform in gameObject.transform)
			{
				result = ((Transform)transform).gameObject.FindGameObjectWithComponentInChilds<T>();
				if (result != null)
				{
					return result;
				}
			}

			return null;
		}

		static public void SetParentWithoutChangingLocalTransformations(Transform parent, Transform child)
		{
			Vector3 localPosition = child.localPosition;
			Vector3 localScale = child.localScale;
			Quaternion localRotation = child.localRotation;

			// Assigning parent keeps the world pose and rewrites the local values, so the saved
			// locals are put back to keep the child's offset relative to its new parent.
			child.parent = parent;

			child.localPosition = localPosition;
			child.localScale = localScale;
			child.localRotation = localRotation; ;
		}

		public static T SafeComponent<T>(this GameObject gameObject)
			where T : Component
		{
			// Returns the existing component of type T or, when there is none, a newly added one.
			T result = gameObject.GetComponent<T>();
			if (result == null)
			{
				result = gameObject.AddComponent<T>();
			}

			return result;
		}

		public static T GetComponentOnSelfOrInChilds<T>(this GameObject gameObject) where T : Component
		{
			T component = gameObject.GetComponent<T>();
			if(component == null)
			{
				// GetComponentInChildren also looks at the object itself, so this fallback
				// effectively adds only the search of descendants.
				component = gameObject.GetComponentInChildren<T>();
			}		
		
			return component;
		}

		/// <summary>
		/// Gives the same result as FindAllGameObjectsWithComponentInChilds: one entry per object
		/// that has a T, in depth-first order.
		/// </summary>
		public static List<T> GetComponentSOnSelfOrInChilds<T>(this GameObject gameObject) where T : Component
		{
			List<T> allComponents = new List<T>();

			T component = gameObject.GetComponent<T>();
			if(component != null)
			{
				allComponents.Add(component);
			}
			foreach (Transform transform in gameObject.transform)
			{
				allComponents.AddRange(transform.gameObject.GetComponentSOnSelfOrInChilds<T>());
			}
			return allComponents;
		}
		
		public static IEnumerable<Transform> Enumerate(this Transform transform)
		{
			// This is a lazy pre-order walk that yields the node itself, then each child's whole
			// subtree in turn, and computes nothing until it is iterated.
			yield return transform;
			
			foreach (Transform child in transform)
			{
				foreach (Transform descendant in child.Enumerate())
				{
					yield return descendant;
				}
			}
		}
		
		public static IEnumerable<GameObject> Enumerate(this GameObject gameObject)
		{
			yield return gameObject;
			
			foreach (Transform child in gameObject.transform)
			{
				foreach (GameObject descendant in child.gameObject.Enumerate())
				{
					yield return descendant;
				}
			}
		}
		
		public static IEnumerable<GameObject> Enumerate(this Component component)
		{
			return component.gameObject.Enumerate();
		}

		public static IEnumerable<GameObject> Enumerate<T>(this GameObject gameObject)
			where T : Component
		{
			// Only objects carrying a T are yielded, but the walk still descends through objects
			// that lack one.
			T component = gameObject.GetComponent<T>();
			if (component != null)
			{
				yield return component.gameObject;
			}
	
			foreach (Transform child in gameObject.transform)
			{
				foreach (GameObject descendant in child.gameObject.Enumerate<T>())
				{
					yield return descendant;
				}
			}
		}

		public static IEnumerable<GameObject> Enumerate<T>(this Component component)
			where T : Component
		{
			return component.gameObject.Enumerate<T>();
		}
		
		public static void SetAlphaRecirsive(this GameObject gameObject, float alpha)
		{
			// Sets alpha on each UIWidget in the subtree; objects without one are passed through
			// so their children are still reached.
			UIWidget widget = gameObject.GetComponent<UIWidget>();
			if (widget != null)
			{
				widget.alpha = alpha;
			}
			foreach (Transform child in gameObject.transform)
			{
				child.gameObject.SetAlphaRecirsive(alpha);
			}
		}

		public static string ToHexString(this Color color) 
		{
			// Color32 holds 0 to 255 per channel, so each channel becomes two uppercase hex digits
			// and alpha is dropped; pure red gives FF0000.
			Color32 c = color; // implicit conversion

			string hex = c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
			return hex;
		}
	}
}
