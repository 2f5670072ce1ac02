using Rewired;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AlriVex
{
    /// <summary>
    /// Records and Plays challenge data using Buffers (an array of data with their associated timestamps)
    /// using the input manager as the record target, and the input player as the play target.
    /// </summary>
    public class InputRecorderNEW : MonoBehaviour
    {
        public enum RecordState
        {
            None,
            Recording,
            Playing
        }

        [System.Serializable] //Master Data Recording
        public class Recording
        {
            [System.Serializable] //Data Defenition Base Class
            public class Data
            {
                //name
                public string n;

                //time
                public float t;

                //fixed update frame number
                public int f;

                public Data() { }

                //Debuggin Support
                public virtual string DataString()
                {
                    return string.Empty;
                }
            }

            [System.Serializable] //Bool Data
            public class BoolData : Data
            {
                //data
                public bool d;

                public BoolData(string name, bool data, int frame, float time)
                {
                    n = name;
                    d = data;
                    f = frame;
                    t = time;
                }

                //Debugging Support
                public override string DataString()
                {
                    return d.ToString();
                }
            }

            [System.Serializable] //Vector3 Data
            public class VecData : Data
            {
                //data
                public Vector3 d;

                public VecData(string name, Vector3 data, int frame, float time)
                {
                    n = name;
                    d = data;
                    f = frame;
                    t = time;
                }

                //Debugging Support
                public override string DataString()
                {
                    return d.ToString();
                }
            }

            //Bool Type Data Recorded
            public List<BoolData> bufferBool;

            //Vec3 Type Data Recorded
            public List<VecData> bufferVec;

            //Bool Input Data - used for playing back/replaying buffers to the player
            public List<BoolData> inputsBool;

            //VEc3 Input Data - used for playing back/replaying bufers to the player
            public List<VecData> inputsVec;

            public Recording(string[] boolInputs, string[] vecInputs)
            {
                bufferBool = new List<BoolData>();
                bufferVec = new List<VecData>();

                //initialize the data contained in both Set Buffers
                inputsBool = new List<BoolData>(boolInputs.Length);
                for (int i = 0; i < boolInputs.Length; i++)
                    inputsBool.Add(new BoolData(boolInputs[i], false, 0, 0f));

                //initialize the data contained in both Vec Buffers
                inputsVec = new List<VecData>(vecInputs.Length);
                for (int i = 0; i < vecInputs.Length; i++)
                    inputsVec.Add(new VecData(vecInputs[i], Vector3.zero, 0, 0f));
            }

            public int BufferSize
            {
                get
                {
                    return (bufferBool != null ? bufferBool.Count : 0) +
                            (bufferVec != null ? bufferVec.Count : 0);
                }
            }

            public void AddData(string name, bool data, int frame, float time)
            {
                bufferBool.Add(new BoolData(name, data, frame, time));
            }

            public void AddData(string name, Vector3 data, int frame, float time)
            {
                bufferVec.Add(new VecData(name, data, frame, time));
            }

            public bool GetBoolData(string name)
            {
                for (int i = 0; i < inputsBool.Count; i++)
                {
                    if (inputsBool[i].n == name)
                    {
                        return inputsBool[i].d;
                    }
                }
                Debug.LogWarning("No input key found. Add key to recording");
                return false;
            }

            public Vector3 GetVecData(string name)
            {
                for (int i = 0; i < inputsVec.Count; i++)
                {
                    if (inputsVec[i].n == name)
                    {
                        return inputsVec[i].d;
                    }
                }
                Debug.LogWarning("No input key found. Add key to recording");
                return Vector3.zero;
            }

            //Function to Play back recorded data (NOTE time is incrmental up to the recording time for playing)
            public void UpdateInputFromRecording(float time)
            {
                //for each data entry in the recorded bufferBool 
                for (int i = 0; i < bufferBool.Count; i++)
                {
                    //if the data should be read from the recorded buffer
                    if (time >= bufferBool[i].t)
                    {
                        //for each data entry in the input bool 
                        for (int j = 0; j < inputsBool.Count; j++)
                        {
                            //found match to data, update data
                            if (inputsBool[j].n == bufferBool[i].n)
                            {
                                inputsBool[j] = bufferBool[i];
                            }
                        }

                        bufferBool.RemoveAt(i);
                        --i;
                    }
                }

                for (int i = 0; i < bufferVec.Count; i++)
                {
                    if (time >= bufferVec[i].t)
                    {
                        for (int j = 0; j < inputsVec.Count; j++)
                        {
                            if (inputsVec[j].n == bufferVec[i].n)
                            {
                                inputsVec[j] = bufferVec[i];
                            }
                        }

                        bufferVec.RemoveAt(i);
                        --i;
                    }
                }
            }
        }

        public Recording recording;

        public int fixedFrameCount;
        public int fixedFrameOffset; //Offset of frames so don't see inputs that are prior to record being activated

        /// <summary>
        /// Keys/Axes to poll from input manager.
        /// </summary>
        public string[] boolInputs;
        public string[] vecInputs;

        //Status of Input Recorder - define how to poll information the frame (Recording, Playing, None)
        public RecordState recordState;

        public CustomController cc;

        //local instance, used as a local reference point to access functions
        public static InputRecorderNEW instance;

        //Debuggin support, also used for comparing Mouse positions from the last frame to the current during the poll function
        public Vector3 lastPos;

        private void Start()
        {
            instance = this;

            cc = ReInput.controllers.CreateCustomController(0);
            InputManager.instance.player.controllers.AddController(cc, false);

            //default arrays, used to create empty input data sets of each to start the game off
            boolInputs = new string[] { "J", "MHL", "MHR", "CC", "MVU", "MVD", "PM", "I" };
            vecInputs = new string[] { "MP" };
        }

        private void OnEnable()
        {
            ReInput.InputSourceUpdateEvent += ReInput_InputSourceUpdateEvent;
        }

        private void OnDisable()
        {
            ReInput.InputSourceUpdateEvent -= ReInput_InputSourceUpdateEvent;
        }

        private void ReInput_InputSourceUpdateEvent()
        {
            if (recordState == RecordState.Playing)
            {
                for (int i = 0; i < boolInputs.Length; i++)
                {
                    cc.SetButtonValue(i, recording.GetBoolData(boolInputs[i]));
                }

                Cursor3D.instance.SetCursorPosition(recording.GetVecData("MP"), true);
            }
        }

        //used to override recording with a new recording
        private void CreateNewRecording()
        {
            recording = new Recording(boolInputs, vecInputs);
        }

        //External function to begin the playback process
        public void PlayRecording()
        {
            recordState = RecordState.Playing;
            fixedFrameOffset = fixedFrameCount;
            timeOffset = Time.time;
        }

        //External function to begin the recording process
        public void Record_Start()
        {
            CreateNewRecording();
            recordState = RecordState.Recording;
            fixedFrameOffset = fixedFrameCount;
            timeOffset = Time.time;
        }

        //External function to exit the recording process
        public void Record_Stop()
        {
            recordState = RecordState.None;
        }

        //Poll from Input Manager the set of key mouse and utility data
        private void PollKeys()
        {
            int frame = fixedFrameCount - fixedFrameOffset;
            float time = Time.time - timeOffset;

            if (InputManager.GetButtonDown("Cursor Click"))
            {
                recording.AddData("CC", true, frame, time);
            }
            if (InputManager.GetButtonUp("Cursor Click"))
            {
                recording.AddData("CC", false, frame, time);
            }

            if (InputManager.GetButtonDown("PuzzleMode"))
            {
                recording.AddData("PM", true, frame, time);
            }
            else if (InputManager.GetButtonUp("PuzzleMode"))
            {
                recording.AddData("PM", false, frame, time);
            }

            if (InputManager.GetButtonDown("Interact"))
            {
                recording.AddData("I", true, frame, time);
            }
            else if (InputManager.GetButtonUp("Interact"))
            {
                recording.AddData("I", false, frame, time);
            }

            if (InputManager.GetButtonDown("Jump"))
            {
                recording.AddData("J", true, frame, time);
            }
            else if (InputManager.GetButtonUp("Jump"))
            {
                recording.AddData("J", false, frame, time);
            }

            if (InputManager.GetButtonDown("Move Vertical"))
            {
                recording.AddData("MVU", true, frame, time);
            }
            else if (InputManager.GetButtonUp("Move Vertical"))
            {
                recording.AddData("MVU", false, frame, time);
            }

            if (InputManager.GetNegativeButtonDown("Move Vertical"))
            {
                recording.AddData("MVD", true, frame, time);
            }
            else if (InputManager.GetNegativeButtonUp("Move Vertical"))
            {
                recording.AddData("MVD", false, frame, time);
            }

            //Horziontal Movement
            if (InputManager.GetNegativeButtonDown("Move Horizontal"))
            {
                recording.AddData("MHL", true, frame, time);
            }
            else if (InputManager.GetNegativeButtonUp("Move Horizontal"))
            {
                recording.AddData("MHL", false, frame, time);
            }

            if (InputManager.GetButtonDown("Move Horizontal"))
            {
                recording.AddData("MHR", true, frame, time);
            }
            else if (InputManager.GetButtonUp("Move Horizontal"))
            {
                recording.AddData("MHR", false, frame, time);
            }

            //Only records if the mouse has been used
            Vector3 mousePos = Cursor3D.instance.GetCursorPositionScreen(true);
            if (lastPos != mousePos)
            {
                recording.AddData("MP", mousePos, frame, time);
                lastPos = mousePos;
            }
        }

        public void PollKeysUpdate()
        {
            if (recordState == RecordState.Recording)
            {
                PollKeys();
            }
        }

        public void UpdateIt()
        {
            //if the current priority is in playback mode, playback a recording of the inputs to the player
            if (recordState == RecordState.Playing)
            {
                recording.UpdateInputFromRecording(Time.time - timeOffset);
            }

            fixedFrameCount += 1;
        }

        //Debugging (Load/Playback, Write To Disk)
        public void Update()
        {
            //HOTKEYS
            if (Input.GetKeyDown(KeyCode.J))
            {
                Record_Start();
            }
            else if (Input.GetKeyDown(KeyCode.K))
            {
                Record_Stop();
            }
            else if (Input.GetKeyDown(KeyCode.L))
            {
                PlayRecording();
            }

            //Load From Disk shortcut
            if (Input.GetKeyDown(KeyCode.Return) && /*Check Windows*/ Input.GetKey(KeyCode.LeftShift))
            {
                string serialized;
                using (StreamReader reader = new StreamReader(Application.dataPath + "/InputRecording.json"))
                    serialized = reader.ReadToEnd();
                recording = JsonUtility.FromJson<Recording>(serialized);
            }
            //Write Recording To Disk Shortcut
            else if (Input.GetKeyDown(KeyCode.Return) && /*Check Mac*/ Input.GetKey(KeyCode.LeftCommand))
            {
                string serialized = JsonUtility.ToJson(recording);
                Debug.Log(serialized);
                using (StreamWriter stream = new StreamWriter(Application.dataPath + "/InputRecording.json"))
                    stream.Write(serialized);
            }

            PollKeysUpdate();

            accumulator += Time.deltaTime;
            for (; accumulator >= dt; accumulator -= dt)
            {
                UpdateIt();
            }
        }

        //Used to write writing to the top left corner of the screen
        private void OnGUI()
        {
            GUILayout.Label(recordState.ToString());
            if (recording != null)
            {
                GUILayout.Label("Size: " + recording.BufferSize);
            }
        }

        private float accumulator;

        private float timeOffset;

        private float dt = 0.01f;
    }
}
