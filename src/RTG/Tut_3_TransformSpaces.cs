/*
 * Lets the user pick objects with the mouse and edit them with one of four gizmos at a time. Start
 * creates move, rotation, scale and universal gizmos, disables them and hands all four the same
 * _selectedObjects list. Update edits that list in place on clicks and calls OnSelectionChanged,
 * which shows the working gizmo pivoted on the last selected object. W, E, R and T switch the
 * working gizmo through SetWorkGizmoId, while G and L set global or local space on all four
 * together, which OnGUI reports by reading the move gizmo.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RTG
{
	public class Tut_3_TransformSpaces : MonoBehaviour
	{
		private enum GizmoId
		{
			Move = 1,
			Rotate,
			Scale,
			Universal
		}

		/// <summary>
		/// Kept in click order; the last entry is the pivot, so after clicking A and then
		/// shift-clicking B the gizmo sits on B.
		/// </summary>
		private List<GameObject> _selectedObjects = new List<GameObject>();

		private ObjectTransformGizmo _objectMoveGizmo;

		private ObjectTransformGizmo _objectRotationGizmo;

		private ObjectTransformGizmo _objectScaleGizmo;

		private ObjectTransformGizmo _objectUniversalGizmo;

		private GizmoId _workGizmoId;

		private ObjectTransformGizmo _workGizmo;

		private void Start()
		{
			_objectMoveGizmo = MonoSingleton<RTGizmosEngine>.Get.CreateObjectMoveGizmo();
			_objectRotationGizmo = MonoSingleton<RTGizmosEngine>.Get.CreateObjectRotationGizmo();
			_objectScaleGizmo = MonoSingleton<RTGizmosEngine>.Get.CreateObjectScaleGizmo();
			_objectUniversalGizmo = MonoSingleton<RTGizmosEngine>.Get.CreateObjectUniversalGizmo();
			// All gizmos start hidden because the selection is empty until the first click.
			_objectMoveGizmo.Gizmo.SetEnabled(e: false);
			_objectRotationGizmo.Gizmo.SetEnabled(e: false);
			_objectScaleGizmo.Gizmo.SetEnabled(e: false);
			_objectUniversalGizmo.Gizmo.SetEnabled(e: false);
			_objectMoveGizmo.SetTargetObjects(_selectedObjects);
			_objectRotationGizmo.SetTargetObjects(_selectedObjects);
			_objectScaleGizmo.SetTargetObjects(_selectedObjects);
			_objectUniversalGizmo.SetTargetObjects(_selectedObjects);
			_workGizmo = _objectMoveGizmo;
			_workGizmoId = GizmoId.Move;
		}

		private void Update()
		{
			// Presses made while a gizmo is hovered are left to that gizmo and do not change the
			// selection.
			if (RTInput.WasLeftMouseButtonPressedThisFrame() && MonoSingleton<RTGizmosEngine>.Get.HoveredGizmo == null)
			{
				GameObject gameObject = PickGameObject();
				if ((bool)gameObject)
				{
					// Shift-click toggles the object in or out, a plain click replaces the whole
					// selection with it, and a click that hits nothing clears it.
					if (RTInput.IsKeyPressed(KeyCode.LeftShift))
					{
						if (_selectedObjects.Contains(gameObject))
						{
							_selectedObjects.Remove(gameObject);
						}
						else
						{
							_selectedObjects.Add(gameObject);
						}
						OnSelectionChanged();
					}
					else
					{
						_selectedObjects.Clear();
						_selectedObjects.Add(gameObject);
						OnSelectionChanged();
					}
				}
				else
				{
					_selectedObjects.Clear();
					OnSelectionChanged();
					OnSelectionChanged();
				}
			}
			// G is checked before L, so if both are pressed in one frame global space wins; W
			// likewise wins over E, R and T.
			if (RTInput.WasKeyPressedThisFrame(KeyCode.G))
			{
				SetTransformSpace(GizmoSpace.Global);
			}
			else if (RTInput.WasKeyPressedThisFrame(KeyCode.L))
			{
				SetTransformSpace(GizmoSpace.Local);
			}
			if (RTInput.WasKeyPressedThisFrame(KeyCode.W))
			{
				SetWorkGizmoId(GizmoId.Move);
			}
			else if (RTInput.WasKeyPressedThisFrame(KeyCode.E))
			{
				SetWorkGizmoId(GizmoId.Rotate);
			}
			else if (RTInput.WasKeyPressedThisFrame(KeyCode.R))
			{
				SetWorkGizmoId(GizmoId.Scale);
			}
			else if (RTInput.WasKeyPressedThisFrame(KeyCode.T))
			{
				SetWorkGizmoId(GizmoId.Universal);
			}
		}

		private void OnGUI()
		{
			GUIStyle gUIStyle = new GUIStyle();
			gUIStyle.normal.textColor = Color.green;
			// Only the move gizmo is read, since SetTransformSpace keeps all four in the same
			// space.
			GUILayout.Label("Transform Space: " + _objectMoveGizmo.TransformSpace.ToString(), gUIStyle);
		}

		private GameObject PickGameObject()
		{
			// Only objects with a collider can be picked; the ray runs from the main camera
			// through the mouse with no length limit.
			if (Physics.Raycast(Camera.main.ScreenPointToRay(RTInput.MousePosition), out var hitInfo, float.MaxValue))
			{
				return hitInfo.collider.gameObject;
			}
			return null;
		}

		private void SetWorkGizmoId(GizmoId gizmoId)
		{
			// Choosing the gizmo already in use does nothing, so its enabled state and pivot stay
			// as they are.
			if (gizmoId == _workGizmoId)
			{
				return;
			}
			_objectMoveGizmo.Gizmo.SetEnabled(e: false);
			_objectRotationGizmo.Gizmo.SetEnabled(e: false);
			_objectScaleGizmo.Gizmo.SetEnabled(e: false);
			_objectUniversalGizmo.Gizmo.SetEnabled(e: false);
			_workGizmoId = gizmoId;
			if (gizmoId == GizmoId.Move)
			{
				_workGizmo = _objectMoveGizmo;
			}
			else if (gizmoId == GizmoId.Rotate)
			{
				_workGizmo = _objectRotationGizmo;
			}
			else if (gizmoId == GizmoId.Scale)
			{
				_workGizmo = _objectScaleGizmo;
			}
			else if (gizmoId == GizmoId.Universal)
			{
				_workGizmo = _objectUniversalGizmo;
			}
			// With an empty selection, all four gizmos stay disabled by the calls above.
			if (_selectedObjects.Count != 0)
			{
				_workGizmo.Gizmo.SetEnabled(e: true);
				_workGizmo.SetTargetPivotObject(_selectedObjects[_selectedObjects.Count - 1]);
				_workGizmo.RefreshPositionAndRotation();
			}
		}

		private void OnSelectionChanged()
		{
			if (_selectedObjects.Count != 0)
			{
				_workGizmo.Gizmo.SetEnabled(e: true);
				_workGizmo.SetTargetPivotObject(_selectedObjects[_selectedObjects.Count - 1]);
				_workGizmo.RefreshPositionAndRotation();
				return;
			}
			_objectMoveGizmo.Gizmo.SetEnabled(e: false);
			_objectRotationGizmo.Gizmo.SetEnabled(e: false);
			_objectScaleGizmo.Gizmo.SetEnabled(e: false);
			_objectUniversalGizmo.Gizmo.SetEnabled(e: false);
		}

		private void SetTransformSpace(GizmoSpace transformSpace)
		{
			_objectMoveGizmo.SetTransformSpace(transformSpace);
			_objectRotationGizmo.SetTransformSpace(transformSpace);
			_objectScaleGizmo.SetTransformSpace(transformSpace);
			_objectUniversalGizmo.SetTransformSpace(transformSpace);
		}
	}
}
