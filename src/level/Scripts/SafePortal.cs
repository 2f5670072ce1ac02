/*
 * Builds a portal that is either a pump or a socket, chosen by isPump. It changes mesh, paint
 * bottle and particles to match. When a socket's door opens while it is linked to a pump, it marks
 * its sign group safe and sprays particles for 0.3 seconds. UpdateFrame is registered with
 * TimeManager while enabled. It marks the link used once a socket–pump pair is fully connected and
 * counts down the spray. SetDoorState, called from the base UpdateConnectionState, drives the
 * bottle and the safe flag.
 */
using UnityEngine;
using AlriVex;


namespace AlriVex
{
    public class SafePortal : Portal
    {
        [SaveField(10, "IP")] public bool isPump;
        public bool isSource;

        public MeshFilter meshFilter;
        public Mesh socketMesh;
        public Mesh pumpMesh;
        public MeshRenderer paint;
        public MeshRenderer bottle;
        public Animator paintAnim;
        public ParticleSystem particles;
        /// <summary>
        /// The previous door state. It lets a socket spray only on the change from closed to open,
        /// not on every refresh.
        /// </summary>
        private bool wasOpen;
        
        private bool spraying;
        private float sprayTime;
        public MeshRenderer buttonMesh;

        /// <summary>
        /// A zero open direction means any two distinct SafePortals pass the direction check in
        /// CanConnect.
        /// </summary>
        public override Vector3 GetOpenDirection => Vector3.zero;

        private SignGroup mySignGroup;
        /// <summary>
        /// The group is looked up on first use, and that first result is kept for the object's
        /// lifetime.
        /// </summary>
        private SignGroup MySignGroup
        {
            get
            {
                if (mySignGroup == null)
                {
                    mySignGroup = levelImproved.GetSignGroup(info.parent.Value);
                }

                return mySignGroup;
            }
        }
        
        

        public override bool CanRotate()
        {
            return true;
        }

        public Transform meshTransform;

        private void OnEnable()
        {
            // Each AddToUpdate here is paired with the RemoveFromUpdate in OnDisable, so
            // re-enabling does not register the method twice.
            TimeManager.AddToUpdate(UpdateFrame, false);
        }
        
        
        private void OnDisable()
        {
            TimeManager.RemoveFromUpdate(UpdateFrame);
        }


        public override void EntityAfterStart()
        {
            base.EntityAfterStart();
            MySignGroup.Use3DProp(meshTransform, transform.localRotation);
            UpdateMesh();
        }


        public void UpdateMesh()
        {
            // A pump shows the pump mesh, paint and bottle. A socket shows the socket mesh and
            // keeps its particle object active instead.
            meshFilter.mesh = isPump ? pumpMesh : socketMesh;
            paint.enabled = isPump;
            bottle.enabled = isPump;
            particles.gameObject.SetActive(!isPump);
        }


        public void SetPaintBottle(bool filled)
        {
            paintAnim.SetBool("filled", filled);
        }


        public override void HidePuzzleGraphics(bool hide)
        {
        }
                

        /// <summary>
        /// The base node-material swap is replaced by showing the button mesh while this side is
        /// attached.
        /// </summary>
        protected override void SetDoorConnectionState(bool open)
        {
            buttonMesh.enabled = open;
        }
        
        
        public void UpdateFrame(float step)
        {
            // A link is marked used the first time it is fully connected with a pump on the other
            // end. A pump-less pair returns early and skips the spray countdown for that frame.
            if (Link && Link.IsFullyConnected && !Link.used.Value)
            {
                SafePortal p = (SafePortal)Link.GetOtherDoor(this);
                if (!p || !p.isPump)
                    return;
                Link.used.Value = true;
            }
            if (spraying)
            {
                if (sprayTime > 0)
                {
                    // Counts down with Time.deltaTime rather than step. At 60 fps the 0.3 second
                    // spray lasts about 18 frames.
                    sprayTime -= Time.deltaTime;
                    if (sprayTime <= 0)
                    {
                        SprayPaint(false);
                    }
                }
            }
            
        }

        void SprayPaint(bool shouldSpray)
        {
            if (shouldSpray)
            {
                spraying = true;
                particles.Play();
                sprayTime = 0.3f;
            }
            else
            {
                spraying = false;
                particles.Stop();

                sprayTime = 0;
            }
        }

        public override void SetDoorState(bool open)
        {
            if (isPump)
            {
                // A pump's bottle shows as empty while its door is open and as filled while it is
                // closed.
                if (open)
                {
                    SetPaintBottle(false);
                }
                else
                {
                    SetPaintBottle(true);
                }
            }
            else
            {
                // A socket is safe only while its door is open and the other end of the link is a
                // pump. Every other case clears the safe flag.
                if (open && Link)
                {
                    SafePortal p = (SafePortal)Link.GetOtherDoor(this);
                    if (p && p.isPump)
                    {
                        MySignGroup.SetIsSafe(true);
                        if (!wasOpen)
                            SprayPaint(true);
                    }
                    else
                    {
                        MySignGroup.SetIsSafe(false);
                    }
                }
                else
                {
                    MySignGroup.SetIsSafe(false);
                }
                wasOpen = open;
            }
        }

        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
            // The mesh lent in EntityAfterStart is returned after the base portal cleanup.
            MySignGroup.TakeBack3DProp(meshTransform.gameObject, transform);
        }
    }
}
