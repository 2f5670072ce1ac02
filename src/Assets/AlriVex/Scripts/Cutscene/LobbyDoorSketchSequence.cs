/*
 * Fires the animator's Draw trigger whenever a collider tagged FakePlayer enters this object's
 * trigger.
 */
using UnityEngine;

namespace AlriVex
{
    public class LobbyDoorSketchSequence : MonoBehaviour
    {
        public Animator animator;

        public void OnTriggerEnter(Collider collision)
        {
            if (collision.tag == "FakePlayer")
            {
                animator.SetTrigger("Draw");
            }
        }
    }
}
