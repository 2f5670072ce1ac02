/*
 * Runs an in-game level editor. It loads and saves a LevelImproved, tracks a selected sign group
 * and selected props, and turns mouse and key input into placing, moving, picking, rotating and
 * deleting props, or into painting a sign group's shape. Awake builds a snap grid backdrop and
 * turns off pooling and the sign yard. Update runs the tools only while the level is loaded, and
 * sign-shape editing shuts out every other tool. Selection and level changes are raised as events,
 * and EditorPedUI and its selected prop editor can refuse a selection or adjust placed and moved
 * positions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rewired;

namespace AlriVex
{
	public class EditorPed : MonoBehaviour
	{
        public delegate void Action(); // Used for panel Actions
        public delegate void ActionLevel(LevelImproved l);
        public delegate void ActionProp(Prop p);
        public event ActionProp OnPropSelected;
        public event Action OnPropRotate;
        public event Action OnPropMoved;
        public event ActionLevel OnLevelLoaded;
        public event ActionLevel OnLevelPlay;

        public LevelImproved level;
        public EditorPedUI pedUI;
		
		private float propMoveSpeed = 10;
		private float propRotationSpeed = 200;

		/// <summary>
		/// SNAPS_ANGLE is the rotation step in degrees for Q and E, and SNAPS is the snap grid
		/// size. The snap code's fixed 0.5 thresholds assume SNAPS is 1.
		/// </summary>
		const int SNAPS_ANGLE = 90;
		const float SNAPS = 1;
		/// <summary>
		/// Dragging a prop or sign group clamps its x and y to these ranges.
		/// </summary>
		const float PROPMIN_X = 0;
		const float PROPMAX_X = 2000;
		const float PROPMIN_Y = 0;
		const float PROPMAX_Y = 2000;
		const float PROPMIN_Z = 0;
		const float PROPMAX_Z = 1000;
		
        public EditorCameraMovement editorCamera;

		/// <summary>
		/// A copy of the level's sign groups, made on each load. The first entry is selected after
		/// a load or a removal.
		/// </summary>
		List<SignGroup> loadedSignGroups;
		public bool selectSignStuff;
		/// <summary>
		/// The mouse screen position from the previous frame while W or S is held, used to turn
		/// mouse motion into a world-space drag.
		/// </summary>
		Vector3 lastFrameMP;

		SignGroup selectedSignGroup;
		/// <summary>
		/// Most tools act only on selectedProps[0]; dragging applies to every entry.
		/// </summary>
		public Prop[] selectedProps;
		public string activeProp;

		#region SnapTexture
		bool snapsGridDisplayed;
		int snapsBGWidth = 500;
		int snapsBGHeight = 500;
		GameObject snapsSignBG;
		public Material snapsMaterial;
		#endregion
		public ObjectSelectionPostProcess selectionPostProcess;

		public Type[] editorTypes;
		public bool editSignShape;

		void Awake()
		{

			// The 500 by 500 quad is centred on its own origin, so moving it by half its size
			// places it over world x and y from 0 to 500. Its z ends up at -1: local depth 1 plus
			// -2.
			snapsSignBG = CreateSnapsBackground(snapsBGWidth, snapsBGHeight, 1, snapsMaterial);
			snapsSignBG.transform.position = new Vector3(snapsBGHeight * 0.5f, snapsBGHeight*0.5f, -2);

            //Can't use pool for editor so disable it
            Resource.usePool = false;
            Resource.createPool = false;

            LevelImproved.useSignYard = false;

            GameManager.InitialGameManager();

            StartCoroutine(Init());
        }

		/// <summary>
		/// Builds one quad from two triangles, width by height, centred on the origin at z = depth.
		/// Its UVs run opposite to the vertex x and y.
		/// </summary>
		GameObject CreateSnapsBackground(int width, int height, int depth, Material snapsTexture)
		{
			GameObject newGO = new GameObject("SnapsBackground");
			Mesh mesh = newGO.AddComponent<MeshFilter>().mesh;
			MeshRenderer meshRenderer = newGO.AddComponent<MeshRenderer>();
			Vector3[] vertices = new Vector3[] 
			{
				new Vector3(-(width * 0.5f), height * 0.5f, depth),
				new Vector3(width * 0.5f, height * 0.5f, depth),
				new Vector3(-(width * 0.5f), -(height * 0.5f), depth),
				new Vector3(width * 0.5f, -(height * 0.5f), depth),
			};
			int[] triangles = new int[]
			{
				0, 1, 2,
				1, 3, 2
			};
			Vector2[] uv = new Vector2[]
			{
				new Vector2(1,0),
				new Vector2(0,0),
				new Vector2(1,1),
				new Vector2(0,1)
			};
			mesh.vertices = vertices;
			mesh.triangles = triangles;
			mesh.uv = uv;
			mesh.RecalculateNormals();
			meshRenderer.material = snapsTexture;

			return newGO;
		}

		public System.Collections.IEnumerator Init()
		{
			// Waits one frame before setting up Cursor3D, the player skin and camera
			// post-processing.
			yield return null;

			Cursor3D.instance.SetMode(Cursor3D.CursorMode.OSDefault);

			#region PEDSKIN
            PlayerMotorBest.SetPlayerSkin(Player_SkinType.PlayerSkin_Male, false);

            #endregion
            #region PostProcessEffects

            CameraFollow.PostProcess_Enable(false);

            #endregion
        }
		/// <summary>
		/// Does nothing until the level is verified. Saving must come first because LoadLevel
		/// unloads the level and reads it back by level.filename.
		/// </summary>
		public void SaveAndPlay()
		{
            if (!level.Verified) return;

            snapsSignBG.SetActive(false);
			PlayerMotorBest.HideVisual(false);
			editorCamera.gameObject.SetActive(false);
			SaveLevel();

            LevelImproved.useSignYard = true;
            LoadLevel(level.filename, true);
			
			level.HideEditorGraphics(true);

            if (OnLevelPlay != null) OnLevelPlay(this.level);
        }
		/// <summary>
		/// Undoes SaveAndPlay's view changes and reloads the level file without spawning and with
		/// the sign yard off.
		/// </summary>
		public void StopAndReload()
		{
			snapsSignBG.SetActive(true);
			PlayerMotorBest.HideVisual(true);
			editorCamera.gameObject.SetActive(true);

            LevelImproved.useSignYard = false;
			LoadLevel(level.filename, false);
		}
		#region SelectionChanges
		public void SetActiveProp(string name)
		{
			Debug.Log("active prop: " + name);
			activeProp = name;
		}
		/// <summary>
		/// Moves the prop into each loaded sign group whose sign space contains its position and
		/// that is not already its parent. That group is then selected without moving the camera.
		/// </summary>
		public void SetPropSignGroup(Prop p)
		{
			for (int i = 0; i < this.loadedSignGroups.Count; i++) {
				SignGroup sg = this.loadedSignGroups[i];
				if (sg.ContainsPointSignSpace(p.transform.position) && p.info.parent.Value != sg.info.guid) {
					p.ChangeSignGroup(sg.info.guid);
					this.SetSelectedSignGroup(sg, false);
				}
			}
		}
		public void SetSelectedProp(Prop p)
		{
			if (p == null) return;
			if (!pedUI.CanChangeSelection(p)) return;

            // The selection is always replaced, never extended. The prop's parent sign group
            // becomes the selected group.
            this.selectedProps = new Prop[1] { p };

            //Set selected SignGroup
            SignGroup sg = level.GetSignGroup(p.info.parent.Value);
			SetSelectedSignGroup(sg, false);
            if (OnPropSelected != null) OnPropSelected(p);
        }

		public void SetSelectedSignGroup(SignGroup sg, bool focus)
		{
			// Focusing moves the editor camera over the group in x and y but keeps its z.
			if (focus) editorCamera.transform.position = new Vector3(sg.transform.position.x, sg.transform.position.y, editorCamera.transform.position.z);
			selectedSignGroup = sg;
		}
		public void RemoveSelectedSignGroup()
		{
			if (loadedSignGroups.Count == 0)
			{
				Debug.Log("Sign group is null");
				return;
			}

			if (loadedSignGroups.Contains(selectedSignGroup))
				loadedSignGroups.Remove(selectedSignGroup);

			level.DestroySignGroup(selectedSignGroup);
			// After removal, the first remaining group is selected (or null if none are left) and
			// the prop selection is cleared.
			this.SetSelectedSignGroup(loadedSignGroups.Count > 0 ? loadedSignGroups[0] : null, false);

			selectedProps = new Prop[0];
		}
		#endregion

		#region LevelManagement

		public void SaveLevel()
		{
			if (level && level.status == LevelImproved.Status.loaded)
			{
				level.Save(false);
			}
		}

		public void LoadLevel(string levelname)
		{
			LoadLevel(levelname, false);
		}

		public void LoadLevel(string levelname, bool spawn)
		{
			UnloadLevel();

			// Keeps only the text before the first dot, so "docks.lvl" and "docks.lvl.bak" both
			// become "docks".
			levelname = levelname.Split('.')[0];

			level.filename = levelname;
            level.Load(true, spawn);
			// A new list, so removing entries from it does not change the level's own collection.
			this.loadedSignGroups = new List<SignGroup>(level.GetSignGroups());
			level.HideEditorGraphics(false);
			if (loadedSignGroups.Count > 0)
			{
				this.SetSelectedSignGroup(loadedSignGroups[0], true);
			}
			else
			{
				Debug.LogError("This level doesn't contain any signGroups!!");
			}

            OnLevelLoaded(level);
        }
		public void UnloadLevel()
		{
			if (level.status == LevelImproved.Status.unloaded) return;

			selectedProps = new Prop[0];
			selectedSignGroup = null;

			level.Unload();
			loadedSignGroups.Clear();
		}
        #endregion
        public void EditSign()
		{
			// Left click paints 1, Shift with left click paints 2, and right click clears to 0.
			// Only the frame a button goes down counts.
			bool add		= Input.GetKeyDown(KeyCode.Mouse0);
			bool remove	= Input.GetKeyDown(KeyCode.Mouse1);
			if((add || remove) && selectedSignGroup != null)
			{
				Vector3 mousePos = EditorCameraMovement.ScreenToWorldPoint(InputManager.mousePosition);

				//Convert to local pos
				var localPos = selectedSignGroup.transform.InverseTransformPoint(new Vector3(mousePos.x, mousePos.y, 0));
				// Subtracting half a cell before rounding selects the cell under the cursor. For
				// example, local (3.7, 2.2) becomes (3.2, 1.7), which snaps to (3, 2) and edits
				// cell (3, 2).
				localPos.x -= 0.5f;
				localPos.y -= 0.5f;
				localPos = GetSnappedPosition(localPos);
				
				int x = (int)localPos.x;
				int y = (int)localPos.y;

				if(add && Input.GetKey(KeyCode.LeftShift))
					selectedSignGroup.signShape.SetCell(x, y, 2);
				else if(add)
					selectedSignGroup.signShape.SetCell(x, y, 1);
				else if(remove)
					selectedSignGroup.signShape.SetCell(x, y, 0);

				selectedSignGroup.UpdateShape();
			}
		}

		public void ToggleSignEditing()
		{
			editSignShape = !editSignShape;
		}
		public void ToggleSelectSignStuff()
		{
			selectSignStuff = !selectSignStuff;
		}
		#region OLDSchooldUpdate
		public void Update()
		{
			if(level.status == LevelImproved.Status.loaded)
			{
				// In sign-shape mode no other tool runs that frame, so a click cannot also place
				// or pick props.
				if(editSignShape)
				{
					EditSign();
					return;
				}
				
				// Keys: Shift with left click places, W or S with the mouse drags, right click
				// picks, Q and E rotate, X deletes.
				ObjectPlacer();
				ObjectMover();
				ObjectPicker();

				ObjectRotater();
				
				ObjectDeleter();
			}
		}
		public void LateUpdate()
		{
			editorCamera.UpdateMovement();
		}
		#endregion

		void ObjectMover()
		{
			Vector3 mouseVel = Vector3.zero;
			// Resetting the last position on the frame the key goes down stops the first drag
			// frame from jumping by mouse motion made before the press.
			if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.S))
			{
				lastFrameMP = Input.mousePosition;
			}
			if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S))
			{
				var thisFrameMP = Input.mousePosition;

				var lastFrameMPInWorld = EditorCameraMovement.ScreenToWorldPoint(lastFrameMP);
				var thisFrameMPInWorld = EditorCameraMovement.ScreenToWorldPoint(thisFrameMP);

				// The world-space distance the cursor moved since the previous frame; it stays
				// zero when neither key is held.
				mouseVel = thisFrameMPInWorld - lastFrameMPInWorld;

				lastFrameMP = thisFrameMP;
			}
				
			if(selectedSignGroup == null)
			{
				Debug.LogWarning("No selected sign Group!!");
			}
			// S drags the whole selected sign group and takes precedence over W. Props move only
			// when no group is selected or S is neither held nor just released.
			if (selectedSignGroup != null && (Input.GetKey(KeyCode.S) || Input.GetKeyUp(KeyCode.S)))
			{
				if (Input.GetKey(KeyCode.S))
				{
					selectedSignGroup.transform.Translate(new Vector3(mouseVel.x, mouseVel.y, 0));
					selectedSignGroup.transform.position = new Vector3(Mathf.Clamp(selectedSignGroup.transform.position.x, PROPMIN_X, PROPMAX_X), Mathf.Clamp(selectedSignGroup.transform.position.y, PROPMIN_Y, PROPMAX_Y), selectedSignGroup.transform.position.z);
				}
				else if (Input.GetKeyUp(KeyCode.S))
				{
					// On release, the group is rounded to whole units in x and y; z is kept.
					float fracX;
					float fracY;
						
					Vector3 fracVec = new Vector3();
					Vector3 propPos = selectedSignGroup.transform.position;

					// C#'s % keeps the sign of the dividend, so negative positions take the second
					// branch. For example, y = -2.7 gives -0.7 and an offset of -0.3, landing on
					// -3, while y = -2.2 gives -0.2 and +0.2, landing on -2.
					fracY = propPos.y % SNAPS;
					if (Mathf.Sign(fracY) == 1)
					{
						if (fracY > 0.5f) fracVec.y = SNAPS - fracY;
						else fracVec.y = 0 - fracY;
					}
					else
					{
						if (fracY < -0.5f) fracVec.y = -SNAPS - fracY;
						else fracVec.y = Mathf.Abs(fracY);
					}
					fracX = propPos.x % SNAPS;
					if (Mathf.Sign(fracX) == 1)
					{
						if (fracX > 0.5f) fracVec.x = SNAPS - fracX;
						else fracVec.x = 0 - fracX;
					}
					else
					{
						if (fracX < -0.5f) fracVec.x = -SNAPS - fracX;
						else fracVec.x = Mathf.Abs(fracX);
					}
					selectedSignGroup.transform.position += fracVec;
				}
			}
			else if (selectedProps.Length > 0)
			{
				// While W is held, every selected prop follows the mouse; releasing W snaps them,
				// including in z.
				if (Input.GetKey(KeyCode.W) || Input.GetKeyUp(KeyCode.W))
				{
					if (Input.GetKey(KeyCode.W))
					{
						for (int i = 0; i < selectedProps.Length; i++)
						{
							selectedProps[i].transform.Translate(new Vector3(mouseVel.x, mouseVel.y, 0));
							selectedProps[i].transform.position = new Vector3(Mathf.Clamp(selectedProps[i].transform.position.x, PROPMIN_X, PROPMAX_X), Mathf.Clamp(selectedProps[i].transform.position.y, PROPMIN_Y, PROPMAX_Y), selectedProps[i].transform.position.z);
						}
					}
					else if (Input.GetKeyUp(KeyCode.W))
					{
						// The snap offset comes from the first prop only and is added to every
						// prop. Props keep their spacing, and the others land on whole units only
						// if that spacing is whole.
						var fracVec = Vector3.zero;
						var oldPos = selectedProps[0].transform.position;

						float fracY = oldPos.y % SNAPS;
						if (Mathf.Sign(fracY) == 1)
						{
							if (fracY > 0.5f) fracVec.y = SNAPS - fracY;
							else fracVec.y = 0 - fracY;
						}
						else
						{
							if (fracY < -0.5f) fracVec.y = -SNAPS - fracY;
							else fracVec.y = Mathf.Abs(fracY);
						}
						float fracX = oldPos.x % SNAPS;
						if (Mathf.Sign(fracX) == 1)
						{
							if (fracX > 0.5f) fracVec.x = SNAPS - fracX;
							else fracVec.x = 0 - fracX;
						}
						else
						{
							if (fracX < -0.5f) fracVec.x = -SNAPS - fracX;
							else fracVec.x = Mathf.Abs(fracX);
						}
						float fracZ = oldPos.z % SNAPS;
						if (Mathf.Sign(fracZ) == 1)
						{
							if (fracZ > 0.5f) fracVec.z = SNAPS - fracZ;
							else fracVec.z = 0 - fracZ;
						}
						else
						{
							if (fracZ < -0.5f) fracVec.z = -SNAPS - fracZ;
							else fracVec.z = Mathf.Abs(fracZ);
						}
						for (int i = 0; i < selectedProps.Length; i++) {
							// The selected prop editor receives each snapped position and may
							// return a different one.
							selectedProps[i].transform.position = pedUI.selectedPropEditor.OnPropMove(selectedProps[i].transform.position + fracVec);
						}
						SetPropSignGroup(selectedProps[0]);
					}
					// OnPropMoved fires on every frame W is held and on the release frame, even
					// without mouse motion.
					OnPropMoved();
				}
			}
		}
		
		void ObjectPicker()
		{
            if (!Input.GetMouseButtonDown(1))
                return;

            // selectSignStuff decides which props can be clicked: when set, only sign pieces
            // (corners, edges, inner corners, fillers, bounds); otherwise, every other prop.
            var levelProps = level.Props;
            List<Prop> checkProps = new List<Prop>();
            for (int i = 0; i < levelProps.Count; i++)
            {
                Prop currentProp = levelProps[i];
                if (selectSignStuff)
                {
                    if (currentProp.info.type == EntityType.SignCorner ||
                        currentProp.info.type == EntityType.SignEdge ||
                        currentProp.info.type == EntityType.SignInnerCorner ||
                        currentProp.info.type == EntityType.SignFiller ||
                        currentProp.info.type == EntityType.SignGroupBounds)
                    {
                        checkProps.Add(currentProp);
                    }
                }
                else if (currentProp.info.type != EntityType.SignCorner &&
                    currentProp.info.type != EntityType.SignEdge &&
                    currentProp.info.type != EntityType.SignInnerCorner &&
                    currentProp.info.type != EntityType.SignFiller &&
                    currentProp.info.type != EntityType.SignGroupBounds)
                {
                    checkProps.Add(currentProp);
                }
            }

            List<SpriteRenderer> clickables = new List<SpriteRenderer>();
            for (int i = 0; i < checkProps.Count; i++)
                clickables.AddRange(checkProps[i].GetComponentsInChildren<SpriteRenderer>());

            // GetClickedObject returns an index into the array it was given, or -1 for no hit, so
            // clickables must stay in the same order as that array.
            int id = this.selectionPostProcess.GetClickedObject(clickables.ToArray(), this.editorCamera.OrthoSize);
            if (id != -1)
            {
                Debug.Log(clickables[id].name);

                Prop p = clickables[id].GetComponent<Prop>();
                // A sprite without its own Prop is resolved through its parent, using the first
                // Prop found under that parent.
                if (p == null)
                    p = clickables[id].transform.parent.GetComponentInChildren<Prop>();
                if (p != null)
                    SetSelectedProp(p);
            }
		}

		void ObjectPlacer()
		{
			// activeProp must be the exact name of an EntityType member; Enum.Parse throws for any
			// other name.
			if (Input.GetMouseButtonDown(0) && Input.GetKey(KeyCode.LeftShift) && !string.IsNullOrEmpty(activeProp) && selectedSignGroup != null)
			{
				Vector3 mousePos = EditorCameraMovement.ScreenToWorldPoint(InputManager.mousePosition);
				// The click is converted into the group's local space, so snapping follows the
				// group's own grid.
				Vector3 selectedPos = selectedSignGroup.transform.InverseTransformPoint(new Vector3(mousePos.x, mousePos.y, 0));

				selectedPos = GetSnappedPosition(selectedPos);
				
				EntityType type = (EntityType)Enum.Parse(typeof(EntityType), activeProp);
				Prop added = (Prop)level.CreateProp(type, selectedSignGroup.info.guid);
				if (type == EntityType.SignGroupBounds) selectedSignGroup.CalculateBounds();
				
				this.level.HideEditorGraphics(false);

				selectedProps = new Prop[1];
				selectedProps[0] = added;

				// Listeners hear of the selection before the prop editor adjusts the placement.
				// The final position and a zero rotation are then stored as defaults and applied
				// by UpdateTransform.
				OnPropSelected(added);
                selectedPos = pedUI.selectedPropEditor.OnPropPlace(selectedPos);

                added.positionDefault = new Property<Vector3>(selectedPos);
				added.rotationDefault = new Property<Vector3>(Vector3.zero);

				added.UpdateTransform();
			}
		}
		void ObjectRotater()
		{
			// Only the first selected prop rotates, and only if it allows rotation. Each press
			// turns it about z: E by -90 degrees, Q by +90.
			if (selectedProps.Length <= 0 || !selectedProps[0].CanRotate())
				return;

			if (Input.GetKeyDown(KeyCode.E))
			{
				selectedProps[0].transform.Rotate(0, 0, -SNAPS_ANGLE);
				OnPropRotate();
			}
			else if (Input.GetKeyDown(KeyCode.Q))
			{
				selectedProps[0].transform.Rotate(0, 0, SNAPS_ANGLE);
				OnPropRotate();
			}

		}
		void ObjectDeleter()
		{
			if (selectedProps.Length > 0 && Input.GetKeyDown(KeyCode.X))
			{
				// The count comes from the selected sign group, and deletion is refused when it
				// has one prop or fewer, so no group is left empty.
				if (selectedSignGroup.Props.Length > 1)
				{
					level.DestroyProp(selectedProps[0]);
					selectedProps = new Prop[0];
				}
				else Console.DisplayConsoleMessage("SignGroup cannot be empty", 3);
			}
		}

		/// <summary>
		/// Rounds x and y to the nearest multiple of SNAPS and leaves z as it is. For example,
		/// (3.2, 1.7, 5) becomes (3, 2, 5), and halves round toward zero: 2.5 becomes 2 and -2.5
		/// becomes -2.
		/// </summary>
		public Vector3 GetSnappedPosition(Vector3 position)
		{
			var fracVec = new Vector3();

			float fracY = position.y % SNAPS;
			if (Mathf.Sign(fracY) == 1)
			{
				if (fracY > 0.5) fracVec.y = SNAPS - fracY;
				else fracVec.y = 0 - fracY;
			}
			else
			{
				if (fracY < -0.5f) fracVec.y = -SNAPS - fracY;
				else fracVec.y = Mathf.Abs(fracY);
			}
			float fracX = position.x % SNAPS;
			if (Mathf.Sign(fracX) == 1)
			{
				if (fracX > 0.5f) fracVec.x = SNAPS - fracX;
				else fracVec.x = 0 - fracX;
			}
			else
			{
				if (fracX < -0.5f) fracVec.x = -SNAPS - fracX;
				else fracVec.x = Mathf.Abs(fracX);
			}
			return position + fracVec;
		}
    }
}
