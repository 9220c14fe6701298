// Stand-in for UnityEngine renderers, meshes and lights: they keep their values and draw nothing.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class Renderer : Component
    {
        private Material[] m_SharedMaterials = new Material[0];
        private bool m_Instanced;
        private bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        /// <summary>
        /// This is only enabled and active here. Unity's isVisible is true only when some camera
        /// actually renders the object.
        /// </summary>
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        public Material sharedMaterial
        {
            get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
            set { SetFirst(value); }
        }


        /// <summary>The first use copies the shared materials into instances owned by this renderer, as Unity does.</summary>
        public Material material
        {
            get { Instantiate(); return sharedMaterial; }
            set { SetFirst(value); m_Instanced = true; }
        }

        public Material[] materials
        {
            get { Instantiate(); return (Material[])m_SharedMaterials.Clone(); }
            set { m_SharedMaterials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = true; }
        }

        /// <summary>Bounds of the object's position; there is no mesh geometry.</summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, transform.localScale); }
        }

        private void SetFirst(Material value)
        {
            if (m_SharedMaterials.Length == 0)
                m_SharedMaterials = new Material[1];
            m_SharedMaterials[0] = value;
        }

        private void Instantiate()
        {
            if (m_Instanced)
                return;
            m_Instanced = true;
            if (m_SharedMaterials.Length == 0)
                m_SharedMaterials = new Material[] { new Material(Shader.Find("Standard")) };
            for (int i = 0; i < m_SharedMaterials.Length; i++)
            {
                if (m_SharedMaterials[i] != null)
                {
                    Material copy = new Material(m_SharedMaterials[i]);
                    copy.name = m_SharedMaterials[i].name + " (Instance)";
                    m_SharedMaterials[i] = copy;
                }
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public bool flipY;
        public Vector2 size;
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[2];

        public float startWidth = 1f;
        public float endWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public bool loop;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { System.Array.Resize(ref m_Positions, Mathf.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return m_Positions[index];
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time = 5f;
        public float startWidth = 1f;
        public float endWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        /// <summary>
        /// This does nothing here; Unity removes all of the trail's points.
        /// </summary>
        public void Clear()
        {
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        public Mesh mesh
        {
            get
            {
                // Unity's mesh getter duplicates the shared mesh on first use so that edits stay
                // on this filter. Here it returns the shared mesh itself, so edits reach every
                // user of that mesh, and a new empty mesh is made only when none is set.
                if (m_Mesh == null)
                    m_Mesh = new Mesh();
                return m_Mesh;
            }
            set { m_Mesh = value; }
        }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Color32[] colors32 = new Color32[0];
        public Bounds bounds;
        public int vertexCount { get { return m_Vertices.Length; } }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices)
                b.Encapsulate(v);
            bounds = b;
        }
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public sealed class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public LightShadows shadows = LightShadows.None;
        public int cullingMask = -1;
    }

    public sealed class RenderSettings
    {
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
    }

    public sealed class Graphics
    {
        /// <summary>Draws nothing.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }
}
