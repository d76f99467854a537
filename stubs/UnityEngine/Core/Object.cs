// Stand-in for Unity's UnityEngine.Object: names, identity, the "destroyed equals null" rule, Instantiate, Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        string objectName;
        internal bool destroyed;

        public string name
        {
            get { return NameOf(); }
            set { SetName(value); }
        }

        internal virtual string NameOf() { return objectName ?? ""; }
        internal virtual void SetName(string value) { objectName = value; }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return instanceId; }

        public override int GetHashCode() { return instanceId; }

        /// <summary>
        /// Two distinct destroyed objects are unequal here, while Unity's Equals, like ==, treats
        /// every destroyed object as equal to null and to each other.
        /// </summary>
        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other) || (other == null && !Alive(this));
        }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool Alive(Object o) { return (object)o != null && !o.destroyed; }

        public static implicit operator bool(Object o) { return Alive(o); }

        public static bool operator ==(Object a, Object b)
        {
            bool aa = Alive(a), ba = Alive(b);
            if (!aa && !ba) return true;
            if (aa != ba) return false;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (Alive(obj)) EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        /// <summary>
        /// allowDestroyingAssets is ignored here; Unity refuses to destroy an asset unless it is
        /// true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (Alive(obj)) EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A child's whole root hierarchy is kept here; Unity only warns that DontDestroyOnLoad
            // works for root GameObjects.
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Clone(original, parent, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Cloner.Clone(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, true, position, rotation); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        /// <summary>
        /// A base type such as Object itself finds only components here, while Unity also returns
        /// GameObjects and other loaded objects.
        /// </summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
                return EngineLoop.GameObjects.Where(g => g.activeInHierarchy).ToArray();
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return EngineLoop.ScriptableObjects.Where(type.IsInstanceOfType).ToArray();
            return EngineLoop.GameObjects.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components).Where(c => Alive(c) && type.IsInstanceOfType(c)).Cast<Object>().ToArray();
        }
    }

    /// Copies an object as Instantiate does: a GameObject with its children and components, field by field; references
    /// into the copied hierarchy point at the copies, other objects are shared, plain serializable data is copied.
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            Component comp = original as Component;
            GameObject sourceGo = original as GameObject ?? comp?.gameObject;
            if (sourceGo == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                var plainMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { { original, copy } };
                CopyFields(original, copy, plainMap);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) EngineLoop.ScriptableObjects.Add(so);
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone;
            EngineLoop.SuspendLifecycle++;
            try
            {
                clone = CloneHierarchy(sourceGo, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component src && !(src is Transform))
                        CopyFields(src, pair.Value, map);
                    else if (pair.Key is Transform st)
                    {
                        ((Transform)pair.Value).CopyLocal(st);
                        CopyFields(st, pair.Value, map);
                    }
                clone.name = sourceGo.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, worldStays && position == null);
                if (position != null) clone.transform.position = position.Value;
                if (rotation != null) clone.transform.rotation = rotation.Value;
            }
            finally { EngineLoop.SuspendLifecycle--; }
            clone.ActivationChanged();
            return comp != null ? (Object)map[comp] : clone;
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.name, src.transform.GetType() == typeof(Transform) ? null : src.transform.GetType());
            go.SetActiveQuiet(src.activeSelf);
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.components)
            {
                if (c is Transform || (object)c == null || c.destroyed) continue;
                Component copy = go.AddComponentQuiet(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabledState = b.enabledState;
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children.ToList())
            {
                GameObject childCopy = CloneHierarchy(child.gameObject, map);
                childCopy.transform.SetParentQuiet(go.transform);
            }
            return go;
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform)) break;
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (IsSerialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            // A null field of a serializable class type stays null in the copy; Unity's serializer
            // would create a new instance for it.
            if (value == null) return null;
            if (value is Object uo) return map.TryGetValue(uo, out object mapped) ? mapped : uo;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is Delegate || depth > 8) return value;
            if (t.IsValueType && !HasObjectFields(t)) return value;
            // A plain object reached through two fields maps to one shared copy here; Unity's
            // serializer copies such classes inline, so each field gets its own.
            if (map.TryGetValue(value, out object done)) return done;
            if (value is Array arr)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                map[value] = copy;
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (object item in list) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            // A serializable collection other than an array or List, such as a Dictionary, is
            // shared with the original here; Unity does not serialize it, so its copy keeps the
            // field's initial value.
            if (!t.IsSerializable || value is IEnumerable) return value;
            object clone = t.IsValueType ? value : Activator.CreateInstance(t, true);
            map[value] = clone;
            for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
                foreach (FieldInfo f in b.GetFields(Fields))
                    if (IsSerialized(f)) f.SetValue(clone, CopyValue(f.GetValue(value), map, depth + 1));
            return clone;
        }

        /// Unity copies what it serializes: public or [SerializeField] fields of a serializable type.
        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            Type t = f.FieldType;
            if (t.IsArray) t = t.GetElementType();
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)
                || (t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericTypeDefinition);
        }

        static bool HasObjectFields(Type t)
        {
            return t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType != t && !(f.FieldType.IsValueType && !HasObjectFields(f.FieldType)));
        }
    }

    sealed class ReferenceEqualityComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
        public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
        public int GetHashCode(object obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
    }
}
