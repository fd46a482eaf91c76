// Stand-in for UnityEngine.RenderTexture (Unity engine): a render target that keeps a pixel buffer, so Graphics.Blit can copy pixels
// into it and Texture2D.ReadPixels can read them back (blank otherwise); a read back first lets the cameras drawing into it draw.
using System;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        Color32[] m_Pixels;
        bool m_Created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool enableRandomWrite { get; set; }
        public bool useDynamicScale { get; set; }
        public Rendering.TextureDimension dimension { get; set; } = Rendering.TextureDimension.Tex2D;

        internal Camera m_PendingCamera;

        /// <summary>Before a read back: the cameras that draw into this texture (enabled ones and one asked to Render) draw their picture.</summary>
        internal void DrawCameras()
        {
            var cameras = Engine.FindObjects(typeof(Camera), false).Cast<Camera>().Where(c => c.enabled && c.targetTexture == this).ToList();
            if (m_PendingCamera != null && IsAlive(m_PendingCamera) && m_PendingCamera.targetTexture == this && !cameras.Contains(m_PendingCamera)) cameras.Add(m_PendingCamera);
            m_PendingCamera = null;
            foreach (var camera in cameras.OrderBy(c => c.depth)) camera.Draw();
        }

        public bool Create() { m_Created = true; return true; }
        public void Release() { m_Created = false; m_Pixels = null; }
        public bool IsCreated() => m_Created;

        Color32[] Pixels()
        {
            int n = Math.Max(0, width * height);
            if (m_Pixels == null || m_Pixels.Length != n) m_Pixels = new Color32[n];
            return m_Pixels;
        }
        internal override Color ReadTexel(int x, int y) => m_Pixels == null || x < 0 || y < 0 || x >= width || y >= height ? Color.clear : (Color)Pixels()[y * width + x];
        internal override void WriteTexel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) Pixels()[y * width + x] = c; m_Created = true; }
        internal override Object CloneAsset() { var t = (RenderTexture)ShallowCopy(); t.m_Pixels = (Color32[])m_Pixels?.Clone(); return t; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            var rt = new RenderTexture(width, height, depthBuffer, format, readWrite) { antiAliasing = antiAliasing, name = "TempBuffer" };
            rt.Create();
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.Release(); }
    }
}
