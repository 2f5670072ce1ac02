using UnityEngine;

namespace AlriVex
{
public class Cursor3D : MonoBehaviour 
{
	public Camera cam;
	public Transform worldCursor;
	public Transform uiCursor;
	public MeshRenderer cursorMesh;
	public MeshRenderer cursorPointVisual;
	public Transform reticleTrans;
	public MeshRenderer reticleMesh_InnerRing;
	public MeshRenderer reticleMesh_OuterRing;

	private const float BASE_GAMEPAD_ADJUSTMENT = 1.2f;	// gamepad sens is adjusted around this value while in puzzle mode.
	private const float BASE_DISTANCE_FROM_PUZZLE = 2.5f;	// gamepad sens is adjusted again based on the cursor's distance from BASE_DISTANCE_FROM_PUZZLE;
	private float gamepadSens_Low = 200f;	// minimum gamepad adjusted by PuzzleMode.GetDynamicCursorSens
	private float gamepadSens_High = 600f;	// maximum gamepad adjusted by PuzzleMode.GetDynamicCursorSens

	private static float sensitivity = 1f;

	private bool is3DCursorBound = true;			// if true, clamp the display cursor to game view. if false, let the mouse leave game view.

	public CursorMode mode;

	public Vector2 selectedOffset;	// offsetting the cursor's position relative to a rigidbody's position with Follow()
	public Rigidbody2D selectedRigidbody;

	public enum CursorMode
	{
		hidden,
		cursor,
		gamepad,
		reticle,
		OSDefault,
	}

	private float hudDepth = 1f;

	private float mouseResetMargin = 0.05f;
	
	private Vector3 mousePos;
	private Vector3 mousePosLast;

	public static Cursor3D instance;

	public static float Sensitivity
	{
		get {return sensitivity;}
		set {sensitivity = value;}
	}

	private void Awake()
	{
		instance = this;

		OSCursorVisible(false);
		SetMode(CursorMode.hidden);
	}

	// In puzzles, limit the outer ring of the reticle to be visible only if a knot is thrown at a cloth.
	// Mostly used for visuals on rigidbody teleportation warping. 
	// The outer ring of the puzzle mode reticle only appears as the radial limiter for rigidbodies and cloths.
	public void OuterRingReticle(bool value) 
	{
		if(mode == CursorMode.reticle && reticleMesh_OuterRing.enabled != value)
			reticleMesh_OuterRing.enabled = value;
	}

	// override windows Cursor functions
	public void OSCursorVisible(bool value)
	{
		Cursor.visible = value;
	}
		
	[ConsoleCommand("CursorPoint")]
	public static void CursorPoint(bool enable)
	{
		if(instance)
			instance.cursorPointVisual.enabled = enable;
	}

	public void CenterCursorPosition()
	{
		Vector3 normalized = new Vector3();
		normalized.x = .5f;
		normalized.y = .5f;
		normalized.z = 0;

		SetCursorPosition(normalized, true);
	}

	public void MoveCursor(Vector3 delta)
	{
		mousePos += delta;

		UpdateWorldCursor();
		UpdateUICursor();
	}

	public void Follow(Rigidbody2D body)
	{
		selectedRigidbody = body;

		if(body)
		{
			selectedOffset = body.position;
			selectedOffset -= new Vector2(worldCursor.position.x, worldCursor.position.y);
		}
	}

	public void SetCursorPosition(Vector3 pos, bool normalized)
	{
		if(normalized)
		{
			Rect pixRect = cam.pixelRect;

			mousePos.x = pixRect.xMin + (pos.x * pixRect.width);
			mousePos.y = pixRect.yMin + (pos.y * pixRect.height);
			mousePos.z = 0f;
		}
		else
		{
			mousePos = pos;
		}

		UpdateWorldCursor();
		UpdateUICursor();
	}

	public Vector2 GetCursorPositionWorld()
	{
		return worldCursor.position;
	}

	public Vector2 GetCursorPositionScreen(bool normalized)
	{
		if(normalized)
		{
			Rect pixRect = cam.pixelRect;

			Vector3 pos = new Vector3();
			pos.x = (mousePos.x - pixRect.xMin) / pixRect.width;
			pos.y = (mousePos.y - pixRect.yMin) / pixRect.height;
			pos.z = 0;

			return pos;
		}

		return mousePos;
	}

	public Vector2 GetScreenPosition(Vector2 worldPos)
	{
		Vector3 pos = worldPos;
		pos.z = LevelImproved.current.LevelDepth;

		Vector2 screenPos = cam.WorldToScreenPoint(pos);
		return screenPos;
	}

	public void SetMode(CursorMode mode)
	{
		if(mode == CursorMode.hidden)
		{
			cursorMesh.enabled = false;
			reticleMesh_InnerRing.enabled = false;
			reticleMesh_OuterRing.enabled = false;
			Cursor.lockState = CursorLockMode.None;
			OSCursorVisible(false);
		}
		else if(mode == CursorMode.gamepad || mode == CursorMode.cursor)
		{
			cursorMesh.enabled = true;
			reticleMesh_InnerRing.enabled = false;
			reticleMesh_OuterRing.enabled = false;
			Cursor.lockState = CursorLockMode.None;
			OSCursorVisible(false);
		}
		else if(mode == CursorMode.reticle)
		{
			cursorMesh.enabled = false;
			reticleMesh_InnerRing.enabled = true;
			reticleMesh_OuterRing.enabled = false;
			Cursor.lockState = CursorLockMode.Locked;
			OSCursorVisible(false);
		}
		else if(mode == CursorMode.OSDefault)
		{
			cursorMesh.enabled = false;
			reticleMesh_InnerRing.enabled = false;
			reticleMesh_OuterRing.enabled = false;
			Cursor.lockState = CursorLockMode.None;
			OSCursorVisible(true);
		}

		this.mode = mode;
	}

	public void LateUpdate()
	{
		// Debug - show full windows cursor
		if(Input.GetKeyDown(KeyCode.Mouse1) && Input.GetKey(KeyCode.LeftShift))
		{
			Cursor.visible = !Cursor.visible;
		}
		if(InputManager.GetButton("Cursor Click") && Cursor.visible)
		{
			Cursor.visible = false;
		}
		

		switch(mode)
		{
			case CursorMode.cursor:
			case CursorMode.gamepad:
				UpdateCursorMovement();
				break;
				
			case CursorMode.reticle:
				UpdateReticle();
				break;
		}
			
	}
	
	public void UpdateCursorMovement()
	{
		Vector3 delta = GetInputDelta();
		if(BindOSCursor())
		{
			mousePosLast = Vector3.zero;
		}

		mousePos += delta;
		Vector2 clickDelta = UpdateWorldCursor();
			
		if(selectedRigidbody)
		{
			Vector3 pos = selectedRigidbody.position - selectedOffset;
			pos.z = LevelImproved.current.LevelDepth;

			Vector3 screenPos = cam.WorldToScreenPoint(pos);

			UpdateUICursor(screenPos);
		}
		else
		{
			if(is3DCursorBound)
			{
				Bind3DCursor();
			}

			if(selectedOffset != Vector2.zero)	// if we just deselected a rigidbody, set the cursors to the same location
			{
				Vector3 nicePos = cam.WorldToScreenPoint(uiCursor.position);
				SetCursorPosition(nicePos, false);

				selectedOffset = Vector2.zero;
			}
			else
			{
				UpdateUICursor();
			}
		}
	}

	public Vector3 GetInputDelta()
	{
		if(mousePosLast == Vector3.zero)
		{
			mousePosLast = Input.mousePosition;
		}

		Vector3 delta = Vector3.zero;

		// made for 1080p resolution.
		// UPDATE: I've adjusted the code so that it takes resolution into account. Xbox 360 is 1280x720. 
		// Also, make sure you can see the entire Puzzle Mode area with full borders in that resolution, with a zoom of 5.
		float resolutionMult = cam.pixelRect.width / 1920f;

		delta = Input.mousePosition - mousePosLast;
		mousePosLast = Input.mousePosition;

		float gamepadSens = Mathf.Lerp(gamepadSens_Low, gamepadSens_High, PuzzleMode.instance.GetDynamicCursorSens());

		// these functions affect the gamepad's sensitivity for the cursor.
		// they're used to make the cursor behave a bit more consistent from different camera distances.
		float distanceFromPuzzle = LevelImproved.current.LevelDepth - cam.transform.position.z;	// cam.transform.position.z is negative
		float distancePuzzleToCamFactor = (BASE_DISTANCE_FROM_PUZZLE - distanceFromPuzzle + BASE_DISTANCE_FROM_PUZZLE) / (BASE_DISTANCE_FROM_PUZZLE);

		delta.x += InputManager.GetAxis("Cursor Horizontal") * gamepadSens * BASE_GAMEPAD_ADJUSTMENT * resolutionMult * Time.deltaTime * distancePuzzleToCamFactor;
		delta.y += InputManager.GetAxis("Cursor Vertical") * gamepadSens * BASE_GAMEPAD_ADJUSTMENT * resolutionMult * Time.deltaTime * distancePuzzleToCamFactor;
		delta.z = 0f;

		delta *= sensitivity;

		return delta;
	}
	
	// returns the delta position in world-space.
	public Vector3 UpdateWorldCursor()
	{
		mousePos.z = LevelImproved.current.LevelDepth - cam.transform.position.z;

		Vector3 pos = cam.ScreenToWorldPoint(mousePos);
		pos.z = LevelImproved.current.LevelDepth;
		
		Vector3 delta = pos - worldCursor.position;
		
		worldCursor.position = pos;

		return delta;
	}
	
	public void UpdateUICursor(Vector3 screenPos)
	{
		screenPos.z = hudDepth;
		
		Vector3 pos = cam.ScreenToWorldPoint(screenPos);
		
		uiCursor.position = pos;
	}

	public void UpdateUICursor()
	{
		mousePos.z = hudDepth;
		
		Vector3 pos = cam.ScreenToWorldPoint(mousePos);
		
		uiCursor.position = pos;
	}


	public void UpdateReticle()
	{
		reticleTrans.position = cam.transform.TransformPoint(Vector3.forward * hudDepth);
		reticleTrans.rotation = cam.transform.rotation;
	}
	
	public void Bind3DCursor()
	{
		Rect pixRect = cam.pixelRect;

		mousePos.x = Mathf.Clamp(mousePos.x, pixRect.xMin, pixRect.xMax);
		mousePos.y = Mathf.Clamp(mousePos.y, pixRect.yMin, pixRect.yMax);
	}

	/// <summary>
	/// Only OSCursor uses this function
	/// Cursor.visible = true; doesn't lock the cursor to the game window, and when they leave the game, you lose input from that controller.
	/// </summary>
	/// <returns><c>true</c>, if bind OSC ursor was moved, <c>false</c> otherwise.</returns>
	public bool BindOSCursor()
	{
		Rect pixRect = cam.pixelRect;

		float margin = pixRect.width * mouseResetMargin;

		// fix cursor position if at an edge of the screen. this is used to simulate the game viewports for user interfaces
		if(Input.mousePosition.x < pixRect.xMin + margin
		|| Input.mousePosition.x > pixRect.xMax - margin
		|| Input.mousePosition.y < pixRect.yMin + margin
		|| Input.mousePosition.y > pixRect.yMax - margin)
		{
			Cursor.lockState = CursorLockMode.Locked;
			Cursor.lockState = CursorLockMode.None;
			return true;
		}
		return false;
	}
}
}
