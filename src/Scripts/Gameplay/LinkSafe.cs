/*
 * Empty MonoBehaviour with no fields or behavior of its own.
 */
using UnityEngine;

namespace AlriVex
{
    public class LinkSafe : MonoBehaviour
    {
    }
}
