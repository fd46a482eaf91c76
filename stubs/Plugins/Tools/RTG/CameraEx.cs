// Stand-in for RTG CameraEx: how large the world looks at a point, used to scale camera pan, zoom and move steps.
using UnityEngine;

namespace RTG
{
    public static class CameraEx
    {
        const float MinFactor = 1e-4f;

        /// <summary>
        /// Half the height of the view at the point's depth along the view axis (the orthographic size for an
        /// orthographic camera), in hundredths: grows linearly as the camera backs away.
        /// </summary>
        public static float EstimateZoomFactor(Camera camera, Vector3 focusPoint)
        {
            if (camera.orthographic) return Mathf.Max(MinFactor, camera.orthographicSize * 0.01f);
            float depth = Mathf.Abs(Vector3.Dot(focusPoint - camera.transform.position, camera.transform.forward));
            return Mathf.Max(MinFactor, HalfHeight(camera, depth));
        }

        /// <summary>As EstimateZoomFactor, with the straight-line distance to the point instead of its depth.</summary>
        public static float EstimateZoomFactorSpherical(Camera camera, Vector3 focusPoint)
        {
            if (camera.orthographic) return Mathf.Max(MinFactor, camera.orthographicSize * 0.01f);
            float distance = (focusPoint - camera.transform.position).magnitude;
            return Mathf.Max(MinFactor, HalfHeight(camera, distance));
        }

        static float HalfHeight(Camera camera, float distance) => distance * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * 0.01f;
    }
}
