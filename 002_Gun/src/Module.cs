/*
 * Holds shared asset path constants for module info and a serializable snapshot of an object's
 * world transform that can be written back onto another object.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Paths and transform data for module info
/// </summary>
public class Module 
{
    [Serializable]
    public class TransformData
    {
        [SerializeField]
        public UnityEngine.Vector3 position;
        [SerializeField]
        public UnityEngine.Vector3 scale;
        [SerializeField]
        public UnityEngine.Quaternion rotation;

        public TransformData(UnityEngine.Transform transform)
        {
            position = transform.position;
            // Stores the world scale, but Apply writes it as local scale, so the result matches
            // only under a parent with unit scale; e.g. a world scale of 2 under a parent of scale
            // 2 becomes 4.
            scale = transform.lossyScale;
            rotation = transform.rotation;
        }

        public void Apply(UnityEngine.GameObject obj)
        {
            Transform trans = obj.transform;
            trans.position = position;
            trans.localScale = scale;
            trans.rotation = rotation;
        }
    }

    public static readonly char sep = Path.DirectorySeparatorChar;
    public static readonly string ResourcesPath = "Assets" + sep + "Resources" + sep;
    public static readonly string ModulesPath = "Info" + sep + "Modules" + sep;
    /// <summary>
    /// With '/' as separator this gives "Assets/Resources/Info/Modules/".
    /// </summary>
    public static readonly string AssetDatabasePath = ResourcesPath + ModulesPath;
}
