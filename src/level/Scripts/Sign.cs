/*
 * Base for sign-style props. It adds the SpriteRenderer that the corner subclasses swap sprites
 * on.
 */
using UnityEngine;

namespace AlriVex
{
    public class Sign : Prop
    {
        [Header("Sign")]
        public SpriteRenderer spriteRenderer;
    }
}
