// Stand-in for RTG MoveGizmo: keeps the objects whose vertices the move gizmo may snap to.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RTG
{
    public class MoveGizmo
    {
        public IReadOnlyList<GameObject> VertexSnapTargetObjects { get; private set; } = new List<GameObject>();

        public void SetVertexSnapTargetObjects(IEnumerable<GameObject> targetObjects)
        {
            VertexSnapTargetObjects = targetObjects?.ToList() ?? new List<GameObject>();
        }
    }
}
