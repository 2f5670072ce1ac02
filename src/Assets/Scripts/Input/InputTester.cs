using UnityEngine;

namespace InputRecord
{
    /// <summary>
    /// An example character controller using input recorder usage. Movement move does not use the Character Controller or any of Unity's physics
    /// and is kept simple for the scope of this experiment.
    /// </summary>
    public class InputTester : MonoBehaviour
    {
        public InputRecorder inputRecorder;

        public float moveSpeed;

        private const float dt = 0.01f;

        private static InputTester instance;

        public LayerMask layerMask;

        public Transform head; //used for pitch, as well as camera mounting and orientation.
        public Vector3 offset; //offset from head for mounting the camera transform
        public Vector3 offsetLookat; //offset for lookat, to allow for change in orientation

        //track if the controller should be receiving input.
        public bool isActive;

        public bool inPuzzleVolume;

        //Handle ground collision. We use a raycast in a predetermined down axis. This axis can be modified to match surface normals.
        public bool isGrounded;
        private bool jump;

        public float gravity;
        public float jumpForce;
        private float feetLength; //length form our body transform origin to our feet. Used in ray cast to determine if we are grounded.
        private RaycastHit hits;

        //handle running
        public float runMultiplier;
        private bool run;

        //smooth damp used for camera orientation.
        public float smoothTimeRot;
        public float smoothTimePos;

        public Vector3 angle;

        //vertical angle clamps.
        public float verticalAngleClampMin;
        public float verticalAngleClampMax;

        Vector3 surfaceNormal;
        Vector3 velocity;
        Vector3 vel;

        Rigidbody rigid;

        public Camera cam;

        CapsuleCollider capCollider;
        public void Update()
        {
            if (Input.GetKeyDown(KeyCode.J))
            {
                Application.targetFrameRate = 60;
            }
            if (Input.GetKeyDown(KeyCode.K))
            {
                Application.targetFrameRate = 30;
            }
        }
        public static void UpdateTester()
        {
            instance.UpdateTesterInternal();
        }

        private void Start()
        {
            instance = this;
            rigid = gameObject.GetComponent<Rigidbody>();
            feetLength = GetComponent<CapsuleCollider>().height * 0.5f;
            capCollider = GetComponent<CapsuleCollider>();
        }

        void LateUpdate()
        {
            if (isActive)
            {
                cam.transform.position = Vector3.SmoothDamp(cam.transform.position, (head.position) - (head.rotation * offset), ref vel, smoothTimePos);
                cam.transform.rotation = Quaternion.Lerp(cam.transform.rotation, Quaternion.LookRotation(head.TransformDirection(Vector3.forward)), smoothTimeRot);
            }
        }

        private Vector3 mousePosPrev;

        public void UpdateTesterInternal()
        {
            Vector3 DeltaMousePos = new Vector3();

            if (isActive)
            {
                DeltaMousePos.x = Mathf.Clamp((inputRecorder.MousePosition.x - mousePosPrev.x) / 10, -1, 1);

                DeltaMousePos.y = Mathf.Clamp((inputRecorder.MousePosition.y - mousePosPrev.y) / 10, -1, 1);

                DeltaMousePos.z = 0;

                mousePosPrev = inputRecorder.MousePosition;

                angle += new Vector3(-DeltaMousePos.y, DeltaMousePos.x, 0);
                if (angle.y > 360)
                {
                    angle.y = 0;
                }
                else if (angle.y < 0)
                {
                    angle.y = 360;
                }
                angle.x = Mathf.Clamp(angle.x, verticalAngleClampMin, verticalAngleClampMax);

                //Body Transform
                transform.localRotation = Quaternion.Euler(0, angle.y, 0);
                //Head Transform
                head.localRotation = Quaternion.Euler(angle.x, 0, 0);

                velocity.x = velocity.z = 0;

                //Ground Detection
                if (Physics.Raycast(transform.position, Vector3.down, out hits, feetLength, layerMask))
                {
                    isGrounded = true;
                    surfaceNormal = hits.normal;
                    Debug.DrawRay(transform.position, hits.normal * 50f, Color.red);
                }
                else
                {
                    isGrounded = false;
                    surfaceNormal = Vector3.up;
                }

                //Move Forward
                Vector3 localAxis = new Vector3(inputRecorder.GetAxis("Horizontal"), 0, inputRecorder.GetAxis("Vertical"));
                Vector3 moveDir = transform.TransformDirection(localAxis).normalized;

                //Ground Movement / Tangent Movement (Raycast based on slope normal)
                Vector3 tangentMove = Vector3.Cross(surfaceNormal, moveDir);
                moveDir = Vector3.Cross(tangentMove, surfaceNormal);
                moveDir *= moveSpeed * dt * localAxis.magnitude;

                if (run)
                {
                    moveDir *= runMultiplier;
                }


                //Gravity
                if (isGrounded)
                {
                    velocity.y = 0;
                    if (jump)
                    {
                        velocity.y = (jumpForce * dt);
                        jump = false;
                    }
                }
                else
                {
                    velocity.y += 0.0001f * gravity;
                }

                //Collision Controls
                {
                    RaycastHit hit;
                    float checkDist = capCollider.radius * 2;

                    //Check along the axis that we're currently moving along.
                    if (Physics.Raycast(transform.position, moveDir, out hit, checkDist, layerMask))
                    {
                        if (moveDir.magnitude + capCollider.radius >= hit.distance)
                        {
                            float difDist = hit.distance - capCollider.radius;
                            if (difDist < 0)
                            {
                                moveDir = Vector3.zero;
                            }
                            else
                            {
                                moveDir = moveDir.normalized * difDist;
                            }
                        }
                    }
                }


                //Final Move
                transform.position += velocity + moveDir;
            }
        }
    }
}
