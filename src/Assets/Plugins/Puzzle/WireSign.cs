/*
 * A carryable wire that links two conductor plugs. The player picks it up and plugs it into one
 * plug, which draws a line from that plug to the carried wire. Plugging into a second plug drops
 * the wire, hides its body and draws the line between both plugs. The plugged props' guids are
 * stored in A and B so EntityStart can replug them after loading. Hands enter and exit events
 * track the plug in reach, and interact input chooses between unplug, plug, pickup and drop.
 */
using UnityEngine;

namespace AlriVex
{
    // WireSign Script//

    public class WireSign : Movable
    {
        public GameObject visual;

        public BoxCollider2D boxCollider;

        public Collider2D triggerCollider;

        public LineVisual line;

        public Conductor conductor;

        /// <summary>
        /// Holds the last plug reported entering, and is cleared only when that same plug exits.
        /// </summary>
        private Prop plugInReach;

        [SaveField(11, "IG")]
        public Property<bool> grabbed;

        [SaveField(12, "A")]
        public string A;

        [SaveField(13, "B")]
        public string B;

        public LayerMask up;

        public LayerMask down;

        public LayerMask left;

        public LayerMask right;

        private float lineWidth = 0.3f;

        public override bool CanSaveMidGame()
        {
            return true;
        }

        /// <summary>
        /// The wire counts as changing only while it has velocity.
        /// </summary>
        public override float DirtyTime => myDynamicObject.velocity == Vector3.zero ? 0 : 1;

        public override void Init()
        {
            grabbed = new Property<bool>(false);
            inReach = false;
        }

        public override void EntityStart()
        {
            base.EntityStart();

            if (!string.IsNullOrEmpty(A))
                Plug(levelImproved.GetProp(A));

            if (!string.IsNullOrEmpty(B))
                Plug(levelImproved.GetProp(B));
        }

        public void OnEnable()
        {
            Hands.OnPropEnter += OnPropEnter;
            Hands.OnPropExit += OnPropExit;
        }

        public void OnDisable()
        {
            Hands.OnPropEnter -= OnPropEnter;
            Hands.OnPropExit -= OnPropExit;
        }

        public override void Activate(bool activate)
        {
            isActivated = activate;
            myDynamicObject.interpolate = activate;
        }

        public override void UpdateSim()
        {
            if (!isActivated) return;

            // In transit the wire is teleported to the hand. When merely carried and in reach it
            // is translated by the offset instead. Either way it keeps its own z.
            if (inTransit)
            {
                Vector3 newPos = Hands.HeldPosition();
                newPos.z = transform.position.z;
                myDynamicObject.SetPosition(newPos);
            }
            else if (grabbed.Value)
            {
                if (inReach)
                {
                    Vector3 newPos = Hands.HeldPosition();
                    newPos.z = transform.position.z;
                    myDynamicObject.Translate(newPos - transform.position);
                }
            }
        }

        public void OnPropEnter(Prop prop)
        {
            if (typeof(IConductorPlug).IsAssignableFrom(prop.GetType())) plugInReach = prop;
        }

        public void OnPropExit(Prop prop)
        {
            if (typeof(IConductorPlug).IsAssignableFrom(prop.GetType()))
            {
                IConductorPlug plug = (IConductorPlug)prop;
                if (plug == plugInReach) plugInReach = null;
            }
        }

        public override void UpdateInput()
        {
            // Plug actions come first. With a plug in reach, the press unplugs if the wire already
            // touches that plug, or plugs it if the wire is carried, then returns so the same
            // press can't also drop it. Otherwise the press falls through to pickup or drop.
            if (InputManager.GetButtonDown("Interact"))
            {
                if (plugInReach != null)
                {
                    IConductorPlug plug = (IConductorPlug)plugInReach;

                    if (conductor.IsTouching(plug.Conductor))
                    {
                        Unplug(plugInReach);
                        return;
                    }

                    if (grabbed.Value)
                    {
                        Plug(plugInReach);
                        return;
                    }
                }
            }

            if (isActivated)
            {
                // Runs first so a player inside a portal can neither pick up nor drop the wire.
                CheckInReach();

                if (inReach)
                    if (InputManager.GetButtonDown("Interact") && !inTransit)
                    {
                        if (!grabbed.Value)
                        {
                            Hands.RequestInteract(Hands.InteractType.wirePickup, this, 1, PickupCallback, true);
                        }
                        else
                        {
                            Hands.RequestInteract(Hands.InteractType.wireDrop, this, 1, DropCallback, true);
                        }
                    }
            }

            if (line.VisualEnabled) line.UpdatePosition();
        }

        public void Unplug(Prop p)
        {
            // Does nothing while the player holds some other prop.
            if (Hands.IsEmpty == false)
                if (Hands.GetHeldProp() != this)
                    return;

            IConductorPlug plug = (IConductorPlug)p;

            conductor.Disconnect(plug.Conductor);

            // With one connection left, the freed end goes to the hand and the line is redrawn
            // from the remaining conductor to the wire. The slot matching the unplugged guid is
            // cleared, and B is cleared when it isn't A.
            if (conductor.ConnectedCount == 1)
            {
                Conductor otherConductor = conductor.touching[0];

                inReach = true;
                PickupCallback(true);

                Vector3 newPos = Hands.HeldPosition();
                newPos.z = transform.position.z;
                myDynamicObject.SetPosition(newPos);

                line.Set(otherConductor.ConnectionPoint(), transform, false, lineWidth, Color.white);
                line.VisualEnabled = true;
                if (p.info.guid == A) A = string.Empty;
                else B = string.Empty;
            }
            else if (conductor.ConnectedCount == 0)
            {
                line.VisualEnabled = false;
                A = string.Empty;
                B = string.Empty;
            }

            // Shown again in every case, since a double connection hides the body.
            visual.SetActive(true);

            plug.PluggedIn(false);

            ContentManager_Audio.SetEvent("Wire_Disconnect", true);
        }

        public void Plug(Prop p)
        {
            ElectricPortal portal = p as ElectricPortal;
            // Refuses an electric portal that is already in use.
            if (portal && portal.IsInUse) return;

            IConductorPlug plug = (IConductorPlug)p;

            Debug.Log(plug.Conductor.ConnectedCount);

            conductor.Connect(plug.Conductor);

            // On the first connection the line runs from the plug to the wire. On the second it
            // runs between both plugs, and the wire is released silently, made kinematic and
            // hidden.
            if (conductor.ConnectedCount == 1)
            {
                line.Set(plug.Conductor.ConnectionPoint(), transform, false, lineWidth, Color.white);
                visual.SetActive(true);
            }
            else
            {
                line.Set(conductor.touching[0].ConnectionPoint(), conductor.touching[1].ConnectionPoint(), false,
                    lineWidth, Color.white);
                DropCallback(false);
                myDynamicObject.IsKinematic = true;
                visual.SetActive(false);
            }

            // The guid takes the first free slot unless it is already stored, so replugging saved
            // slots in EntityStart leaves A and B unchanged.
            if (string.IsNullOrEmpty(A) && p.info.guid != B) A = p.info.guid;
            else if (string.IsNullOrEmpty(B) && p.info.guid != A) B = p.info.guid;

            line.VisualEnabled = true;

            plug.PluggedIn(true);

            ContentManager_Audio.SetEvent("Wire_Connect", true);
        }

        public void PickupCallback(bool playsound)
        {
            grabbed.Value = true;
            // While carried the wire is kinematic on the carried layer and collides with nothing.
            // DropCallback reverses these settings.
            myDynamicObject.IsKinematic = true;
            myDynamicObject.layer = PhysicsCat.carried;
            myDynamicObject.SetAllCollisionMask(PhysicsCat.none);
            Hands.PickupProp(this, playsound);
        }

        public void DropCallback(bool playsound)
        {
            grabbed.Value = false;
            myDynamicObject.IsKinematic = false;
            myDynamicObject.layer = PhysicsCat.movable;
            myDynamicObject.ResetCollisionMasks();
            Hands.DropProp(playsound);
        }

        public override void EnteringPortal(Vector3 direction)
        {
            // A wire plugged into anything is dropped at a portal and does not travel through it.
            if (conductor.ConnectedCount != 0)
            {
                DropCallback(true);
                inReach = false;
                return;
            }

            inTransit = true;
        }

        public override void ExitingPortal(Vector3 direction)
        {
            // When the exit direction's z is ±1, the wire is snapped to the hand.
            if (Mathf.Abs(direction.z) == 1f)
            {
                Vector3 newPos = Hands.HeldPosition();
                newPos.z = transform.position.z;
                myDynamicObject.SetPosition(newPos);
            }

            inTransit = false;
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            if (other.tag == "Player") inReach = true;
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.tag == "Player")
            {
                inReach = false;
                // A carried wire is dropped when the player leaves reach, except while the player
                // is in a portal, so the wire can travel along.
                if (grabbed.Value && !PlayerMotorBest.InPortal) DropCallback(true);
            }
        }

        protected override void HardResetProp()
        {
            base.HardResetProp();
            // Drops after the base position reset, releasing the hand and restoring physics.
            if (grabbed.Value) DropCallback(false);
            SetToDefault();
        }

        private void SetToDefault()
        {
            // Re-enables colliders and the body and clears the line and conductor links. A and B
            // are left as they are here; OnDestroyProp clears them.
            inReach = false;
            myDynamicObject.IsKinematic = false;
            myDynamicObject.myCollider[0].enabled = true;
            boxCollider.enabled = true;
            triggerCollider.enabled = true;
            visual.SetActive(true);
            line.Clear();
            conductor.Clear();
        }

        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
            SetToDefault();
            A = string.Empty;
            B = string.Empty;
        }
    }
}
