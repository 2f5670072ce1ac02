/*
 * An empty MonoBehaviour with no fields or behaviour.
 */
using UnityEngine;

namespace AlriVex
{
    public class SafeBox : MonoBehaviour
    {
    }
}
