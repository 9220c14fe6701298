// Stand-in for UnityEngine.Camera: keeps its settings and maps screen, viewport and world points linearly; renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> s_Cameras = new List<Camera>();

        public float orthographicSize = 5f;
        public bool orthographic;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        private float Aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }

        /// <summary>The first enabled camera tagged MainCamera (null when there is none), as in Unity.</summary>
        public static Camera main
        {
            get
            {
                s_Cameras.RemoveAll(c => c == null);
                foreach (Camera c in s_Cameras)
                {
                    if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera")
                        return c;
                }
                return null;
            }
        }

        /// <summary>The camera being rendered; nothing renders, so it is the main camera.</summary>
        public static Camera current { get { return main; } }

        public Camera()
        {
            s_Cameras.Add(this);
        }

        public int pixelWidth { get { return Mathf.RoundToInt(Screen.width * rect.width); } }
        public int pixelHeight { get { return Mathf.RoundToInt(Screen.height * rect.height); } }
        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); }
            set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }

        private float HalfHeight { get { return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        /// <summary>Viewport (0..1) to world: a plane in front of the camera at distance z, ignoring its rotation.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float scale = orthographic ? 1f : position.z;
            float h = HalfHeight * scale;
            float w = h * Aspect;
            Vector3 origin = transform.position;
            return new Vector3(origin.x + (position.x * 2f - 1f) * w, origin.y + (position.y * 2f - 1f) * h, origin.z + position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 origin = transform.position;
            // Depth here is the world z offset from the camera, and rotation is ignored as in
            // ViewportToWorldPoint; Unity measures this depth along the camera's forward axis.
            float z = position.z - origin.z;
            float scale = orthographic ? 1f : (Mathf.Approximately(z, 0f) ? 1f : z);
            float h = HalfHeight * scale;
            float w = h * Aspect;
            return new Vector3(((position.x - origin.x) / w + 1f) * 0.5f, ((position.y - origin.y) / h + 1f) * 0.5f, z);
        }

        private Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        private Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
            // Because the conversions ignore rotation, every ray here heads toward world +z
            // whichever way the camera faces, while Unity's rays follow the camera's view
            // direction.
            return new Ray(near, far - near);
        }

        /// <summary>Draws nothing.</summary>
        public void Render()
        {
        }

        /// <summary>Draws nothing.</summary>
        public void RenderDontRestore()
        {
        }
    }
}
