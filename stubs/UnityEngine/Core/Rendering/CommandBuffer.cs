// Stand-in for UnityEngine.Rendering.CommandBuffer and CompareFunction (Unity engine): recorded commands; Blit and clears run on execute.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class CommandBuffer : IDisposable
    {
        readonly List<Action> m_Commands = new List<Action>();
        RenderTexture m_Target;
        public string name { get; set; } = "";
        public int sizeInBytes => m_Commands.Count * 16;

        public void SetRenderTarget(RenderTexture rt) => m_Commands.Add(() => m_Target = rt);
        /// <summary>
        /// clearDepth is ignored and only colour is written, texel by texel. Unity also clears the
        /// depth buffer when asked.
        /// </summary>
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) => m_Commands.Add(() =>
        {
            if (!clearColor || m_Target == null) return;
            for (int y = 0; y < m_Target.height; y++) for (int x = 0; x < m_Target.width; x++) m_Target.WriteTexel(x, y, backgroundColor);
        });
        public void Blit(Texture source, RenderTexture dest) => m_Commands.Add(() => Graphics.Blit(source, dest));
        public void Blit(Texture source, RenderTexture dest, Material mat) => m_Commands.Add(() => Graphics.Blit(source, dest, mat));
        public void Clear() => m_Commands.Clear();
        public void Release() => m_Commands.Clear();
        public void Dispose() => Release();
        internal void Execute() { foreach (var c in m_Commands.ToArray()) c(); }
    }

    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
}
