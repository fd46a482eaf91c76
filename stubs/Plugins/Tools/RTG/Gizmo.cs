// Stand-in for RTG Gizmo: the gizmo an ObjectTransformGizmo belongs to; its enabled state and its move part.
namespace RTG
{
    public class Gizmo
    {
        internal Gizmo(MoveGizmo moveGizmo) { MoveGizmo = moveGizmo; }

        public bool IsEnabled { get; private set; } = true;
        /// <summary>The move part; null on rotation, scale and universal gizmos.</summary>
        public MoveGizmo MoveGizmo { get; }

        public void SetEnabled(bool e) { IsEnabled = e; }
    }
}
