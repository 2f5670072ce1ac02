/*
 * Runs an in-game level editor: each frame, once a level file name is set, mouse and key input
 * places, picks, drags, rotates and deletes props and moves whole sign groups, and both are
 * snapped to a grid when the drag key is released. Selection lives in selectedProps and
 * selectedSignGroup, and other code reaches it through static methods that go through the instance
 * set in Awake. IMGUI helpers draw the sign group list, the prop palette, the save/load/new menu
 * bar and a folder browser for level files. EnterEditorModeNEW and EnterPlayModeNEW switch between
 * editing and playing by saving, unloading and reloading the shared LevelImproved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AlriVex
{
	public class Editor2000 : MonoBehaviour
	{
		#region Variables
		public Camera editorCamera;
		public float propMoveSpeed = 10f;
		public float propRotationSpeed = 200f;

		/// <summary>
		/// World-space limits for dragging; the X and Y pairs clamp positions while W or S is held,
		/// and the 20000 range matches the grid background built in Init.
		/// </summary>
		public const float PROPMIN_X = 0f;
		public const float PROPMAX_X = 20000f;
		public const float PROPMIN_Y = 0f;
		public const float PROPMAX_Y = 20000f;
		public const float PROPMIN_Z = 0f;
		public const float PROPMAX_Z = 1000f;

		/// <summary>
		/// Prefab name lists for the Dynamic, Static, Background and Utility subgroups, filled once
		/// in Init; activeProp holds one of these names and is parsed as an EntityType when
		/// placing.
		/// </summary>
		private string[] activePrefabPropsD;
		private string[] activePrefabPropsS;
		private string[] activePrefabPropsB;
		private string[] activePrefabPropsU;

		private bool snapsGridDisplayed;
		/// <summary>
		/// Size in world units of the grid quad; SetSnaps divides these by the snap step to get the
		/// texture tiling.
		/// </summary>
		private int snapsBGWidth = 20000;
		private int snapsBGHeight = 20000;
		private GameObject snapsSignBG;
		public Material snapsMaterial;

		/// <summary>
		/// Grid step in world units used when snapping after a drag; it is set through SetSnaps so
		/// the grid texture stays in step with it.
		/// </summary>
		private float snaps;
		private string snapsString;
		/// <summary>
		/// Degrees turned per E or Q press.
		/// </summary>
		private int angleSnaps;
		private string angleSnapsString;
		private string activeProp;
		/// <summary>
		/// Latches a rotation so a held E or Q turns the prop once per press, not once per frame.
		/// </summary>
		private bool rotating;

		[HideInInspector] public GameObject selectionNode;
		public SignGroup selectedSignGroup;
		public Prop[] selectedProps;
		public Prop lastSelectedProp;
		/// <summary>
		/// Sign groups the editor lists in its menu; it is replaced whole by LoadLevel and
		/// LoadMerge and emptied by ClearScene.
		/// </summary>
		private List<SignGroup> loadedSignGroups;
		private bool selectionMenuEnabled;
		private Vector2 scrollPositionD;
		private Vector2 scrollPositionS;
		private Vector2 scrollPositionU;

		public string lastLevelName;
		/// <summary>
		/// While set, MenuBar keeps polling the console for an answer to its prompt on every GUI
		/// pass until one arrives.
		/// </summary>
		private bool waitToSave;
		private bool waitToNew;

		private bool loadMenuEnabled;

		public ObjectSelectionPostProcess selectionPostProcess;

		//Static variables
		private static Editor2000 instance;
		/// <summary>
		/// Screen width and height read once in Init; nearly every GUI rectangle is sized as a
		/// fraction of sch.
		/// </summary>
		public static float scw;
		public static float sch;
		public static float editorVersion;

		/// <summary>
		/// Screen-space mouse position from the previous frame of a W or S drag, reset on key down
		/// so the first frame moves nothing.
		/// </summary>
		private Vector3 lastFrameMP;
		private Vector2 SPview;
		private bool camIsOrtho = true;
		/// <summary>
		/// Static, so it persists across editor instances; true only after LoadLevel, false after
		/// LoadMerge, and SaveFile writes only while it is true.
		/// </summary>
		private static bool loadedBaseFile = false;

		public LevelImproved level;

		//Loadmenu
		private Vector2 scrollPosAdd;
		public DirectoryInfo[] currentDirectories;
		public FileInfo[] currentFiles;
		public DirectoryInfo currentDirectory;
		public string rootDirectoryName;
		public string currentFileName;
		#endregion

		#region FRAME METHODS
		/// <summary>
		/// Registers this as the instance every static method uses and turns off resource pooling
		/// and the sign yard before setup starts.
		/// </summary>
		void Awake()
		{
			instance = this;
			Resource.usePool = false;
			Resource.createPool = false;
			LevelImproved.useSignYard = false;
			StartCoroutine(Init());
		}

		/// <summary>
		/// Defers setup by one frame, then loads the prefab lists, sets default snap values, builds
		/// the grid background and enables Physics2D queries that start inside colliders and hit
		/// triggers so picking can find props under the cursor.
		/// </summary>
		public IEnumerator Init()
		{
			yield return null;

			PlayerMotorBest.SetPlayerSkin(Player_SkinType.PlayerSkin_Male, false);
			CameraFollow.PostProcess_Enable(false);
			activePrefabPropsD = Resource.GetPrefabList(subGroupID.Dynamic);
			activePrefabPropsS = Resource.GetPrefabList(subGroupID.Static);
			activePrefabPropsB = Resource.GetPrefabList(subGroupID.Background);
			activePrefabPropsU = Resource.GetPrefabList(subGroupID.Utility);

			loadedSignGroups = new List<SignGroup>();

			// The first Dynamic prefab becomes the default placement type; with an empty list
			// activeProp stays null.
			if (activePrefabPropsD.Length > 0)
			{
				activeProp = activePrefabPropsD[0];
			}

			selectionNode.GetComponent<MeshRenderer>().sortingLayerName = "Layer20";

			snapsGridDisplayed = true;
			snaps = 1f;
			snapsString = snaps.ToString();
			// Snap step starts at 1, so the grid texture tiles 20000 times per side, one cell per
			// world unit.
			SetSnaps((int)snaps);
			angleSnaps = 90;
			angleSnapsString = angleSnaps.ToString();
			rotating = false;
			lastSelectedProp = null;

			selectionMenuEnabled = false;

			waitToSave = false;
			loadMenuEnabled = false;

			scw = Screen.width;
			sch = Screen.height;

			snapsSignBG = CreateSnapsBackground(snapsSignBG, snapsBGWidth, snapsBGHeight, 1, snapsMaterial);
			// The quad is centred on its own origin, so moving it by half its size (10000, 10000)
			// makes it cover 0 to 20000 on X and Y, the same span the drag clamps allow.
			snapsSignBG.transform.position = new Vector3(snapsBGHeight * 0.5f, snapsBGHeight * 0.5f, 0f);

			Physics2D.queriesStartInColliders = true;
			Physics2D.queriesHitTriggers = true;

			editorVersion = 2.9f;
		}

		/// <summary>
		/// Needs a non-empty selectedProps. The first call records selectedProps[0] and returns
		/// null; a later call, once slot 0 holds a different prop, puts the recorded prop back into
		/// slot 0, refreshes the selection node, clears the record and returns the newer prop.
		/// Example: record A, slot 0 becomes B, call returns B and slot 0 is A again.
		/// </summary>
		public static Prop GetNextProp()
		{
			if (instance.lastSelectedProp == null)
			{
				instance.lastSelectedProp = instance.selectedProps[0];
			}

			if (instance.selectedProps[0] != instance.lastSelectedProp)
			{
				Prop s = instance.selectedProps[0];
				instance.selectedProps[0] = instance.lastSelectedProp;
				UpdateSelectionNodeTarget();
				instance.lastSelectedProp = null;
				return s;
			}

			return null;
		}

		public static Prop[] GetSelectedProps()
		{
			return instance.selectedProps;
		}

		/// <summary>
		/// Camera position rounded to whole units, e.g. (12.6, 3.4) becomes (13, 3); new sign
		/// groups are placed here.
		/// </summary>
		public static Vector2 GetEditorCenter()
		{
			return new Vector2(Mathf.Round(instance.editorCamera.transform.position.x), Mathf.Round(instance.editorCamera.transform.position.y));
		}

		public static void SetSelectedProps(Prop[] props)
		{
			instance.selectedProps = props;
		}

		/// <summary>
		/// With moveTo the camera jumps to the group's X and Y and keeps its own Z depth.
		/// </summary>
		public static void SetSelectedSignGroup(SignGroup sg, bool moveTo)
		{
			if (moveTo)
			{
				instance.editorCamera.transform.position = new Vector3(sg.transform.position.x, sg.transform.position.y, instance.editorCamera.transform.position.z);
			}

			instance.selectedSignGroup = sg;
		}

		/// <summary>
		/// Points the selection node at the first selected prop and passes the mean position of all
		/// selected props, e.g. props at (0,0,0) and (4,2,0) give (2,1,0); with an empty selection
		/// the node is cleared.
		/// </summary>
		public static void UpdateSelectionNodeTarget()
		{
			if (instance.selectedProps.Length > 0)
			{
				Vector3 average = Vector3.zero;
				Vector3 averagePos = Vector3.zero;

				for (int i = 0; i < instance.selectedProps.Length; i++)
				{
					average += instance.selectedProps[i].transform.position;
				}

				averagePos = average / instance.selectedProps.Length;

				SelectionNode.SetTarget(instance.selectedProps[0].transform, averagePos);
			}
			else
			{
				SelectionNode.SetTarget(null, Vector3.zero);
			}
		}

		public static void AddLoadedSignGroup(SignGroup sg)
		{
			instance.loadedSignGroups.Add(sg);
		}

		/// <summary>
		/// Does nothing when the group is not in the list.
		/// </summary>
		public void RemoveLoadedSignGroup(SignGroup sg)
		{
			if (loadedSignGroups.Contains(sg))
			{
				loadedSignGroups.Remove(sg);
			}
		}

		/// <summary>
		/// The tools run only after a level file name is set. Placement runs before the mover, so a
		/// prop placed this frame is already the selection when the drag code reads it.
		/// </summary>
		void Update()
		{
			if (!string.IsNullOrEmpty(currentFileName))
			{
				ObjectPlacer();
				ObjectPicker();
				ObjectMover();
				ObjectRotater();
				ObjectDeleter();
			}
		}
		#endregion

		#region OBJECT EDITOR METHODS
		/// <summary>
		/// Holding S drags the selected sign group and holding W drags every selected prop, both by
		/// the world-space distance the mouse travelled since the last frame and clamped to the X
		/// and Y limits. On key release the position is rounded to the nearest multiple of snaps. S
		/// wins when a sign group is selected, so props move only when S is not in use.
		/// </summary>
		private void ObjectMover()
		{
			Vector3 dir = Vector3.zero;

			if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.S))
			{
				lastFrameMP = Input.mousePosition;
			}

			if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S))
			{
				Vector3 currentMousePos = Input.mousePosition;
				// Both screen positions are converted to world space so the dragged object follows
				// the cursor at any zoom.
				Vector3 lastMousePos = EditorCameraMovement.ScreenToWorldPoint(lastFrameMP);
				Vector3 currentPos = EditorCameraMovement.ScreenToWorldPoint(currentMousePos);

				dir = currentPos - lastMousePos;

				lastFrameMP = currentMousePos;
			}

			if (selectedSignGroup == null)
			{
				Debug.LogWarning("No selected sign Group!!");
			}

			#region SignGroupMover
			if (selectedSignGroup != null && (Input.GetKey(KeyCode.S) || Input.GetKeyUp(KeyCode.S)))
			{
				if (Input.GetKey(KeyCode.S))
				{
					selectedSignGroup.transform.Translate(new Vector3(dir.x, dir.y), Space.World);
					selectedSignGroup.transform.position = new Vector3(Mathf.Clamp(selectedSignGroup.transform.position.x, PROPMIN_X, PROPMAX_X),
																	   Mathf.Clamp(selectedSignGroup.transform.position.y, PROPMIN_Y, PROPMAX_Y),
																	   selectedSignGroup.transform.position.z);
				}
				else if (Input.GetKeyUp(KeyCode.S))
				{
					Vector3 oldPos = selectedSignGroup.transform.position;
					Vector3 delta = Vector3.zero;

					// Remainder of the position by the grid step; C# keeps the sign of the
					// dividend, so negative positions give negative remainders and take the else
					// branch.
					float absModY = oldPos.y % snaps;
					float absModX = oldPos.x % snaps;

					// Mathf.Sign returns 1 for zero, so a position already on the grid takes this
					// branch and gets a delta of zero.
					if (Mathf.Sign(absModY) == 1)
					{
						// Rounds to the nearer grid line: with snaps 1, y = 3.7 leaves 0.7, above
						// 0.5, so delta is 0.3 and y becomes 4; y = 3.2 gives delta -0.2 and y
						// becomes 3.
						if (absModY > snaps * 0.5f)
						{
							delta.y = snaps - absModY;
						}
						else
						{
							delta.y = -absModY;
						}
					}
					else
					{
						// Negative mirror of the rounding: y = -2.7 leaves -0.7, below -0.5, so
						// delta is -0.3 and y becomes -3; y = -2.3 gives +0.3 and y becomes -2.
						if (absModY < -(snaps * 0.5f))
						{
							delta.y = -snaps - absModY;
						}
						else
						{
							delta.y = Mathf.Abs(absModY);
						}
					}

					if (Mathf.Sign(absModX) == 1)
					{
						if (absModX > snaps * 0.5f)
						{
							delta.x = snaps - absModX;
						}
						else
						{
							delta.x = -absModX;
						}
					}
					else
					{
						if (absModX < -(snaps * 0.5f))
						{
							delta.x = -snaps - absModX;
						}
						else
						{
							delta.x = Mathf.Abs(absModX);
						}
					}

					// Sign groups are snapped only on X and Y; their Z is left as it is.
					selectedSignGroup.transform.position += delta;
				}
			}
			#endregion
			else if (selectedProps.Length > 0)
			{
				#region PropMovers
				if (Input.GetKey(KeyCode.W) || Input.GetKeyUp(KeyCode.W))
				{
					if (Input.GetKey(KeyCode.W))
					{
						for (int i = 0; i < selectedProps.Length; i++)
						{
							selectedProps[i].transform.Translate(new Vector3(dir.x, dir.y), Space.World);
							selectedProps[i].transform.position = new Vector3(Mathf.Clamp(selectedProps[i].transform.position.x, PROPMIN_X, PROPMAX_X),
																			  Mathf.Clamp(selectedProps[i].transform.position.y, PROPMIN_Y, PROPMAX_Y),
																			  selectedProps[i].transform.position.z);
						}
					}
					else if (Input.GetKeyUp(KeyCode.W))
					{
						// Only the first selected prop is measured, and the same delta is added to
						// all of them, so the selection keeps its relative offsets while the first
						// prop lands on the grid.
						Vector3 oldPos = selectedProps[0].transform.position;
						Vector3 delta = Vector3.zero;

						float absModY = oldPos.y % snaps;
						float absModX = oldPos.x % snaps;
						// Props are snapped on Z as well, using the same step as X and Y.
						float absModZ = oldPos.z % snaps;

						if (Mathf.Sign(absModY) == 1)
						{
							if (absModY > snaps * 0.5f)
							{
								delta.y = snaps - absModY;
							}
							else
							{
								delta.y = -absModY;
							}
						}
						else
						{
							if (absModY < -(snaps * 0.5f))
							{
								delta.y = -snaps - absModY;
							}
							else
							{
								delta.y = Mathf.Abs(absModY);
							}
						}

						if (Mathf.Sign(absModX) == 1)
						{
							if (absModX > snaps * 0.5f)
							{
								delta.x = snaps - absModX;
							}
							else
							{
								delta.x = -absModX;
							}
						}
						else
						{
							if (absModX < -(snaps * 0.5f))
							{
								delta.x = -snaps - absModX;
							}
							else
							{
								delta.x = Mathf.Abs(absModX);
							}
						}

						if (Mathf.Sign(absModZ) == 1)
						{
							if (absModZ > snaps * 0.5f)
							{
								delta.z = snaps - absModZ;
							}
							else
							{
								delta.z = -absModZ;
							}
						}
						else
						{
							if (absModZ < -(snaps * 0.5f))
							{
								delta.z = -snaps - absModZ;
							}
							else
							{
								delta.z = Mathf.Abs(absModZ);
							}
						}

						for (int i = 0; i < selectedProps.Length; i++)
						{
							selectedProps[i].transform.position += delta;
						}
					}
				}
				#endregion
			}
		}

		/// <summary>
		/// Turns only the first selected prop, and only if it reports CanRotate; E turns by
		/// -angleSnaps and Q by +angleSnaps around Z, and releasing either key clears the latch for
		/// the next step.
		/// </summary>
		private void ObjectRotater()
		{
			if (selectedProps.Length > 0 && selectedProps[0].CanRotate())
			{
				if (Input.GetKey(KeyCode.E) && !rotating)
				{
					selectedProps[0].transform.Rotate(0, 0, -angleSnaps);
					rotating = true;
				}
				else if (Input.GetKey(KeyCode.Q) && !rotating)
				{
					selectedProps[0].transform.Rotate(0, 0, angleSnaps);
					rotating = true;
				}

				if (Input.GetKeyUp(KeyCode.E) || Input.GetKeyUp(KeyCode.Q))
				{
					rotating = false;
				}
			}
		}

		/// <summary>
		/// Right-click picks a prop: the cursor's world point is raycast, then every collider
		/// within 0.5 units of the hit point is checked, and the first one carrying a Prop is used
		/// before the loop breaks.
		/// </summary>
		private void ObjectPicker()
		{
			if (Input.GetMouseButtonDown(1))
			{
				Vector3 worldPos = EditorCameraMovement.ScreenToWorldPoint(InputManager.mousePosition);
				RaycastHit2D hit = Physics2D.Raycast(worldPos, Vector2.zero);
				Collider2D[] hitColliders = Physics2D.OverlapCircleAll(hit.point, 0.5f);

				for (int i = 0; i < hitColliders.Length; i++)
				{
					Prop prop = hitColliders[i].gameObject.GetComponent<Prop>();

					if (prop)
					{
						// With left Shift the prop is toggled in or out of the current selection
						// and the selected sign group stays as it is.
						if (Input.GetKey(KeyCode.LeftShift))
						{
							if (Utilities.ArrayContains(selectedProps, prop))
							{
								for (int j = 0; j < selectedProps.Length; j++)
								{
									if (selectedProps[j] == prop)
									{
										selectedProps = Utilities.RemoveElement(selectedProps, selectedProps[j]);
									}
								}
							}
							else
							{
								selectedProps = Utilities.AddElementToArray(selectedProps, prop);
							}
						}
						else
						{
							// A plain right-click replaces the selection with this prop and
							// selects the sign group whose guid is stored in the prop's parent,
							// without moving the camera.
							selectedProps = new Prop[1];
							selectedProps[0] = prop;
							SignGroup signGroup = level.GetSignGroup(selectedProps[0].info.parent.Value);
							SetSelectedSignGroup(signGroup, false);
						}

						UpdateSelectionNodeTarget();

						break;
					}
				}
			}
		}

		/// <summary>
		/// Shift plus left-click creates a prop of the active prefab type inside the selected sign
		/// group and makes it the only selection.
		/// </summary>
		private void ObjectPlacer()
		{
			if (Input.GetMouseButtonDown(0))
			{
				if (Input.GetKey(KeyCode.LeftShift) && selectedSignGroup != null)
				{
					Vector3 worldPos = EditorCameraMovement.ScreenToWorldPoint(InputManager.mousePosition);
					selectedProps = new Prop[1];
					// The click is rounded to whole world units, then turned into the sign group's
					// local space, because positionDefault is stored relative to the group.
					Vector3 pos = selectedSignGroup.transform.InverseTransformPoint(new Vector3(Mathf.Round(worldPos.x), Mathf.Round(worldPos.y), 0));
					// Enum.Parse throws if activeProp is not the name of an EntityType member.
					EntityType type = (EntityType)Enum.Parse(typeof(EntityType), activeProp);
					selectedProps[0] = (Prop)level.CreateProp(type, selectedSignGroup.info.guid);
					selectedProps[0].positionDefault = new Property<Vector3>(pos);
					selectedProps[0].rotationDefault = new Property<Vector3>(Vector3.zero);
					selectedProps[0].UpdateTransform();
					UpdateSelectionNodeTarget();

					// Placing a bounds prop changes the group's extent, so its bounds are
					// recalculated right away.
					if (type == EntityType.SignGroupBounds)
					{
						selectedSignGroup.CalculateBounds();
					}
				}
			}
		}

		/// <summary>
		/// X deletes the first selected prop, not the whole selection, and clears the selection
		/// afterwards. It is refused when the selected sign group has only one prop left, so a
		/// group is never emptied.
		/// </summary>
		private void ObjectDeleter()
		{
			if (selectedProps.Length > 0 && Input.GetKeyDown(KeyCode.X))
			{
				if (selectedSignGroup.Props.Length > 1)
				{
					SelectionNode.SetTarget(null, Vector3.zero);
					level.DestroyProp(selectedProps[0]);
					selectedProps = new Prop[0];
				}
				else
				{
					Console.DisplayConsoleMessage("SignGroup cannot be empty", 3);
				}
			}
		}
		#endregion

		#region EDITOR METHODS
		/// <summary>
		/// Does nothing before a file is loaded; otherwise it drops the selection, unloads the
		/// level and empties the sign group list.
		/// </summary>
		public void ClearScene()
		{
			if (string.IsNullOrEmpty(currentFileName))
			{
				return;
			}

			instance.selectedProps = new Prop[0];
			instance.selectedSignGroup = null;

			level.Unload();

			instance.loadedSignGroups.Clear();
		}

		/// <summary>
		/// Builds a single quad of width by height centred on the object's origin at Z = depth,
		/// from two triangles over four corners, textured with the given material; the snapsBG
		/// argument is replaced by the new object and only the return value is used.
		/// </summary>
		private GameObject CreateSnapsBackground(GameObject snapsBG, int width, int height, int depth, Material snapsTexture)
		{
			snapsBG = new GameObject("SnapsBackground");
			Mesh m = snapsBG.AddComponent<MeshFilter>().mesh;
			MeshRenderer mr = snapsBG.AddComponent<MeshRenderer>();
			Vector3[] vertices = new Vector3[]
			{
				new Vector3(-width * 0.5f, height * 0.5f, depth),
				new Vector3(width * 0.5f, height * 0.5f, depth),
				new Vector3(-width * 0.5f, -height * 0.5f, depth),
				new Vector3(width * 0.5f, -height * 0.5f, depth)
			};
			int[] triangles = new int[]
			{
				0, 1, 2,
				1, 3, 2
			};
			Vector2[] uvMap = new Vector2[]
			{
				new Vector2(1f, 0f),
				new Vector2(0f, 0f),
				new Vector2(1f, 1f),
				new Vector2(0f, 1f)
			};
			m.vertices = vertices;
			m.triangles = triangles;
			m.uv = uvMap;
			m.RecalculateNormals();
			mr.material = snapsTexture;
			snapsBG.AddComponent<BoxCollider>();

			return snapsBG;
		}

		/// <summary>
		/// Tiling is grid size divided by step: 20000 / 1 gives 20000 repeats per side, 20000 / 5
		/// gives 4000, so one texture cell always spans one snap step.
		/// </summary>
		private void SetSnaps(int newSnapsValue)
		{
			snaps = newSnapsValue;
			snapsMaterial.mainTextureScale = new Vector2(snapsBGWidth / snaps, snapsBGHeight / snaps);
		}
		#endregion

		#region EditorGUI
		/// <summary>
		/// Returns early while the game is in puzzle mode.
		/// </summary>
		void OnGUI()
		{
			if (GameManager.GetGameState() == GameState.puzzleMode)
			{
				return;
			}
		}

		/// <summary>
		/// Draws the list of loaded sign groups with the selected row tinted red, plus a button
		/// that creates a new group.
		/// </summary>
		private void SignGroupMenu()
		{
			if (string.IsNullOrEmpty(currentFileName))
			{
				return;
			}

			// The content height is one 0.05 * sch row per group plus one spare row, so the view
			// scrolls once the rows outgrow the 0.4 * sch box.
			SPview = GUI.BeginScrollView(new Rect(scw - sch * 0.35f, sch * 0.05f, sch * 0.35f, sch * 0.4f), SPview, new Rect(0f, 0f, sch * 0.3f, sch * 0.05f * (loadedSignGroups.Count + 1)));

			for (int i = 0; i < loadedSignGroups.Count; i++)
			{
				Color previousColor = GUI.color;

				if (selectedSignGroup == loadedSignGroups[i])
				{
					GUI.color = Color.red;
				}

				// ADD is drawn only on rows other than the selected group and only while props are
				// selected; it moves every selected prop into that group and selects it.
				if (selectedSignGroup != loadedSignGroups[i] && selectedProps.Length > 0 && GUI.Button(new Rect(0f, sch * 0.05f * i, sch * 0.1f, sch * 0.05f), "ADD"))
				{
					for (int j = 0; j < selectedProps.Length; j++)
					{
						selectedProps[j].ChangeSignGroup(loadedSignGroups[i].info.guid);
					}

					SetSelectedSignGroup(loadedSignGroups[i], false);
				}

				GUI.Box(new Rect(sch * 0.1f, sch * 0.05f * i, sch * 0.1f, sch * 0.05f), i.ToString());

				// REMOVE destroys the group, selects the first remaining one or none, and clears
				// the props; the loop breaks because the list it iterates has just shrunk.
				if (GUI.Button(new Rect(sch * 0.2f, sch * 0.05f * i, sch * 0.1f, sch * 0.05f), "REMOVE"))
				{
					SignGroup s = loadedSignGroups[i];
					RemoveLoadedSignGroup(s);
					level.DestroySignGroup(s);
					SetSelectedSignGroup(loadedSignGroups.Count > 0 ? loadedSignGroups[0] : null, false);
					selectedProps = new Prop[0];
					UpdateSelectionNodeTarget();
					break;
				}

				if (selectedSignGroup == loadedSignGroups[i])
				{
					GUI.color = previousColor;
				}
			}

			GUI.EndScrollView();

			if (GUI.Button(new Rect(scw - sch * 0.3f, 0f, sch * 0.3f, sch * 0.05f), "New SignGroup"))
			{
				// A new group gets parent "-1", sits at the rounded camera centre and gets a
				// bounds prop at its local origin; EntityStart and EntityAfterStart run after the
				// bounds prop exists, then that prop is selected and the camera moves to the
				// group.
				SignGroup sg = (SignGroup)level.CreateProp(EntityType.SignGroup, "-1");
				sg.positionDefault = new Property<Vector3>(GetEditorCenter());
				sg.UpdateTransform();
				AddLoadedSignGroup(sg);

				Prop newSgBounds = (Prop)level.CreateProp(EntityType.SignGroupBounds, sg.info.guid);
				newSgBounds.positionDefault = new Property<Vector3>(Vector3.zero);
				newSgBounds.rotationDefault = new Property<Vector3>(Vector3.zero);
				newSgBounds.UpdateTransform();
				sg.EntityStart();
				sg.EntityAfterStart();

				selectedProps = new Prop[1];
				selectedProps[0] = newSgBounds;
				UpdateSelectionNodeTarget();
				SetSelectedSignGroup(sg, true);
				level.HideEditorGraphics(false);
			}
		}

		/// <summary>
		/// Toggles the editor camera between orthographic and perspective; only in perspective can
		/// the current camera position be stored as the level's puzzle camera anchor.
		/// </summary>
		private void CameraModeSwitch()
		{
			if (!string.IsNullOrEmpty(currentFileName))
			{
				if (GUI.Button(new Rect(scw * 0.5f, 0f, sch * 0.2f, sch * 0.05f), (camIsOrtho) ? "Ortho" : "Persp"))
				{
					camIsOrtho = !camIsOrtho;
					EditorCameraMovement.Orthographic(camIsOrtho);
				}
			}

			if (!string.IsNullOrEmpty(currentFileName))
			{
				if (!camIsOrtho)
				{
					if (GUI.Button(new Rect(scw * 0.5f + sch * 0.2f, 0f, sch * 0.2f, sch * 0.05f), "Set Anchor Pos"))
					{
						Debug.Log(EditorCameraMovement.GetCameraPosition());
						level.SetPuzzleCamAnchorPos(EditorCameraMovement.GetCameraPosition());
						Console.DisplayConsoleMessage("Anchor pos set", 3);
					}
				}
			}
		}
		#endregion

		#region OTHER METHODS
		/// <summary>
		/// Turns Physics2D picking queries back on, shows the editor camera, hides the player
		/// visual and reloads the current file with the sign yard off.
		/// </summary>
		public void EnterEditorModeNEW()
		{
			Physics2D.queriesStartInColliders = true;
			Physics2D.queriesHitTriggers = true;
			editorCamera.enabled = true;
			PlayerMotorBest.HideVisual(true);
			ClearScene();
			LevelImproved.useSignYard = false;
			LoadLevel(false);
		}

		/// <summary>
		/// Order matters here: the level is saved before Unload so edits are written first, then
		/// reloaded with the sign yard on, after which the follow camera is set at the level's
		/// spawn and the level is made active with editor graphics hidden.
		/// </summary>
		public void EnterPlayModeNEW()
		{
			Physics2D.queriesStartInColliders = false;
			Physics2D.queriesHitTriggers = false;
			SelectionNode.SetTarget(null, Vector3.zero);
			PlayerMotorBest.HideVisual(false);
			editorCamera.enabled = false;
			SaveFile();
			level.Unload();
			LevelImproved.useSignYard = true;
			LoadLevel(false);
			CameraFollow.SetPosition(level.GetCameraPosition_Spawn, false);
			LevelImproved.SetActiveLevel(level, true);
			level.HideEditorGraphics(true);
		}

		private void SaveFile()
		{
			if (loadedBaseFile)
			{
				level.Save(false);
			}
			else
			{
				Debug.LogWarning("Can't save the file because it isn't a base file");
			}
		}

		/// <summary>
		/// Loads like LoadLevel but does not make the level active and clears loadedBaseFile, so
		/// SaveFile will refuse to write over the file afterwards.
		/// </summary>
		private void LoadMerge()
		{
			if (string.IsNullOrEmpty(currentFileName))
			{
				Debug.LogWarning("Empty");
				return;
			}

			Debug.Log("Load merge");
			level.filename = currentFileName;
			// Uses the list GetSignGroups returns directly, where LoadLevel copies it into a new
			// List.
			loadedSignGroups = level.GetSignGroups();
			level.HideEditorGraphics(false);

			if (loadedSignGroups.Count > 0)
			{
				SetSelectedSignGroup(loadedSignGroups[0], true);
			}
			else
			{
				Debug.LogError("This level doesn't contain any signGroups!!");
			}

			loadedBaseFile = false;
		}

		/// <summary>
		/// Shown only once a file name is set; calls level.Save with true.
		/// </summary>
		private void CreateSaveFile()
		{
			if (!string.IsNullOrEmpty(currentFileName))
			{
				if (GUI.Button(new Rect(0f, sch * 0.55f, sch * 0.3f, sch * 0.05f), "Create save file"))
				{
					level.Save(true);
				}
			}
		}

		/// <summary>
		/// Points the level at currentFileName, lists its sign groups, selects the first and moves
		/// the camera there, then makes the level active and marks it as a base file that may be
		/// saved. An empty list is only logged.
		/// </summary>
		private void LoadLevel(bool createNew)
		{
			if (string.IsNullOrEmpty(currentFileName))
			{
				Debug.LogWarning("Empty");
				return;
			}

			level.filename = currentFileName;
			loadedSignGroups = new List<SignGroup>(level.GetSignGroups());
			level.HideEditorGraphics(false);

			if (loadedSignGroups.Count > 0)
			{
				SetSelectedSignGroup(loadedSignGroups[0], true);
			}
			else
			{
				Debug.LogError("This level doesn't contain any signGroups!!");
			}

			LevelImproved.SetActiveLevel(level, false);
			loadedBaseFile = true;
		}

		/// <summary>
		/// Draws the Save, Load and New buttons along the bottom edge. Save and New set a wait flag
		/// so their console prompt is polled on later GUI passes; the flag clears only on "yes" or
		/// "no" for Save, or on a non-empty name for New.
		/// </summary>
		private void MenuBar()
		{
			if ((!string.IsNullOrEmpty(currentFileName) && GUI.Button(new Rect(0f, sch * 0.95f, sch * 0.1f, sch * 0.05f), "Save")) || waitToSave)
			{
				if (!waitToSave)
				{
					waitToSave = true;
				}

				string response = Console.GetUsersAnswer("Save Level?");

				if (response == "yes")
				{
					SaveFile();
					waitToSave = false;
				}
				else if (response == "no")
				{
					waitToSave = false;
				}
			}

			// Opening the load menu reads the save folder and makes it the root the Back button
			// cannot go above.
			if (GUI.Button(new Rect(sch * 0.1f, sch * 0.95f, sch * 0.1f, sch * 0.05f), (loadMenuEnabled) ? "Cancel" : "Load"))
			{
				loadMenuEnabled = !loadMenuEnabled;

				if (loadMenuEnabled)
				{
					CacheFolderStructure(SaveSystem.Path);
					MakeCurrentDirectoryIntoRoot();
				}
			}

			// New is offered only when no file is loaded; the typed name becomes the current file
			// and is loaded straight away.
			if ((string.IsNullOrEmpty(currentFileName) && GUI.Button(new Rect(sch * 0.2f, sch * 0.95f, sch * 0.1f, sch * 0.05f), "New")) || waitToNew)
			{
				if (!waitToNew)
				{
					waitToNew = true;
				}

				string nameRaw = Console.GetTextResponse("Enter name of new file");

				if (!string.IsNullOrEmpty(nameRaw))
				{
					currentFileName = nameRaw;
					LoadLevel(true);
					waitToNew = false;
					Debug.Log(nameRaw);
				}
			}
		}

		/// <summary>
		/// The root is remembered by folder name alone, and LoadMenuGUI compares names to stop the
		/// Back button.
		/// </summary>
		private void MakeCurrentDirectoryIntoRoot()
		{
			if (currentDirectory != null)
			{
				rootDirectoryName = currentDirectory.Name;
			}
		}

		/// <summary>
		/// Caches the subfolders and the *.dat files of the given folder for the load menu.
		/// </summary>
		private void CacheFolderStructure(DirectoryInfo dir)
		{
			if (dir != null && dir.Exists)
			{
				currentDirectory = dir;
				currentDirectories = currentDirectory.GetDirectories();
				currentFiles = currentDirectory.GetFiles("*.dat");
			}
			else
			{
				Debug.LogError("Path doesn't exist: " + dir.Name);
			}
		}

		private void CacheFolderStructure(string path)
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

		/// <summary>
		/// Always shows the loaded file name; when the menu is open it lists subfolders (tinted
		/// blue) and then level files in a scrolling area.
		/// </summary>
		private void LoadMenuGUI()
		{
			GUI.Label(new Rect(scw - sch * 0.4f, sch * 0.95f, sch * 0.4f, sch * 0.05f), "Loaded Level:  " + currentFileName);

			if (!loadMenuEnabled)
			{
				return;
			}

			GUILayout.BeginArea(new Rect(0f, sch * 0.5f, sch * 0.6f, sch * 0.45f));
			if (GUILayout.Button("Back"))
			{
				// Back climbs to the parent folder only while the current folder's name differs
				// from the root's.
				if (currentDirectory.Name != rootDirectoryName)
				{
					CacheFolderStructure(currentDirectory.Parent);
				}
			}

			if (currentDirectory != null)
			{
				GUILayout.Label(currentDirectory.Name);
			}

			scrollPosAdd = GUILayout.BeginScrollView(scrollPosAdd);

			Color defaultColor = GUI.color;
			GUI.color = Color.blue;
			foreach (DirectoryInfo d in currentDirectories)
			{
				if (GUILayout.Button(d.Name))
				{
					CacheFolderStructure(d);
					// The break stops drawing the old folder's remaining buttons once a new folder
					// has been cached.
					break;
				}
			}
			GUI.color = defaultColor;

			foreach (FileInfo f in currentFiles)
			{
				// The level name is the text before the first dot, e.g. "forest.dat" gives
				// "forest".
				string levelName = f.Name.Split('.')[0];

				if (GUILayout.Button(levelName))
				{
					ClearScene();
					currentFileName = levelName;

					// Holding left Control loads with LoadMerge, which blocks later saves;
					// otherwise the file is loaded normally as a base file.
					if(Input.GetKey(KeyCode.LeftControl))
					{
						LoadMerge();
						Console.DisplayConsoleMessage("Loaded level with save data " + currentFileName, 4);
					}
					else
					{
						LoadLevel(false);
						Console.DisplayConsoleMessage("Loaded level " + currentFileName, 4);
					}

					loadMenuEnabled = false;
				}
			}

			GUILayout.EndScrollView();
			GUILayout.EndArea();
		}

		private void SnapsGridDisplayedGUI()
		{
			snapsGridDisplayed = GUI.Toggle(new Rect(scw - sch * 0.2f, sch * 0.4f, sch * 0.2f, sch * 0.05f), snapsGridDisplayed, "Snaps Grid");

			// GUI.changed is true if any control changed earlier in this GUI pass, so the current
			// toggle state is simply reapplied to the grid renderer.
			if (GUI.changed)
			{
				if (snapsGridDisplayed)
				{
					EnableSnapsGrid(true);
				}
				else if (!snapsGridDisplayed)
				{
					EnableSnapsGrid(false);
				}
			}
		}

		private void EnableSnapsGrid(bool value)
		{
			MeshRenderer mr = snapsSignBG.gameObject.GetComponent<MeshRenderer>();
			mr.enabled = value;
		}

		private void SnapsGUI()
		{
			GUI.Label(new Rect(scw * 0.85f, sch * 0.1f, sch * 0.2f, sch * 0.05f), "Snaps");
			snapsString = GUI.TextField(new Rect(scw - sch * 0.1f, sch * 0.1f, sch * 0.1f, sch * 0.05f), snapsString);

			// The typed value is applied only on a Return key event; parsing to an int means the
			// grid step is always a whole number of units.
			if (Event.current.keyCode == KeyCode.Return)
			{
				SetSnaps(Utilities.IntParseFast(snapsString));
			}
		}

		private void AngleSnapsGUI()
		{
			GUI.Label(new Rect(scw * 0.85f, sch * 0.15f, sch * 0.2f, sch * 0.05f), "AngleSnaps");
			angleSnapsString = GUI.TextField(new Rect(scw - sch * 0.1f, sch * 0.15f, sch * 0.1f, sch * 0.05f), angleSnapsString);

			if (Event.current.keyCode == KeyCode.Return)
			{
				// Like the snap field, the new angle step takes effect only on Return.
				angleSnaps = Utilities.IntParseFast(angleSnapsString);
			}
		}

		/// <summary>
		/// Shows the active prefab name and a Props button toggling three scrolling columns of
		/// Dynamic, Static and Utility prefab names; clicking a name makes it the type used by the
		/// next Shift-click placement.
		/// </summary>
		private void PropCreationListGUI()
		{
			if (string.IsNullOrEmpty(currentFileName))
			{
				return;
			}

			GUI.Label(new Rect(0f, 0f, sch * 0.3f, sch * 0.05f), "ActiveProp: " + activeProp);

			if (GUI.Button(new Rect(sch * 0.3f, 0f, sch * 0.2f, sch * 0.04f), "Props"))
			{
				selectionMenuEnabled = !selectionMenuEnabled;
			}

			if (selectionMenuEnabled)
			{
				GUI.Label(new Rect(0f, sch * 0.1f, sch * 0.235f, sch * 0.05f), "Dynamic");
				GUI.Label(new Rect(sch * 0.235f, sch * 0.1f, sch * 0.235f, sch * 0.05f), "Static");
				GUI.Label(new Rect(sch * 0.47f, sch * 0.1f, sch * 0.235f, sch * 0.05f), "Utiltiy");

				// Each column's content height is one 0.05 * sch row per prefab, so a long list
				// scrolls inside its 0.8 * sch box.
				scrollPositionD = GUI.BeginScrollView(new Rect(0f, sch * 0.15f, sch * 0.235f, sch * 0.8f), scrollPositionD, new Rect(0f, 0f, sch * 0.2f, sch * 0.05f * activePrefabPropsD.Length));
				for (int i = 0; i < activePrefabPropsD.Length; i++)
				{
					if (GUI.Button(new Rect(0f, sch * 0.05f * i, sch * 0.2f, sch * 0.05f), activePrefabPropsD[i]))
					{
						activeProp = activePrefabPropsD[i];
					}
				}
				GUI.EndScrollView();

				scrollPositionS = GUI.BeginScrollView(new Rect(sch * 0.235f, sch * 0.15f, sch * 0.235f, sch * 0.8f), scrollPositionS, new Rect(0f, 0f, sch * 0.2f, sch * 0.05f * activePrefabPropsS.Length));
				for (int i = 0; i < activePrefabPropsS.Length; i++)
				{
					if (GUI.Button(new Rect(0f, sch * 0.05f * i, sch * 0.2f, sch * 0.05f), activePrefabPropsS[i]))
					{
						activeProp = activePrefabPropsS[i];
					}
				}
				GUI.EndScrollView();

				scrollPositionU = GUI.BeginScrollView(new Rect(sch * 0.47f, sch * 0.15f, sch * 0.235f, sch * 0.8f), scrollPositionU, new Rect(0f, 0f, sch * 0.2f, sch * 0.05f * activePrefabPropsU.Length));
				for (int i = 0; i < activePrefabPropsU.Length; i++)
				{
					if (GUI.Button(new Rect(0f, sch * 0.05f * i, sch * 0.2f, sch * 0.05f), activePrefabPropsU[i]))
					{
						activeProp = activePrefabPropsU[i];
					}
				}
				GUI.EndScrollView();
			}
		}

		/// <summary>
		/// With exactly one prop selected, a panel shows its name, guid, world position and, if it
		/// can rotate, its local Euler angles; with several selected only the count is shown.
		/// </summary>
		private void PropertiesGUI()
		{
			if (selectedProps.Length == 1)
			{
				GUI.BeginGroup(new Rect(scw - sch * 0.5f, sch * 0.5f, sch * 0.5f, sch * 0.5f));
				GUI.Box(new Rect(0f, 0f, sch * 0.5f, sch * 0.5f), string.Empty);
				GUI.Label(new Rect(0f, 0f, sch * 0.3f, sch * 0.05f), selectedProps[0].name.ToString());
				GUI.Label(new Rect(sch * 0.3f, 0f, sch * 0.4f, sch * 0.05f), selectedProps[0].info.guid.ToString());
				GUI.Label(new Rect(0f, sch * 0.03f, sch * 0.4f, sch * 0.05f), "Position: " + selectedProps[0].transform.position);

				if (selectedProps[0].CanRotate())
				{
					GUI.Label(new Rect(0f, sch * 0.06f, sch * 0.4f, sch * 0.05f), "Rotation: " + selectedProps[0].transform.localEulerAngles);
				}

				GUI.EndGroup();
			}
			else if (selectedProps.Length > 0)
			{
				GUI.Box(new Rect(scw - sch * 0.4f, sch * 0.7f, sch * 0.4f, sch * 0.3f), string.Empty);
				GUI.Label(new Rect(scw - sch * 0.35f, sch * 0.73f, sch * 0.4f, sch * 0.05f), "Selected Props: " + selectedProps.Length);
			}
		}
		#endregion
	}
}
