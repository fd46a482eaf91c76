// Stand-in for UnityVolumeRendering RaycastHit (the app's fork): where a ray met visible data, and in which volume.
using UnityEngine;

namespace UnityVolumeRendering
{
    public struct RaycastHit
    {
        public Vector3 point;
        public VolumeRenderedObject volumeObject;
    }
}
