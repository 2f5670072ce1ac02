/*
 * Hands itself to AmbientManager.AddPoint when enabled and RemovePoint when disabled, and draws
 * its radius as a wire sphere and innerRadius as a solid sphere in its color.
 */
using UnityEngine;

namespace AlriVex
{
    public class AmbientPoint : MonoBehaviour
    {

        public float weight = 0.0f;
        public float radius = 0.0f;
        public float innerRadius = 0.0f;
        public float distance = 0.0f;
        public Color color;

        public void OnEnable()
        {
            AmbientManager.AddPoint(this);
        }

        public void OnDisable()
        {
            AmbientManager.RemovePoint(this);
        }

        public void OnDrawGizmos()
        {
            // Saves the current gizmo color so it can be restored afterwards, keeping later gizmos
            // from drawing in this point's color.
            Color holder = Gizmos.color;
            Gizmos.color = color;
            Gizmos.DrawWireSphere(transform.position, radius);
            Gizmos.DrawSphere(transform.position, innerRadius);
            Gizmos.color = holder;
        }

    }

}
