/*
 * Creates one gizmo of each kind through the RTGizmosEngine singleton and binds each to a single
 * cube found by name: move to RedCube, rotation to GreenCube, scale to BlueCube and universal to
 * YellowCube. Only the move gizmo also gets a vertex snap list, holding just its own target.
 */
using UnityEngine;

namespace RTG
{
	public class Tut_0_CreatingGizmos_and_AssigningObjects : MonoBehaviour
	{
		private void Start()
		{
			ObjectTransformGizmo objectTransformGizmo = MonoSingleton<RTGizmosEngine>.Get.CreateObjectMoveGizmo();
			GameObject gameObject = GameObject.Find("RedCube");
			objectTransformGizmo.SetTargetObject(gameObject);
			objectTransformGizmo.Gizmo.MoveGizmo.SetVertexSnapTargetObjects(new System.Collections.Generic.List<GameObject> { gameObject });
			ObjectTransformGizmo objectTransformGizmo2 = MonoSingleton<RTGizmosEngine>.Get.CreateObjectRotationGizmo();
			gameObject = GameObject.Find("GreenCube");
			objectTransformGizmo2.SetTargetObject(gameObject);
			ObjectTransformGizmo objectTransformGizmo3 = MonoSingleton<RTGizmosEngine>.Get.CreateObjectScaleGizmo();
			gameObject = GameObject.Find("BlueCube");
			objectTransformGizmo3.SetTargetObject(gameObject);
			ObjectTransformGizmo objectTransformGizmo4 = MonoSingleton<RTGizmosEngine>.Get.CreateObjectUniversalGizmo();
			gameObject = GameObject.Find("YellowCube");
			objectTransformGizmo4.SetTargetObject(gameObject);
		}
	}
}
