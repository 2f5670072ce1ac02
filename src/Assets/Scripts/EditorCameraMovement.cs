/*
 * Pans and zooms a camera found among this object's children. A middle-mouse drag turns the
 * previous and current cursor positions into world points and moves the camera by the opposite
 * difference, so the world point under the cursor stays under it. The static methods reach the
 * camera through the instance stored in Start, so they work only after Start has run. The class
 * has no Update of its own, so another script must call UpdateMovement each frame.
 */
using UnityEngine;

namespace AlriVex
{
    public class EditorCameraMovement : MonoBehaviour
    {
        private Camera cam;
        private static EditorCameraMovement instance;

        public float zoomSpeed = 100f;
        public float minZoom = 0.5f;
        public float maxZoom = 30;

        private Vector3 lastFrameMP = new Vector3();

        void Start()
        {
            cam = GetComponentInChildren<Camera>();
            instance = this;
        }

        public float OrthoSize
        {
            get
            {
                return cam.orthographicSize;
            }
        }

        public static void Orthographic(bool value)
        {
            instance.cam.orthographic = value;
        }

        public static Vector3 GetCameraPosition()
        {
            return instance.cam.transform.position;
        }

        public static Vector3 ScreenToWorldPoint(Vector3 MP)
        {
            // A perspective camera needs a distance in z to turn a screen point into a world
            // point; the negated camera z puts the result on the world plane z = 0 when the camera
            // faces along +z.
            if (!instance.cam.orthographic)
                MP.z = -instance.cam.transform.position.z;

            return instance.cam.ScreenToWorldPoint(MP);
        }

        public void UpdateMovement()
        {
            MoveCamera();
            ZoomCamera();
        }

        void MoveCamera()
        {
            // Unity's button 2 is the middle mouse button; saving the position on the press frame
            // makes the first drag step start from there.
            if (Input.GetMouseButtonDown(2))
            {
                lastFrameMP = Input.mousePosition;
            }
            if (Input.GetMouseButton(2))
            {
                Vector3 currFrameMP = Input.mousePosition;

                //do to orthographic view being on a plane so we use the z position we need a z value to use the ScreenToWorldPoint correctlt
                if (!cam.orthographic)
                {
                    lastFrameMP.z = -cam.transform.position.z;
                    currFrameMP.z = -cam.transform.position.z;
                }

                Vector3 worldLastPos = cam.ScreenToWorldPoint(lastFrameMP);
                Vector3 worldCurrPos = cam.ScreenToWorldPoint(currFrameMP);
                Vector3 deltaP = worldCurrPos - worldLastPos;
                // Translate uses local space. If the cursor's world point moved +1 on x, the
                // camera moves -1, which keeps the grabbed point under the cursor.
                cam.transform.Translate(-new Vector3(deltaP.x, deltaP.y, 0));

                lastFrameMP = currFrameMP;
            }
        }

        void ZoomCamera()
        {
            if (cam.orthographic)
            {
                // Example: a scroll of 0.1, zoomSpeed 100 and a delta of 0.02 s add 0.2 to the
                // size, which is then held between minZoom and maxZoom.
                cam.orthographicSize += InputManager.GetAxis("UIScroll") * zoomSpeed * Time.deltaTime;

                cam.orthographicSize = Mathf.Clamp(cam.orthographicSize, minZoom, maxZoom);
            }
            else
            {
                // A perspective camera has no size to change, so it moves along its local z;
                // positive scroll moves it backward.
                cam.transform.Translate(0, 0, -InputManager.GetAxis("UIScroll") * zoomSpeed * Time.deltaTime);
            }
        }
    }
}
