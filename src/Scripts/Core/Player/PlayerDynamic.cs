/*
 * An empty MonoBehaviour component with no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace AlriVex
{
    public class PlayerDynamic : MonoBehaviour
    {
    }
}
