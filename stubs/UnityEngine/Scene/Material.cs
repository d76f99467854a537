// Stand-in for Unity's UnityEngine.Material and Shader: shader, textures, colours and numbers kept by property name; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        [SerializeField] Shader m_Shader;
        [SerializeField] MaterialProperties m_Properties = new MaterialProperties();

        public Material(Shader shader) { m_Shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            m_Properties.CopyFrom(source.m_Properties);
            name = source.name;
        }

        internal Material() { }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetFloat(string name, float value) { m_Properties.Set(name, value); }
        public void SetFloat(int nameID, float value) { m_Properties.Set(Shader.IdToName(nameID), value); }
        public float GetFloat(string name) { return m_Properties.Get(name, 0f); }
        public float GetFloat(int nameID) { return GetFloat(Shader.IdToName(nameID)); }
        public void SetColor(string name, Color value) { m_Properties.Set(name, value); }
        public void SetColor(int nameID, Color value) { m_Properties.Set(Shader.IdToName(nameID), value); }
        public Color GetColor(string name) { return m_Properties.Get(name, new Color(0f, 0f, 0f, 0f)); }
        public void SetVector(string name, Vector4 value) { m_Properties.Set(name, value); }
        public Vector4 GetVector(string name) { return m_Properties.Get(name, Vector4.zero); }
        public void SetTexture(string name, Texture value) { m_Properties.Set(name, value); }
        public void SetTexture(int nameID, Texture value) { m_Properties.Set(Shader.IdToName(nameID), value); }
        public Texture GetTexture(string name) { return m_Properties.Get<Texture>(name, null); }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.IdToName(nameID)); }
    }

    // A material's values by property name; lists so that Instantiate copies them.
    [Serializable]
    class MaterialProperties
    {
        public List<string> names = new List<string>();
        public List<object> values = new List<object>();

        public void Set(string name, object value)
        {
            int i = names.IndexOf(name);
            if (i >= 0) { values[i] = value; }
            else { names.Add(name); values.Add(value); }
        }

        public T Get<T>(string name, T fallback)
        {
            int i = names.IndexOf(name);
            return i >= 0 && values[i] is T ? (T)values[i] : fallback;
        }

        public void CopyFrom(MaterialProperties other)
        {
            names = new List<string>(other.names);
            values = new List<object>(other.values);
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly List<string> propertyNames = new List<string>();
        static readonly MaterialProperties globals = new MaterialProperties();

        Shader() { }

        // A named placeholder, the same object for the same name.
        public static Shader Find(string name)
        {
            Shader s;
            // Any name yields a shader here, even one no shader has, and later calls with that
            // name return the same object; Unity's Shader.Find returns null for a name it cannot
            // find.
            if (!shaders.TryGetValue(name, out s))
            {
                s = new Shader { name = name };
                shaders[name] = s;
            }
            return s;
        }

        // Ids are handed out in order, one per distinct name.
        public static int PropertyToID(string name)
        {
            int i = propertyNames.IndexOf(name);
            if (i < 0) { propertyNames.Add(name); i = propertyNames.Count - 1; }
            return i + 1;
        }

        internal static string IdToName(int id)
        {
            return id >= 1 && id <= propertyNames.Count ? propertyNames[id - 1] : "#" + id;
        }

        public static void SetGlobalFloat(string name, float value) { globals.Set(name, value); }
        public static float GetGlobalFloat(string name) { return globals.Get(name, 0f); }
        public static void SetGlobalColor(string name, Color value) { globals.Set(name, value); }
        public static Color GetGlobalColor(string name) { return globals.Get(name, new Color(0f, 0f, 0f, 0f)); }
    }
}
