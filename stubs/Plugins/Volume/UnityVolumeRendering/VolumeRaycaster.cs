// Stand-in for UnityVolumeRendering VolumeRaycaster (the app's fork): casts a ray through every active volume's box, marching the dataset for the first sample inside the visibility window (and not cut away); surface-aware casts also need the 1D transfer function to make the value visible and refine the crossing; depthBias then moves the point that far on along the ray.
using UnityEngine;

namespace UnityVolumeRendering
{
    public class VolumeRaycaster
    {
        public bool RaycastScene(Ray ray, out RaycastHit hit, bool surfaceAware, float depthBias = 0f)
        {
            hit = default;
            float nearest = float.MaxValue;
            Vector3 direction = ray.direction.normalized;
            var planes = Object.FindObjectsOfType<CrossSectionPlane>();
            foreach (var volume in Object.FindObjectsOfType<VolumeRenderedObject>())
                if (RaycastVolume(ray.origin, direction, volume, planes, surfaceAware, out float distance) && distance < nearest)
                {
                    nearest = distance;
                    hit = new RaycastHit { point = ray.origin + direction * (distance + depthBias), volumeObject = volume };
                }
            return hit.volumeObject != null;
        }

        static bool RaycastVolume(Vector3 origin, Vector3 direction, VolumeRenderedObject volume, CrossSectionPlane[] planes, bool surfaceAware, out float distance)
        {
            distance = 0f;
            var dataset = volume.dataset;
            var container = volume.volumeContainerObject;
            if (dataset?.data == null || container == null || !container.activeInHierarchy || dataset.dimX <= 0 || dataset.dimY <= 0 || dataset.dimZ <= 0)
                return false;

            // The ray in the container's space, where the volume is the unit cube centred on the origin; t stays a world distance.
            Matrix4x4 toLocal = container.transform.worldToLocalMatrix;
            Vector3 o = toLocal.MultiplyPoint3x4(origin), d = toLocal.MultiplyVector(direction);
            float tEnter = 0f, tExit = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Mathf.Abs(d[axis]) < 1e-12f)
                {
                    if (Mathf.Abs(o[axis]) > 0.5f) return false;
                    continue;
                }
                float t1 = (-0.5f - o[axis]) / d[axis], t2 = (0.5f - o[axis]) / d[axis];
                tEnter = Mathf.Max(tEnter, Mathf.Min(t1, t2));
                tExit = Mathf.Min(tExit, Mathf.Max(t1, t2));
            }
            if (tExit <= tEnter || float.IsNaN(tEnter) || float.IsNaN(tExit)) return false;

            Vector2 window = volume.GetVisibilityWindow();
            var tf = volume.GetTransferFunctionMode() == TFRenderMode.TF1D ? volume.transferFunction : null;
            var box = volume.cutoutBox != null && volume.cutoutBox.isActiveAndEnabled ? volume.cutoutBox : null;

            bool Visible(float t, bool needSurface)
            {
                Vector3 local = o + d * t;
                Vector3 world = origin + direction * t;
                if (box != null && !box.Contains(world)) return false;
                foreach (var plane in planes)
                    if (plane.targetObject == volume && plane.isActiveAndEnabled && plane.CutsAway(world)) return false;
                float value = dataset.SampleNormalised(local + new Vector3(0.5f, 0.5f, 0.5f));
                if (value < window.x || value > window.y) return false;
                return !needSurface || tf == null || tf.EvaluateAlpha(value) > 0.01f;
            }

            // Two samples per voxel along the longest axis crossed.
            float localLength = ((tExit - tEnter) * d).magnitude;
            int maxDim = Mathf.Max(dataset.dimX, Mathf.Max(dataset.dimY, dataset.dimZ));
            int steps = Mathf.Clamp(Mathf.CeilToInt(localLength * maxDim * 2f), 1, 8192);
            float step = (tExit - tEnter) / steps, previous = tEnter;
            for (int i = 0; i <= steps; i++)
            {
                float t = tEnter + step * i;
                if (!Visible(t, surfaceAware)) { previous = t; continue; }
                if (surfaceAware && i > 0)
                {
                    float lo = previous, hi = t;   // refine the crossing between the last invisible and the first visible sample
                    for (int k = 0; k < 8; k++) { float mid = (lo + hi) * 0.5f; if (Visible(mid, true)) hi = mid; else lo = mid; }
                    t = hi;
                }
                distance = t;
                return true;
            }
            return false;
        }
    }
}
