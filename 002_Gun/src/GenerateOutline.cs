using UnityEngine;

public class GenerateOutline : MonoBehaviour
{
    public Material outlineMaterial;

    /// <summary>
    /// Builds a child clone that keeps only its Transform and SkinnedMeshRenderer. Requires a
    /// SkinnedMeshRenderer on this object.
    /// </summary>
    void Start()
    {
        // Create a second game object as a child of our object
        var copy = GameObject.Instantiate(this.gameObject, transform.position, transform.rotation) as GameObject;

        // Make sure it's not this script or it will recurse!
        GameObject.Destroy(copy.GetComponent<GenerateOutline>());

        // Apply the outline material to the new game object
        copy.GetComponent<SkinnedMeshRenderer>().material = outlineMaterial;

        copy.name = gameObject.name + "Outline";

        // As a child, the outline copy follows the source's movement.
        copy.transform.parent = transform;

        foreach (Component c in copy.GetComponents<Component>())
        {
            if ((c as Transform) == null && (c as SkinnedMeshRenderer) == null)
                GameObject.Destroy(c);
        }
    }
}
