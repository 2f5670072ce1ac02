/*
 * A Door subtype that declares nothing beyond a constructor.
 */
using UnityEngine;

namespace AlriVex
{
    public class CautionBarrier : Door
    {
        public CautionBarrier()
        {

        }
    }
}
