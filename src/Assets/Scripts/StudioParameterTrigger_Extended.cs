/*
 * Moves one FMOD parameter on an emitter toward min or max at a constant rate. It chooses that
 * target from trigger enter or exit events, or, while the main camera is inside, from the game
 * state or the completion of the level at this position. UpdateTarget sets the goal and jumps
 * straight to it when interpolation is off. Update then calls UpdateParameter each frame until
 * value reaches valueTarget.
 */
using UnityEngine;

using FMODUnity;
using UnityEngine.Serialization;

namespace AlriVex
{
    public class StudioParameterTrigger_Extended : MonoBehaviour
    {
        public StudioEventEmitter emitter;
        public string paramName;
        
        /// <summary>
        /// Picks which condition applies the enter target; in trigger mode only the enter and exit
        /// events do.
        /// </summary>
        public enum Mode
        {
            puzzlemode, playmode, optionsMenu,puzzleCompleted, trigger        
        }
        public Mode mode;

        /// <summary>
        /// Only min and max change anything in UpdateTarget; noChange, play and stop leave the
        /// target as it was.
        /// </summary>
        public enum Target
        {
            noChange, min, max, play, stop
        }
        public Target enter;
        public Target exit;

        public float min;
        public float max;

        /// <summary>
        /// Both time fields carry the same former name, so an old transitionTime value loads into
        /// each of them.
        /// </summary>
        [FormerlySerializedAs("transitionTime")]
        public float timeToMin = 1f;
        [FormerlySerializedAs("transitionTime")]
        public float timeToMax = 1f;

        [ReadOnly]
        public float value;
        [ReadOnly]
        public float valueLast;
        [ReadOnly]
        public float valueTarget;
        [ReadOnly]
        public float step;

        [ReadOnly]
        public bool inTrigger;

        [ReadOnly]
        public LevelImproved level;

        public void Awake()
        {
        }
        public void OnEnable()
        {
            Debug.Log("Enable audio " + name);
            // Only puzzleCompleted mode looks up its level here, by position.
            if (mode == Mode.puzzleCompleted)
            {
                level = LevelImproved.GetLevel(transform.position);
            }
            if (mode == Mode.puzzleCompleted && level != null && level.Completed)
            {
                // Jumps straight to the enter value, so a completed level starts at its end
                // setting. value then equals valueTarget, which means Update would skip it, so
                // UpdateParameter is called directly to push it to the emitter.
                UpdateTarget(enter, false);
                UpdateParameter();
            }

        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("MainCamera"))
            {
                inTrigger = true;
                if (mode == Mode.trigger )
                {
                    UpdateTarget(enter,true);
                }
            }
        }

        public void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("MainCamera"))
            {
                inTrigger = false;
                if (mode == Mode.trigger )
                {
                    UpdateTarget(exit,true);
                }
            }
        }

        public void UpdateTarget(Target target,bool interpolate)
        {
            switch (target)
            {
                case Target.min:
                    valueTarget = min;
                    if (!interpolate)
                    {
                        value = min;
                    }
                    break;
                case Target.max:
                    valueTarget = max;
                    if (!interpolate)
                    {
                        value = max;
                    }
                    break;
                default:
                    break;
            }
        }

        void Update()
        {
            if (inTrigger)
            {
                // State checks run only while the camera is inside and at least one of enter or
                // exit sets a target.
                if (enter != Target.noChange || exit != Target.noChange)
                {
                    GameState gameState = GameManager.GetGameState();

                    if (mode == Mode.puzzlemode && gameState == GameState.puzzleMode )
                    {
                        UpdateTarget(enter,true);
                    }
                    else if (mode == Mode.playmode && gameState == GameState.playing )
                    {
                        UpdateTarget(enter, true);
                    }
                    else if (mode == Mode.optionsMenu && gameState == GameState.optionsMenu)
                    {
                        UpdateTarget(enter,true);
                    }
                    else if (mode == Mode.puzzleCompleted && level != null && level.Completed)
                    {
                        UpdateTarget(enter, true);
                    }
                    else if (mode != Mode.trigger )
                    {
                        UpdateTarget(exit, true);
                    }
                }
            }

            // Runs whether or not the camera is inside, so a move started on exit still finishes.
            if (!Mathf.Approximately(value, valueTarget))
            {
                UpdateParameter();            
            }
        }

        void UpdateParameter()
        {
            // step can be used to step between sinemode
            if (valueTarget == min || valueTarget == max)
            {
                // The step covers the whole min-to-max span in the chosen time, whatever distance
                // is left. For example, with min 0, max 1, timeToMax 2 at 60 fps, the step is 0.5
                // × 1/60 ≈ 0.0083 per frame.
                step = valueTarget == max ? timeToMax : timeToMin;            
                step = ((max-min)/step) * Time.deltaTime;
            }

            // Going from low to high;
            value = Mathf.MoveTowards(value, valueTarget, step);

            // After each update, valueLast always equals value.
            valueLast = value;
            emitter.SetParameter(paramName, value, false);
        }
    }
}
