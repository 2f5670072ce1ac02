using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace AlriVex
{
    public class Gameboy : IEntitySimple
    {
        //The gameboy and LevelwithComponent

        //LevelwithComponent is a sublevel where the player can get missing components. The only way to start this sublevel is by
        //inserting all the compents into the gameboy. Therefore, the gameboy sublevel should run after LevelWithComponent

        //also, area number counts from 0. So the fist sublevel is area 0, never 1.
        //The exception to this is for the gameboy
        [Header("Important! Gameboy at bottom of levels list. LevelWithComonent needs to run before gameboy.")]
        public int areaNumber;

        public IEntitySimple levelWithComponent;
        public AlriVex.WireWorld powerOutput;
        public AlriVex.WorldSequence output;

        public static Gameboy instance;
        public LevelImproved level;
        public SignGroupData signGroupData;

        [ReadOnly]
        [SerializeField]
        private bool completed;

        public override bool Completed => completed;

        public override void SetCompleted(bool value, bool autosave)
        {
            bool startedAs = completed;
            completed = value;

            // This saves only after EntityStart, and only when the value actually changed and a
            // ContentManager exists.
            if (isInitialized && autosave && startedAs != completed && ContentManager.instance)
                ContentManager.instance.AutoSave();
        }

        public override string Name => level != null ? level.filename : "NONE";

        [ReadOnly]
        public bool completedFromSave;

        [ReadOnly]
        public bool isInitialized;

        public bool forceLoadLevel;

        public override GameObject ThisObject => gameObject;

        public Transform progressDisplay;
        float progressDisplayMax;

        private const float PULSE_TIME = .5f;
        float flashTime;

        public string mainPortalName;
        [FormerlySerializedAs("moduleNames")] public List<string> portalNames;
        public List<string> componentNames;
        public GameObject[] modules;
        public Transform[] modulePositions;

        public GameboyPortal mainPortal;
        public List<ComponentPortal> portals;
        public List<ComponentPiece> components;

        public override bool CompletedFromSave => completedFromSave;

        public override void EntityStart()
        {
            //Start and collect

            completedFromSave = completed;
            // SetCompleted calls made before this point never autosave.
            isInitialized = true;
        }

        public override void EntityAfterStart()
        {
            // The local copy lets the extra sublevel shift the limit by one without changing the
            // serialized areaNumber.
            int actualareaNumber = areaNumber;

            //This level moves the num 1 above the given limit, as you need all the previous components to get there.
            if (levelWithComponent && levelWithComponent.CompletedFromSave)
                actualareaNumber++;


            // Components from index actualareaNumber onward are not yet reachable, so their GUIDs
            // are ignored. For example, with areaNumber 2, levelWithComponent completed and five
            // names, indices 3 and 4 are ignored.
            for (int i = actualareaNumber; i < componentNames.Count; i++)
                level.ignoredGUIDS.Add(componentNames[i]);

            //forceLoadLevel is above simply beacuse it's a main boss level, so it needs to be handled specially
            //I.E always loaded
            if (forceLoadLevel)
                level.Load(true, false);
        }

        public void Awake()
        {
            instance = this;

            //Get progress display scale
            progressDisplayMax = progressDisplay.localScale.x;

            // Initialization waits for the level, so the scale read above is the full width before
            // any progress shrinks it.
            StartCoroutine(WaitForLevelLoad());
        }

        public void OnEnable()
        {
            // This is paired with the unsubscribe in OnDisable; level must be assigned before the
            // object is enabled.
            level.OnPropInteract += OnPropInteract;
        }

        public void OnDisable()
        {
            level.OnPropInteract -= OnPropInteract;
        }

        IEnumerator WaitForLevelLoad()
        {
            // This polls once per frame, because GetProp lookups need the level fully loaded.
            while (level.status != LevelImproved.Status.loaded)
                yield return null;

            InitializeGameboy();
        }

        private void InitializeGameboy()
        {
            FindPortalsAndComponents();

            UpdateAllSlots();
            UpdateProgressDisplay();

            //for the cables on the wall scanning.
            if (AllComponentsInserted())
                level.GetSignGroups()[0].signGroupData.cam.orthographicSize = 2;
        }

        private void FindPortalsAndComponents()
        {
            mainPortal = (GameboyPortal)level.GetProp(mainPortalName);

            portals = new List<ComponentPortal>();
            for (int i = 0; i < portalNames.Count; i++)
                portals.Add((ComponentPortal)level.GetProp(portalNames[i]));

            components = new List<ComponentPiece>();
            for (int i = 0; i < componentNames.Count; i++) {
                ComponentPiece component = (ComponentPiece)level.GetProp(componentNames[i]);

                // Null props are dropped, so components can be shorter than componentNames.
                if (component)
                    components.Add(component);
            }
        }

        public void UpdateAllSlots()
        {
            // Disable all modules
            //It was added to the nums, that's why we're re enabling here

            for (int i = 0; i < modules.Length; i++)
                modules[i].SetActive(false);

            for (int i = 0; i < ContentManager.SlotCount(); i++) {
                // Negative values and values at or past components.Count are skipped, so only
                // valid indices reach components and modules.
                int slotValue = ContentManager.GetSlotValue(i);

                // Logically this should be -2, but annoyingly I set getslotvalue to -2 if the object is invalid
                // Preventing a crash if the component is longer there
                //Hence, here a -1 is needed, and an invalid -2 is skipped as well. yay
                if (slotValue < 0 || slotValue > components.Count - 1)
                    continue;

                if (portals.Count != 0) {
                    // The portal index equals the slot index, so this assumes portals holds at
                    // least one entry per slot.
                    ComponentPortal portal = portals[i];
                    ComponentPiece component = components[slotValue];

                    portal.ComponentInsert(component);
                }

                InsertModule(i, slotValue);
            }

            // InsertModule can only enable the main portal, so this recomputes it after the loop
            // to also turn it off.
            mainPortal.SetPortalEnabled(AllComponentsInserted());
            UpdateOutput();
        }

        int ConnectedComponentCount()
        {
            int count = 0;

            for (int i = 0; i < portals.Count; i++)
                if (portals[i].component)
                    count++;

            return count;
        }

        public static bool MainPortalInUse()
        {
            if (instance.mainPortal)
                return instance.mainPortal.inUse;

            return false;
        }

        public static bool AllAvailableComponentsInserted()
        {
            // AreaNumber counts from 0, so area 2 needs 3 connected components.
            // AllComponentsInserted compares against SlotCount instead.
            if (instance && instance.ConnectedComponentCount() == instance.areaNumber + 1)
                return true;

            return false;
        }

        public static bool IsAreaGameboyCompleted()
        {
            if (instance && instance.Completed)
                return true;

            return false;
        }

        public static bool AllComponentsInserted()
        {
            if (instance && instance.ConnectedComponentCount() == ContentManager.SlotCount())
                return true;

            return false;
        }

        void InsertModule(int slotIndex, int moduleIndex)
        {
            modules[moduleIndex].SetActive(true);
            modules[moduleIndex].transform.position = modulePositions[slotIndex].position;
            modules[moduleIndex].transform.rotation = modulePositions[slotIndex].rotation;

            // This stores the module in the slot so that later UpdateAllSlots calls rebuild the
            // same layout.
            ContentManager.SetSlotValue(slotIndex, moduleIndex);

            if (AllComponentsInserted())
                mainPortal.SetPortalEnabled(true);
        }

        void RemoveModule(int slotIndex)
        {
            //Get the module held at slot index
            //Disable module
            //set slotIndex position to -1

            int moduleIndex = ContentManager.GetSlotValue(slotIndex);
            modules[moduleIndex].SetActive(false);
            ContentManager.SetSlotValue(slotIndex, -1);

            // One missing module means the set can no longer be complete, so the main portal is
            // always turned off.
            mainPortal.SetPortalEnabled(false);
        }

        public void UpdateProgressDisplay()
        {
            // The 1f keeps the division in floats and never divides by zero. For example, 2
            // connected with areaNumber 3 gives 2/4 = 0.5, so the bar is half its full width.
            float progress = (float)ConnectedComponentCount() / (areaNumber + 1f);

            Vector3 localScale = progressDisplay.localScale;
            localScale.x = progressDisplayMax * progress;

            progressDisplay.localScale = localScale;
        }

        public void UpdateOutput()
        {
            // Output channel 0 receives 1 while every available component is connected and 0
            // otherwise, and power follows the same state.
            if (ConnectedComponentCount() == areaNumber + 1) {
                if (output)
                    output.Function(0, new int[] { 1 });

                if (powerOutput)
                    powerOutput.EnablePower();
            }
            else {
                if (output)
                    output.Function(0, new int[] { 0 });

                if (powerOutput)
                    powerOutput.DisablePower();
            }
        }

        //Reset progress display
        //Enable / disable modules
        //Turn on the power
        public void OnPropInteract(Prop p)
        {
            if (p.info.type == EntityType.ComponentPortal) {
                //This should only have to run on the portals thanks
                ComponentPortal pressedPortal = (ComponentPortal)p;

                // The position in portalNames is the slot index used by ContentManager and
                // modulePositions.
                int portalIndex = portalNames.IndexOf(pressedPortal.info.guid);

                if (pressedPortal.component) {
                    //Store the data about this component
                    int componentIndex = pressedPortal.component.index;

                    //Enable relevant module
                    InsertModule(portalIndex, componentIndex);
                }
                else {
                    //Disable relevant module
                    RemoveModule(portalIndex);
                }

                //Show how many components are in the gameboy
                UpdateProgressDisplay();

                UpdateOutput();

                if (AllAvailableComponentsInserted()) {
                    // With 3 components this gives a flashTime of 3 * 0.5 * 2 = 3 seconds, which
                    // Update turns into 6 pulses.
                    ContentManager_Audio.SetEvent("Gameboy_PowerOn");

                    //Animate the 2d graphics on the gameboy for a while
                    //Pulse is at half rate, so need to double it to make colors match
                    flashTime = ConnectedComponentCount() * PULSE_TIME * 2;

                    SetCompleted(true, true);
                }
                else
                    SetCompleted(false, true);
            }
        }

        public void Update()
        {
            if (flashTime <= 0)
                return;

            //attempts make the gameboy conpletion sign pulse with each area gained.
            if (flashTime - Time.deltaTime > 0) {
                // A and aPre differ only when this frame crosses a multiple of PULSE_TIME, so
                // there is one pulse per half second. For example, flashTime 1.02 with deltaTime
                // 0.03 gives floor(2.04)=2 and floor(1.98)=1, which pulses.
                float a = Mathf.Floor(flashTime / PULSE_TIME);
                float aPre = Mathf.Floor((flashTime - Time.deltaTime) / PULSE_TIME);

                if (a != aPre)
                    signGroupData.PulseColor_Background(Color.green);
            }
            // Colors update every frame while flashing, including the final frame.
            signGroupData.UpdateColor();

            flashTime -= Time.deltaTime;
        }
    }
}
