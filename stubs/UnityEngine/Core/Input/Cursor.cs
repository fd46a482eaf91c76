// Stand-in for UnityEngine.Cursor (Unity engine): holds the cursor state.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        internal static Texture2D s_Texture;
        /// <summary>
        /// Hotspot and cursorMode are ignored; only the texture is kept.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => s_Texture = texture;
        internal static void Reset() { visible = true; lockState = CursorLockMode.None; s_Texture = null; }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }
}
