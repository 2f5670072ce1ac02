/*
 * Chooses this object's material at start from the current UTC time. Within a fixed window,
 * inclusive at both ends, it uses ksEndOfDemoMat; outside the window it uses endOfDemoMat. Start
 * sets both bounds itself, so any earlier values are replaced.
 */
using AlriVex;
using UnityEngine;

namespace AlriVex
{
    public class KSEndOfDemo : MonoBehaviour
    {
        public Material ksEndOfDemoMat;
        public Material endOfDemoMat;
        public System.DateTime startDate;
        public System.DateTime endDate;

        void Start()
        {
            // Relies on a MeshRenderer on the same object.
            MeshRenderer mr = GetComponent<MeshRenderer>();

            startDate = new System.DateTime(2017, 1, 17, 16, 0, 0);
            endDate = new System.DateTime(2017, 2, 16, 16, 0, 0);


            System.DateTime currentDate = System.DateTime.UtcNow;

            if (currentDate >= startDate && currentDate <= endDate)
            {
                mr.material = this.ksEndOfDemoMat;
            }
            else
            {
                mr.material = this.endOfDemoMat;

            }
        }


    }
}
