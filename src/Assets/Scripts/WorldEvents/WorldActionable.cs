/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace AlriVex
{
public class WorldActionable : MonoBehaviour
{
}
}
