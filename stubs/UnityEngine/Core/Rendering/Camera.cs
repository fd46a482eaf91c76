// Stand-in for UnityEngine.Camera (Unity engine): projection and screen/viewport/world conversions computed from the transform; renders nothing.
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float m_Aspect = -1f;
        Matrix4x4? m_Projection;

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public bool allowDynamicResolution { get; set; }

        public static Camera main => Engine.FindObjects(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public static Camera[] allCameras => Engine.FindObjects(typeof(Camera), false).Cast<Camera>().Where(c => c.enabled).ToArray();

        int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public Rect pixelRect
        {
            get { var r = rect; return new Rect(r.x * TargetWidth, r.y * TargetHeight, r.width * TargetWidth, r.height * TargetHeight); }
            set => rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
        }
        public int pixelWidth => Mathf.RoundToInt(pixelRect.width);
        public int pixelHeight => Mathf.RoundToInt(pixelRect.height);
        public float aspect { get => m_Aspect > 0 ? m_Aspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; set => m_Aspect = value; }

        public Matrix4x4 projectionMatrix
        {
            get => m_Projection ?? (orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            // A matrix set here stays in use from then on, and this stub has no way back to the
            // computed one. In Unity, ResetProjectionMatrix restores the projection built from
            // fieldOfView.
            set => m_Projection = value;
        }
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        /// <summary>
        /// Empty body: nothing is drawn to targetTexture or the screen, unlike Unity's
        /// Camera.Render, which renders the camera's view.
        /// </summary>
        public void Render() { }

        // ---- conversions ----
        public Vector3 ScreenToViewportPoint(Vector3 p) { var r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
        public Vector3 ViewportToScreenPoint(Vector3 p) { var r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var eye = worldToCameraMatrix.MultiplyPoint3x4(position);
            var clip = projectionMatrix * new Vector4(eye.x, eye.y, eye.z, 1f);
            float w = clip.w != 0 ? clip.w : 1e-12f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -eye.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        // Points of the viewport position on the near and far planes, in world space.
        void NearFar(Vector2 vp, out Vector3 near, out Vector3 far)
        {
            var inv = (projectionMatrix * worldToCameraMatrix).inverse;
            float x = vp.x * 2f - 1f, y = vp.y * 2f - 1f;
            near = inv.MultiplyPoint(new Vector3(x, y, -1f));
            far = inv.MultiplyPoint(new Vector3(x, y, 1f));
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            NearFar(position, out var near, out var far);
            var fwd = transform.forward; var cam = transform.position;
            float dn = Vector3.Dot(near - cam, fwd), df = Vector3.Dot(far - cam, fwd);
            float t = Mathf.Approximately(df, dn) ? 0f : (position.z - dn) / (df - dn);
            return Vector3.LerpUnclamped(near, far, t);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Ray ViewportPointToRay(Vector3 pos)
        {
            NearFar(pos, out var near, out var far);
            return new Ray(near, far - near);
        }
        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(ScreenToViewportPoint(pos));
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
}
