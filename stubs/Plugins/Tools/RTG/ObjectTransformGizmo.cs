// Stand-in for RTG ObjectTransformGizmo: targets, pivot and transform space of a move/rotation/scale/universal gizmo; Drag moves the targets.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RTG
{
    public class ObjectTransformGizmo
    {
        internal enum Kind { Move, Rotation, Scale, Universal }

        readonly RTGizmosEngine m_Engine;
        readonly Kind m_Kind;
        IEnumerable<GameObject> m_Targets = new List<GameObject>();
        GameObject m_Pivot;

        internal ObjectTransformGizmo(RTGizmosEngine engine, Kind kind)
        {
            m_Engine = engine;
            m_Kind = kind;
            Gizmo = new Gizmo(kind == Kind.Move ? new MoveGizmo() : null);
        }

        public Gizmo Gizmo { get; }
        public GizmoSpace TransformSpace { get; private set; } = GizmoSpace.Global;
        /// <summary>Where the gizmo sits after RefreshPositionAndRotation: the pivot object's pose.</summary>
        public Vector3 Position { get; private set; }
        public Quaternion Rotation { get; private set; } = Quaternion.identity;

        public void SetTransformSpace(GizmoSpace transformSpace) { TransformSpace = transformSpace; RefreshPositionAndRotation(); }

        public void SetTargetObject(GameObject targetObject)
        {
            m_Targets = targetObject != null ? new List<GameObject> { targetObject } : new List<GameObject>();
            m_Pivot = targetObject;
            RefreshPositionAndRotation();
        }

        /// <summary>Keeps the collection itself, so later changes to it change the targets.</summary>
        public void SetTargetObjects(IEnumerable<GameObject> targetObjects)
        {
            m_Targets = targetObjects ?? new List<GameObject>();
            RefreshPositionAndRotation();
        }

        public void SetTargetPivotObject(GameObject pivotObject) { m_Pivot = pivotObject; RefreshPositionAndRotation(); }

        public void RefreshPositionAndRotation()
        {
            var pivot = PivotTransform();
            if (pivot == null) return;
            Position = pivot.position;
            Rotation = TransformSpace == GizmoSpace.Local ? pivot.rotation : Quaternion.identity;
        }

        /// <summary>
        /// Stand-in hook for a drag of this gizmo by delta: move and universal gizmos translate the targets by delta,
        /// rotation gizmos turn them about the pivot by delta as Euler degrees, scale gizmos add delta to their local
        /// scale. In Local space the delta is along the pivot object's axes. Does nothing when disabled or without targets.
        /// RTGizmosEngine.DraggedGizmo is this gizmo while the drag runs.
        /// </summary>
        public void Drag(Vector3 delta)
        {
            var roots = TopTargets();
            if (!Gizmo.IsEnabled || roots.Count == 0) return;
            var pivot = PivotTransform();
            Quaternion axes = TransformSpace == GizmoSpace.Local && pivot != null ? pivot.rotation : Quaternion.identity;
            m_Engine.DraggedGizmo = Gizmo;
            try
            {
                switch (m_Kind)
                {
                    case Kind.Move:
                    case Kind.Universal:
                        foreach (var t in roots) t.position += axes * delta;
                        break;
                    case Kind.Rotation:
                        var turn = axes * Quaternion.Euler(delta) * Quaternion.Inverse(axes);
                        var center = pivot != null ? pivot.position : roots[0].position;
                        foreach (var t in roots)
                        {
                            t.position = center + turn * (t.position - center);
                            t.rotation = turn * t.rotation;
                        }
                        break;
                    case Kind.Scale:
                        foreach (var t in roots) t.localScale += delta;
                        break;
                }
                RefreshPositionAndRotation();
            }
            finally { m_Engine.DraggedGizmo = null; }
        }

        Transform PivotTransform()
        {
            if (m_Pivot != null) return m_Pivot.transform;
            var first = m_Targets.FirstOrDefault(g => g != null);
            return first != null ? first.transform : null;
        }

        // Targets none of whose ancestors is also a target, so a child is not moved twice.
        List<Transform> TopTargets()
        {
            var alive = m_Targets.Where(g => g != null).Select(g => g.transform).Distinct().ToList();
            return alive.Where(t => !alive.Any(o => o != t && IsAncestor(o, t))).ToList();
        }

        static bool IsAncestor(Transform a, Transform t)
        {
            for (var p = t.parent; p != null; p = p.parent) if (p == a) return true;
            return false;
        }
    }
}
