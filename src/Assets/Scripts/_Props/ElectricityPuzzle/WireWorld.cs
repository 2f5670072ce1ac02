/*
 * Lets physical overlap connect wires: any trigger contact whose collider has a Conductor in its
 * parent chain is joined through Touch and parted through Untouch.
 */
using UnityEngine;

namespace AlriVex
{
    [RequireComponent(typeof(Rigidbody))]
    public class WireWorld : Conductor
    {
        public void OnTriggerEnter(Collider other)
        {
            Conductor con = other.GetComponentInParent<Conductor>();
            if (con)
            {
               Touch(con);
            }

        }

        public void OnTriggerExit(Collider other)
        {
            Conductor con = other.GetComponentInParent<Conductor>();
            if(con)
            {
                Untouch(con);

            }
        }
    }
}
