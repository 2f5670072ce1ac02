/*
 * MonoBehaviour that keeps a string-keyed dictionary of event values and declares hooks for
 * enabling, disabling, entering and leaving a level, and FPS drops.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AlriVex
{
    public class AnalyticsManager : MonoBehaviour
    {
        Dictionary<string, object> eventDic = new Dictionary<string, object>();

        void OnEnable()
        {
            
        }

        void OnDisable()
        {
        }

        void LevelEntered()
        {
            
        }

        void LevelExited()
        {
           
        }

        void FPSDrop()
        {

        }
    }
}
