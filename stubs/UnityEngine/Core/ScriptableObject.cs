// Stand-in for Unity's UnityEngine.ScriptableObject: a data object that gets Awake and OnEnable when created.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.ScriptableObjects.Add(so);
            Lifecycle.Call(so, "Awake", null);
            Lifecycle.Call(so, "OnEnable", null);
            return so;
        }

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(className);
                if (t != null) return CreateInstance(t);
            }
            return null;
        }
    }
}
