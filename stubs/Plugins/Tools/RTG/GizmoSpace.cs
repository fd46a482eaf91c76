// Stand-in for RTG GizmoSpace: the axes a gizmo works in.
namespace RTG
{
    public enum GizmoSpace { Global, Local }
}
