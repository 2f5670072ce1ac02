/*
 * Manages a loadable level: a static registry of enabled levels, which level and sign group are
 * current, and each level's props, sign groups, links, non-reset zones and physics lookups.
 * Loading reads a ".dat" file through SaveSystem.Serializer, sometimes merged with a ".save" file,
 * and passes CreateProp as the factory. Each created entity is sorted into the collections by
 * AddToGroups, then start and after-start passes run over sign groups before props. SetActiveLevel
 * switches the current level, toggles prop activation and calls LoadDependentLevels, which unloads
 * levels that are not dependencies and loads those that are. Unload returns props to the Resource
 * pool, clears every collection and resets the current level when it was this one.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using System.Collections;
using Rewired;
using System;

namespace AlriVex
{
	public class LevelImproved : MonoBehaviour
	{
		/// <summary>
		/// Raised at the end of CreateNewLevel, LoadSlow, LoadImmediate and LoadWith, after status
		/// is set to loaded. It is static, so subscribers hear about every level.
		/// </summary>
		public static event OnLevelEventHandler OnLevelLoadFinished;
		/// <summary>
		/// Raised by Unload before the status changes and before any prop is freed, so handlers can
		/// still read the level's entities.
		/// </summary>
		public static event OnLevelEventHandler OnLevelUnloadPrepare;
		/// <summary>
		/// Raised by SetActiveLevel only when the current level actually changes, after
		/// currentSignGroup has been resolved.
		/// </summary>
		public static event OnLevelEventHandler OnActiveLevelChanged;
		/// <summary>
		/// Instance event fired on the new current level, right after the static
		/// OnActiveLevelChanged.
		/// </summary>
		public event OnEventHandler OnActiveLevelSet;
		public event OnPropEventHandler OnPropInteract;

		public delegate void CallbackDelegate();
		public delegate void OnPropEventHandler(Prop prop);
		public delegate void OnLevelEventHandler(LevelImproved level);
		public delegate void OnEventHandler();

		/// <summary>
		/// Unload returns early only for unloaded. LoadDependentLevels unloads only loaded levels
		/// and loads only unloaded ones, so a level in loading or unloading is skipped by both
		/// passes.
		/// </summary>
		public enum Status
		{
			unloaded = 0,
			unloading = 1,
			loaded = 2,
			loading = 3,
		}

		/// <summary>
		/// Returns an empty string when no level is current.
		/// </summary>
		[ConsoleCommand("CurrentLevel")]
		public static string CurrentLevelName()
		{
			if(current)
				return current.filename;
			else
				return string.Empty;
		}
		
		[Range(1, 3)]
		public int colliderLayer = 1;	//Allows two layers to seperate actionables from the bg

		/// <summary>
		/// When true, CreateProp records each GUID against this level's filename in usedGUIDs and
		/// logs an error when a GUID already belongs to another level.
		/// </summary>
		public static bool checkForDuplicateGUIDs = false;

		[ReadOnly]
		public int formatVersion;
		[ReadOnly]
		public string hash;
		[ReadOnly]
		public bool wasLoadedWithSave;

		public string filename;
		public bool autoCamAnchor;
		public bool disablePuzzlemode;
		public bool useExactPositionForOptionsMenu;
		public Player_SkinType playerSkin;
		public bool spawnIconEnabled = true;
		public bool usePuzzleModeAudio = true;
		/// <summary>
		/// Created in Start as a child named "Anchor". GetPuzzleCamAnchor and SetPuzzleCamAnchorPos
		/// move it, so they rely on Start having run.
		/// </summary>
		Transform anchor;
		public static bool useSignYard = true;
		/// <summary>
		/// Static cursor shared by all levels. GetSignYardSpot moves it upward after each request.
		/// </summary>
		public static Vector3 signYardPoint = new Vector3(200f, 100f, 0);
		public static float signYardPadding = 2.5f;

		[HideInInspector]
		public Spawn spawn;
		[Tooltip("Having this checked will stop other levels from loading and unloading this level. This level will also not load or unload any levels. Will need to manually load and unload this level.")]
		public bool manuelLoadingOnly;
		/// <summary>
		/// Consulted by IsDependent when LoadDependentLevels decides which levels stay loaded.
		/// </summary>
		public ContentData[] dependentLevels;

		[ReadOnly]
		public Status status;

		[HideInInspector]
		public List<string> ignoredGUIDS;

		/// <summary>
		/// These lists are replaced, not emptied, by Clear. Entities, ChangedEntities and the
		/// render, reset and activation loops all read them.
		/// </summary>
		List<Prop> propEntities = new List<Prop>();
		List<SignGroup> signGroups = new List<SignGroup>();
		List<LinkPuzzle> linkEntities = new List<LinkPuzzle>();
		List<NonResetZone> nonResetZones = new List<NonResetZone>();

		public static bool showLevelStats;

		/// <summary>
		/// Keyed by the instance ID of each collider's GameObject and filled by AddToGroups.
		/// Dictionary.Add throws if the same collider is registered twice.
		/// </summary>
		public Dictionary<int, StaticObject> SOCollisionLookup = new Dictionary<int, StaticObject>(0);
		public Dictionary<int, DynamicObject> DOCollisionLookup = new Dictionary<int, DynamicObject>(0);
		[HideInInspector]
		public List<DynamicObject> DOCollisionList = new List<DynamicObject>();
		[HideInInspector]
		public List<DynamicObject> DOUpdateList = new List<DynamicObject>();
		
		
		/// <summary>
		/// Contains enabled levels with a non-empty filename, kept in step by OnEnable and
		/// OnDisable.
		/// </summary>
		public static List<LevelImproved> levelList = new List<LevelImproved>(0);

		[HeaderAttribute("Save")]
		[Tooltip("Having this checked will always load this level with it's savefile. The completed state of this puzzle will have no effect.")]
		public bool alwaysLoadSaveFile;
		public bool useSaveFileWhenCompleted = true;
		/// <summary>
		/// Backs the Completed property. Without it, Completed reads false and setting it only logs
		/// a warning.
		/// </summary>
		public IEntitySimple savable;

		/// <summary>
		/// Read by GetAlternateSpawnFilename. A non-empty alternateSpawn_String takes precedence
		/// over this reference.
		/// </summary>
		public LevelImproved alternateSpawn;
		public string alternateSpawn_String;
		public bool useAltSpawnWhenCompleted;

		/// <summary>
		/// Static state shared by every level. LevelDepth, the camera spawn getters and the console
		/// CreateProp read currentSignGroup, whichever instance they are called on.
		/// </summary>
		public static LevelImproved current;
		public static SignGroup currentSignGroup;
		public static LevelImproved approachingLevel;

		/// <summary>
		/// Maps each GUID to the filename of the level that first created it. Entries are only
		/// added, so a GUID stays tied to that first level.
		/// </summary>
		static Dictionary<string, string> usedGUIDs = new Dictionary<string, string>();

		/// <summary>
		/// True once a Spawn entity has been registered through AddToGroups.
		/// </summary>
		public bool Verified
		{
			get
			{
				if (spawn != null)
					return true;
				else
				{
					return false;
				}
			}
		}

		public bool Completed
		{
			get
			{
				if (savable)
					return savable.Completed;

				return false;
			}

			set
			{
				if (savable)
				{
					savable.SetCompleted(value, true);
				}
				else
					Debug.LogWarning("No savable object assigned to " + filename);
			}
		}
		

		public bool IsCurrent
		{
			get
			{
				return current == this;
			}
		}

		public List<Prop> Props
		{
			get
			{
				return propEntities;
			}
		}

		/// <summary>
		/// Builds a fresh list on each call: all sign groups first, then the props ordered by their
		/// parent GUID string in descending order.
		/// </summary>
		public List<IEntity> Entities
		{
			get
			{

				List<IEntity> objectsToSave = new List<IEntity>(signGroups.Cast<IEntity>());
				objectsToSave.AddRange(propEntities.OrderByDescending(x=>x.info.parent.Value).Cast<IEntity>().ToList());

				return objectsToSave;
			}
		}

		/// <summary>
		/// All sign groups plus only the props whose CanSaveMidGame returns true. Save writes this
		/// list when writing a ".save" file.
		/// </summary>
		public List<IEntity> ChangedEntities
		{
			get
			{
				List<IEntity> objectsToSave = new List<IEntity>();

				objectsToSave = signGroups.Select(x => x as IEntity).ToList();
				objectsToSave.AddRange(propEntities.Where(x => x.CanSaveMidGame()).Select(x => x as IEntity).ToList());

				return objectsToSave;
			}
		}

		/// <summary>
		/// Requires the static currentSignGroup to be set; with none set, reading it throws.
		/// </summary>
		public float LevelDepth
		{
			get
			{
				return currentSignGroup.GetDepth();
			}
		}

		/// <summary>
		/// Subtracts the current sign group's camera offset from the player's quad position. For
		/// example, player (10,5,0) with offset (0,0,-8) gives (10,5,8).
		/// </summary>
		public Vector3 GetCameraPosition_Spawn
		{
			get
			{
				Vector3 playerPosOnLevel = PlayerMotorBest.GetPosition_Quad() - currentSignGroup.signGroupData.camConfig.offset;
				return playerPosOnLevel;
			}
		}

		public Vector3 GetCameraRotation_Spawn
		{
			get
			{
				return currentSignGroup.signGroupData.camConfig.rot;
			}
		}

		public int SignGroupCount
		{
			get
			{
				return signGroups.Count;
			}
		}

		/// <summary>
		/// Does nothing for the current level. Otherwise it forwards to the level's Hub component,
		/// if it has one, without changing current.
		/// </summary>
		public static void ApproachingLevel(LevelImproved level)
		{
			if (level != current)
			{
				Hub h = level.GetComponent<Hub>();

				if (h)
					h.ActiveLevelSet();
			}
		}

		/// <summary>
		/// Enters at the sign group named by the level's spawn, so the level must have a registered
		/// Spawn.
		/// </summary>
		public static void SetActiveLevel(LevelImproved level, bool activate)
		{
			SetActiveLevel(level, level.spawn.ToSpawn_SignGUID, activate);
		}

		/// <summary>
		/// When the level changes, the old level's props are deactivated before the new ones are
		/// activated, the player is set up on first spawn, dependencies are loaded, and then the
		/// sign group and events follow. When the level is unchanged, only the sign group switches.
		/// </summary>
		public static void SetActiveLevel(LevelImproved levelToChange, string signGroupGuid, bool activate)
		{
			if (levelToChange == null || signGroupGuid == null)
			{
				Debug.LogError("Can't set active level because level or signgroup is empty");
				return;
			}

			if (current != levelToChange || current == null)
			{
				if (current != null && activate)
					current.DeactivateProps();

				current = levelToChange;

				if (activate)
					current.ActivateProps();

				// Runs only on the first spawn. The skin comes from ContentManager when present,
				// otherwise the male default. A hat index of -1 means no hat is worn.
				if (activate && GameManager.GetGameState() == GameState.notSpawned)
				{
					Player_SkinType skinType;

					if (ContentManager.instance)
						skinType = ContentManager.PlayerSkin;
					else
						skinType = Player_SkinType.PlayerSkin_Male;

					PlayerMotorBest.SetPlayerSkin(skinType, false);

					if (ContentManager.instance)
					{
						int hatIndex = ContentManager.HatCurrent;

						if (hatIndex != -1)
						{
							Player_Skin skin = PlayerMotorBest.GetPlayerSkin();
							skin.WearHat(hatIndex);
						}
					}

					GameManager.SetGameState(GameState.playing);
				}

				// Runs after current is reassigned. LoadDependentLevels skips its own level, so
				// the new current is never unloaded here, while a previous current that is not a
				// dependency is.
				current.LoadDependentLevels();

				// Becomes null when the GUID is not found in the new level.
				currentSignGroup = current.GetSignGroup(signGroupGuid);

				if(OnActiveLevelChanged!=null)
					OnActiveLevelChanged(current);

				if (current.OnActiveLevelSet != null)
					current.OnActiveLevelSet();
			}
			else
			{
				// Only this path calls OnEntered on the sign group; the level-switch path assigns
				// currentSignGroup directly.
				current.ChangeSignGroup(signGroupGuid);
			}
		}



		/// <summary>
		/// Skips destroyed or not-loaded levels and renders every sign group of the rest.
		/// </summary>
		public static void RenderAll()
		{
			for (int i = 0; i < levelList.Count; i++)
			{

				LevelImproved lvl = levelList[i];

				if (!lvl || lvl.status != Status.loaded)
					continue;

				for (int b = 0; b < lvl.signGroups.Count; b++)
				{
					lvl.signGroups[b].RenderNow();
				}
			}
		}

		public static int GetLevelCount()
		{
			return levelList.Count;
		}

		/// <summary>
		/// Linear search through levels in registry order; the first prop with a matching GUID
		/// wins.
		/// </summary>
		public static Prop GetPropInAllLevels(string guid)
		{
			for (int i = 0; i < levelList.Count; i++)
			{
				LevelImproved lvl = levelList[i];

				for (int w = 0; w < lvl.propEntities.Count; w++)
				{
					if (lvl.propEntities[w].info.guid == guid)
						return lvl.propEntities[w];
				}
			}

			return null;
		}

		/// <summary>
		/// Returns a point vertically centred for the rect and then advances the shared cursor.
		/// Starting at y 100, a rect of height 4 returns y 102 and moves the cursor to 106.5. A
		/// following rect of height 2 then returns y 107.5.
		/// </summary>
		public static Vector3 GetSignYardSpot(Rect rect)
		{
			Vector3 pos = signYardPoint + new Vector3(0,rect.height / 2f,0);
			signYardPoint.y += rect.height + signYardPadding;

			return pos;
		}

		/// <summary>
		/// Picks the level whose transform is nearest the point, loads it immediately and spawns
		/// into it, which makes it current.
		/// </summary>
		public static void InitializeLevels(Vector3 spawn)
		{
			LevelImproved lvl = GetLevel(spawn);

			if (lvl != null)
				lvl.Load(true, true);
		}

		public static void InitializeLevels(string filename)
		{
			LevelImproved lvl = GetLevel(filename);

			if (lvl != null)
				lvl.Load(true, true);
		}

		/// <summary>
		/// Returns the first level whose filename matches exactly, or null.
		/// </summary>
		public static LevelImproved GetLevel(string filename)
		{
			LevelImproved closestLevel = null;
			for (int i = 0; i < levelList.Count; i++)
			{
				if (levelList[i].filename == filename)
				{
					closestLevel = levelList[i];
					break;
				}
			}

			return closestLevel;
		}

		/// <summary>
		/// A distance of -1 marks "no candidate yet". Ties keep the earlier level, and an empty
		/// registry returns null.
		/// </summary>
		public static LevelImproved GetLevel(Vector3 point)
		{
			float minDistance = -1;
			LevelImproved closestLevel = null;
			for (int i = 0; i < levelList.Count; i++)
			{
				float dist = Vector3.Distance(point, levelList[i].transform.position);

				if (minDistance == -1 || dist < minDistance) //take first as default
				{
					minDistance = dist;
					closestLevel = levelList[i];
				}
			}

			return closestLevel;
		}

		public void Start()
		{
			if (anchor == null)
			{
				anchor = new GameObject("Anchor").transform;
				anchor.transform.SetParent(transform);
			}
		}

		public void OnEnable()
		{
			// A level registers only if its filename is already set when it is enabled. Init alone
			// does not add it to the list.
			if (!string.IsNullOrEmpty(filename) && !levelList.Contains(this))
			{
				levelList.Add(this);
			}
		}

		public void OnDisable()
		{
			if (!string.IsNullOrEmpty(filename) && levelList.Contains(this))
			{
				levelList.Remove(this);
			}
		}

		/// <summary>
		/// Checks each ContentData entry in turn. An empty dependentLevels array makes every other
		/// level a non-dependency.
		/// </summary>
		bool IsDependent(string filename)
		{
			for (int i = 0; i < dependentLevels.Length; i++)
			{
				if (dependentLevels[i].ContainsLevelName(filename))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Sets the GameObject name and filename to the same value. The loaders pass filename back
		/// in, so it is simply re-applied.
		/// </summary>
		public void Init(string name)
		{
			this.name = name;
			this.filename = name;
		}

		/// <summary>
		/// Assigns new collections instead of clearing the old ones, so lists already returned by
		/// Props or GetSignGroups keep their old contents.
		/// </summary>
		public void Clear()
		{
			propEntities = new List<Prop>();
			signGroups = new List<SignGroup>();
			nonResetZones = new List<NonResetZone>();
			linkEntities = new List<LinkPuzzle>();
			spawn = null;

			SOCollisionLookup = new Dictionary<int, StaticObject>();
			DOCollisionLookup = new Dictionary<int, DynamicObject>();

			DOUpdateList = new List<DynamicObject>(0);
			DOCollisionList = new List<DynamicObject>(0);
		}

		/// <summary>
		/// Does nothing when a ".dat" for this filename already exists. It builds a root sign group
		/// with parent "-1", then bounds and a spawn under it. The sign group must come first,
		/// because AddToGroups finds each child's parent through GetSignGroup.
		/// </summary>
		public void CreateNewLevel(CallbackDelegate levelLoadedCallback)
		{
			string fullFilename = SaveSystem.FindFilePath(filename, ".dat");

			if (!string.IsNullOrEmpty(fullFilename))
			{
				Debug.Log("level already exists");
				return;
			}

			status = Status.loading;
			Init(filename);

			SignGroup sg = (SignGroup)CreateProp(EntityType.SignGroup, "-1");
			sg.positionDefault = new Property<Vector3>(Vector3.zero); //Editor set in level file, convienient

			Prop bounds = (Prop)CreateProp(EntityType.SignGroupBounds, sg.info.guid);
			bounds.positionDefault = new Property<Vector3>(Vector3.zero);
			bounds.rotationDefault = new Property<Vector3>(Vector3.zero);

			Prop spn = (Prop)CreateProp(EntityType.Spawn, sg.info.guid);
			spn.positionDefault = new Property<Vector3>(Vector3.zero);
			spn.rotationDefault = new Property<Vector3>(Vector3.zero);

			EntityStart_Immediate();
			EntityAfterStart_Immediate();

			status = Status.loaded;

			if (OnLevelLoadFinished != null)
				OnLevelLoadFinished(this);

			if (levelLoadedCallback != null)
				levelLoadedCallback();
		}

		/// <summary>
		/// Runs the unload pass over the whole registry before the load pass. Levels marked
		/// manuelLoadingOnly are never touched, and dependencies are loaded immediately without
		/// spawning.
		/// </summary>
		public void LoadDependentLevels()
		{
			if (manuelLoadingOnly)
				return;

			for (int i = 0; i < levelList.Count; i++) // Unload levels not within dependency amoung
			{
				LevelImproved lvl = levelList[i];

				if (lvl == this || lvl.manuelLoadingOnly)
					continue;

				if (!IsDependent(lvl.filename) && lvl.status == Status.loaded)
				{
					lvl.Unload();
				}
			}

			for (int i = 0; i < levelList.Count; i++) // Load levels if not already loaded
			{
				LevelImproved lvl = levelList[i];

				if (lvl == this || lvl.manuelLoadingOnly)
					continue;

				if (IsDependent(lvl.filename) && lvl.status == Status.unloaded)
				{
					lvl.Load(true, false);
				}
			}
		}

		/// <summary>
		/// The immediate path can merge a save file. The coroutine path is always started with
		/// loadWithSave false and reads only the ".dat".
		/// </summary>
		public void Load(bool loadImmediate = true, bool spawn = false)
		{
			if (loadImmediate)
			{
				LoadImmediate(spawn);
			}
			else
			{
				StartCoroutine(LoadSlow(false, spawn));
			}
		}

		IEnumerator LoadSlow(bool loadWithSave, bool spawn)
		{
			if (loadWithSave)
			{
				Debug.LogWarning("Load with save functionality isn't implemented!!");
			}

			// With no ".dat" found, the coroutine ends and status stays as it was.
			string fullFilename = SaveSystem.FindFilePath(filename, ".dat");

			if (string.IsNullOrEmpty(fullFilename))
			{
				yield break;
			}

			status = Status.loading;
			Init(filename);

			yield return SaveSystem.Serializer.Load_Slow(fullFilename, CreateProp);
			
			//for some reason has to be slowed again
			yield return EntityStart_Slow();
			// Runs only after every sign group and prop has had EntityStart, matching the order
			// used by the immediate path.
			yield return EntityAfterStart_Slow();

			status = Status.loaded;

			if (OnLevelLoadFinished != null)
				OnLevelLoadFinished(this);

			if (spawn)
				SetActiveLevel(this, true);
		}

		/// <summary>
		/// Returns quietly when no ".dat" exists. A save file is looked up only when
		/// (useSaveFileWhenCompleted &amp;&amp; Completed) || alwaysLoadSaveFile holds. For
		/// example, with alwaysLoadSaveFile false, useSaveFileWhenCompleted true and Completed
		/// false, it does a plain load.
		/// </summary>
		void LoadImmediate(bool spawn)
		{
			string path = SaveSystem.FindFilePath(filename, ".dat");

			if (string.IsNullOrEmpty(path))
			{
				return;
			}

			status = Status.loading;
			Init(filename);

			string saveFile = string.Empty;

			if ((useSaveFileWhenCompleted && Completed) || alwaysLoadSaveFile)
				saveFile = SaveSystem.FindFilePath(filename, ".save");

			if (!string.IsNullOrEmpty(saveFile))
			{
				Debug.Log(filename);
				SaveSystem.Serializer.LoadMerge_WithPath(path, saveFile, CreateProp);
				wasLoadedWithSave = true;
			}
			else
			{
				SaveSystem.Serializer.Load_Immediate(path, CreateProp);
				wasLoadedWithSave = false;
			}

			EntityStart_Immediate();
			EntityAfterStart_Immediate();

			status = Status.loaded;

			if (OnLevelLoadFinished != null)
				OnLevelLoadFinished(this);

			// Spawning happens after OnLevelLoadFinished, so listeners see the level loaded before
			// it becomes current.
			if (spawn)
				SetActiveLevel(this, true);
		}

		/// <summary>
		/// Merges the base ".dat" with the given entity data string. It never activates the level
		/// or spawns the player.
		/// </summary>
		public void LoadWith(string entityData)
		{
			string path = SaveSystem.FindFilePath(filename, ".dat");

			if (string.IsNullOrEmpty(path))
			{
				return;
			}

			status = Status.loading;
			Init(filename);

			SaveSystem.Serializer.LoadMerge_Mix(path, entityData, CreateProp);

			EntityStart_Immediate();
			EntityAfterStart_Immediate();

			status = Status.loaded;

			if (OnLevelLoadFinished != null)
				OnLevelLoadFinished(this);
		}

		[ConsoleCommand("SaveCurrentLevel")]
		public static void SaveCurrentLevel()
		{
			Debug.Log("Save");
			if (current)
				current.Save(true);
		}

		/// <summary>
		/// The static SaveSystem.writingToSaveFile flag is set only for the serializer call. Save
		/// files always go under PathToSave. Level data reuses the found ".dat" path, or falls back
		/// to SaveSystem.Path.
		/// </summary>
		public void Save(bool writeToSaveFile)
		{
			SaveSystem.writingToSaveFile = writeToSaveFile;

			string path;

			if (writeToSaveFile)
			{
				path = SaveSystem.PathToSave + filename + ".save";
			}
			else
			{
				path = SaveSystem.FindFilePath(filename, ".dat");
			}

			if (string.IsNullOrEmpty(path))
			{
				path = SaveSystem.Path + filename + ".dat";
			}

			SaveSystem.Serializer.Save(writeToSaveFile ? ChangedEntities : Entities, path);

			SaveSystem.writingToSaveFile = false;
		}

		public void SaveInto(System.Text.StringBuilder sb, List<EntityType> entityTypes)
		{
			SaveSystem.writingToSaveFile = true;

			// Keeps entities whose type is listed. Link entities are kept only when their
			// CanSaveMidGame returns true.
			List<IEntity> entities = Entities.Where(x => entityTypes.Contains(x.Info.type) && (x.Info.type != EntityType.Link ? true : ((ILevelEntity)x).CanSaveMidGame())).ToList();

			SaveSystem.Serializer.SaveInto(entities, sb);

			SaveSystem.writingToSaveFile = false;
		}

		/// <summary>
		/// Returns early only when already unloaded. Props go back to the pool and sign groups
		/// unload before Clear replaces the collections. When this is current, current and
		/// currentSignGroup are cleared, and the game state becomes notSpawned unless it is FPC.
		/// </summary>
		public void Unload()
		{
			if (status == Status.unloaded)
				return;

			if (OnLevelUnloadPrepare != null)
				OnLevelUnloadPrepare(this);

			status = Status.unloading;

			for (int i = 0; i < propEntities.Count; i++)
			{
				UnloadProp(i);
			}


			for (int i = 0; i < signGroups.Count; i++)
			{
				signGroups[i].Unload();
			}

			if (current == this)
			 {
				current = null;

				currentSignGroup = null;

				if (GameManager.GetGameState() != GameState.FPC)
					GameManager.SetGameState(GameState.notSpawned);
			}

			Clear();
			status = Status.unloaded;
		}

		/// <summary>
		/// Returns the prop to the pool through FreePropOptim and leaves the list untouched, since
		/// Unload replaces the lists afterwards. DestroyProp instead removes the prop from its
		/// groups and destroys it.
		/// </summary>
		void UnloadProp(int index)
		{
			propEntities[index].Activate(false);
			propEntities[index].DestroyProp();
			Resource.FreePropOptim(propEntities[index]);
			propEntities[index].info = null;
		}

		public void RenderLevel(float t)
		{
			for (int i = 0; i < signGroups.Count; i++)
			{
				signGroups[i].Render(t);
			}
		}

		/// <summary>
		/// Among sign groups other than sg whose DepthIndex is lower than sg's, picks the one with
		/// the highest DepthIndex whose quad bounding box passes BoxBWithinBoxA(r). With sg at
		/// depth 5 and matches at depths 2 and 4, it returns the depth-4 group. It returns null
		/// when nothing matches.
		/// </summary>
		public SignGroup GetArea(SignGroup sg, Rect r)
		{
			int closest = -1;
			int count = signGroups.Count;
			for (int i = 0; i < count; i++)
			{
				SignGroup s = signGroups[i];

				if (s != sg && s.signGroupData.DepthIndex < sg.signGroupData.DepthIndex && (closest == -1 || s.signGroupData.DepthIndex > signGroups[closest].signGroupData.DepthIndex) && signGroups[i].GetBoundingBox_Quad().BoxBWithinBoxA(r))
				{
					closest = i;
				}
			}

			if (closest != -1)
				return signGroups[closest];
			else
				return null;
		}

		/// <summary>
		/// Lists the filename, then one "type count" line per entity type found in propEntities.
		/// </summary>
		public string GetReport()
		{
			if(status != Status.loaded)
			{
				return "Level " + filename + " not loaded!";
			}

			Dictionary<EntityType, int> count = new Dictionary<EntityType, int>();

			for (int i = 0; i < propEntities.Count; i++)
			{
				EntityType t = propEntities[i].info.type;

				if (!count.ContainsKey(t))
					count.Add(t, 1);
				else
					count[t]++;
			}

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(filename);
			sb.Append("\r\n");

			foreach (KeyValuePair<EntityType, int> item in count)
			{
				sb.Append(item.Key);
				sb.Append(' ');
				sb.Append(item.Value);
				sb.Append("\r\n");
			}

			return sb.ToString();
		}

		/// <summary>
		/// Counts only links whose IsFullyConnected is true.
		/// </summary>
		public int GetPortalConnectionCount()
		{
			int connections = 0;

			if (linkEntities != null)
			{
				for (int i = 0; i < linkEntities.Count; i++)
				{
					if (linkEntities[i].IsFullyConnected)
						connections++;
				}
			}

			return connections;
		}

		public int LinkCount()
		{
			return linkEntities.Count;
		}

		public LinkPuzzle GetLink(int i)
		{
			return linkEntities[i];
		}

		/// <summary>
		/// Returns DateTime.MinValue when no file with that extension is found.
		/// </summary>
		public DateTime LastModified(string fileExtension)
		{
			DateTime t = DateTime.MinValue;

			string result = SaveSystem.FindFilePath(filename, fileExtension);

			if (!string.IsNullOrEmpty(result))
				t = System.IO.File.GetLastWriteTime(result);

			return t;
		}

		/// <summary>
		/// A non-empty alternateSpawn_String wins over the alternateSpawn reference. With
		/// useAltSpawnWhenCompleted set, the alternate is returned only when Completed is true;
		/// otherwise the level's own filename is returned.
		/// </summary>
		public string GetAlternateSpawnFilename()
		{
			if (!string.IsNullOrEmpty(alternateSpawn_String))
			{
				if (useAltSpawnWhenCompleted)
				{
					if (Completed)
					{
						return alternateSpawn_String;
					}
					else
						return filename;
				}
				else
					return alternateSpawn_String;
			}
			else if (alternateSpawn)
			{
				if (useAltSpawnWhenCompleted)
				{
					if (Completed)
					{
						return alternateSpawn.filename;
					}
					else
						return filename;
				}
				else
					return alternateSpawn.filename;
			}
			else
				return filename;
		}

		public List<SignGroup> GetSignGroups()
		{
			return signGroups;
		}

		public NonResetZone[] GetNonResetZones()
		{
			// Returns a copy, so changes to the array do not affect the level's list.
			return nonResetZones.ToArray();
		}

		public void PropInteracted(Prop prop)
		{
			if (OnPropInteract != null)
				OnPropInteract(prop);
		}

		public bool HasProp(string GUID)
		{
			for (int i = 0; i < propEntities.Count; i++)
			{
				if (propEntities[i].info.guid == GUID)
					return true;
			}

			return false;
		}

		public bool HasProp(EntityType type)
		{
			for (int i = 0; i < propEntities.Count; i++)
			{
				if (propEntities[i].info.type == type)
					return true;
			}

			return false;
		}

		public Prop GetProp(string guid)
		{
			for (int i = 0; i < propEntities.Count; i++)
			{
				if (propEntities[i].info.guid == guid)
					return propEntities[i];
			}

			return null;
		}

		/// <summary>
		/// Scans each sign group's actionProps and keeps the entries typed ElectricPortal.
		/// </summary>
		public List<ElectricPortal> GetElectricPortals()
		{
			List<ElectricPortal> portals = new List<ElectricPortal>();

			for (int i = 0; i < signGroups.Count; i++)
			{
				var sg = signGroups[i];

				for (int w = 0; w < sg.actionProps.Count; w++)
				{
					if (sg.actionProps[w].info.type == EntityType.ElectricPortal)
					{
						ElectricPortal ep = (ElectricPortal)sg.actionProps[w];

						portals.Add(ep);
					}
				}
			}

			return portals;
		}

		public SignGroup GetSignGroup(string guid)
		{
			for (int i = 0; i < signGroups.Count; i++)
			{
				if (signGroups[i].info.guid == guid)
					return signGroups[i];
			}

			return null;
		}

		public int GetSignGroupIndex(SignGroup sg)
		{
			return signGroups.IndexOf(sg);
		}

		/// <summary>
		/// Prefers the current sign group's override, then the first sign group that has one. It
		/// needs currentSignGroup to be set.
		/// </summary>
		public Transform GetOverridenCamAnchor()
		{
			if (currentSignGroup.CamAnchorOverride)
			{
				return currentSignGroup.CamAnchorOverride;
			}
			else
			{
				for (int i = 0; i < signGroups.Count; i++)
				{
					if (signGroups[i].CamAnchorOverride != null)
						return signGroups[i].CamAnchorOverride;
				}
			}

			return null;
		}

		/// <summary>
		/// With autoCamAnchor, the anchor is placed at a sign group's position pulled back by its
		/// camera offset z plus 0.5. It uses the current sign group when this level is current,
		/// otherwise the first one.
		/// </summary>
		public Transform GetPuzzleCamAnchor()
		{
			if (autoCamAnchor)
			{
				Vector3 pos;

				if (IsCurrent)
				{
					pos = currentSignGroup.signGroupData.transform.position;
					pos.z -= currentSignGroup.CameraConfig.offset.z;
				}
				else
				{
					pos = signGroups[0].signGroupData.transform.position;
					pos.z -= signGroups[0].CameraConfig.offset.z;
				}

				pos.z -= 0.5f;

				anchor.position = pos;

				return anchor;
			}
			else
			{
				for (int i = 0; i < signGroups.Count; i++)
				{
					if (signGroups[i].CamAnchorOverride != null)
						return signGroups[i].CamAnchorOverride;
				}

				// Otherwise the camera distance fits the box height into the field of view: z = (h
				// + 0.5) / 2 / tan(FOV / 2). For h 9.5 and FOV 90 that gives 5, so the anchor sits
				// at LevelDepth - 5.
				Rect r = GetBoundingBox();

				float z = (r.height + 0.5f) * 0.5f / Mathf.Tan(CameraFollow.FOV * 0.5f * Mathf.Deg2Rad);
				anchor.position = new Vector3(r.center.x, r.center.y, LevelDepth - z);

				return anchor;
			}
		}

		/// <summary>
		/// Returns the union of all sign group quad rectangles. With no sign groups it returns a
		/// zero-size rect at the origin.
		/// </summary>
		Rect GetBoundingBox()
		{
			float yMax = 0f;
			float yMin = 0f;
			float xMax = 0f;
			float xMin = 0f;

			for (int i = 0; i < signGroups.Count; i++)
			{
				Rect r = signGroups[i].GetBoundingBox_Quad();

				if (i == 0 || r.xMin < xMin)
					xMin = r.xMin;

				if (i == 0 || r.xMax > xMax)
					xMax = r.xMax;

				if (i == 0 || r.yMin < yMin)
					yMin = r.yMin;

				if (i == 0 || r.yMax > yMax)
					yMax = r.yMax;
			}

			return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
		}

		public void HideEditorGraphics(bool value)
		{
			for (int i = 0; i < propEntities.Count; i++)
			{
				Prop p = propEntities[i];
				if (p != null)
					p.HideGraphic(value);
			}
		}

		/// <summary>
		/// Resets sign groups that are not IsSafe, or all of them when fullReset is true. The
		/// player respawns if the current sign group was among them. Links are then reset.
		/// </summary>
		public void ResetProps(bool fullReset = false)
		{
			bool pIsInCurrentSign = false;

			for (int i = 0; i < signGroups.Count; i++)
			{
				SignGroup sg = signGroups[i];

				if (fullReset || !sg.IsSafe)
				{
					sg.ResetProps();

					if (currentSignGroup == sg)
						pIsInCurrentSign = true;
				}
			}

			if (pIsInCurrentSign)
				GameManager.SpawnPlayer();

			for (int i = 0; i < linkEntities.Count; i++)
			{
				linkEntities[i].ResetProp();
			}

			//A second pass needed for signgroups that are children of other actionables
			for (int i = 0; i < signGroups.Count; i++)
			{
				signGroups[i].OnAfterReset();
			}
		}

		public void HidePuzzleGraphics(bool value)
		{
			for (int i = 0; i < propEntities.Count; i++)
			{
				Prop p = propEntities[i];
				if (p != null)
					p.HidePuzzleGraphics(value);
			}
		}

		/// <summary>
		/// The GUID must name a sign group of this level, because the result is used without a null
		/// check.
		/// </summary>
		public void ChangeSignGroup(string guid)
		{
			SignGroup sg = GetSignGroup(guid);
			currentSignGroup = sg;

			currentSignGroup.OnEntered();
		}

		public void ChangeSignGroup(SignGroup sg)
		{
			currentSignGroup = sg;

			currentSignGroup.OnEntered();

		}

		public void ActivateProps()
		{
			for (int i = 0; i < propEntities.Count; i++)
			{
				var p = propEntities[i];

				if (p != null)
					p.Activate(true);
			}
		}

		public void DeactivateProps()
		{
			for (int i = 0; i < propEntities.Count; i++)
			{
				var p = propEntities[i];

				if (p != null)
					p.Activate(false);
			}
		}

		public void SetPuzzleCamAnchorPos(Vector3 pos)
		{
			anchor.position = pos;
		}
		
		/// <summary>
		/// Parses the type name case-insensitively and creates the prop under the current sign
		/// group, at the player's position converted to that group's local space.
		/// </summary>
		[ConsoleCommand("CreateProp")]
		public static string CreateProp(string name)
		{
			if (!current)
				return "No active level";

			EntityType type;

			if (Enum.TryParse(name, true, out type))
			{
				Prop p = (Prop)current.CreateProp(type, currentSignGroup.info.guid);

				Vector3 pos = currentSignGroup.transform.InverseTransformPoint(PlayerMotorBest.GetPosition3());

				p.positionDefault = new Property<Vector3>(pos);
				p.rotationDefault = new Property<Vector3>(Vector3.zero);
				
				p.UpdateTransform();

				return "Created Prop: " + p.info.type;
			}

			return "Type doesn't exist";
		}

		/// <summary>
		/// Gives the entity a random 8-character GUID and calls Init after it has been registered
		/// into the groups.
		/// </summary>
		public ILevelEntity CreateProp(EntityType entityType, string parent)
		{
			EntityInfo entityInfo = new EntityInfo { type = entityType, guid = Utilities.RandomString(8), parent = new Property<string>(parent) };

			ILevelEntity lvlEntity = CreateProp(entityInfo);
			lvlEntity.Init();

			return lvlEntity;
		}

		/// <summary>
		/// Factory passed to the serializer. It checks for duplicates, skips ignored GUIDs, takes a
		/// pooled object for the type, assigns info, and registers the entity through AddToGroups
		/// before EntityCreated runs.
		/// </summary>
		public ILevelEntity CreateProp(EntityInfo info)
		{
			if(checkForDuplicateGUIDs)
			{
				string usedFilename;
				usedGUIDs.TryGetValue(info.guid, out usedFilename);

				if (usedFilename != filename)
				{
					if (!string.IsNullOrEmpty(usedFilename))
					{
						Debug.LogError("GUID: " + info.guid + " in \"" + filename + "\" is already being used in \"" + usedFilename + "\"");
					}
					else
					{
						usedGUIDs.Add(info.guid, filename);
					}
				}
			}

			if (ignoredGUIDS.Contains(info.guid))
				return null;

			GameObject prop = Resource.TakePropOptimized(info.type);
			ILevelEntity lvlEntity = prop.GetComponent<ILevelEntity>();

			lvlEntity.Info = info;

			AddToGroups(lvlEntity);

			lvlEntity.EntityCreated(this);

			return lvlEntity;
		}

		/// <summary>
		/// Unlike UnloadProp, this removes the prop from every group and destroys its object. It
		/// then re-initialises PhysicsObjectManager with this level, so the changed collision
		/// lookups are picked up.
		/// </summary>
		public void DestroyProp(Prop prop)
		{
			prop.Activate(false);
			prop.DestroyProp();
			RemoveFromGroups(prop);
			Resource.DestroyProp(prop.gameObject);
			prop.info = null;

			PhysicsObjectManager.instance.Initialize(this);
		}

		/// <summary>
		/// Destroys each prop from sg.Props, then removes the sign group from the list directly and
		/// destroys its GameObject, without calling RemoveFromGroups on it.
		/// </summary>
		public void DestroySignGroup(SignGroup sg)
		{
			if (sg)
			{
				Prop[] props = sg.Props;

				for (int i = 0; i < props.Length; i++)
				{
					DestroyProp(props[i]);
				}

				signGroups.Remove(sg);
				Destroy(sg.gameObject);
			}
			else
				Debug.LogWarning("SignGroup is null");
		}

		/// <summary>
		/// Sign groups always start before props, here and in the after-start passes.
		/// </summary>
		public void EntityStart_Immediate()
		{
			for (int i = 0; i < signGroups.Count; i++)
			{
				signGroups[i].EntityStart();
			}

			for (int i = 0; i < propEntities.Count; i++)
			{
				propEntities[i].EntityStart();
			}
		}

		public void EntityAfterStart_Immediate()
		{
			for (int i = 0; i < signGroups.Count; i++)
			{
				signGroups[i].EntityAfterStart();
			}

			for (int i = 0; i < propEntities.Count; i++)
			{
				propEntities[i].EntityAfterStart();
			}
		}

		/// <summary>
		/// Yields once after the sign groups, then after props at indices 0, 5, 10 and so on.
		/// Twelve props therefore add three more frames.
		/// </summary>
		public IEnumerator EntityStart_Slow()
		{
			for (int i = 0; i < signGroups.Count; i++)
			{
				signGroups[i].EntityStart();
			}

			yield return null;

			for (int i = 0; i < propEntities.Count; i++)
			{
				propEntities[i].EntityStart();

				if (i % 5 == 0)
					yield return null;
			}
		}

		/// <summary>
		/// Yields only once, between the sign groups and the props.
		/// </summary>
		public IEnumerator EntityAfterStart_Slow()
		{
			for (int i = 0; i < signGroups.Count; i++)
			{
				signGroups[i].EntityAfterStart();
			}

			yield return null;

			for (int i = 0; i < propEntities.Count; i++)
			{
				propEntities[i].EntityAfterStart();
			}
		}

		/// <summary>
		/// Only types derived from Prop (not Prop itself, since IsSubclassOf excludes the type) get
		/// their static colliders registered and join propEntities.
		/// </summary>
		public void AddToGroups(ILevelEntity propToSet)
		{
			if (propToSet.GetType().IsSubclassOf(typeof(Prop)))
			{
				Prop prop = (Prop)propToSet;

				StaticObject so = prop.GetComponentInChildren<StaticObject>();

				if (so)
				{
					for (int i = 0; i < so.myCollider.Length; i++)
					{
						SOCollisionLookup.Add(so.myCollider[i].gameObject.GetInstanceID(), so);
					}
				}

				propEntities.Add(prop);
			}

			// Only the first matching branch runs. A second Spawn replaces the earlier one, and
			// the Actionable branch applies only to types not matched above.
			if (propToSet.Info.type == EntityType.SignGroup)
			{
				signGroups.Add((SignGroup)propToSet);
			}
			else if (propToSet.Info.type == EntityType.Spawn)
			{
				spawn = (Spawn)propToSet;
			}
			else if (propToSet.Info.type == EntityType.NonResetZone)
			{
				nonResetZones.Add((NonResetZone)propToSet);
			}
			else if (propToSet.Info.type == EntityType.Link)
			{
				linkEntities.Add((LinkPuzzle)propToSet);
			}
			else if (propToSet.GetType().IsSubclassOf(typeof(Actionable)))
			{
				DynamicObject dynObject = ((Actionable)propToSet).myDynamicObject;

				if (dynObject)
				{
					for (int i = 0; i < dynObject.myCollider.Length; i++)
					{
						DOCollisionLookup.Add(dynObject.myCollider[i].gameObject.GetInstanceID(), dynObject);
					}

					// updateAndMove objects join both lists, updateOnly objects join only the
					// update list, and other modes join neither.
					if (dynObject.updateMode == DynamicObject.UpdateMode.updateAndMove)
					{
						DOCollisionList.Add(dynObject);
						DOUpdateList.Add(dynObject);
					}
					else if (dynObject.updateMode == DynamicObject.UpdateMode.updateOnly)
					{
						DOUpdateList.Add(dynObject);
					}
				}
			}

			// A parent of "-1" marks a root entity. PuzzleCamAnchor and NonResetZone are never
			// attached. The parent sign group must already be registered, or GetSignGroup returns
			// null here.
			if (propToSet.Info.parent.Value != "-1" && propToSet.GetType() != typeof(PuzzleCamAnchor) && propToSet.GetType() != typeof(NonResetZone)) //Make sure it's not the mainSignGroup or a PuzzleCamAnchor
			{
				var sg = GetSignGroup(propToSet.Info.parent.Value);

				sg.AddProp((Prop)propToSet);
			}
		}

		/// <summary>
		/// Mirrors AddToGroups step by step. Removing a spawn clears the spawn field whichever
		/// spawn it held.
		/// </summary>
		public void RemoveFromGroups(ILevelEntity propToRemove)
		{
			if (propToRemove.GetType().IsSubclassOf(typeof(Prop)))
			{
				Prop prop = (Prop)propToRemove;
				StaticObject so = prop.GetComponentInChildren<StaticObject>();

				if (so)
				{
					for (int i = 0; i < so.myCollider.Length; i++)
					{
						SOCollisionLookup.Remove(so.myCollider[i].gameObject.GetInstanceID());
					}
				}

				propEntities.Remove(prop);
			}

			if (propToRemove.Info.type == EntityType.SignGroup)
			{
				signGroups.Remove((SignGroup)propToRemove);
			}
			else if (propToRemove.Info.type == EntityType.Spawn)
			{
				spawn = null;
			}
			else if (propToRemove.Info.type == EntityType.NonResetZone)
			{
				nonResetZones.Remove((NonResetZone)propToRemove);
			}
			else if (propToRemove.Info.type == EntityType.Link)
			{
				linkEntities.Remove((LinkPuzzle)propToRemove);
			}
			else if (propToRemove.GetType().IsSubclassOf(typeof(Actionable)))
			{
				DynamicObject dynObject = ((Actionable)propToRemove).myDynamicObject;

				if (dynObject)
				{
					for (int i = 0; i < dynObject.myCollider.Length; i++)
					{
						DOCollisionLookup.Remove(dynObject.myCollider[i].gameObject.GetInstanceID());
					}

					if (dynObject.updateMode == DynamicObject.UpdateMode.updateAndMove)
					{
						DOCollisionList.Remove(dynObject);
						DOUpdateList.Remove(dynObject);
					}
					else if (dynObject.updateMode == DynamicObject.UpdateMode.updateOnly)
					{
						DOUpdateList.Remove(dynObject);
					}
				}
			}

			if (propToRemove.Info.parent.Value != "-1" && propToRemove.GetType() != typeof(PuzzleCamAnchor) && propToRemove.GetType() != typeof(NonResetZone)) //Make sure it's not the mainSignGroup or a PuzzleCamAnchor
			{
				var sg = GetSignGroup(propToRemove.Info.parent.Value);

				sg.RemoveProp((Prop)propToRemove);
			}
		}

		/// <summary>
		/// Only stores the flag in showLevelStats.
		/// </summary>
		[ConsoleCommand("ShowLevelStats")]
		public static void ShowLevelStats(bool value)
		{
			showLevelStats = value;
		}
	}
}
