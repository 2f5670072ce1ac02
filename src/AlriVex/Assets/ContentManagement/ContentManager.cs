/*
 * Keeps the game's current area, level, slot values and per-area entity completion state, loads
 * and unloads the scene groups that make up an area, and writes these values to the user save.
 * Awake sets the static instance and serializer, then takes its starting state from a pending
 * console reload, the full-version preset or the save manifest. LoadWithCode runs as a coroutine:
 * it swaps scene groups, applies areaData to the entities gathered through AddSavableEntities,
 * raises OnAreaChanged, autosaves and can fade fog and ambient light. PrepSave packs runtime state
 * into the SaveField members before SaveGameInternal serializes them. The *Last fields let
 * autosave skip state that has not changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AlriVex
{
    /// <summary>
    /// Most static members dereference instance, so they need Awake to have run first.
    /// </summary>
    public class ContentManager : MonoBehaviour, IEntity
    {
        [SerializeField]
        private EntityInfo info;

        /// <summary>
        /// Scene groups searched by code and by name; LoadWithCode activates every group whose
        /// ContainsCode matches, so several groups can make up one area.
        /// </summary>
        public List<ContentSceneGroup> areas;

        /// <summary>
        /// Scene that LoadWithCode makes active once the area groups have loaded; it is set through
        /// MakeSceneActiveWhenAvailable.
        /// </summary>
        private Scene sceneToBeActive;

        public bool useSurvey;
        public bool useSaveManifest;
        [Tooltip("Forced off if in DEMO_MODE")]
        public bool useSDKIntegration;
        public bool showIntroVideo;
        public bool autosave;
        /// <summary>
        /// Static so IsDemoMode works without an instance; Awake sets it to true each time it runs.
        /// </summary>
        private static bool demoMode;
        public TextAsset userSaveDefault;
        /// <summary>
        /// Read in OnApplicationQuit: when true, the user save is overwritten with the
        /// userSaveDefault text instead of the current state.
        /// </summary>
        private bool clearUserSaveOnQuit;

        /// <summary>
        /// Loaded in Awake from the hasFullVersion PlayerPrefs key, where 1 means true and any
        /// other value means false.
        /// </summary>
        [ReadOnly]
        public bool hasFullVersion;

        public IntroVideo introVideo;

        #region Savable

        /// <summary>
        /// Members tagged SaveField are what SaveSystem writes and reads for this entity; PrepSave
        /// refreshes level, playerSkin, version and areaData before a save.
        /// </summary>
        [ReadOnly]
        [SaveField(0, "A")]
        public int area;
        [ReadOnly]
        [SaveField(1, "L")]
        public string level;
        /// <summary>
        /// Bit mask of entity completion for the current area: bit i belongs to currentEntities[i].
        /// It is zeroed after each area load and each save.
        /// </summary>
        [ReadOnly]
        [SaveField(2, "D")]
        public int areaData;
        /// <summary>
        /// Decimal-packed slot values: digit n holds the value of slot n plus one, so a zero digit
        /// reads back as -1.
        /// </summary>
        [ReadOnly]
        [SaveField(3, "S")]
        public int slots;
        [ReadOnly]
        [SaveField(4, "P")]
        public int playerSkin;

        [ReadOnly]
        [SaveField(5, "H")]
        public int hatProgress;
        [ReadOnly]
        [SaveField(6, "HC")]
        public int hatCurrent = -1;

        /// <summary>
        /// Set to BUILD_VERSION in PrepSave; LoadManifest falls back to the default save when this
        /// differs from BUILD_VERSION and is not -1.
        /// </summary>
        [ReadOnly]
        [SaveField(7, "V")]
        public int version = 1;

        #endregion

        /// <summary>
        /// Values from the last load or save; SaveGameInternal writes only when a save is forced or
        /// one of these differs from its live counterpart.
        /// </summary>
        [ReadOnly]
        public int areaLast;
        [ReadOnly]
        public string levelLast;
        [ReadOnly]
        public int areaDataLast;
        [ReadOnly]
        public int slotsLast;

        /// <summary>
        /// Savable entities of the loaded area in registration order, which fixes each entity's bit
        /// position in areaData.
        /// </summary>
        private List<IEntitySimple> currentEntities = new List<IEntitySimple>();
        private List<SendParameterEvents> audioEvents = new List<SendParameterEvents>();

        /// <summary>
        /// Type lists handed to the SaveSystem constructor in Awake.
        /// </summary>
        private List<Type> types = new List<Type> { typeof(ContentManager) };
        private List<EntityType> entityTypes = new List<EntityType> { EntityType.ContentManager };

        public int BUILD_VERSION;

        public bool showSceneList;
        public OptimizingUtil sceneList;

        public ContentSceneGroup initialScene;
        public bool isLoadingFirstScene;

        public GalaxyManager galaxyManager;
        public SteamManager steamManager;

        /// <summary>
        /// Static and rebuilt in Awake; every save and manifest load goes through it.
        /// </summary>
        private static SaveSystem serializer;

        /// <summary>
        /// Pending reload set by LoadArea, where reloadArea -1 means none. Being static, these
        /// survive the scene change that LoadArea starts, and Awake consumes and resets them.
        /// </summary>
        public static string reloadLevel;
        public static int reloadArea = -1;
        public static int reloadAreaData;

        public static ContentManager instance;

        public delegate void ContentEventHandler(int code);
        /// <summary>
        /// Raised near the end of LoadWithCode with the new area code, after entities and audio
        /// events are initialized and before the autosave.
        /// </summary>
        public static event ContentEventHandler OnAreaChanged;

        public EntityInfo Info
        {
            get
            {
                return info;
            }

            set
            {
                info = value;
            }
        }

        #region Entity Stuff

        /// <summary>
        /// Copies runtime state into the SaveField members: the area group's alternateSpawnOverride
        /// wins over the current level's spawn filename, and areaData is rebuilt from entity
        /// completion.
        /// </summary>
        public void PrepSave()
        {
            ContentSceneGroup areaGroup = GetAreaGroup(area);

            // if there is an override, set the level to something potentially not save-able
            if (!string.IsNullOrEmpty(areaGroup.alternateSpawnOverride))
            {
                level = areaGroup.alternateSpawnOverride;
            }
            else
            {
                level = LevelImproved.current.GetAlternateSpawnFilename();
            }

            // current player skin
            playerSkin = (int)PlayerMotorBest.SkinType();

            // save version
            version = BUILD_VERSION;

            // current entities
            areaData = CurrentEntitiesToData();
        }

        /// <summary>
        /// Marks the loaded values as already saved, so the next autosave writes only after
        /// something changes.
        /// </summary>
        public void EntityStart()
        {
            // current values should be synced with the loaded values
            areaLast = area;
            levelLast = level;
            areaDataLast = areaData;
            slotsLast = slots;
        }

        public void EntityAfterStart()
        {
        }

        #endregion

        public static bool ClearUserSaveOnQuit { set { instance.clearUserSaveOnQuit = value; } }
        public static bool IsDemoMode { get { return demoMode; } }

        public static int CurrentCode { get { return instance.area; } }
        public static Player_SkinType PlayerSkin { get { return (Player_SkinType)instance.playerSkin; } }
        public static int HatCurrent { get { return instance.hatCurrent; } }

        /// <summary>
        /// Order matters here: instance and serializer are set before anything loads. The flag
        /// assignments below override inspector values on every run. A full version found in
        /// PlayerPrefs replaces the start point and turns the manifest off. A pending reload from
        /// LoadArea is checked before the manifest, so it wins.
        /// </summary>
        public void Awake()
        {
            Utilities.DebugLog("ContentManager Awake");
            
            instance = this;
            serializer = new SaveSystem(types, entityTypes);

            Debug.Log(SaveSystem.PathToUserData);

            useSaveManifest = true;
            showIntroVideo = true;
            autosave = true;
            demoMode = true;
            useSDKIntegration = false;

            hasFullVersion = PlayerPrefs.GetInt("hasFullVersion", 0) == 1 ? true : false;
            if (hasFullVersion)
            {
                useSaveManifest = false;
                area = 129;
                level = "LobbySpawn";
                areaData = 0;
            }

            // A reload needs both a code and a non-empty level; once taken, the statics are reset
            // so that a later Awake loads normally.
            gameReloaded = reloadArea != -1 && !string.IsNullOrEmpty(reloadLevel);

            if (gameReloaded)
            {
                area = reloadArea;
                level = reloadLevel;
                areaData = reloadAreaData;

                reloadArea = -1;
                reloadLevel = string.Empty;
                reloadAreaData = 0;
            }
            else if(reloadArea == -1 && useSaveManifest)
            {
                LoadManifest();
            }

            // SDK start is skipped on a reload.
            if (!gameReloaded)
            {
                InitializeSteamSDK();
            }

            // make sure new game isn't too hard
            if (area == 129 && level == "LobbySpawn")
            {
                // The test looks only at area and level, so it applies whatever supplied that
                // state, including a loaded manifest.
                playerSkin = (int)Player_SkinType.PlayerSkin_MaleMarker;
            }

            Utilities.DebugLog("ContentManager Awake Done");
        }

        /// <summary>
        /// Set in Awake and read in OnEnable; Unity calls Awake before OnEnable on the same
        /// component, so the value is ready.
        /// </summary>
        private bool gameReloaded;

        public void InitializeSteamSDK()
        {
            if (!useSDKIntegration) { return; }
            steamManager.gameObject.SetActive(true);
        }

        public void OnEnable()
        {
            if(!gameReloaded)
            {
                InitializeGOGGalaxySDK();
            }
            
        }

        /// <summary>
        /// The Galaxy manager is enabled only when SDK integration is on and Steam did not
        /// initialize.
        /// </summary>
        private void InitializeGOGGalaxySDK()
        {
            if (!useSDKIntegration) { return; }
            if (!SteamManager.Initialized)
            {
                galaxyManager.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// show the intro video and play the in game intro
        /// </summary>
        private bool ShouldPlayIntroVideo
        {
            get
            {
                return area == 129 &&
                    level == "LobbySpawn" &&
                    showIntroVideo;
            }
        }

        /// <summary>
        /// Does nothing when no introVideo is assigned.
        /// </summary>
        public static void BlackScreenFadeOut(bool fadeout, bool showLoadingLogo)
        {
            if (instance.introVideo)
            {
                instance.introVideo.BlackScreenFade(fadeout, showLoadingLogo);
            }
        }

        /// <summary>
        /// True when any scene group's ContainsCode accepts the code.
        /// </summary>
        public static bool CodeExists(int code)
        {
            for (int i = 0; i < instance.areas.Count; i++)
            {
                if (instance.areas[i].ContainsCode(code)) { return true; }
            }

            return false;
        }

        public static void MakeSceneActiveWhenAvailable(Scene scene)
        {
            instance.sceneToBeActive = scene;
        }

        /// <summary>
        /// Coroutine that switches to area code. Render settings are recorded first, so that with
        /// visualTransition the new area's fog and ambient light can be captured after its scenes
        /// load, then reset to the old values for fading. Master being the active scene marks the
        /// first load, which also brings in and later drops initialScene and prepares and plays the
        /// intro.
        /// </summary>
        public IEnumerator LoadWithCode(int code, bool visualTransition)
        {
            Utilities.DebugLog("Load Area " + code + " " + visualTransition);

            isLoadingFirstScene = SceneManager.GetActiveScene().name == "Master";
            if (isLoadingFirstScene)
            {
                introVideo.PrepIntro(ShouldPlayIntroVideo);
            }

            Color ambientLight_Old = RenderSettings.ambientLight;
            Color ambientLight_New = Color.black;

            bool fog_Old = RenderSettings.fog;
            float fStart_Old = RenderSettings.fogStartDistance;
            float fEnd_Old = RenderSettings.fogEndDistance;
            Color fColor_Old = RenderSettings.fogColor;
            FogMode fMode_Old = RenderSettings.fogMode;
            float fDensity_Old = RenderSettings.fogDensity;

            bool fog_New = false ;
            float fStart_New = 0;
            float fEnd_New = 0 ;
            Color fColor_New = Color.black ;
            FogMode fMode_New = FogMode.Exponential;
            float fDensity_New = 0 ;

            // Cleared before the new area's scenes load; LoadAreaEntities later applies areaData
            // to whatever has been added by then.
            currentEntities.Clear();
            audioEvents.Clear();

            area = code;

            // Every LevelImproved whose filename differs from the current one is unloaded; the
            // current one stays and later loads its dependent levels.
            LevelImproved ourLevel = LevelImproved.current;
            if (ourLevel)
            {
                List<LevelImproved> sceneLevels = LevelImproved.levelList;
                for (int i = 0; i < sceneLevels.Count; i++)
                {
                    if (sceneLevels[i].filename != ourLevel.filename)
                    {
                        sceneLevels[i].Unload();
                    }
                }
            }

            // load the general scene that persists between all areas
            if (isLoadingFirstScene)
            {
                Utilities.DebugLog("Load Initial Scene");

                yield return initialScene.SetActive(true);
                SceneManager.SetActiveScene(SceneManager.GetSceneByName("InitialScene"));
            }

            // load all areas that have the code
            for (int i = 0; i < instance.areas.Count; i++)
            {
                if (instance.areas[i].ContainsCode(code))
                {
                    Utilities.DebugLog("Load " + instance.areas[i].name);
                    yield return instance.areas[i].SetActive(true);
                }
            }
            
            // sceneToBeActive comes from MakeSceneActiveWhenAvailable and is applied only when it
            // differs from the active scene.
            if (sceneToBeActive != SceneManager.GetActiveScene())
            {
                SceneManager.SetActiveScene(sceneToBeActive);
            }

            // Captures the settings the new scenes brought in, then restores the old ones so the
            // fades below start from them.
            if (visualTransition)
            {
                ambientLight_New = RenderSettings.ambientLight;
                RenderSettings.ambientLight = ambientLight_Old;

                fog_New = RenderSettings.fog;
                fStart_New = RenderSettings.fogStartDistance;
                fEnd_New = RenderSettings.fogEndDistance;
                fColor_New = RenderSettings.fogColor;
                fMode_New = RenderSettings.fogMode;
                fDensity_New = RenderSettings.fogDensity;

                RenderSettings.fog = fog_Old;
                RenderSettings.fogStartDistance = fStart_Old;
                RenderSettings.fogEndDistance = fEnd_Old;
                RenderSettings.fogColor = fColor_Old;
                RenderSettings.fogMode = fMode_Old;
                RenderSettings.fogDensity = fDensity_Old;
            }

            // for all areas that don't have the code, unload them if needed
            for (int i = 0; i < instance.areas.Count; i++)
            {
                if (!instance.areas[i].ContainsCode(code))
                {
                    Utilities.DebugLog("Unload if needed " + instance.areas[i].name);
                    yield return instance.areas[i].SetActive(false);
                }
            }

            if (isLoadingFirstScene)
            {
                Utilities.DebugLog("Unload Initial Scene");
                yield return initialScene.SetActive(false);
            }

            // Runs after the old groups unload, so their assets can be freed.
            Resources.UnloadUnusedAssets();
            GC.Collect();

            // areaData here is the value set by Awake, a manifest load or a reload; it is zeroed
            // right after.
            LoadAreaEntities(areaData);
            InitializeAudioEvents();

            if (ourLevel)
            {
                ourLevel.LoadDependentLevels();
            }

            if (OnAreaChanged != null)
            {
                OnAreaChanged(code);
            }

            // blank out areaData in case the generated save later on requires blank data
            areaData = 0;

            // AutoSave calls PrepSave, which rebuilds areaData from the entities just started.
            AutoSave();

            if (visualTransition)
            {
                // Ambient light fades over 10 seconds in its own coroutine, alongside the two
                // 1-second fog phases below.
                StartCoroutine(FadeAmbient(ambientLight_Old, ambientLight_New));

                // Phase one thins the old fog: exponential modes lerp density to 0, and linear
                // mode moves start and end to 1000. At 0.5 s, t is 0.5 and density is half its old
                // value; the loop ends once Clamp01 gives exactly 1.
                float t = 0;
                float start = Time.time;
                float dur = 1;
                while (t != 1)
                {
                    t = Mathf.Clamp01((Time.time - start) / dur);
                    if (fMode_Old == FogMode.Exponential || fMode_Old == FogMode.ExponentialSquared)
                    {
                        RenderSettings.fogDensity = Mathf.Lerp(fDensity_Old, 0, t);
                    }
                    else if (fMode_Old == FogMode.Linear)
                    {
                        RenderSettings.fogStartDistance = Mathf.Lerp(fStart_Old, 1000, t);
                        RenderSettings.fogEndDistance = Mathf.Lerp(fEnd_Old, 1000, t);
                    }
                    yield return null;
                }

                // Fog switches to the new on/off state and mode only between the phases, while it
                // is thinned out.
                RenderSettings.fog = fog_New;
                RenderSettings.fogMode = fMode_New;

                // Phase two brings the new fog in from the thinned state and lerps its color from
                // old to new over the same second.
                t = 0;
                start = Time.time;
                while (t != 1)
                {
                    t = Mathf.Clamp01((Time.time - start) / dur);
                    if (fMode_New == FogMode.Exponential || fMode_New == FogMode.ExponentialSquared)
                    {
                        RenderSettings.fogDensity = Mathf.Lerp(0, fDensity_New, t);
                    }
                    else if (fMode_New == FogMode.Linear)
                    {
                        RenderSettings.fogStartDistance = Mathf.Lerp(1000, fStart_New, t);
                        RenderSettings.fogEndDistance = Mathf.Lerp(1000, fEnd_New, t);
                    }
                    RenderSettings.fogColor = Color.Lerp(fColor_Old, fColor_New, t);
                    yield return null;
                }
            }

            if (showSceneList)
            {
                sceneList.UpdateList();
            }

            // The intro plays only after the first load's fades finish.
            if (isLoadingFirstScene)
            {
                introVideo.PlayIntro(ShouldPlayIntroVideo);
            }

            isLoadingFirstScene = false;

            Utilities.DebugLog("Load Area finished " + code + " " + visualTransition);
        }

        /// <summary>
        /// Lerps ambient light from A to B over 10 seconds, one step per frame, ending exactly at
        /// B.
        /// </summary>
        private IEnumerator FadeAmbient(Color A, Color B)
        {
            float t = 0;
            float start = Time.time;
            float dur = 10;
            while (t != 1)
            {
                t = Mathf.Clamp01((Time.time - start) / dur);
                RenderSettings.ambientLight = Color.Lerp(A, B, t);
                yield return null;
            }

            Debug.Log("DONE");
        }

        /// <summary>
        /// Console shortcut for LoadWithData with data 0.
        /// </summary>
        [ConsoleCommand("Load")]
        public static string LoadArea(string area, string level)
        {
            return LoadArea(area, level, 0);
        }

        /// <summary>
        /// Finds the group by name and the level through GetProperLevelname, falling back to the
        /// group's first level name when that is empty. It then stores the reload statics and loads
        /// Intermediary_SceneChange; Awake applies them when it next runs. Returns a message for
        /// the console.
        /// </summary>
        [ConsoleCommand("LoadWithData")]
        public static string LoadArea(string area, string level, int data)
        {
            ContentSceneGroup areaGroup = GetAreaGroup(area);
            if (areaGroup == null)
            {
                return "Area \"" + area + "\" could not be found";
            }

            level = areaGroup.GetProperLevelname(level);

            if (string.IsNullOrEmpty(level))
            {
                level = areaGroup.GetFirstLevelname();
            }

            reloadArea = areaGroup.myCode;
            reloadLevel = level;
            reloadAreaData = data;

            Debug.Log(reloadArea);

            SceneManager.LoadScene("Intermediary_SceneChange");

            return "Loading";
        }

        /// <summary>
        /// Compares against area.ToLower(), so areaNames entries must be lowercase to match.
        /// Returns the first match, or null when there is none or no instance.
        /// </summary>
        public static ContentSceneGroup GetAreaGroup(string area)
        {
            if (!instance)
            {
                return null;
            }

            for (int i = 0; i < instance.areas.Count; i++)
            {
                ContentSceneGroup areaGroup = instance.areas[i];
                for (int j = 0; j < areaGroup.areaNames.Count; j++)
                {
                    if (areaGroup.areaNames[j] == area.ToLower())
                    {
                        return areaGroup;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// First group whose myCode equals code, or null.
        /// </summary>
        public static ContentSceneGroup GetAreaGroup(int code)
        {
            if (!instance)
            {
                return null;
            }

            for (int i = 0; i < instance.areas.Count; i++)
            {
                ContentSceneGroup areaGroup = instance.areas[i];
                if (areaGroup.myCode == code)
                {
                    return areaGroup;
                }
            }

            return null;
        }

        /// <summary>
        /// Writes value+1 into decimal digit slotNumber of slots and keeps the other digits:
        /// slotsBelow holds the lower digits, remainderAbove holds this digit and those below. With
        /// slots 537, slot 1 and value 5: value becomes 6, slotsBelow 7, remainderAbove 37,
        /// valueInPlace 60, result 537-37+60+7 = 567.
        /// </summary>
        public static void SetSlotValue(int slotNumber, int value)
        {
            value++;
            int slotsWhole = instance.slots;

            int slotsBelow = DPAndBelow(slotsWhole, slotNumber);

            int remainderAbove = DPAndBelow(slotsWhole, slotNumber + 1);

            int valueInPlace = (int)Mathf.Pow(10, slotNumber) * value;

            slotsWhole = slotsWhole - remainderAbove + valueInPlace + slotsBelow;

            instance.slots = slotsWhole;
        }

        /// <summary>
        /// value mod 10^place, the digits below that position; 537 with place 2 gives 37.
        /// </summary>
        private static int DPAndBelow(int value, int place)
        {
            return value % ((int)Mathf.Pow(10, place));
        }

        /// <summary>
        /// Reverses SetSlotValue: for 567 and slot 1, 67 / 10 is 6 by integer division, minus 1
        /// gives 5. A slot never written has digit 0 and returns -1.
        /// </summary>
        public static int GetSlotValue(int slotNumber)
        {
            int remainderAbove = DPAndBelow(instance.slots, slotNumber + 1);

            int remainderBelow = (int)Mathf.Pow(10, slotNumber);

            int getPlaceValue = Mathf.FloorToInt(remainderAbove / remainderBelow);

            getPlaceValue--;

            return getPlaceValue;
        }

        /// <summary>
        /// Fixed at 7 slots, seven decimal digits of the int.
        /// </summary>
        public static int SlotCount()
        {
            return 7;
        }

        /// <summary>
        /// Unforced save, written only if some tracked value changed.
        /// </summary>
        public void AutoSave()
        {
            if (autosave)
            {
                SaveGameInternal(false);
            }
        }

        /// <summary>
        /// Console command; forces a write even when nothing changed.
        /// </summary>
        [ConsoleCommand("SaveGame")]
        public static void SaveGame()
        {
            // can't find ContentManager
            if (!instance)
            {
                return;
            }

            instance.SaveGameInternal(true);
        }

        private void SaveGameInternal(bool forceSave)
        {
            // full version can't overwrite demo save
            if (demoMode && hasFullVersion) { return; }

            // can't find current LevelImproved
            if (LevelImproved.current == null)
            {
                return;
            }

            // PrepSave runs before the change test, so the comparison uses fresh level and
            // areaData values.
            PrepSave();

            // excluding whether anything has changed, force save can run on its own AND the main if statement (e.g. as a command instead of autosave command)
            // always try to save if any save-able value has changed
            if (forceSave || area != areaLast || level != levelLast || areaData != areaDataLast || slots != slotsLast)
            {
                StringBuilder sb = new StringBuilder();
                serializer.SaveInto(new List<IEntity>() { this }, sb);

                Debug.Log(sb.ToString());

                SaveSystem.SaveUserData(sb.ToString());

                // Recording what was written makes later autosaves no-ops until something changes.
                areaLast = area;
                levelLast = level;
                areaDataLast = areaData;
                slotsLast = slots;
            }

            // reset entity values to default (temporary)

            areaData = 0;
        }

        /// <summary>
        /// Loads the user save through LoadEntity, then loads the userSaveDefault text over it when
        /// no save exists or the loaded version is neither -1 nor BUILD_VERSION. EntityStart then
        /// marks the result as saved.
        /// </summary>
        private void LoadManifest()
        {
            string fromFile = SaveSystem.LoadUserData();
            if (!string.IsNullOrEmpty(fromFile))
            {
                serializer.Load_Immediate_WithData(fromFile, LoadEntity);
            }

            // if save file contents are wrong or from newer version OR nothing is returned by load, load default save in resources
            if (string.IsNullOrEmpty(fromFile) || (version != -1 && version != BUILD_VERSION))
            {
                serializer.Load_Immediate_WithData(userSaveDefault.text, LoadEntity);
            }

            EntityStart();
        }

        /// <summary>
        /// With three entities and data 5, bin is "101": i=0 maps to ePos 2 and i=2 to ePos 0, so
        /// entities 0 and 2 are completed and 1 is not. bin has no leading zeros, so higher
        /// entities keep their state, and bits past the entity count are ignored. Every entity gets
        /// EntityStart before any gets EntityAfterStart.
        /// </summary>
        private void LoadAreaEntities(int data)
        {
            // not default values, use the data to setup savable entities
            if (data != 0)
            {
                string bin = Convert.ToString(data, 2); // convert base 10 to base 2 to get binary string

                for (int i = 0; i < bin.Length; i++)
                {
                    // match up entity with bit position
                    int ePos = bin.Length - 1 - i;
                    if(ePos < currentEntities.Count)
                    {
                        // bits are always in the correct COUNT position, but may be one less since trailing zeros are removed by InT32
                        currentEntities[ePos].SetCompleted((bin[i] == '1') ? true : false, false);
                    }                   
                }
            }

            for (int i = 0; i < currentEntities.Count; i++)
            {
                currentEntities[i].EntityStart();
            }

            for (int i = 0; i < currentEntities.Count; i++)
            {
                currentEntities[i].EntityAfterStart();
            }
        }

        private void InitializeAudioEvents()
        {
            for (int i = 0; i < audioEvents.Count; i++)
            {
                audioEvents[i].Initialize();
            }
        }

        /// <summary>
        /// Inverse of LoadAreaEntities: the string runs from the last entity down, so entity i
        /// becomes bit i. Completed entities 0 and 2 of three give "101", which is 5; no entities
        /// give 0.
        /// </summary>
        private int CurrentEntitiesToData()
        {
            if (currentEntities.Count > 0)
            {
                StringBuilder builder = new StringBuilder();

                // must add entities in REVERSE order since extra 0s dissapear
                for (int i = currentEntities.Count - 1; i >= 0; i--)
                {
                    builder.Append((currentEntities[i].Completed) ? 1 : 0);
                }

                return Convert.ToInt32(builder.ToString(), 2); // convert base 2 to base 10
            }
            return 0;
        }

        #region Manager Stuff

        /// <summary>
        /// Callback passed to Load_Immediate_WithData: returns this for ContentManager entries and
        /// stores their info, and null for any other type.
        /// </summary>
        public IEntity LoadEntity(EntityInfo info)
        {
            IEntity entity = null;

            if (info.type == EntityType.ContentManager)
            {
                entity = this;
                Info = info;
            }

            return entity;
        }

        /// <summary>
        /// Appends in list order, which fixes each entity's bit in areaData.
        /// </summary>
        public void AddSavableEntities(List<GameObject> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                currentEntities.Add(entities[i].GetComponent<IEntitySimple>());
            }
        }

        public void AddAudioEvents(List<SendParameterEvents> events)
        {
            for (int i = 0; i < events.Count; i++)
            {
                audioEvents.Add(events[i].GetComponent<SendParameterEvents>());
            }
        }

        #endregion

        /// <summary>
        /// On quit, either resets the save to the default text or forces a save of the current
        /// state, which SaveGameInternal can still skip through its early returns.
        /// </summary>
        public void OnApplicationQuit()
        {
            if (clearUserSaveOnQuit)
            {
                SaveSystem.SaveUserData(instance.userSaveDefault.text);
            }
            else
            {
                SaveGameInternal(true);
            }
        }
    }
}
