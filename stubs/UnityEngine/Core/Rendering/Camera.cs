// Stand-in for UnityEngine.Camera (Unity engine): projection and screen/viewport/world conversions computed from the transform; into a
// target texture it draws only the meshes whose shader has a stand-in program (ShaderPrograms), when that texture is read back.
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
        public float depth { get; set; }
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
        public void ResetAspect() => m_Aspect = -1f;

        public Matrix4x4 projectionMatrix
        {
            get => m_Projection ?? (orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => m_Projection = value;
        }
        public void ResetProjectionMatrix() => m_Projection = null;
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        /// <summary>Marks the target texture as this camera's picture; it is drawn when read back (as a camera targeting it does each frame).</summary>
        public void Render() { if (targetTexture != null) targetTexture.m_PendingCamera = this; }

        /// <summary>
        /// Draws into the target texture the visible meshes (active, on a layer of the culling mask) whose shader has a program, each
        /// triangle rasterised with a depth test; with none in view the texture is left as it is.
        /// </summary>
        internal void Draw()
        {
            var target = targetTexture;
            if (target == null || target.width <= 0 || target.height <= 0) return;
            var drawn = Engine.FindObjects(typeof(MeshRenderer), false).Cast<MeshRenderer>()
                .Where(r => r.enabled && (cullingMask & (1 << r.gameObject.layer)) != 0 && ShaderPrograms.Find(r.sharedMaterial) != null)
                .Select(r => (renderer: r, mesh: r.GetComponent<MeshFilter>()?.sharedMesh)).Where(d => d.mesh != null).ToList();
            if (drawn.Count == 0) return;
            int w = target.width, h = target.height;
            var depth = new float[w * h];
            for (int i = 0; i < depth.Length; i++) { depth[i] = float.MaxValue; target.WriteTexel(i % w, i / w, backgroundColor); }
            foreach (var (renderer, mesh) in drawn)
            {
                var program = ShaderPrograms.Find(renderer.sharedMaterial);
                var toWorld = renderer.transform.localToWorldMatrix;
                var world = mesh.vertices.Select(v => toWorld.MultiplyPoint3x4(v)).ToArray();
                var view = world.Select(v => { var p = WorldToViewportPoint(v); return new Vector3(p.x * w, p.y * h, p.z); }).ToArray();
                var tris = mesh.triangles;
                for (int t = 0; t + 2 < tris.Length; t += 3)
                {
                    Vector3 a = view[tris[t]], b = view[tris[t + 1]], c = view[tris[t + 2]];
                    float area = (b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y);
                    if (Mathf.Abs(area) < 1e-12f) continue;
                    int x0 = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.x, Mathf.Min(b.x, c.x)))), x1 = Mathf.Min(w - 1, Mathf.CeilToInt(Mathf.Max(a.x, Mathf.Max(b.x, c.x))));
                    int y0 = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.y, Mathf.Min(b.y, c.y)))), y1 = Mathf.Min(h - 1, Mathf.CeilToInt(Mathf.Max(a.y, Mathf.Max(b.y, c.y))));
                    for (int y = y0; y <= y1; y++)
                        for (int x = x0; x <= x1; x++)
                        {
                            float px = x + 0.5f, py = y + 0.5f;
                            float u = ((b.x - px) * (c.y - py) - (c.x - px) * (b.y - py)) / area;
                            float v = ((c.x - px) * (a.y - py) - (a.x - px) * (c.y - py)) / area;
                            float s = 1f - u - v;
                            if (u < 0 || v < 0 || s < 0) continue;
                            float z = u * a.z + v * b.z + s * c.z;
                            if (z < nearClipPlane || z > farClipPlane || z >= depth[y * w + x]) continue;
                            var colour = program(renderer.sharedMaterial, world[tris[t]] * u + world[tris[t + 1]] * v + world[tris[t + 2]] * s);
                            if (colour == null) continue;
                            depth[y * w + x] = z;
                            target.WriteTexel(x, y, colour.Value);
                        }
                }
            }
        }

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
