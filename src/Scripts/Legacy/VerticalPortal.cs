/*
 * A vertical portal that links the player between a floor opening and the door it connects to.
 * doorFunction picks between two roles. An entrance opens downward, keeps its trigger on, and
 * loses its player and carried collision while unlocked. An exit opens upward, is mirrored on the
 * y axis, and is polled each frame for a down press that drops the player through. Dropping clears
 * staticObject's collision flags, then MovingToward hands the player to PlayerMotorBest, which
 * resolves the other door through Link in normal mode or Spline in preConnnected mode.
 * FinishTransit then records the link as used, moves Hands and the active level to the other door,
 * and restores an exit's collision.
 */
using Rewired;
using UnityEngine;

namespace AlriVex
{
    public class VerticalPortal : Portal
    {
        [Header("VerticalPortal")]
        public StaticObject staticObject;
        /// <summary>
        /// Saved with the portal; every branch below between entrance and exit behaviour reads this
        /// value.
        /// </summary>
        [SaveField(11, "F")]
        public DoorFunction doorFunction;



        public Animator usedAnimator;
        public SpriteRenderer usedStripeRenderer;
        /// <summary>
        /// PressedDown compares this object's instance ID against what both of the player's feet
        /// touch, so the player must be standing on it to drop.
        /// </summary>
        public GameObject doorCollider;
        public Transform internals;

        /// <summary>
        /// Seconds the player must have been landed before a down press counts; PressedDown
        /// compares it against Time.time minus landedGroundTime.
        /// </summary>
        public const float MINIMUM_GROUNDTIME = .05f;
        public float disableTime = 1f;
        /// <summary>
        /// Set after a drop starts and cleared by Init, DisablePlatform and OnDestroyProp.
        /// </summary>
        public bool dropping;

        public Animator ladderAnim;

        /// <summary>
        /// Entrances report down and exits report up.
        /// </summary>
        public override Vector3 GetOpenDirection
        {
            get
            {
                return 
                    doorFunction == DoorFunction.entrance ? 
                    Vector3.down : Vector3.up;
            }
        }
        public enum DoorFunction
        {
            entrance,   
            exit     
        }
        /// <summary>
        /// isActivated is one of the gates UpdateFrame checks before it reads input.
        /// </summary>
        public override void Activate(bool activate)
        {
            isActivated = activate;
        }

        /// <summary>
        /// Registers UpdateFrame with TimeManager while the object is enabled; OnDisable removes
        /// it, so a disabled portal never polls input.
        /// </summary>
        void OnEnable()
        {
          
            TimeManager.AddToUpdate(UpdateFrame, false);
        }
        void OnDisable()
        {
            TimeManager.RemoveFromUpdate(UpdateFrame);
        }
        public override void Init()
        {
            base.Init();
            // Clears any drop left over from a previous use.
            dropping = false;
        }
        public override void EntityStart()
        {
            base.EntityStart();
            // Mode is applied before the direction so the animators are enabled or disabled before
            // the sprites are flipped.
            SetPortalMode(mode);
            UpdateDoorDirection();
        }

        /// <summary>
        /// Mirrors each child's local y by the door's role. For example, a child at y = -0.5
        /// becomes 0.5 on an entrance and stays -0.5 on an exit, because the magnitude is kept and
        /// only the sign is chosen.
        /// </summary>
        public void UpdateDoorDirection()
        {
            float yPos =
            doorFunction == DoorFunction.entrance ?
               1 : -1;

            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                child.localPosition = new Vector3(child.localPosition.x, yPos * Mathf.Abs(child.localPosition.y), child.localPosition.z);
            }

            spriteRenderer.flipY =
           doorFunction == DoorFunction.entrance ?
            false : true;

            doorSpriteRend.flipY =
             doorFunction == DoorFunction.entrance ?
            false : true;

            usedStripeRenderer.flipX=
             doorFunction == DoorFunction.entrance ?
            false : true;

            // Only an entrance keeps its trigger enabled; an exit is entered through PressedDown
            // instead.
            if (doorFunction == DoorFunction.entrance)
            {
                trigger.enabled = true;
            }
            else
            {
                trigger.enabled = false;
            }
        }
        /// <summary>
        /// In preConnnected mode the ladder animator and the used indicator are turned off; any
        /// other mode turns them back on before the base class applies the mode.
        /// </summary>
        public override void SetPortalMode(PortalMode mode)
        {
            if (mode == PortalMode.preConnnected)
            {
                ladderAnim.enabled = false;
                usedAnimator.gameObject.SetActive(false);
            }
            else
            {
                ladderAnim.enabled = true;
                usedAnimator.gameObject.SetActive(true);
            }
            base.SetPortalMode(mode);
        }

        public override void SetDoorSprite(bool open)
        {
            if (open)
            {
                ladderAnim.SetBool("Open", true);
                dirtyTime = 1;
            }
            else
            {
                ladderAnim.SetBool("Open", false);
                dirtyTime = 1;
            }
        }

        /// <summary>
        /// Opening applies only to a door that is not an exit. It clears the player and carried
        /// bits in both collision masks so those objects pass through. Every other call, including
        /// open on an exit, sets those bits so the portal is solid. Each bit is tested first, so
        /// XOR only ever clears a set bit and OR only sets a clear one.
        /// </summary>
        public override void SetDoorState(bool open)
        {
            if (open && doorFunction != DoorFunction.exit)
            {
                if (PhysicsCat.player == (staticObject.collisionUp & PhysicsCat.player))
                    staticObject.collisionUp ^= PhysicsCat.player;
                if (PhysicsCat.player == (staticObject.collisionDown & PhysicsCat.player))
                    staticObject.collisionDown ^= PhysicsCat.player;
                if (PhysicsCat.carried == (staticObject.collisionUp & PhysicsCat.carried))
                    staticObject.collisionUp ^= PhysicsCat.carried;
                if (PhysicsCat.carried == (staticObject.collisionDown & PhysicsCat.carried))
                    staticObject.collisionDown ^= PhysicsCat.carried;
            }
            else
            {
                if (PhysicsCat.player != (staticObject.collisionUp & PhysicsCat.player))
                    staticObject.collisionUp = staticObject.collisionUp | PhysicsCat.player;
                if (PhysicsCat.player != (staticObject.collisionDown & PhysicsCat.player))
                    staticObject.collisionDown = staticObject.collisionDown | PhysicsCat.player;
                if (PhysicsCat.carried != (staticObject.collisionUp & PhysicsCat.carried))
                    staticObject.collisionUp = staticObject.collisionUp | PhysicsCat.carried;
                if (PhysicsCat.carried != (staticObject.collisionDown & PhysicsCat.carried))
                    staticObject.collisionDown = staticObject.collisionDown | PhysicsCat.carried;
            }

            //Set sprite, and door to open
            if (open != doorUnlocked)
            {
                // The animation changes only in normal mode, but doorUnlocked is updated in every
                // mode.
                if (mode == PortalMode.normal)
                    SetDoorSprite(open);
                doorUnlocked = open;
            }

            // Keeps the Used animator bool matching Link.used, and clears it when there is no
            // link.
            if (mode == PortalMode.normal)
            {
                //Checks what the other used is to refresh in case on connect broke
                if (Link)
                {
                    if (Link.used.Value != usedAnimator.GetBool("Used"))
                    {
                        SetUsed(Link.used.Value);
                    }
                }
                else
                {
                    if (usedAnimator.GetBool("Used") == true)
                        SetUsed(false);
                }
            }

        }
        /// <summary>
        /// Drives the used indicator; dirtyTime is set to 1 alongside each animator change here and
        /// in SetDoorSprite.
        /// </summary>
        void SetUsed(bool used)
        {
            usedAnimator.SetBool("Used", used);
            dirtyTime = 1;
        }
        /// <summary>
        /// Runs the arrival work only when percent is at least 1. Below that, it still clears
        /// inTransit and, for an exit, restores collision.
        /// </summary>
        public override void FinishTransit(float percent)
        {
            if (percent >= 1.0f)
            {
                //the link may be freed during transit: the door is the one the player went to
                Portal otherDoor = (mode == PortalMode.normal) ?
                    PlayerMotorBest.instance.portalB : Spline.GetOtherDoor(this);

                if (Link)
                {
                    Link.used.Value = true;
                    
                }

                if (mode == PortalMode.normal)
                {
                    SetUsed(true);
                }

                //When a vertical jump is made, the rotational hands do their shuffle
                if (mode == PortalMode.normal)
                {
                    // Brings the destination door's sign group to the top of PuzzleMode if it is
                    // not already there.
                    SignGroup otherSign = levelImproved.GetSignGroup(otherDoor.info.parent.Value);

                    if (!PuzzleMode.instance.IsTop(otherSign))
                    {
                        PuzzleMode.instance.PushToTop(otherSign);
                    }
                }

                // Held hands follow the player, either to another level or to another sign group
                // in the same level.
                if (!Hands.IsEmpty)
                {
                    if (otherDoor.GetLevelName() != LevelImproved.current.name)
                    {
                        Hands.ChangeLevel(otherDoor.levelImproved, otherDoor.info.parent.Value);
                    }
                    else
                    {
                        Hands.ChangeSignGroup(otherDoor.info.parent.Value);
                    }
                }

                // The destination level and sign group become active last, after Hands has been
                // moved.
                LevelImproved.SetActiveLevel(otherDoor.levelImproved, otherDoor.info.parent.Value, true);
              
            }

            // Cleared whatever percent is, so a partial transit can be started again.
            inTransit = false;


            // An exit's collision was removed by DisablePlatform when the drop began, so it is
            // restored here.
            if (doorFunction == DoorFunction.exit)
            {
                EnablePlatform();
            }

        }
        /// <summary>
        /// Does nothing while in transit or while the door is locked. Otherwise it finds the other
        /// door and starts the transit through PlayerMotorBest.
        /// </summary>
        public override void MovingToward()
        {
            if (inTransit) return;

            if (!doorUnlocked) return;



            if (mode == PortalMode.normal)
            {
                SetUsed(true);
            }

            Portal otherDoor;

            // preConnnected portals find their partner through Spline; normal ones go through
            // Link.
            if (mode == PortalMode.preConnnected)
            {
                otherDoor = Spline.GetOtherDoor(this);
                
            }
            else
            {
                otherDoor = Link.GetOtherDoor(this);
            }

            // A null partner means the other door's level is not loaded, so the transit is
            // abandoned before inTransit is set.
            if (otherDoor == null)
            {
                Debug.LogWarning("Level not loaded! Check dependant list");
                return;
            }

            inTransit = true;
            PlayerMotorBest.EnterPortal(this, otherDoor);


        }

        /// <summary>
        /// Called each frame by TimeManager. Only an exit that is activated, unlocked and has user
        /// movement enabled checks for a drop.
        /// </summary>
        public void UpdateFrame(float step)
        {
            if (doorFunction == DoorFunction.entrance)
                return;

            if (isActivated)
            { 
                if (doorUnlocked)
                {
                    if (!PlayerMotorBest.IsUserMovementDisabled())
                    {
                        PressedDown();
                    }

                }
            }
        }


        /// <summary>
        /// Starts a drop when down is pressed on the vertical axis. It also needs a Link or Spline
        /// and the conditions below.
        /// </summary>
        void PressedDown()
        {
            if (InputManager.GetNegativeButton("Move Vertical"))
            {
                if (Link || Spline)
                {
                    // Example: landed at 10.00 s, a press at 10.03 s gives 0.03, which is not over
                    // 0.05, so it is ignored; at 10.06 s it passes, provided both feet touch
                    // doorCollider, the player is grounded and no transit is running.
                    if (Time.time - PlayerMotorBest.instance.landedGroundTime > MINIMUM_GROUNDTIME
                    && PlayerMotorBest.FeetTouching_Both(doorCollider.GetInstanceID())
                    && PlayerMotorBest.IsGrounded() && !inTransit)
                    {
                        // Collision is removed before MovingToward so the player can fall through
                        // the portal while the transit begins.
                        DisablePlatform();
                        MovingToward();
                        dropping = true;

                    }
                }

            }
        }

        /// <summary>
        /// Clears the player and carried bits in both collision masks; each bit is tested first so
        /// XOR cannot set it back.
        /// </summary>
        void DisablePlatform()
        {
            if (dropping)
            {
                dropping = false;
            }



            //Remove platform type from each direction
            if (PhysicsCat.player == (staticObject.collisionDown & PhysicsCat.player))
                staticObject.collisionDown ^= PhysicsCat.player;
            if (PhysicsCat.player == (staticObject.collisionUp & PhysicsCat.player))
                staticObject.collisionUp ^= PhysicsCat.player;

            if (PhysicsCat.carried == (staticObject.collisionDown & PhysicsCat.carried))
                staticObject.collisionDown ^= PhysicsCat.carried;
            if (PhysicsCat.carried == (staticObject.collisionUp & PhysicsCat.carried))
                staticObject.collisionUp ^= PhysicsCat.carried;
        }
      
        /// <summary>
        /// Sets the player and carried bits in both masks when they are missing, undoing
        /// DisablePlatform.
        /// </summary>
        void EnablePlatform()
        {
            if (PhysicsCat.player != (staticObject.collisionDown & PhysicsCat.player))
                staticObject.collisionDown = staticObject.collisionDown | PhysicsCat.player;
            if (PhysicsCat.player != (staticObject.collisionUp & PhysicsCat.player))
                staticObject.collisionUp = staticObject.collisionUp | PhysicsCat.player;

            if (PhysicsCat.carried != (staticObject.collisionDown & PhysicsCat.carried))
                staticObject.collisionDown = staticObject.collisionDown | PhysicsCat.carried;
            if (PhysicsCat.carried != (staticObject.collisionUp & PhysicsCat.carried))
                staticObject.collisionUp = staticObject.collisionUp | PhysicsCat.carried;
        }
        /// <summary>
        /// Resets the drop, makes the portal solid and closed through SetDoorState(false), then
        /// frees the link.
        /// </summary>
        public override void OnDestroyProp()
        {
            base.OnDestroyProp();
            dropping = false;
            SetDoorState(false);

            //Porps that are saved are always first. Links cannot use prefab referecning. This is safe.
            if (Link)
            {
                LinkPuzzle.FreeLink(Link);
            }
        }

    }
}
