// Stand-in for RTG RTGizmosEngine: creates the object transform gizmos and tells which gizmo is dragged (draws and hovers nothing).
using System.Collections.Generic;

namespace RTG
{
    public class RTGizmosEngine : MonoSingleton<RTGizmosEngine>
    {
        readonly List<ObjectTransformGizmo> m_Gizmos = new List<ObjectTransformGizmo>();

        /// <summary>The gizmo being dragged: set only while ObjectTransformGizmo.Drag runs.</summary>
        public Gizmo DraggedGizmo { get; internal set; }
        /// <summary>Nothing is drawn, so no gizmo is ever under the cursor.</summary>
        public Gizmo HoveredGizmo => null;
        /// <summary>Stand-in hook: every gizmo created so far, for the player or a test to drag.</summary>
        public IReadOnlyList<ObjectTransformGizmo> ObjectTransformGizmos => m_Gizmos;

        public ObjectTransformGizmo CreateObjectMoveGizmo() => Create(ObjectTransformGizmo.Kind.Move);
        public ObjectTransformGizmo CreateObjectRotationGizmo() => Create(ObjectTransformGizmo.Kind.Rotation);
        public ObjectTransformGizmo CreateObjectScaleGizmo() => Create(ObjectTransformGizmo.Kind.Scale);
        public ObjectTransformGizmo CreateObjectUniversalGizmo() => Create(ObjectTransformGizmo.Kind.Universal);

        ObjectTransformGizmo Create(ObjectTransformGizmo.Kind kind)
        {
            var g = new ObjectTransformGizmo(this, kind);
            m_Gizmos.Add(g);
            return g;
        }
    }
}
