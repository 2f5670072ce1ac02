/*
 * The first MainCamera-tagged collider entering the trigger starts a coroutine: wait until the
 * player passes characterPoint, run character selection, wait until they pass doorPoint, then fire
 * the door's Draw trigger. Selection hides and freezes the player while horizontal input scrubs
 * between male and female animations, then applies the chosen skin and spawn point. Separately,
 * Update handles a help arrow and the barrier once a current level exists.
 */
using System.Collections;
using UnityEngine;

namespace AlriVex
{
    public class LobbyIntroSequence : MonoBehaviour
    {
        public Transform characterPoint;
        public Transform doorPoint;

        public Animator animator;

        public Animator doorAnimator;

        public GameObject barrier;
        public Transform barrierPoint;
        public SpriteRenderer sprite;

        /// <summary>
        /// Selection position: -1 or below picks male, 1 or above picks female; it must start
        /// strictly between them or the selection loop is skipped.
        /// </summary>
        public float genderThreshold;

        public float GENDER_SELECTION_SPEED = 0.33f;

        public AnimationCurve selectionCurve;

        public Transform[] spawnLocations;

        private bool hasRan;

        [ReadOnly]
        public bool helpArrowDisplayed;

        public Animator helpArrow;
        public float helpArrowTime;

        float startTime;

        float playerStartPos;

        void OnTriggerEnter(Collider other)
        {
            if (!hasRan && other.tag == "MainCamera")
            {
                StartCoroutine(IntroSequence());
                hasRan = true;
            }

        }

        public void Update()
        {
            if(LevelImproved.current == null)
            {
                return;
            }
                

            // Zero marks "not sampled yet", so start x and start time come from the first frame
            // with a level; a start x of exactly 0 is sampled again on later frames.
            if (playerStartPos == 0)
            {
                playerStartPos = PlayerMotorBest.GetPosition().x;
                startTime = Time.time;
            }

            // E.g. start x 5: after helpArrowTime seconds at x 5.5 the arrow shows; past x 7 it
            // hides, and it can show again if the player comes back within 1 unit.
            if (!helpArrowDisplayed && Time.time - startTime >= helpArrowTime)
            {
                if (Mathf.Abs(playerStartPos - PlayerMotorBest.GetPosition().x) < 1f)
                {
                    helpArrow.SetBool("displayArrow", true);
                    helpArrowDisplayed = true;
                }
            }
            else if (helpArrowDisplayed)
            {
                if (PlayerMotorBest.GetPosition().x - playerStartPos > 2)
                {
                    helpArrow.SetBool("displayArrow", false);
                    helpArrowDisplayed = false;
                }
            }

            // Holds while the player is left of barrierPoint or less than 0.05 right of it;
            // nothing here deactivates the barrier again.
            if (PlayerMotorBest.GetPosition_Quad().x - barrierPoint.position.x < 0.05f)
            {
                barrier.SetActive(true);
            }
        }

        public IEnumerator IntroSequence()
        {
            while (PlayerMotorBest.GetPosition_Quad().x < characterPoint.position.x)
            {
                yield return null;
            }


            yield return CharacterSelect();

            while (PlayerMotorBest.GetPosition_Quad().x < doorPoint.position.x)
            {
                yield return null;
            }

            doorAnimator.SetTrigger("Draw");
        }

        public float butts;

        public IEnumerator CharacterSelect()
        {
            PlayerMotorBest.HideVisual(true);
            PlayerMotorBest.DisableMovement(true);
            animator.Play("idle");

            // Input toward the current side, or away from the middle, adds to butts at
            // GENDER_SELECTION_SPEED per second; otherwise butts returns to 0 at 2 per second, so
            // switching sides must pass the middle first. With 0.33 and a curve reaching 1 at 1,
            // holding right takes about 3 s.
            while (genderThreshold > -1 && genderThreshold < 1)
            {

                yield return null;

                float xInput = Utilities.Sign(InputManager.GetAxisRaw("Move Horizontal"));
                if ((Utilities.Sign(xInput) == 1 && genderThreshold >= 0) || (Utilities.Sign(xInput) == -1 && genderThreshold <= 0))
                {
                    Debug.Log("Choose");
                    butts += xInput * Time.deltaTime * GENDER_SELECTION_SPEED;
                    genderThreshold = selectionCurve.Evaluate(Mathf.Abs(butts)) * Utilities.Sign(butts);
                }
                else
                {
                    Debug.Log("Return");

                    butts = Mathf.MoveTowards(butts, 0, Time.deltaTime * 2);
                    genderThreshold = selectionCurve.Evaluate(Mathf.Abs(butts)) * Utilities.Sign(butts);
                }

                // Its magnitude serves as normalized time, scrubbing the male or female clip to
                // match the selection.
                var dir = Utilities.Sign(genderThreshold);
                if (dir == -1)
                {
                    animator.Play("male", 0, Mathf.Abs(genderThreshold));
                }
                else if (dir == 1)
                {
                    animator.Play("female", 0, genderThreshold);
                }
                else if (dir == 0)
                {
                    animator.Play("idle");
                }
            }


            // Male uses spawnLocations[0] and female spawnLocations[1], each mapped through the
            // current sign group's GetPositionInverse before being applied.
            if (genderThreshold <= -1)
            {
                SignGroup group = LevelImproved.currentSignGroup;
                PlayerMotorBest.SetPlayerSkin(Player_SkinType.PlayerSkin_MaleMarker, false); 
                PlayerMotorBest.SetPosition(group.GetPositionInverse(spawnLocations[0].position));
            }
            else if (genderThreshold >= 1)
            {
                SignGroup group = LevelImproved.currentSignGroup;
                PlayerMotorBest.SetPlayerSkin(Player_SkinType.PlayerSkin_FemaleMarker, false);
                PlayerMotorBest.SetPosition(group.GetPositionInverse(spawnLocations[1].position));
            }

            sprite.enabled = false;
            animator.enabled = false;
            PlayerMotorBest.DisableMovement(false);
        }
    }
}
