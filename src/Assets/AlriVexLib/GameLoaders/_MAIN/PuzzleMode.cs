/*
 * Runs puzzle mode, where the player drags whole signs and pulls link lines between portal nodes,
 * and resets the level's props when a link in use is changed. UpdatePuzzleMode returns early
 * outside the playing and puzzle states; otherwise it toggles the mode on its button, handles
 * clicks, hover and the reset-preview request while the mode is active, and then, in either state,
 * runs the reset state machine and refreshes portal connections, link lines and zone status.
 * Dragging a sign happens in FixedUpdate from cursor deltas. State is shared through the static
 * instance, the sign array filled by LevelInit, and flags such as changesMade and previewingReset
 * that link edits set and ResetPuzzle consumes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex {
/// <summary>
/// Controls: manipulation of physical body (rigidbody/transform.pos), dragging of sign/layers/doors/timecontrolcalc/other actionables.
/// Level Load: sign/layer loading
/// Get Input: Utilizes InputManager in scripts (single point)
/// </summary>
public class PuzzleMode : MonoBehaviour
{
    /// <summary>
    /// World-space radius around a portal node within which a click picks it up.
    /// </summary>
    public const float NODE_SELECT_DISTANCE   = 0.06f;
    /// <summary>
    /// Larger radius that Hover uses for drop targets, measured from the node shifted by
    /// NODE_DROP_OFFSET.
    /// </summary>
    public const float NODE_DROP_DISTANCE     = 0.09f;
    public readonly Vector3 NODE_DROP_OFFSET = new Vector3(-.015f, 0, 0);
    public const float SCREEN_MARGIN          = 0.2f;
    public const float DEPTH_RANGE            = 0.2f;
    /// <summary>
    /// The reset preview toggles its red state every RESET_FREQUENCY seconds and can end no earlier
    /// than the seventh toggle, when resetCycles reaches 6, so it lasts roughly 0.7 s at least.
    /// </summary>
    public const int   MINIMUM_RESET_CYCLES   = 6;
    public const float RESET_FREQUENCY        = 0.1f;
    /// <summary>
    /// Set in Awake; every static member reads through it, so they need this component to have
    /// awoken.
    /// </summary>
    public static PuzzleMode instance;

    public Color warningColor;
    public Color inZoneColor;
    public Camera puzzleCam;
    public SignGroup selectedSign;
    public Portal selectedPortal;
    public LinkPuzzle selectedLink;
    public SignGroup[] loadedSGs;
    public LevelImproved loadedLevel;
    public List<Portal> portals;
    public List<ElectricPortal> electricPortals;
    public NonResetZone[] loadedNonResetZones;
    private SignGroup[] overlappingSigns;
    private bool isFPC_Enabled;
    /// <summary>
    /// Set by DropSelectedPortal when a used link is changed; ResetPuzzle calls ResetNow once no
    /// preview is running.
    /// </summary>
    public bool changesMade;
    /// <summary>
    /// Recomputed by UpdateResetPreviewState in each puzzle-mode update; previewingReset follows it
    /// through ResetPuzzle with a minimum duration.
    /// </summary>
    public bool shouldPreview;
    public bool previewingReset;
    public int resetCycles;
    public bool resetRedOn;
    public float resetTime;
    /// <summary>
    /// Props now drawn in the reset colour, kept so ShowReset can restore them before rebuilding
    /// the list.
    /// </summary>
    public List<Actionable> propsResetting = new List<Actionable>();
    /// <summary>
    /// The portal the player clicked when pulling an existing link; selectedPortal then holds that
    /// link's far end.
    /// </summary>
    public Portal selectedPortal_Dependant;
    /// <summary>
    /// Drop target under the cursor. hoveringLink is that target's own other link, detached while
    /// hovering and then handed back or freed.
    /// </summary>
    public Portal hoveringPortal;
    public LinkPuzzle hoveringLink;
    private bool disablePM;
    private bool disablePMSoft;

    public bool isMouseSmoothingEnabled;

    public Material actionPropLinkMaterial;
    public Material solidLinkMaterial;

    private Rect screenRect;
    /// <summary>
    /// Cursor position from the previous MoveSign call, so the sign moves by deltas.
    /// </summary>
    public Vector2 lastCursorPos;


    /// <summary>
    /// Collections start empty so that loops over signs and portals do nothing before LevelInit
    /// fills them.
    /// </summary>
    private void Awake()
    {
        PuzzleMode.instance = this;
        this.changesMade    = false;
        this.disablePM      = false;
        this.disablePMSoft  = false;
        this.loadedSGs      = new SignGroup[0];
        this.portals        = new List<Portal>();
        this.loadedNonResetZones = new NonResetZone[0];
        this.overlappingSigns = new SignGroup[0];
    }

    public static Material ActionPropLinkMaterial { get { return instance.actionPropLinkMaterial; } }
    public static Material SolidLinkMaterial      { get { return instance.solidLinkMaterial; } }
    public Vector3 MousePos                        { get { return Cursor3D.instance.worldCursor.position; } }

    public void OnEnable()
    {
        // LevelInit runs on active-level changes only while this component is enabled.
        LevelImproved.OnActiveLevelChanged += LevelInit;
    }

    public void OnDisable()
    {
        LevelImproved.OnActiveLevelChanged -= LevelInit;
    }

    /// <summary>
    /// Rebuilds the per-level caches. Portals are gathered from signs in reverse array order, and
    /// every non-reset zone is updated against every sign, so 3 zones and 4 signs make 12
    /// UpdateZone calls. The cursor is centred last.
    /// </summary>
    public void LevelInit(LevelImproved level)
    {
        this.loadedLevel = level;
        loadedNonResetZones = level.GetNonResetZones();
        loadedSGs = level.GetSignGroups().ToArray();
        electricPortals = level.GetElectricPortals();
        portals.Clear();

        for (int i = loadedSGs.Length - 1; i >= 0; i--)
        {
            SignGroup sg = loadedSGs[i];
            for (int j = 0; j < sg.PortalCount; j++)
            {
                portals.Add(sg.GetPortal(j));
            }
        }

        overlappingSigns = new SignGroup[0];

        for (int i = 0; i < loadedNonResetZones.Length; i++)
        {
            for (int j = 0; j < loadedSGs.Length; j++)
            {
                loadedNonResetZones[i].UpdateZone(loadedSGs[j]);
            }
        }

        Cursor3D.instance.CenterCursorPosition();
    }

    private static float LevelDepth
    {
        get { return (LevelImproved.current.LevelDepth); }
    }

    /// <summary>
    /// Both flags are stored inverted; either being false stops UpdatePuzzleMode and FixedUpdate.
    /// </summary>
    public static bool EnabledSoft
    {
        get { return !instance.disablePMSoft; }
        set { instance.disablePMSoft = !value; }
    }

    public static bool Enabled
    {
        get { return !instance.disablePM;  }
        set { instance.disablePM = !value; }
    }

    public static bool IsFPC_Enabled
    {
        get { return instance.isFPC_Enabled; }
        set { instance.isFPC_Enabled=value; }
    }

    public static void UpdatePuzzleMode()
    {
        instance.UpdatePuzzleMode_Internal();
    }
	public void UpdatePuzzleMode_Internal()
    {
        // Nothing runs outside the playing and puzzle states, when the level disables puzzle mode,
        // or when either disable flag is set.
        if ((GameManager.GetGameState() != GameState.playing && GameManager.GetGameState() != GameState.puzzleMode) || LevelImproved.current.disablePuzzlemode || disablePM || disablePMSoft)
            return;

        // Check Input
        if (InputManager.GetButtonDown("PuzzleMode") && !isFPC_Enabled)
        {
            // The toggle is ignored while the first-person flag is set, and ExitPuzzleMode can
            // still refuse to leave.
            if (GameManager.GetGameState() == GameState.puzzleMode) { ExitPuzzleMode(true); }
            else                                                    { EnterPuzzleMode(true); }
        }

        // PuzzleMode Update

        if (GameManager.GetGameState() == GameState.puzzleMode)
        {
            // Order matters: clicks change the selection first, Hover then moves the pending link
            // onto a drop target, and the preview request is judged from that result.
            UpdateInput();
            Hover();
            UpdateResetPreviewState();

            for (int i = 0; i < loadedSGs.Length; i++)
            {
                loadedSGs[i].signGroupData.UpdateState(false);
            }
        }

        // From here on the code runs in both playing and puzzle states.
        ResetPuzzle();
        DisplayActionPropConnections();

        for (int i = 0; i < loadedSGs.Length; i++)
        {
            for (int j = 0; j < loadedSGs[i].PortalCount; j++)
            {
                Portal p = loadedSGs[i].GetPortal(j);
                // Only normal-mode portals refresh their connection state.
                if (p.mode == Portal.PortalMode.normal)
                {
                    p.UpdateConnectionState();
                }
            }
        }

        for (int i = 0, n = loadedLevel.LinkCount(); i < n; i++)
        {
            LinkPuzzle l = loadedLevel.GetLink(i);
            l.UpdateLine();
        }

        UpdateNonResetZones();
    }

    private void FixedUpdate()
    {
        // Sign dragging runs in the physics step, under the same disable flags as the per-frame
        // update.
        if (GameManager.GetGameState() != GameState.puzzleMode || disablePM || disablePMSoft) return;

        MoveSign();
    }

    /// <summary>
    /// Ends any preview first so signs stop shaking and highlights clear, then resets props,
    /// returns the camera to spawn only in playing state, re-renders every sign and clears
    /// changesMade.
    /// </summary>
    private void ResetNow()
    {
        if(previewingReset)
        {
            ShowReset(false);
            ShakeSigns(false);
            previewingReset = false;
        }

        LevelImproved.current.ResetProps(false);

        if (GameManager.GetGameState() == GameState.playing)
        {
            CameraFollow.SetPosition(LevelImproved.current.GetCameraPosition_Spawn, true);
        }

        for (int i = 0; i < loadedSGs.Length; i++)
        {
            loadedSGs[i].Render(1);
        }

        changesMade = false;
        ContentManager_Audio.SetEvent("PM_Reset", true);
    }
    
    private void ResetPuzzle()
    {
        // A new preview starts from zero cycles and zero time, and only when none is already
        // running.
        if(shouldPreview && !previewingReset)
        {
            resetCycles     = 0;
            resetTime       = 0;
            previewingReset = true;
        }

        if(previewingReset)
        {
            // Each elapsed RESET_FREQUENCY toggles the red state. Toggles at resetCycles 0 to 5
            // always happen; from 6 on the preview continues only while shouldPreview stays true.
            if(resetTime >= RESET_FREQUENCY)
            {
                resetRedOn = !resetRedOn;

                if (resetCycles >= MINIMUM_RESET_CYCLES)
                {
                    // Once the minimum is reached the preview lasts as long as shouldPreview, and
                    // it ends with red forced off.
                    previewingReset = shouldPreview;
                    
                    if(!previewingReset)
                    {
                        resetRedOn = false;
                    }
                }

                // ShowReset rebuilds the highlight list, so it runs only every third cycle (6/2 =
                // 3), at cycles 0, 3, 6, 9 and so on, and on the final one; shaking follows every
                // cycle.
                if (resetCycles % (MINIMUM_RESET_CYCLES/2) == 0 || !previewingReset)
                {
                    ShowReset(resetRedOn);
                }
                
                ShakeSigns(resetRedOn);

                resetTime = 0;
                resetCycles++;
            }
            else
            {
                resetTime += Time.deltaTime;
            }
        }

        // A pending change waits until the preview finishes; with no preview running it resets in
        // the same call.
        if (changesMade && !previewingReset)
            ResetNow();
    }

    /// <summary>
    /// Bubble sort by DepthIndex, ascending, so the highest index ends last. Only strictly greater
    /// pairs swap, so signs with equal indices keep their order.
    /// </summary>
    private void SortLoadedSigns()
    {

        for (int i = 0; i < loadedSGs.Length; i++)
        {
            for (int j = 0; j < loadedSGs.Length - 1; j++)
            {
                if (loadedSGs[j].signGroupData.DepthIndex > loadedSGs[j + 1].signGroupData.DepthIndex)
                {
                    SignGroup sg = loadedSGs[j + 1];
                    loadedSGs[j + 1] = loadedSGs[j];
                    loadedSGs[j] = sg;
                }
            }
        }
    }

    private void UpdateInput()
    {
        // On release, a held sign and a held portal are dropped independently.
        if (InputManager.GetButtonUp("Cursor Click"))
        {
            if (selectedSign != null)
            {
                SelectSign(-1);
            }

            if (selectedPortal != null)
            {
                DropSelectedPortal(true);
            }
        }
        else if (InputManager.GetButtonDown("Cursor Click"))
        {
            // Sorting first puts the topmost sign last, so the reverse loop below picks the top
            // sign under the cursor.
            SortLoadedSigns();
            float selectedDistance = -1;
            Portal selectedPortal = null;

            for (int i = 0; i < portals.Count; i++)
            {
                Portal p = portals[i];
                // Nodes covered by a movable sign can't be grabbed. Of the rest, the nearest
                // within NODE_SELECT_DISTANCE wins: nodes 0.03 and 0.05 away pick the first, and
                // one 0.07 away is ignored. This local selectedPortal shadows the field until
                // SelectPortal sets it.
                if(p.mode == Portal.PortalMode.normal && !SignGroupsContainPoint(p.Node.position))
                {
                    float distance = Vector3.Distance(p.Node.position, MousePos);
                    if (distance < NODE_SELECT_DISTANCE)
                    {
                        if(selectedPortal == null || distance < selectedDistance)
                        {
                            selectedDistance = distance;
                            selectedPortal = p;
                        }
                    }
                }
            }

            // Portals take priority, so a click that lands near a node never grabs the sign under
            // it.
            if(selectedPortal != null)
            {
                SelectPortal(selectedPortal);
                return;
            }
            
            for (int i = loadedSGs.Length - 1; i >= 0; i--)
            {
                SignGroup sg = loadedSGs[i];
                // Static signs cannot be dragged.
                if (!sg.IsStatic && sg.ContainsPoint(MousePos))
                {
                    SelectSign(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Only non-static signs block a point.
    /// </summary>
    private bool SignGroupsContainPoint(Vector2 point)
    {
        for (int i = 0; i < loadedSGs.Length; i++)
        {
            if (!loadedSGs[i].IsStatic && loadedSGs[i].ContainsPoint(point))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// With a portal held, looks for a connectable normal portal whose offset node is within
    /// NODE_DROP_DISTANCE. If several qualify, the last one in sign and portal order wins, not the
    /// nearest.
    /// </summary>
    private void Hover()
    {
        if (selectedPortal)
        {
            Portal newHover = null;
            for (int i = 0; i < loadedSGs.Length; i++)
            {
                for (int j = 0; j < loadedSGs[i].PortalCount; j++)
                {
                    Portal p = loadedSGs[i].GetPortal(j);
                    if (selectedPortal.CanConnect(p) && p.mode == Portal.PortalMode.normal && p != selectedPortal)
                    {
                        if(Vector3.Distance(p.Node.position+NODE_DROP_OFFSET, MousePos) < NODE_DROP_DISTANCE)
                        {
                            newHover = p;
                        }
                    }
                }
            }

            // Acts only when the target changes. The old target is released by clearing the held
            // link's far side and handing any borrowed link back; the new target lends its
            // existing link, unless that is the held link, and becomes the held link's far side.
            if(hoveringPortal != newHover)
            {
                if(hoveringPortal)
                {
                    selectedPortal.Link.SetOtherSide(selectedPortal, null);
                    if (hoveringLink)
                    {
                        hoveringLink.SetEmptySide(hoveringPortal);
                    }
                    hoveringLink   = null;
                    hoveringPortal = null;
                }

                if(newHover)
                {
                    hoveringPortal = newHover;
                    if (hoveringPortal.Link && hoveringPortal.Link != selectedPortal.Link)
                    {
                        hoveringLink = newHover.Link;
                        hoveringLink.RemoveSide(newHover);
                    }

                    selectedPortal.Link.SetOtherSide(selectedPortal, hoveringPortal);
                }
            }
        }
    }

    /// <summary>
    /// With a portal held, preview is wanted if the borrowed hovered link is in use, else if the
    /// held link is in use and neither of its portals is selectedPortal_Dependant, else if the
    /// hovered portal's own link is in use.
    /// </summary>
    private void UpdateResetPreviewState()
    {
        if(selectedPortal)
        {
            LinkPuzzle l    = selectedPortal.Link;
            shouldPreview   = false;

            if(hoveringLink && hoveringLink.used.Value)
            {
                shouldPreview = true;
            }
            else if(l.used.Value)
            {
                if(l.portalA != selectedPortal_Dependant && l.portalB != selectedPortal_Dependant)
                {
                    shouldPreview = true;
                }
                else
                {
                    shouldPreview = false;
                }
            }
            else if(hoveringPortal && hoveringPortal.Link && hoveringPortal.Link.used.Value)
            {
                shouldPreview = true;
            }
            else
            {
                shouldPreview = false;
            }
        }
        else
        {
            // Without a held portal the request is cleared, letting ResetPuzzle end the preview
            // after its minimum cycles.
            if(shouldPreview)
            {
                shouldPreview = false;
            }
        }
    }
    
    private void ShakeSigns(bool value)
    {
        // Unsafe signs get zRot 1 while red is on and 0 otherwise.
        for (int i = 0; i < loadedSGs.Length; i++)
        {
            if (!loadedSGs[i].IsSafe)
            {
                loadedSGs[i].signGroupData.zRot = value ? 1 : 0;
            }
        }
    }

    /// <summary>
    /// Restores the props highlighted last time and the player colour, rebuilds the list from every
    /// unsafe sign's resettable props, re-renders each sign that added any, then applies the new
    /// state. The player skin is highlighted only when value is true and the player's current sign
    /// is unsafe.
    /// </summary>
    private void ShowReset(bool value)
    {
        for (int i = 0; i < propsResetting.Count; i++)
        {
            propsResetting[i].ResetVisual(false);
        }

        PlayerMotorBest.SetSkinColorLayer(SignGroup.foreground_Color.r);
        propsResetting.Clear();
        bool playerSignResetting = false;

        for (int i = 0; i < loadedSGs.Length; i++)
        {
            if (!loadedSGs[i].IsSafe)
            {
                if (LevelImproved.currentSignGroup == loadedSGs[i])
                {
                    playerSignResetting = true;
                }
                
                int countBefore = propsResetting.Count;
                propsResetting.AddRange(loadedSGs[i].GetResettableProps());
                if(countBefore != propsResetting.Count)
                {
                    loadedSGs[i].Render(1);
                }
            }
        }

        for (int i = 0; i < propsResetting.Count; i++)
        {
            propsResetting[i].ResetVisual(value);
        }

        if (playerSignResetting && value)
        {
            PlayerMotorBest.SetSkinColorLayer(SignGroup.highlight_Color.r);
        }
        else
        {
            PlayerMotorBest.SetSkinColorLayer(SignGroup.foreground_Color.r);
        }
    }

    /// <summary>
    /// Clicking a portal that already has a link moves that end onto the cursor and makes the
    /// opposite door the held portal, so Hover and DropSelectedPortal work from the far end.
    /// Otherwise a new link from LinkPuzzle gets side A at this portal and side B on the cursor.
    /// </summary>
    public void SelectPortal(Portal p)
    {
        selectedPortal = p;

        if(selectedPortal.Link) // select a link line to pull
        {
            selectedPortal_Dependant = selectedPortal;
            LinkPuzzle l = selectedPortal.Link;
            l.SetSidePoint(selectedPortal, Cursor3D.instance.worldCursor);
            selectedPortal = selectedPortal.Link.GetOtherDoor(selectedPortal);
        }
        else // start a new one
        {
            LinkPuzzle l = LinkPuzzle.GetLink(selectedPortal.GetOpenDirection);
            l.SetSideA(selectedPortal, null);
            l.SetSideB(null, Cursor3D.instance.worldCursor);
        }

        ContentManager_Audio.SetEvent("PM_NodeSelect", true);
    }

    /// <summary>
    /// Over a drop target, any link borrowed from it is freed and the held link keeps its new
    /// connection; otherwise the held link is freed. changesMade is set when a used link is freed,
    /// or when the held link is used and its clicked portal no longer has a link.
    /// </summary>
    public void DropSelectedPortal(bool shouldLink)
    {
        if (selectedPortal != null)
        {
            ContentManager_Audio.SetEvent("PM_NodeDeselect", true);
            if (hoveringPortal)
            {
                if (hoveringLink)
                {
                    if (hoveringLink.used.Value)
                    {
                        changesMade = true;
                    }
                    LinkPuzzle.FreeLink(hoveringLink);
                }

                if (selectedPortal.Link.used.Value && (selectedPortal_Dependant && selectedPortal_Dependant.Link == null))
                {
                    changesMade = true;
                }
                selectedPortal.Link.ClearPoints();
                hoveringLink   = null;
                hoveringPortal = null;
            }
            else
            {
                if (selectedPortal.Link.used.Value)
                {
                    changesMade = true;
                }
                LinkPuzzle.FreeLink(selectedPortal.Link);
            }

            // With nothing held, this method has no effect.
            selectedPortal_Dependant = null;
            selectedPortal           = null;
        }
    }

    /// <summary>
    /// Passing -1 releases the current sign, which must not be null. Selecting sets DepthIndex to
    /// -1 so SortSigns leaves the sign out of restacking, then lifts it above the stack, to at
    /// least 3: if the others reach 1, it gets max(2, 3) = 3.
    /// </summary>
    public void SelectSign(int i)
	{
        if(i == -1)
        {
            selectedSign.Selected(false);
            selectedSign = null;
            SortSigns();
            Cursor3D.instance.Follow(null);
            ContentManager_Audio.SetEvent("PM_SignDeselect", true);
        }
        else
        {
            selectedSign = loadedSGs[i];
            selectedSign.signGroupData.DepthIndex = -1;
            SortSigns();
            selectedSign.signGroupData.DepthIndex = Mathf.Max(MaxSignStack() + 1, 3);
            selectedSign.signGroupData.UpdateDepth(true);
            selectedSign.Selected(true);
            Cursor3D.instance.Follow(selectedSign.signGroupData.myrigidbody);
            ContentManager_Audio.SetEvent("PM_SignSelect", true);
        }
    }

    /// <summary>
    /// Returns -1 when no signs are loaded.
    /// </summary>
    public int MaxSignStack()
    {
        int max = -1;

        for (int i = 0; i < loadedSGs.Length; i++)
        {
            int depth = loadedSGs[i].signGroupData.DepthIndex;
            if (depth > max)
            {
                max = depth;
            }
        }

        return max;
    }

    public void ForceSignDepthUpdate()
    {
        for (int i = 0; i < loadedSGs.Length; i++)
        {
            loadedSGs[i].signGroupData.UpdateState(true);
        }
    }

	/// <summary>
	/// Uses the same filter as click selection, but with no distance limit. While a portal is held,
	/// only portals facing exactly the opposite way count, such as (1,0,0) against (-1,0,0). The
	/// held portal is read through this., since a local shadows it.
	/// </summary>
	public Portal ClosestPortal()
    {
        float selectedDistance = -1;
        Portal selectedPortal = null;

        for (int i = 0; i < portals.Count; i++)
        {
            Portal p = portals[i];
            if(p.mode == Portal.PortalMode.normal && !SignGroupsContainPoint(p.Node.position))
            {
                if (!this.selectedPortal || ((this.selectedPortal.GetOpenDirection + p.GetOpenDirection) == Vector3.zero))
                {
                    float distance = Vector3.Distance(p.Node.position, MousePos);
                    if (selectedPortal == null || distance < selectedDistance)
                    {
                        selectedDistance = distance;
                        selectedPortal = p;
                    }
                }
            }
        }

        return selectedPortal;
    }

    /// <summary>
    /// Sensitivity grows with distance to the nearest grabbable node: 0 at the node, 1 at 0.4 units
    /// or more, so 0.1 away gives 0.25. A held sign or no portal leaves it at 1.
    /// </summary>
    public float GetDynamicCursorSens()
    {
        float dynamicCursorsens = 1f;
        
        if (selectedSign)
        {
        }
        else
        {
            Portal p = ClosestPortal();

            if(p)
            {
                float distance    = Vector2.Distance(p.Node.position, Cursor3D.instance.GetCursorPositionWorld());
                dynamicCursorsens = Mathf.Clamp01(distance/0.4f);

                Debug.DrawLine(Cursor3D.instance.worldCursor.position, p.Node.position, Color.Lerp(Color.red, Color.green, dynamicCursorsens));
            }
        }

        return dynamicCursorsens;
    }

    /// <summary>
    /// Overlapping is called on each sign first and its result is dropped here. Signs are then
    /// sorted by depth, and each one not marked -1 is placed one above NextLowestIndex; the
    /// ascending order restacks lower signs before those above them.
    /// </summary>
    public void SortSigns()
    {
        for (int i = 0; i < loadedSGs.Length; i++)
        {
            loadedSGs[i].Overlapping();
        }

        SortLoadedSigns();

        for (int i = 0; i < loadedSGs.Length; i++)
        {
            SignGroupData data = loadedSGs[i].signGroupData;
            if (data.DepthIndex != -1)
            {
                int nextLowestIndex   = data.NextLowestIndex();
                data.DepthIndex = nextLowestIndex + 1;
                data.UpdateDepth(false);
            }
        }
    }

    public bool IsTop(SignGroup sg)
    {
        // Ties count, so several signs can be on top at once.
        return sg.signGroupData.DepthIndex == MaxSignStack();
    }

    public void PushToTop(SignGroup sg)
    {
        // Placing above the current maximum and then sorting restacks this sign;
        // ForceSignDepthUpdate then pushes every depth with UpdateState(true).
        sg.signGroupData.DepthIndex = MaxSignStack() + 1;
        SortSigns();
        ForceSignDepthUpdate();
    }
    
    private static List<SignGroup> IsOverlapping(SignGroup[] signGroupsToTest)
    {
        // Collects in-zone signs that overlap and pulses each red; the Contains check keeps each
        // sign only once if the input repeats it.
        List<SignGroup> overlappingSigns = new List<SignGroup>();

        for (int i = 0; i < signGroupsToTest.Length; i++)
        {
            SignGroup sign = signGroupsToTest[i];

            if (sign.Overlapping() && !overlappingSigns.Contains(sign) && sign.isInZone)
            {
                overlappingSigns.Add(sign);
                sign.signGroupData.PulseColor_Background(Color.red);
            }
        }

        return overlappingSigns;
    }

    private static bool CheckResetZoneOverlap()
    {
        bool ret = false;

        // Checks every sign, not just the first, so every overlapping in-zone sign pulses red
        // before ExitPuzzleMode refuses to leave.
        for (int i = 0; i < instance.loadedSGs.Length; i++)
        {
            SignGroup sg = instance.loadedSGs[i];
            if(sg.isInZone && sg.Overlapping())
            {
                sg.signGroupData.PulseColor_Background(Color.red);
                ret = true;
            }
        }

        return ret;
    }

    private void UpdateNonResetZones()
    {
        for (int i = 0; i < loadedSGs.Length; i++)
        {
            loadedSGs[i].UpdateZoneStatus(loadedNonResetZones);
        }
    }
    
    private void MoveSign()
    {
        // Moves the held sign by the cursor's world movement since the last call, and skips zero
        // movement. With no sign held it still tracks the cursor, so a newly grabbed sign doesn't
        // jump.
        if (selectedSign != null)
        {
            Vector2 currentPos = Cursor3D.instance.GetCursorPositionWorld();
            Vector2 delta      = currentPos - lastCursorPos;
            lastCursorPos      = currentPos;
            if (delta != Vector2.zero)
            {
                selectedSign.Move(delta);
            }
        }
        else
        {
            lastCursorPos = Cursor3D.instance.GetCursorPositionWorld();
        }
    }
    
    private void DisplayActionPropConnections()
    {
        LineConnection.UpdateLinePositions();
        LineConnection.UpdateLineMaterials();
    }
    
    private void DisplayDoorNodeConnections()
    {
        LinkPuzzle.UpdateLines();
    }

    /// <summary>
    /// Measures the visible width and height at the given distance by projecting screen corners,
    /// shrinks each by SCREEN_MARGIN and centres the rect on position. In this class only
    /// OnDrawGizmos reads screenRect.
    /// </summary>
    private static void CalculateScreenRect(float distanceToFocus, Vector2 position)
    {
        Camera c     = instance.puzzleCam;
        Vector3 v3_a = c.ScreenToWorldPoint(new Vector3(c.pixelWidth, 0, distanceToFocus));
        Vector3 v3_b = c.ScreenToWorldPoint(new Vector3(0, 0, distanceToFocus));

        float width = v3_a.x - v3_b.x;
        v3_a = c.ScreenToWorldPoint(new Vector3(0, c.pixelHeight, distanceToFocus));
        v3_b = c.ScreenToWorldPoint(new Vector3(0, 0, distanceToFocus));

        float height = v3_a.y - v3_b.y;

        width  -= SCREEN_MARGIN;
        height -= SCREEN_MARGIN;

        instance.screenRect = new Rect(position.x - (width * 0.5f), position.y - (height * 0.5f), width, height);
    }

    private static Transform CalculateCameraPosition()
    {
        Transform trans = LevelImproved.current.GetPuzzleCamAnchor();
        // The distance is level depth minus the anchor's z: depth 10 and an anchor at z -5 give
        // 15.
        CalculateScreenRect(LevelDepth - trans.position.z, trans.position);
        return trans;
    }

    /// <summary>
    /// Sets the cursor to gamepad mode, optionally moves the camera to the puzzle anchor with zero
    /// rotation, shows link and connection lines, and sets the game state last.
    /// </summary>
    public static void EnterPuzzleMode(bool transitionCamera)
    {
        ContentManager_Audio.SetEvent("PM_Enter", true);
        if (LevelImproved.current.usePuzzleModeAudio)
            ContentManager_Audio.SetParameterEvent("Music_PuzzleMode", 1);
        Cursor3D.instance.SetMode(Cursor3D.CursorMode.gamepad);
        
        if (transitionCamera)
        {
            CameraFollow.SetPosition(CalculateCameraPosition().position, true);
            CameraFollow.SetRotation(new Vector3(0, 0, 0), true);
        }

        LinkPuzzle.EnableLines(true);
        LineConnection.EnableLines(true);
        LineConnection.UpdateLinePositions();

        GameManager.SetGameState(GameState.puzzleMode);
    }

    public static void ExitPuzzleMode(bool transitionCamera)
    {
        // Exit is refused while a sign is held or while any in-zone sign overlaps another; a
        // running preview is cut short by resetting at once.
        if(instance.selectedSign)
        {
            return;
        }

        if(CheckResetZoneOverlap())
        {
            return;
        }

        if (instance.previewingReset)
        {
            instance.ResetNow();
        }

        ContentManager_Audio.SetEvent("PM_Exit", true);
        if (LevelImproved.current.usePuzzleModeAudio)
            ContentManager_Audio.SetParameterEvent("Music_PuzzleMode", -1);
        Cursor3D.instance.SetMode(Cursor3D.CursorMode.hidden);

        // The player's current sign goes to the top and any held portal is dropped before the
        // camera returns to spawn.
        instance.PushToTop(LevelImproved.currentSignGroup);
        instance.DropSelectedPortal(false);

        instance.selectedLink = null;

        if (transitionCamera)
        {
            CameraFollow.SetPosition(LevelImproved.current.GetCameraPosition_Spawn, true);
            CameraFollow.SetRotation(LevelImproved.currentSignGroup.signGroupData.camConfig.rot, true);
        }

        LinkPuzzle.EnableLines(false);
        LineConnection.EnableLines(false);

        GameManager.SetGameState(GameState.playing);
    }

    private void OnDrawGizmos()
    {
        // Draws the screen rect at level depth, only in play mode and while puzzle mode is active.
        if (Application.isPlaying && GameManager.GetGameState() == GameState.puzzleMode)
        {
            Color c = Gizmos.color;
            Gizmos.color = Color.white;
            Gizmos.DrawWireCube(new Vector3(screenRect.center.x, screenRect.center.y, LevelDepth), screenRect.size);
            Gizmos.color = c;
        }
    }
}
}
