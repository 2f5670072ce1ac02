/*
 * Drives a door-style portal. It mirrors its children, sprites and trigger to the side the door
 * opens toward. It switches collision for players and for carried or latched objects as the door
 * opens or closes, and shows a used indicator tied to its link. MovingToward starts a transit when
 * the door is unlocked and not busy: it finds the other door from the link, or from the spline in
 * pre-connected mode, and hands both doors to the player motor. FinishTransit ends that transit,
 * and the inTransit flag shared by the two calls blocks a second transit until it runs.
 */
using UnityEngine;

namespace AlriVex
{
    public class DoorPortal : Portal
    {
        [Header("Door Portal")]
        public StaticObject staticObject;

        const float doorExitThreshold = 180f / 1000f;
        public const float triggerIgnoreWidth = 0.1f;

        public Animator doorAnim;
        public Animator usedAnimator;
        public SpriteRenderer usedStripeRenderer;

        [SaveField(10, "OL")]
        public bool openLeft = true;

        [SaveField(11, "SP")]
        public float currentSpeed = 10f;

        public override void EntityStart()
        {
            base.EntityStart();
            // Re-applies the mode so the animators match it, then mirrors the door to the saved
            // open side; dir 1 means open left.
            SetPortalMode(mode);

            ChangeDoorDirection(openLeft ? 1 : -1);
        }

        public override Vector3 GetOpenDirection
        {
            get
            {
                return openLeft ? Vector3.left : Vector3.right;
            }
        }

        public void ChangeDoorDirection(int dir)
        {
            // Any dir other than 1 counts as open right, but only 1 and -1 give mirrored
            // positions.
            openLeft = dir == 1;

            //flip  direct children
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                // Each child's x becomes its absolute value times dir. A child at x = -0.3 goes to
                // 0.3 for dir 1 and to -0.3 for dir -1, so repeating a call with the same dir
                // changes nothing.
                child.localPosition = new Vector3(dir * Mathf.Abs(child.localPosition.x), child.localPosition.y, child.localPosition.z);
            }
            doorSpriteRend.flipX =  dir == 1;
            spriteRenderer.flipY = dir != 1;
            usedStripeRenderer.flipX = dir != 1;

            Vector2 offset = trigger.offset;
            // The trigger moves to x = 0.5 for dir 1 and to -0.5 for dir -1, on the same side as
            // the children.
            offset.x = 0.5f * dir;
            trigger.offset = offset;
        }

        public override void SetPortalMode(PortalMode mode)
        {
            // Pre-connected doors run without the door animator and hide the used indicator; any
            // other mode turns both back on before the base class applies the mode.
            if(mode == PortalMode.preConnnected)
            {
                doorAnim.enabled = false;
                usedAnimator.gameObject.SetActive(false);
            }
            else
            {
                doorAnim.enabled = true;
                usedAnimator.gameObject.SetActive(true);
            }
            base.SetPortalMode(mode);
        }

        public override void SetDoorState(bool open)
        {
            // Acts only on a change against doorUnlocked. Opening clears the player, carried and
            // latched bits from both side collision masks, and closing sets them again, so
            // repeated calls with the same value leave the masks alone.
            if (open && !doorUnlocked)
            {

                staticObject.collisionLeft &= ~PhysicsCat.player;
                staticObject.collisionRight &= ~PhysicsCat.player;

                staticObject.collisionLeft &= ~PhysicsCat.carried;
                staticObject.collisionRight &= ~PhysicsCat.carried;

                staticObject.collisionLeft &= ~PhysicsCat.latched;
                staticObject.collisionRight &= ~PhysicsCat.latched;
            }
            else if (!open && doorUnlocked)
            {
                staticObject.collisionLeft |= PhysicsCat.player;
                staticObject.collisionRight |= PhysicsCat.player;

                staticObject.collisionLeft |= PhysicsCat.carried;
                staticObject.collisionRight |= PhysicsCat.carried;

                staticObject.collisionLeft |= PhysicsCat.latched;
                staticObject.collisionRight |= PhysicsCat.latched;
            }

            if (open != doorUnlocked)
            {
                // Horizontal collision is ignored while open. The door sprite only animates in
                // normal mode, and doorUnlocked is updated last.
                staticObject.ignoreHCollision = open;
                if (mode == PortalMode.normal)
                {
                    SetDoorSprite(open);
                }
                doorUnlocked = open;
            }

            // In normal mode the used indicator follows the link's used flag and is cleared when
            // there is no link. SetUsed runs only on a mismatch, so graphics aren't marked dirty
            // on every call.
            if (mode == PortalMode.normal)
            {
                if (Link)
                {
                    if (Link.used.Value != usedAnimator.GetBool("Used"))
                    {
                        SetUsed(Link.used.Value);
                    }
                }
                else
                {
                    if (usedAnimator.GetBool("Used"))
                        SetUsed(false);
                }
            }
        }
        public override void SetDoorSprite(bool open)
        {
            // Both branches mark graphics dirty and set DoorOpen to the given value.
            if(!open)
            {
                dirtyTime = 1; //update graphics
                doorAnim.SetBool("DoorOpen", false);
            }

            else if(open)
            {
                dirtyTime = 1; //update graphics
                doorAnim.SetBool("DoorOpen", true);
            }
        }

        void SetUsed(bool used)
        {
            dirtyTime = 1; //update graphics
            usedAnimator.SetBool("Used", used);
        }

        public override void FinishTransit(float percent)
        {
            // Arrival effects apply only once progress reaches 1; below that, only the audio and
            // inTransit are reset.
            if(percent >= 1)
            {
                //the link may be freed during transit: the door is the one the player went to
                Portal otherDoor = mode == PortalMode.normal ? PlayerMotorBest.instance.portalB : Spline.GetOtherDoor(this);
                
                if(Link)
                {
                    Link.used.Value = true;
                }

                // In normal mode the destination door's sign group is moved to the top of puzzle
                // mode unless it is already there.
                if(mode == PortalMode.normal)
                {
                    SetUsed(true);

                    SignGroup sign = levelImproved.GetSignGroup(otherDoor.info.parent.Value);

                    if (!PuzzleMode.instance.IsTop(sign))
                    {
                        PuzzleMode.instance.PushToTop(sign);
                    }
                }

                // Held items follow the player: a different level moves them to that level, while
                // the same level only changes their sign group.
                if (!Hands.IsEmpty)
                {
                    if(otherDoor.GetLevelName() != LevelImproved.current.name)
                    {
                        Hands.ChangeLevel(otherDoor.levelImproved, otherDoor.info.parent.Value);
                    }
                    else
                    {
                        Hands.ChangeSignGroup(otherDoor.info.parent.Value);
                    }
                }

                LevelImproved.SetActiveLevel(otherDoor.levelImproved, otherDoor.info.parent.Value, true);
            }

            // Undoes the mute that MovingToward applied for pre-connected doors.
            if(mode == PortalMode.preConnnected)
                ContentManager_Audio.MuteBus(false);

            inTransit = false; //free up this transit
        }

        /// <summary>
        /// Door portals ignore intermediate progress; only MovingToward and FinishTransit act.
        /// </summary>
        public override void SetTransitionPercentage(float percent)
        {
        }


        public override void MovingToward()
        {
            // A door already in transit, or still locked, refuses to start a transit.
            if (inTransit || !doorUnlocked)
                return;

            if(mode == PortalMode.normal)
                SetUsed(true);

            Portal otherDoor;
            if(mode == PortalMode.preConnnected)
            {
                ContentManager_Audio.MuteBus(true);
                otherDoor = Spline.GetOtherDoor(this);
            }
            else
            {
                otherDoor = Link.GetOtherDoor(this);
            }

            // Without a destination door the mute is undone and inTransit stays false, so a later
            // approach can try again.
            if(otherDoor == null)
            {
                Debug.LogWarning("Level not loaded! Check dependant list");
                if(mode == PortalMode.preConnnected)
                    ContentManager_Audio.MuteBus(false);
                return;
            }

            inTransit = true;
            
            // The destination level is recorded and announced before the player motor takes over.
            LevelImproved.approachingLevel = otherDoor.levelImproved;
            LevelImproved.ApproachingLevel(otherDoor.levelImproved);

            PlayerMotorBest.EnterPortal(this, otherDoor); //do the player things
        }

        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
            // Closing first restores the player, carried and latched collision bits; then the link
            // is released to the link puzzle.
            SetDoorState(false);
            if (Link)
            {
                LinkPuzzle.FreeLink(Link);
            }
        }
    }
}
