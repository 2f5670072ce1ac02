/*
 * Runs a portal that moves the player from this prop's sign group into another sign group found at
 * the portal's position. UpdateFrame is registered with TimeManager while the portal is enabled
 * and runs in playing or puzzle mode. It returns early when this group's DepthIndex is 0 or less.
 * Otherwise it calls SpaceAvailable, which looks for a target group with room for the player and
 * opens or closes the sprite to match. When the player is in reach and either moves or builds up
 * speed past TRANSFER_VELOCITY, the player is placed in the target group. That group becomes the
 * active level and the top puzzle layer, and any held item follows.
 */
using UnityEngine;

namespace AlriVex
{
    public class DepthPortal : Prop
    {
        //------------------------------------------------------------------------
        // Constants
        public const float TRANSFER_VELOCITY = 12.0f;
        
        //------------------------------------------------------------------------

        public SignGroup mySG;                      //The sign group this depth portal is located in
        public SpriteRenderer sprite;
        public Sprite closed;
        public Sprite opened;
        /// <summary>
        /// Center of the portal's box in local space. size gives its extent, and the player box
        /// must fit inside it.
        /// </summary>
        public Vector2 center;
        public Vector2 size;
        public bool inReach;
        
        public LayerMask mask;
        public GameObject splatter;

        /// <summary>
        /// Player speed summed over frames while a target exists. It is reset to 0 otherwise and
        /// after a transfer.
        /// </summary>
        private float vel;

        //------------------------------------------------------------------------

        public DepthPortal()
        {

        }

        public override void EntityStart()
        {
            base.EntityStart();
            // The group is looked up at start from info.parent, and UpdateFrame and SpaceAvailable
            // read it.
            mySG = this.levelImproved.GetSignGroup(this.info.parent.Value);
        }

        private void OnEnable()
        {
            // Added on enable and removed on disable, so UpdateFrame runs only while the object is
            // active.
            TimeManager.AddToUpdate(UpdateFrame, false);
        }

        private void OnDisable()
        {
            TimeManager.RemoveFromUpdate(UpdateFrame);
        }

        private void SetPortal(bool open, bool didTransfer)
        {
            // The sprite is compared first so sounds and dirtyTime fire once per open or close,
            // not every frame.
            if (open && sprite.sprite != opened)
            {
                sprite.sprite = opened;
                dirtyTime = 1;

                ContentManager_Audio.SetEvent("DepthPortal_Opened", true);
            }
            else if ((open == false) && (sprite.sprite != closed))
            {
                sprite.sprite = closed;
                dirtyTime = 1;

                // A close right after a transfer plays the transfer sound instead of the close
                // sound.
                if (didTransfer)
                {
                    ContentManager_Audio.SetEvent("DepthPortal_Transfer", true);
                }
                else
                {
                    ContentManager_Audio.SetEvent("DepthPortal_Closed", true);
                }
            }
        }

        public SignGroup SpaceAvailable()
        {
            Vector2 pos = transform.position;
            // The test box sits at the portal's own position raised by the player's height radius,
            // not at the player's current position.
            pos.y += PlayerMotorBest.instance.heightRadius;

            Vector2 playerSize = PlayerMotorBest.Size;
            // A player-sized box at that point must lie inside the portal box, or the portal
            // closes.
            bool playerWithin = Utilities.BoxBWithinBoxA(transform.TransformPoint(center), size, pos, playerSize);
            if (playerWithin == false)
            {
                SetPortal(false, false);

                return null;
            }

            Vector2 posLoc = mySG.GetPosition(pos);
            // Builds a small probe rect at the position mapped into this group, 5% of the player
            // size. It is used to find the group that point falls in.
            Rect hitBox = new Rect(posLoc, playerSize * 0.05f);

            SignGroup target = levelImproved.GetArea(mySG, hitBox);
            if (target)
            {
                Vector2 inversePos = target.GetPositionInverse(posLoc);

                // Any collider on mask inside a player-sized box at the mapped-back position
                // blocks the transfer.
                Collider2D hit = Physics2D.OverlapBox(inversePos, playerSize, 0.0f, mask);
                if (hit)
                {
                    SetPortal(false, false);

                    return null;
                }
                else
                {
                    // it was null so theres space and a working sign group
                    SetPortal(true, false);

                    return target;
                }
            }
            else
            {
                SetPortal(false, false);
                return null;
            }
        }

        public void UpdateFrame(float step)
        {
            GameState state = GameManager.GetGameState();
            if (state != GameState.playing && state != GameState.puzzleMode)
            {
                return;
            }

            // If the currrent SG is the bottom DP, just return.
            if (mySG && mySG.signGroupData.DepthIndex <= 0) return;

            // Runs before the reach check, so the sprite opens and closes even when the player is
            // out of reach.
            SignGroup target = SpaceAvailable();
            if (inReach == false || isActivated == false)
                return;

            if (target)
            {
                // A player speed of 3 each frame passes the threshold on the fifth frame with 15.
                // After four frames vel is exactly 12, which is not greater than
                // TRANSFER_VELOCITY.
                vel += PlayerMotorBest.instance.velocity.magnitude;
            }
            else
            {
                vel = 0.0f;
            }

            if (target)
            {
                if (vel > TRANSFER_VELOCITY
                    || InputManager.GetAxis("Move Vertical") != 0
                    || InputManager.GetAxis("Move Horizontal") != 0)
                {
                    // No transfer happens while player movement is disabled, and vel keeps growing
                    // meanwhile.
                    if (PlayerMotorBest.IsUserMovementDisabled() == false)
                    {
                        vel = 0.0f;

                        Hands.EnteringPortal(Vector3.forward);

                        Vector2 playerPos = transform.position;
                        playerPos.y += PlayerMotorBest.instance.heightRadius;
                        playerPos = (Vector2)this.mySG.GetPosition(playerPos);
                        // The landing spot is the same portal-based point used by SpaceAvailable,
                        // mapped into this group and back out through the target.
                        Vector2 pos = target.GetPositionInverse(playerPos);

                        PlayerMotorBest.SetPosition(pos);
                        LevelImproved.SetActiveLevel(levelImproved, target.info.guid, true);

                        if (!PuzzleMode.instance.IsTop(target))
                        {
                            // The target is pushed to the top of the puzzle stack only if it is
                            // not already there.
                            PuzzleMode.instance.PushToTop(target);
                        }
                        
                        Hands.ExitingPortal(Vector3.forward);

                        if (Hands.IsEmpty == false)
                        {
                            // Held items move to the target group along with the player.
                            Hands.ChangeSignGroup(target.info.guid);
                        }

                        // Instantiate the splatter above the source DP
                        Instantiate(splatter, PlayerMotorBest.GetPosition3() + new Vector3(0, 0, -1), Quaternion.identity);

                        SetPortal(false, true);
                        
                    }
                }
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Trigger events are ignored while deactivated, so inReach keeps its last value.
            if (isActivated == false)
                return;

            if (other.tag == "Player")
            {
                inReach = true;
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (isActivated == false)
                return;

            if (other.tag == "Player")
            {
                inReach = false;
            }
        }

        public override void ResetProp()
        {    
            // Only reach is cleared; vel and the sprite keep their state.
            inReach = false;      
        }

        public void OnDrawGizmos()
        {
            Gizmos.DrawWireCube(transform.TransformPoint(center), size);
            if (PlayerMotorBest.instance)
            {
                Vector2 pos = PlayerMotorBest.GetPosition();

                // Out of reach, the gizmo shows the portal-based test box used by SpaceAvailable
                // instead of the player's position.
                if (inReach == false)
                {
                    pos = transform.position;
                    pos.y += PlayerMotorBest.instance.heightRadius;
                }

                Gizmos.DrawWireCube(pos, PlayerMotorBest.Size);
            }
        }
    }
}
