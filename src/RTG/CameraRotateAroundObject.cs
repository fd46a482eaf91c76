/*
 * Orbits and zooms a camera around its parent transform, which acts as the pivot. The scroll wheel
 * sets a target distance. A left- or middle-button drag that starts inside a central screen
 * rectangle adds to stored yaw and pitch angles. In LateUpdate, the parent's rotation is eased
 * toward those angles and the camera's local z is eased toward the distance. Start must run first,
 * and the camera needs a parent, because CameraAnchor is read from transform.parent.
 */
using UnityEngine;

namespace RTG
{
    public class CameraRotateAroundObject : MonoBehaviour
    {
        public bool CameraActive;
        public bool zoomOnly;
        public GameObject volRendRotate;

        public float MouseSensitivity = 4f;
        public float ScrollSensitivity = 1f;
        public float OrbitDampening = 10f;
        public float ScrollDampening = 6f;


        /// <summary>
        /// Target local z of the camera relative to the anchor; negative values place it behind the
        /// pivot, and scrolling keeps it within -10 to -0.05.
        /// </summary>
        protected float cameraDistance = -2f;
        protected Transform CameraTransform;
        protected Transform CameraAnchor;
        protected Vector3 localRotation;
        GameObject VolumeRenderer;


        private Vector3 mPosDelta = Vector3.zero;
        private Vector3 mPrevPos = Vector3.zero;

        public GameObject autocam;

        public Rect bounds;

        // Use this for initialization
        void Start()
        {
            CameraTransform = transform;
            CameraAnchor = transform.parent;

            // Middle half of the screen width at full height; on a 1920-wide screen this spans x
            // from 480 to 1440.
            bounds = new Rect(Screen.width / 4, 0, Screen.width / 2, Screen.height);
        }

        // Update is called once per frame
        void Update()
        {

        }


        public bool canRotate = false;
        void LateUpdate()
        {
            if (CameraActive)
            {

                if (Input.GetAxis("Mouse ScrollWheel") != 0f)
                {
                    float ScrollAmount = Input.GetAxis("Mouse ScrollWheel");
                    // Step size grows with distance: at -2, a scroll of 0.1 gives 0.1 * 2 * 0.7 =
                    // 0.14, moving to -1.86, so zoom slows near the object.
                    ScrollAmount *= (-cameraDistance) * 0.7f;
                    cameraDistance += ScrollAmount;
                    cameraDistance = Mathf.Clamp(cameraDistance, -10f, -0.05f);
                }
            }

            if(CameraActive)
            {
                // canRotate turns on only while a button is held with the cursor inside bounds,
                // then stays on even if the cursor leaves, until release.
                if (Input.GetMouseButton(0) || Input.GetMouseButton(2))
                {
                    if (bounds.Contains(Input.mousePosition))
                    {
                        canRotate = true;
                    }
                }
            }


            // Middle-button drag orbits freely and is not affected by zoomOnly.
            if (CameraActive && Input.GetMouseButton(2) && canRotate)
            {
                if (Input.GetAxis("Mouse X") != 0f || Input.GetAxis("Mouse Y") != 0f)
                {
                    localRotation.x += Input.GetAxis("Mouse X") * MouseSensitivity;
                    localRotation.y -= Input.GetAxis("Mouse Y") * MouseSensitivity;
                }
            }

           // Left-button drag is disabled by zoomOnly; which mouse axis drives each angle is
           // picked from ranges tested on the anchor's rotation components.
           if (CameraActive && Input.GetMouseButton(0) && canRotate && !zoomOnly)
            {
                if (Input.GetAxis("Mouse X") != 0f || Input.GetAxis("Mouse Y") != 0f)
                {
                    if( (CameraAnchor.rotation.y > -45f && CameraAnchor.rotation.y < 45f) )
                    {
                        localRotation.x += Input.GetAxis("Mouse X") * MouseSensitivity;

                    }else if( (CameraAnchor.rotation.y >= 45f && CameraAnchor.rotation.y < 135f) ) {
                        localRotation.x -= Input.GetAxis("Mouse Y") * MouseSensitivity;

                    }else if((CameraAnchor.rotation.y >= 135f && CameraAnchor.rotation.y <= 135f) ){
                        localRotation.x += Input.GetAxis("Mouse X") * MouseSensitivity;

                    }else if( (CameraAnchor.rotation.y <= -45f && CameraAnchor.rotation.y > -135f) ){
                        localRotation.x += Input.GetAxis("Mouse Y") * MouseSensitivity;
                    }


                    if( (CameraAnchor.rotation.x > -45f && CameraAnchor.rotation.x < 45f) )
                    {
                        localRotation.y -= Input.GetAxis("Mouse Y") * MouseSensitivity;

                    }else if ((CameraAnchor.rotation.x >= 45f && CameraAnchor.rotation.x < 135f)) {
                        localRotation.y += Input.GetAxis("Mouse X") * MouseSensitivity;

                    }
                    else if ((CameraAnchor.rotation.x >= 135f && CameraAnchor.rotation.x <= -135f))
                    {
                        localRotation.y += Input.GetAxis("Mouse Y") * MouseSensitivity;

                    }else if ((CameraAnchor.rotation.x <= -45f && CameraAnchor.rotation.x > -135f))
                    {
                        localRotation.y -= Input.GetAxis("Mouse X") * MouseSensitivity;
                    }
                }

            }

            mPrevPos = Input.mousePosition;

            // localRotation.x is used as yaw about the Y axis and localRotation.y as pitch.
            Quaternion QT = Quaternion.Euler(localRotation.y, localRotation.x, 0);
            // Eases a fraction of the remaining rotation each frame; at 60 fps with dampening 10
            // that is about 0.17 of the gap per frame.
            CameraAnchor.rotation = Quaternion.Lerp(CameraAnchor.rotation, QT, Time.deltaTime * OrbitDampening);

            if (CameraTransform.localPosition.z != cameraDistance)
            {
                // Same easing for zoom; x and y are forced to 0 so the camera stays on the
                // anchor's local z axis.
                CameraTransform.localPosition = new Vector3(0, 0, Mathf.Lerp(CameraTransform.localPosition.z, cameraDistance, Time.deltaTime * ScrollDampening));
            }


            // Releasing either button ends the drag, so the next drag must again start inside
            // bounds.
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(2))
            {
                canRotate = false;
            }


        }
    }
}
