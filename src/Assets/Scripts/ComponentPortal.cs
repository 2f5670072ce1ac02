/*
 * Runs a rotatable socket that holds at most one ComponentPiece. While the socket is activated and
 * the player is in its trigger, Interact asks Hands for an extract if a piece is plugged in and
 * the hands are empty. Otherwise, if the held prop is a ComponentPiece, it asks for an insert. The
 * Hands callbacks then set component, call Plug or Unplug and refresh the sprite. The sprite shows
 * the plugged piece's index and is flipped when the portal is turned 180 degrees.
 */
using UnityEngine;

namespace AlriVex
{
    public class ComponentPortal : Actionable
    {
        /// <summary>
        /// Set by Player-tag trigger events, which are tracked even while the portal is
        /// deactivated.
        /// </summary>
        public bool inReach;
        public ComponentPiece component;
        public SpriteRenderer componentRenderer;
        /// <summary>
        /// Indexed by ComponentPiece.index.
        /// </summary>
        public Sprite[] componentSprites;

        //------------------------------------------------------------------------

        public ComponentPortal()
        {

        }

        public override bool CanRotate()
        {
            return true;
        }
    
        public override void EntityStart()
        {
            base.EntityStart();
            UpdatePortalVisual();
            UpdateOrientation();
        }

        public void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.CompareTag("Player"))
            {
                inReach = true;
            }
        }

        public void OnTriggerExit2D(Collider2D collision)
        {
            if (collision.CompareTag("Player"))
            {
                inReach = false;
            }
        }

        public override void UpdateInput()
        {
            if (isActivated == false)
                return;

            if (inReach && InputManager.GetButtonDown("Interact"))
            {
                if (component)
                {
                    if (Hands.IsEmpty)
                    {
                        Hands.RequestInteract(Hands.InteractType.componentExtract, this, 1.0f, ComponentExtract, true);
                    }
                }
                else
                {
                    Prop prop = Hands.GetHeldProp();
                    if (prop && prop.info.type == EntityType.ComponentPiece)
                    {
                        Hands.RequestInteract(Hands.InteractType.componentInsert, this, 1, ComponentInsert, true);
                    }
                }
            }
        }

        private void ComponentInsert(bool playsound)
        {
            Prop prop = Hands.GetHeldProp();
            // The prop held when Hands runs the callback is the one that gets plugged in.
            ComponentInsert((ComponentPiece)prop);

            if (playsound)
            {
                ContentManager_Audio.SetEvent("ComponentPortal_Insert", true);
            }
        }

        public void ComponentInsert(ComponentPiece com)
        {
            component = com;
            component.Plug(this);
            UpdatePortalVisual();
        }

        private void ComponentExtract(bool playsound)
        {
            component.Unplug(this);
            // Cleared after Unplug so the portal reads as empty and the next Interact tries an
            // insert.
            component = null;
            UpdatePortalVisual();
        }

        public void UpdateOrientation()
        {
            // Rounding lets an angle such as 179.7 count as 180. Angles of 0, 90 and 270 leave the
            // sprite unflipped.
            if (Mathf.RoundToInt(transform.eulerAngles.z) == 180)
            {
                componentRenderer.flipY = true;
            }
            else
            {
                componentRenderer.flipY = false;
            }
        }

        public void UpdatePortalVisual()
        {
            if (component)
            {
                componentRenderer.sprite = componentSprites[component.index];
                componentRenderer.enabled = true;
            }
            else
            {
                componentRenderer.enabled = false;
            }
        }
    }
}
