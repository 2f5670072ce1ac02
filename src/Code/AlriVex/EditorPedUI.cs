/*
 * Drives the level editor's UI and connects it to EditorPed. Awake registers a static instance and
 * starts a coroutine that, one frame later, uses reflection to map prop types to their
 * CustomPedEditor subclasses, sets the canvas groups and fills the prop and level lists. While
 * enabled it listens to EditorPed events, creates a new inspector editor for each selected prop
 * and forwards moves, rotations and selection vetoes to it. Level browsing keeps a cache of the
 * current folder, its subfolders and its .dat files; CacheFolderStructure fills it, GetFileList
 * turns it into list entries, and SelectLevelListItem acts on a clicked entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace AlriVex
{
    public class EditorPedUI : MonoBehaviour
    {
        [SerializeField]
        public EditorPed editor;

        [SerializeField]
        public Canvas canvas;

        [SerializeField]
        public CanvasGroup editorGroup;
        [SerializeField]
        public CanvasGroup playGroup;
        [SerializeField]
        public CanvasGroup levelLoadedGroup;



        /// <summary>
        /// Set in Awake to the last instance that woke.
        /// </summary>
        public static EditorPedUI instance;

        private void Awake()
        {
            instance = this;

            // Setup runs in a coroutine, so it starts one frame after Awake.
            StartCoroutine(InitWait());
        }

        /// <summary>
        /// Editor for the current selection. It stays null until the first OnPropSelected, which is
        /// why the forwarding methods check it.
        /// </summary>
        public CustomPedEditor selectedPropEditor;

        [SerializeField]
        private ScrollList levelScrollList;
        [SerializeField]
        private ScrollList propScrollList;
        [SerializeField]
        private ScrollList signGroupList;

        [SerializeField]
        private PropInspector propInspector;
        [SerializeField]
        private Text activePropText;

        /// <summary>
        /// Null until InitWait has passed its first frame, so OnPropSelected depends on that delay
        /// having elapsed.
        /// </summary>
        public Dictionary<Type, Type> customEditors;
        public IEnumerator InitWait ()
        {
            yield return null;

            customEditors = CacheCustomEditors();

            EnableEditorGroup(true);
            EnablePlayGroup(false);
            EnableLevelLoadedGroup(false);

            // Starts the prop list on the Static group; SetPropList switches groups later.
            propScrollList.PopulateList(Resource.GetPrefabList(subGroupID.Static).ToList(), SetActiveProp);

            // Browsing starts at SaveSystem.Path. If that folder is missing, nothing is cached and
            // GetFileList returns an empty list.
            CacheFolderStructure( SaveSystem.Path );

            levelScrollList.PopulateList(GetFileList(), SelectLevelListItem);

        }

        void OnEnable ()
        {
            // Subscribed here and removed in OnDisable in matching pairs, so a disabled UI gets no
            // callbacks and re-enabling does not subscribe twice.
            editor.OnPropSelected += OnPropSelected;
            editor.OnPropMoved += OnPropMoved;
            editor.OnPropRotate += OnPropRotate;
            editor.OnLevelLoaded += OnLevelLoaded;
            editor.OnLevelPlay += OnLevelPlay;
        }

        void OnDisable ()
        {
            editor.OnPropSelected -= OnPropSelected;
            editor.OnPropMoved -= OnPropMoved;
            editor.OnPropRotate -= OnPropRotate;
            editor.OnLevelLoaded -= OnLevelLoaded;
            editor.OnLevelPlay -= OnLevelPlay;
        }

        Dictionary<Type,Type> CacheCustomEditors ()
        {
            // Finds classes in this assembly's AlriVex namespace that carry PedEditorDrawer
            // directly, ignoring inherited attributes.
            Type[] types = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.Namespace == "AlriVex" && t.IsClass && t.IsDefined(typeof(PedEditorDrawer), false)).ToArray();
            Dictionary<Type, Type> dict = new Dictionary<Type, Type>(types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                // Keyed by the attribute's prop type, so two editors naming the same type make
                // Dictionary.Add throw.
                dict.Add((types[i].GetCustomAttributes(typeof(PedEditorDrawer), false).OfType<PedEditorDrawer>().First().type), types[i]);
            }
            return dict;
        }

        /// <summary>
        /// Clones the template, activates the copy and parents it beside the template; passing
        /// false keeps the copy's local transform values.
        /// </summary>
        public static GameObject CreateTemplate(GameObject template)
        {
            GameObject o = UnityEngine.Object.Instantiate(template);
            o.SetActive(true);
            o.transform.SetParent(template.transform.parent, false);
            return o;
        }

        public void SetPropList (string group)
        {
            // The group string must exactly match a subGroupID name, or Enum.Parse throws.
            propScrollList.PopulateList(Resource.GetPrefabList((subGroupID)Enum.Parse(typeof(subGroupID), group)).ToList(), SetActiveProp);
        }


        public void SetActiveProp(string name)
        {
            activePropText.text = "Shift-Click: " + name;

            editor.SetActiveProp(name);
        }

        public void SetSelectedProp (Prop p)
        {
            editor.SetSelectedProp(p);
        }

        /// <summary>
        /// Marker entry that GetFileList puts first whenever the current folder has a parent.
        /// </summary>
        public const string PARENT_DIRECTORY = "...";

        public DirectoryInfo[] currentDirectories;
        public FileInfo[] currentFiles;
        public DirectoryInfo currentDirectory;
        public string rootDirectoryName;
        public string currentFileName;

        public void SelectLevelListItem (string name)
        {
            // Entries are checked in order: a matching .dat file loads the level, then the parent
            // marker, then a subfolder name.
            if (currentFiles.Any(x => x.Name == name)) // Loading a level file
            {
                editor.LoadLevel(name);
            }
            else if (name.Contains(PARENT_DIRECTORY))
            {
                // Moves up one level, then rebuilds the list from the new cache.
                CacheFolderStructure(currentDirectory.Parent);
                levelScrollList.PopulateList(GetFileList(), SelectLevelListItem);
            }
            else
            {
                // Otherwise we just re show the directories and files
                for (int i = 0; i < currentDirectories.Length; i++)
                {
                    // Only the first folder with an exactly matching name is entered.
                    if (currentDirectories[i].Name == name)
                    {
                        CacheFolderStructure( currentDirectories[i] );
                        levelScrollList.PopulateList(GetFileList(), SelectLevelListItem);
                        break;
                    }
                }
            }
        }

        public void RemoveSelectedSignGroup ()
        {
            editor.RemoveSelectedSignGroup();
        }

        public void OnPropMoved ()
        {
            if (selectedPropEditor != null)
            {
                selectedPropEditor.OnPropMoved();
            }
        }

        public void OnPropRotate ()
        {
            if (selectedPropEditor != null)
            {
                selectedPropEditor.OnPropRotate();
            }
        }

        /// <summary>
        /// Lets the current editor veto a selection change; with no editor, any change is allowed.
        /// </summary>
        public bool CanChangeSelection (Prop p)
        {
            bool valid = true;
            if (selectedPropEditor != null)
            {
                valid = selectedPropEditor.CanChangeSelected(p);
            }
            return valid;
        }

        public void OnPropSelected (Prop p)
        {
            // The lookup uses the exact runtime type, so a subclass of a registered prop type gets
            // the base editor.
            if (customEditors.TryGetValue(p.GetType(), out Type type))
            {
                // A new editor is made for every selection, so per-editor state such as link mode
                // does not carry over.
                CustomPedEditor cEditor = (CustomPedEditor)Activator.CreateInstance(type);
                cEditor.Initialize(p, propInspector, this);

                selectedPropEditor = cEditor;
            }
            else
            {
                CustomPedEditor cEditor = new CustomPedEditor();
                cEditor.Initialize(p, propInspector, this);

                selectedPropEditor = cEditor;
            }

        }

        public delegate void Callback();
        public delegate void Callback_Int (int value);
        public delegate void Callback_Bool (bool value);
        public delegate void Callback_String (string data);

        public void OnLevelLoaded (LevelImproved l)
        {
            EnableLevelLoadedGroup(true);
            // Adds one entry per sign group, named by index; for example, 3 groups give SignGroup:
            // 0, 1 and 2.
            List<string> list = new List<string>(l.SignGroupCount);
            for (int i = 0; i < l.SignGroupCount; i++)
            {
                list.Add("SignGroup: " + i);
            }
            signGroupList.PopulateList(list, SelectSignGroup);

        }

        public void OnLevelPlay (LevelImproved l)
        {
            EnableEditorGroup(false);
            EnablePlayGroup (true);
        }

        public void SelectSignGroup (string name)
        {
            Debug.Log(name);
        }

        public void SaveAndPlay ()
        {
            editor.SaveAndPlay();
        }

        public void StopAndReload ()
        {
            EnableEditorGroup(true);
            EnablePlayGroup( false );
            editor.StopAndReload();
        }

        public void Save ()
        {
            editor.SaveLevel();
        }

        public void EnableEditorGroup (bool value)
        {
            // Hides the group with alpha 0 and by disabling raycasts and interaction, without
            // deactivating its GameObject.
            editorGroup.alpha = value ? 1: 0;
            editorGroup.blocksRaycasts = editorGroup.interactable = value;
        }

        public void EnablePlayGroup (bool value)
        {
            playGroup.alpha = value ? 1 : 0;
            playGroup.blocksRaycasts = playGroup.interactable = value;
        }

        public void EnableLevelLoadedGroup (bool value)
        {
            // Only interactivity is toggled; alpha and raycast blocking stay as they were.
            levelLoadedGroup.interactable = value;
        }

        public List<String> GetFileList ()
        {
            List<String> returns = new List<string>();

            if (currentDirectory == null) // No folder cached, e.g. it doesn't exist yet
            {
                return returns;
            }

            // A root folder has no parent, so the marker is left out there.
            if (currentDirectory.Parent != null)
            {
                returns.Add(PARENT_DIRECTORY);
            }

            // Folders come before files, each in the order the file system returned them.
            returns.AddRange(currentDirectories.Select(x => x.Name));
            returns.AddRange(currentFiles.Select(x => x.Name));

            return returns;
        }

        /// <summary>
        /// Records the current folder's name as rootDirectoryName; does nothing when no folder is
        /// cached.
        /// </summary>
        private void MakeCurrentDirectoryIntoRoot ()
        {
            if (currentDirectory != null)
            {
                rootDirectoryName = currentDirectory.Name;
            }
        }

        /// <summary>
        /// Replaces all three cached fields together so they describe one folder; when the check
        /// fails, the previous cache stays.
        /// </summary>
        private void CacheFolderStructure (DirectoryInfo dir)
        {
            if (dir != null && dir.Exists)
            {
                currentDirectory = dir;
                currentDirectories = currentDirectory.GetDirectories();
                // Only files matching *.dat are listed as levels.
                currentFiles = currentDirectory.GetFiles("*.dat");
            }
            else
            {
                Debug.LogError("Path doesn't exist: " + dir.Name);
            }
        }

        /// <summary>
        /// String overload used at startup, with the same caching as the DirectoryInfo version.
        /// </summary>
        private void CacheFolderStructure (string path)
        {
            if (Directory.Exists(path))
            {
                currentDirectory = new DirectoryInfo(path);
                currentDirectories = currentDirectory.GetDirectories();
                currentFiles = currentDirectory.GetFiles("*.dat");
            }
            else
            {
                Debug.LogError("Path doesn't exist: " + path);
            }
        }
    }
}
