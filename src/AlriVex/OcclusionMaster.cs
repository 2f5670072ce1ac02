/*
 * Holds an inspector-assigned array of Renderers and has no behaviour of its own.
 */
using UnityEngine;

namespace AlriVex
{
    public class OcclusionMaster : MonoBehaviour
    {
        public Renderer[] renderers;
    }
}
