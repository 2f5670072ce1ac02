/*
 * Records key presses, key releases and mouse position against a fixed-step frame counter, then
 * replays them through GetKey, GetAxis and MousePosition. Update banks real time, capped at 0.25 s
 * per call, and runs steps of 1/100 s. Each recorded entry stores its step minus frameOffset,
 * which Record_Start and Playback_Start both set, so a replay meets the same relative steps. While
 * recording, input is polled once per Update into buffers that grow as needed. While playing, each
 * step takes the entries stamped with that step and rebuilds the down, up and pressed lists and
 * the axis values. The OnGUI panel moves between the states.
 */
using UnityEngine;
using System.Collections.Generic;

namespace InputRecord
{
    public class InputRecorder : MonoBehaviour
    {
        public enum InputType
        {
            down,
            up,
        }

        private struct InputData
        {
            public KeyCode key;
            public InputType type;

            /// <summary>
            /// Step number relative to frameOffset, not the absolute counter.
            /// </summary>
            public int frame;

            public InputData(KeyCode key, InputType type, int frame)
            {
                this.key = key;
                this.type = type;
                this.frame = frame;
            }
        }

        private struct MouseInputData
        {
            public Vector3 mousePos;

            public int frame;

            public MouseInputData(Vector3 mousePos, int frame)
            {
                this.mousePos = mousePos;

                this.frame = frame;
            }
        }

        public class InputAxis
        {
            /// <summary>
            /// valueRaw counts held keys: positive adds 1 and negative takes 1 away, so both held
            /// gives 0. value eases toward valueRaw in UpdateAxes.
            /// </summary>
            public float valueRaw;
            public float value;

            public KeyCode positive;
            public KeyCode negative;

            public InputAxis(KeyCode positive, KeyCode negative)
            {
                this.value = 0;

                this.positive = positive;
                this.negative = negative;
            }
        }

        public enum RecordState
        {
            None,
            Recording,
            Playing,
        }

        /// <summary>
        /// Holds only changes of mouse position, with at most one entry per step.
        /// </summary>
        private MouseInputData[] buffer_Mouse;
        private int frameIndex_Mouse;
        private int frameCount_Mouse;

        private InputData[] buffer_keyboard;
        private int frameIndex_keyboard;
        private int frameCount_keyboard;

        /// <summary>
        /// Value of frameCountFixed when recording or playback began; subtracting it gives the
        /// relative step.
        /// </summary>
        private int frameOffset;
        private KeyCode[] keyCodes;

        private RecordState recordState;

        private Vector3 mousePosition;

        /// <summary>
        /// pressed lists the keys held during playback; down and up list the keys that changed in
        /// the current playback step.
        /// </summary>
        public List<KeyCode> pressed;
        public List<KeyCode> down;

        public List<KeyCode> up;

        public Dictionary<string, InputAxis> axes;

        /// <summary>
        /// Gives live input unless playing, when it gives the last replayed position.
        /// </summary>
        public Vector3 MousePosition
        {
            get
            {
                if (recordState == RecordState.Recording || recordState == RecordState.None)
                    return Input.mousePosition;

                return mousePosition;
            }
        }

        //================
        // Intialize
        //================
        void Start()
        {
            // Every KeyCode value is copied out so that recording can check each key every frame.
            System.Array keyCodeValues = System.Enum.GetValues(typeof(KeyCode));
            keyCodes = new KeyCode[keyCodeValues.Length];
            keyCodeValues.CopyTo(keyCodes, 0);

            pressed = new List<KeyCode>(10);
            down = new List<KeyCode>(10);
            up = new List<KeyCode>(10);

            axes = new Dictionary<string, InputAxis>()
            {
                { "Horizontal", new InputAxis(KeyCode.D, KeyCode.A) },
                { "Vertical", new InputAxis(KeyCode.W, KeyCode.S) },
            };
        }

        //================
        // Start/Stop Playback
        //================
        public void Playback_Start()
        {
            recordState = RecordState.Playing;
            // Starts the relative step at 0 so it lines up with the first recorded step.
            frameOffset = frameCountFixed;

            frameIndex_keyboard = 0;
            frameIndex_Mouse = 0;

            pressed.Clear();
            // Axes start from zero so replayed presses build on a rest state, not on values left
            // from live input.
            foreach (InputAxis axis in axes.Values)
                axis.valueRaw = axis.value = 0;
        }

        public void Playback_Stop()
        {

        }

        public void Record_Start()
        {
            recordState = RecordState.Recording;
            frameOffset = frameCountFixed;

            buffer_Mouse = new MouseInputData[10000];
            // The first entry holds the position (-1,-1,-1) at step 0, so the first real position
            // always differs from it and overwrites it, since its step also matches.
            buffer_Mouse[0] = new MouseInputData(-Vector3.one, frameCountFixed - frameOffset);
            frameIndex_Mouse = 0;
            frameCount_Mouse = 0;

            buffer_keyboard = new InputData[10000];
            frameIndex_keyboard = 0;
            frameCount_keyboard = 0;
        }

        public void Record_Stop()
        {
            // The keyboard count is the number of entries written; the mouse count is the index of
            // the last entry written.
            frameCount_keyboard = frameIndex_keyboard;

            frameCount_Mouse = frameIndex_Mouse;
        }

        //================
        // Logic
        //================
        private void RetrieveMouseStatesFromBuffer()
        {
            // A mouse entry is used only when its step arrives; between entries the last position
            // stays in place.
            if (buffer_Mouse[frameIndex_Mouse].frame == frameCountFixed - frameOffset)
            {
                mousePosition = buffer_Mouse[frameIndex_Mouse++].mousePos;
            }
        }

        private void RetrieveKeyStatesFromBuffer()
        {
            down.Clear();
            up.Clear();

            // Several key events can share one step, so this loop takes all of them before the
            // step ends.
            while (buffer_keyboard[frameIndex_keyboard].frame == frameCountFixed - frameOffset)
            {
                if (buffer_keyboard[frameIndex_keyboard].type == InputType.down)
                {
                    down.Add(buffer_keyboard[frameIndex_keyboard].key);
                    pressed.Add(buffer_keyboard[frameIndex_keyboard].key);
                }

                else
                {
                    up.Add(buffer_keyboard[frameIndex_keyboard].key);
                    pressed.Remove(buffer_keyboard[frameIndex_keyboard].key);
                }

                frameIndex_keyboard++;
            }
        }

        private void PollMouseStatesIntoBuffer()
        {
            if (Input.mousePosition != buffer_Mouse[frameIndex_Mouse].mousePos)
            {
                // An entry from an earlier step is kept and the index moves on; an entry from this
                // step is overwritten, so two moves in one step leave only the later position.
                if (buffer_Mouse[frameIndex_Mouse].frame != frameCountFixed - frameOffset)
                    frameIndex_Mouse++;

                // keep a spare entry past the last for playback to look at
                if (frameIndex_Mouse == buffer_Mouse.Length - 1)
                    System.Array.Resize(ref buffer_Mouse, buffer_Mouse.Length * 2);

                buffer_Mouse[frameIndex_Mouse] = new MouseInputData(Input.mousePosition, frameCountFixed - frameOffset);
            }
        }

        private void PollKeyStatesIntoBuffer()
        {
            // Scans every key code on each Update; Mouse0 is skipped.
            for (int i = 0; i < keyCodes.Length; i++)
            {
                if (keyCodes[i] == KeyCode.Mouse0)
                    continue;

                // keep a spare entry past the last for playback to look at
                if (frameIndex_keyboard == buffer_keyboard.Length - 1)
                    System.Array.Resize(ref buffer_keyboard, buffer_keyboard.Length * 2);

                // GetKeyDown and GetKeyUp are true only on the frame of the change, so each press
                // or release is written once, with the step as it was before this Update's steps
                // run.
                if (Input.GetKeyDown(keyCodes[i]))
                    buffer_keyboard[frameIndex_keyboard++] = new InputData(keyCodes[i], InputType.down, frameCountFixed - frameOffset);

                else if (Input.GetKeyUp(keyCodes[i]))
                    buffer_keyboard[frameIndex_keyboard++] = new InputData(keyCodes[i], InputType.up, frameCountFixed - frameOffset);
            }
        }

        private void PollAxesFromBuffer()
        {
            // Applies this step's replayed changes to valueRaw with the same signs as PollAxes
            // uses for live keys.
            foreach (InputAxis axis in axes.Values)
            {
                if (down.Contains(axis.positive))
                {
                    axis.valueRaw += 1f;
                }
                if (up.Contains(axis.positive))
                {
                    axis.valueRaw -= 1f;
                }

                if (down.Contains(axis.negative))
                {
                    axis.valueRaw -= 1f;
                }
                if (up.Contains(axis.negative))
                {
                    axis.valueRaw += 1f;
                }
            }
        }

        private void PollAxes()
        {
            foreach (InputAxis axis in axes.Values)
            {
                if (Input.GetKeyDown(axis.positive))
                {
                    axis.valueRaw += 1f;
                }
                else if (Input.GetKeyUp(axis.positive))
                {
                    axis.valueRaw -= 1f;
                }

                if (Input.GetKeyDown(axis.negative))
                {
                    axis.valueRaw -= 1f;
                }
                else if (Input.GetKeyUp(axis.negative))
                {
                    axis.valueRaw += 1f;
                }
            }
        }

        private void UpdateAxes()
        {
            foreach (InputAxis axis in axes.Values)
            {
                // Moves by at most 0.1 per step, so going from 0 to 1 takes 10 steps, or 0.1 s.
                axis.value = Mathf.MoveTowards(axis.value, axis.valueRaw, 0.1f);
            }
        }

        /// <summary>
        /// Real time not yet used up; dt is the fixed step length of 0.01 s.
        /// </summary>
        private float accumulator = 0;
        private const float dt = 1f / 100f;

        private int frameCountFixed;



        /// <summary>
        /// During playback a key counts as held only if the replay has it in pressed; otherwise
        /// Unity's live state is used.
        /// </summary>
        public bool GetKey(KeyCode key)
        {
            if (recordState == RecordState.Playing)
            {
                for (int i = 0; i < pressed.Count; i++)
                {
                    if (pressed[i] == key)
                        return true;

                }
                return false;
            }

            return Input.GetKey(key);
        }

        /// <summary>
        /// An unknown name logs a warning and gives 0.
        /// </summary>
        public float GetAxis(string name)
        {
            InputAxis axis;
            if (axes.TryGetValue(name, out axis))
                return axis.value;

            Debug.LogWarning("Axis not found: " + name);
            return 0;
        }

        //================
        // GUI
        //================
        public void OnGUI()
        {
            GUILayout.Label(recordState.ToString());

            if (recordState == RecordState.Playing)
            {
                GUILayout.Label("Frames_K: " + frameIndex_keyboard + " / " + frameCount_keyboard);

                GUILayout.Label("NextInputFrame_K: " + buffer_keyboard[frameIndex_keyboard].frame);

                GUILayout.Label("Frames_M: " + frameIndex_Mouse + " / " + frameCount_Mouse);

                GUILayout.Label("NextInputFrame_M: " + buffer_Mouse[frameIndex_Mouse].frame);

                GUILayout.Label("Frame: " + (frameCountFixed - frameOffset));

                if (GUILayout.Button("Stop"))
                {
                    Playback_Stop();
                    recordState = RecordState.None;
                }
            }
            else if (recordState == RecordState.Recording)
            {
                GUILayout.Label("Frames_K: " + frameIndex_keyboard + " / " + frameCount_keyboard);

                GUILayout.Label("Frames_M: " + frameIndex_Mouse + " / " + frameCount_Mouse);

                GUILayout.Label("Frame: " + (frameCountFixed - frameOffset));

                if (GUILayout.Button("Stop"))
                {
                    Record_Stop();
                    recordState = RecordState.None;
                }
            }
            else
            {
                if (GUILayout.Button("Record"))
                {
                    Record_Start();
                }

                // Play appears only after a recording that holds at least one keyboard entry.
                if (frameCount_keyboard > 0)
                    if (GUILayout.Button("Play"))
                    {
                        Playback_Start();
                    }
            }
        }

        //================
        // Run Loop
        //================
        public void Update()
        {
            // The cap means one Update runs at most 25 steps; time beyond 0.25 s is lost.
            accumulator += Mathf.Min(Time.deltaTime, 0.25f);

            if (recordState == RecordState.Recording)
            {
                PollMouseStatesIntoBuffer();
                PollKeyStatesIntoBuffer();
            }

            // Live keys drive the axes only when not playing, so replay is not mixed with real
            // input.
            if (recordState != RecordState.Playing)
                PollAxes();

            // Example: with 0.035 s banked this runs 3 steps and leaves 0.005 s for the next
            // Update.
            for (; accumulator >= dt; accumulator -= dt)
            {
                if (recordState == RecordState.Playing)
                {
                    RetrieveKeyStatesFromBuffer();
                    RetrieveMouseStatesFromBuffer();

                    PollAxesFromBuffer();
                }

                UpdateAxes();

                // Called once for each fixed step, after the axes are updated.
                InputTester.UpdateTester();

                frameCountFixed++;
            }
        }
    }
}
