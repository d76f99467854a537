using System.Diagnostics;
using UnityEngine;

using Debug = DDebug;

// Assert Debug.
// The "conditional" option in methods attributes will cause the compiler to omit calls to these methods unless the scripting symbol
// is defined (UNITY_EDITOR included).
public class FAssert
{	
    /// <summary>
    /// Calls are compiled out unless DEBUG or UNITY_EDITOR is defined, so argument expressions are
    /// not evaluated either.
    /// </summary>
    [Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
    public static void Null(object obj, string message = "")   
    {
        // Uses Unity's overloaded equality when the static type allows it. Here obj is typed as
        // object, so a destroyed Unity object is not reported as null.
        if(obj == null)
            Debug.LogError("Object is null or was destroyed. " + message, LogTags.defaultTag);
    }

    [Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
    public static void True(bool value, string message = "")    
    {
        if (value == false)
            Debug.LogError("Value is false. " + message, LogTags.defaultTag);
    }
}
