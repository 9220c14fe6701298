// Stand-in for UnityEngine.Material and Shader: a material keeps its shader and property values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        /// <summary>Every shader name is known here; each name gives one shared placeholder shader.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            // Unity returns null for a shader name it cannot find. Here any non-empty name creates
            // a shader, which is cached so that later calls with the same name return that same
            // object.
            Shader shader;
            if (!s_Shaders.TryGetValue(name, out shader))
            {
                shader = new Shader();
                shader.name = name;
                s_Shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<string, object> pair in source.m_Values)
                m_Values[pair.Key] = pair.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return Get("_MainTex_ST.scale", Vector2.one); } set { m_Values["_MainTex_ST.scale"] = value; } }
        public Vector2 mainTextureOffset { get { return Get("_MainTex_ST.offset", Vector2.zero); } set { m_Values["_MainTex_ST.offset"] = value; } }

        private T Get<T>(string key, T fallback)
        {
            object value;
            return m_Values.TryGetValue(key, out value) && value is T ? (T)value : fallback;
        }

        /// <summary>Shaders are not parsed: a property exists once it was set (_Color and _MainTex always).</summary>
        public bool HasProperty(string name)
        {
            return m_Values.ContainsKey(name) || name == "_Color" || name == "_MainTex";
        }

        public void SetColor(string name, Color value) { m_Values[name] = value; }
        public Color GetColor(string name) { return Get(name, Color.white); }

        public void SetFloat(string name, float value) { m_Values[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }

        public void SetInt(string name, int value) { m_Values[name] = (float)value; }

        public void SetTexture(string name, Texture value) { m_Values[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
    }
}
