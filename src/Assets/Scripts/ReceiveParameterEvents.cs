/*
 * Ramps value toward valueTarget over time and forwards each change as a delta to an
 * AudioEventMemory through Increase. SetParameter adds to the target. Update ramps only while
 * triggered is set, which happens when a MainCamera-tagged collider enters or exits, depending on
 * mode, or in SetParameter under onRecieve. The flag clears once value reaches the target. When
 * the object is inactive in the hierarchy, SetParameter applies the change at once instead.
 */
using UnityEngine;

using UnityEngine.Serialization;

namespace AlriVex
{
    public class ReceiveParameterEvents : MonoBehaviour
    {
        public AudioEventMemory param;
        [ReadOnly]
        public string eventName;
        public enum Target
        {
            onEnter,onExit,onRecieve
        }
        public Target mode;

        [FormerlySerializedAs("time")]
        public float timeUp;
        public float timeDown;
        [ReadOnly]
        public bool triggered = false;
        [ReadOnly]
        public float value;
        [ReadOnly]
        public float valueLast;
        [ReadOnly]
        public float valueTarget;
        [ReadOnly]
        public float step;

        public void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("MainCamera") && mode == Target.onEnter)
                triggered = true;
        }
        public void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("MainCamera") && mode == Target.onExit)
                triggered = true;
        }
        public bool IsAvailable
        {
            get
            {
                return gameObject.activeInHierarchy;
            }
        }

        void Update()
        {
            if (!Mathf.Approximately(value, valueTarget))
            {
                if (triggered)
                {
                    UpdateParameter();
                }
            }
            else
            {
                // ramping up to The new value has completed
                // can turn back of (Until trigger exit or another param add)
                if (triggered)
                {
                    triggered = false;
                }
            }

        }

        void UpdateParameter()
        {
            // if ramping up
            float sign = Utilities.Sign(valueTarget - value);
            float time = sign == 1 ? timeUp : timeDown;         
            // timeUp and timeDown are seconds per change of 1; a sign of 1 selects timeUp,
            // anything else timeDown. Example: timeUp 2 at 60 fps gives about 0.0083 per frame.
            step = 1f / time * Time.deltaTime;

            // Going from low to high;
            value = Mathf.MoveTowards(value, valueTarget, step);

            if (param)
            {
                // Only the difference since the last frame is sent, so param accumulates the total
                // change.
                param.Increase(value - valueLast);
            }

            valueLast = value;
        }

        public void SetParameter(float valueChange)
        {
            if (gameObject.activeInHierarchy)
            {
                valueTarget += valueChange;
                if (mode == Target.onRecieve)
                {
                    triggered = true;
                }
            }
            else
            {
                valueTarget += valueChange;
                // Inactive objects get no Update, so value, valueLast and the target are set equal
                // and the whole change goes to param immediately.
                value = valueTarget;
                valueLast = value;
                if (param)
                {
                    param.Increase(valueChange);
                }
            }
        }

    }
}
