/*
 * Holds a position and Euler angles as six plain floats, so Unity transform state can be stored in
 * a serializable form and written back. The Transform constructor reads world-space position and
 * eulerAngles, and WriteToUnityTransform sets them again in world space, position first. Equality
 * compares each component with Mathf.Approximately instead of exact float equality.
 */
using System;
using Dravinor.Data;
using UnityEngine;

namespace Dravinor.Data
{

    // Make sure we can easily serialize the transform
    public struct TransformData
    {

        public float PositionX;

        public float PositionY;

        public float PositionZ;

        public float EulerX;

        public float EulerY;

        public float EulerZ;

        public TransformData(
            float positionX = 0, float positionY = 0, float positionZ = 0,
            float eulerX = 0, float eulerY = 0, float eulerZ = 0)
        {
            PositionX = positionX;
            PositionY = positionY;
            PositionZ = positionZ;
            EulerX = eulerX;
            EulerY = eulerY;
            EulerZ = eulerZ;
        }

        public TransformData(UnityEngine.Transform unityTransform)
        {
            // Reads world-space values, not local ones, so a child transform is captured relative
            // to the world.
            PositionX = unityTransform.position.x;
            PositionY = unityTransform.position.y;
            PositionZ = unityTransform.position.z;
            // Unity reports Euler angles in the 0 to 360 range, so a stored -90 comes back as 270
            // after a round trip, and the two do not compare equal.
            EulerX = unityTransform.eulerAngles.x;
            EulerY = unityTransform.eulerAngles.y;
            EulerZ = unityTransform.eulerAngles.z;
        }

        public void WriteToUnityTransform(in UnityEngine.Transform unityTransform)
        {
            unityTransform.position = new Vector3(PositionX, PositionY, PositionZ);
            unityTransform.eulerAngles = new Vector3(EulerX, EulerY, EulerZ);
        }

        public static bool operator ==(TransformData left, TransformData right)
        {
            // Each of the six components must match within Mathf.Approximately's tolerance.
            return Mathf.Approximately(left.PositionX, right.PositionX)
                && Mathf.Approximately(left.PositionY, right.PositionY)
                && Mathf.Approximately(left.PositionZ, right.PositionZ)
                && Mathf.Approximately(left.EulerX, right.EulerX)
                && Mathf.Approximately(left.EulerY, right.EulerY)
                && Mathf.Approximately(left.EulerZ, right.EulerZ);
        }

        public static bool operator !=(TransformData left, TransformData right)
        {
            // Written as the exact negation of ==, so the two operators never disagree.
            return !Mathf.Approximately(left.PositionX, right.PositionX)
                || !Mathf.Approximately(left.PositionY, right.PositionY)
                || !Mathf.Approximately(left.PositionZ, right.PositionZ)
                || !Mathf.Approximately(left.EulerX, right.EulerX)
                || !Mathf.Approximately(left.EulerY, right.EulerY)
                || !Mathf.Approximately(left.EulerZ, right.EulerZ);
        }

        public override bool Equals(object obj)
        {
            // Uses the same tolerance as ==; any argument that is not a TransformData compares
            // unequal.
            return obj is TransformData data &&
                   Mathf.Approximately(PositionX, data.PositionX) &&
                   Mathf.Approximately(PositionY, data.PositionY) &&
                   Mathf.Approximately(PositionZ, data.PositionZ) &&
                   Mathf.Approximately(EulerX, data.EulerX) &&
                   Mathf.Approximately(EulerY, data.EulerY) &&
                   Mathf.Approximately(EulerZ, data.EulerZ);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(PositionX, PositionY, PositionZ, EulerX, EulerY, EulerZ);
        }
    }

}
