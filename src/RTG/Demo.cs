/*
 * Attaches transform gizmos to scene objects found by name: Start gives "VolrenderParent0" a move
 * gizmo and a rotation gizmo, both in local space, and ActivateTransformControls does the same for
 * "VolrenderParent1". Every gizmo is newly created through the RTGizmosEngine singleton rather
 * than reused.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RTG
{
	public class Demo : MonoBehaviour
	{
		private void Start()
		{
			foreach (string objectName in new string[] { "VolrenderParent0" })
			{
				ObjectTransformGizmo moveGizmo = MonoSingleton<RTGizmosEngine>.Get.CreateObjectMoveGizmo();
				GameObject target = GameObject.Find(objectName);
				moveGizmo.SetTargetObject(target);
				// The move gizmo's vertex snapping is given a list holding only its own target.
				moveGizmo.Gizmo.MoveGizmo.SetVertexSnapTargetObjects(new List<GameObject> { target });
				moveGizmo.SetTransformSpace(GizmoSpace.Local);
			}
			foreach (string objectName in new string[] { "VolrenderParent0" })
			{
				ObjectTransformGizmo rotationGizmo = MonoSingleton<RTGizmosEngine>.Get.CreateObjectRotationGizmo();
				GameObject target = GameObject.Find(objectName);
				rotationGizmo.SetTargetObject(target);
				rotationGizmo.SetTransformSpace(GizmoSpace.Local);
			}
		}

		/// <summary>
		/// Each call creates a further move and rotation gizmo pair, so calling it twice gives the
		/// object two of each.
		/// </summary>
		public void ActivateTransformControls()
		{
			foreach (string objectName in new string[] { "VolrenderParent1" })
			{
				ObjectTransformGizmo moveGizmo = MonoSingleton<RTGizmosEngine>.Get.CreateObjectMoveGizmo();
				GameObject target = GameObject.Find(objectName);
				moveGizmo.SetTargetObject(target);
				moveGizmo.Gizmo.MoveGizmo.SetVertexSnapTargetObjects(new List<GameObject> { target });
				moveGizmo.SetTransformSpace(GizmoSpace.Local);
			}
			foreach (string objectName in new string[] { "VolrenderParent1" })
			{
				ObjectTransformGizmo rotationGizmo = MonoSingleton<RTGizmosEngine>.Get.CreateObjectRotationGizmo();
				GameObject target = GameObject.Find(objectName);
				rotationGizmo.SetTargetObject(target);
				rotationGizmo.SetTransformSpace(GizmoSpace.Local);
			}
		}
	}
}
