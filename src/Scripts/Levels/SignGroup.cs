/*
 * Groups the props that make up one sign into a level entity and ties them to a SignGroupData
 * object that carries the sign's camera, quad and nodes. EntityCreated links an existing
 * SignGroupData whose Guid matches this entity. EntityAfterStart then computes the extreme bounds,
 * positions this transform and creates or sets up the SignGroupData, in that order. Position
 * helpers convert between sign space around this transform and quad space under the SignGroupData
 * transform, using GameManager.scaleToQuad and scaleToSign. Each after-update tick turns the sign
 * camera on or off from dirty props and a countdown. The later half turns a 16-by-16 occupancy
 * grid into filler, edge and corner props.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
  public class SignGroup : MonoBehaviour, ILevelEntity, IEntity
  {
    public int prefabID;

    public int propID;

    [NonSerialized]
    public EntityInfo info;

    [SaveField(1, "TP")]
    public Property<Vector3> positionDefault;

    public SignGroupData signGroupData;

    public LevelImproved levelImproved;

    /// <summary>
    /// Set through SetIsSafe; IsSafe also reports true when the data ignores overlap.
    /// </summary>
    private bool isSafe;

    public bool isHub;

    public bool visited;

    public string groupName;

    /// <summary>
    /// Filled by AddProp and RemoveProp. Every prop goes into props, and bounds, portals,
    /// actionProps and signPieces hold subsets of it.
    /// </summary>
    private List<SignGroupBounds> bounds = new List<SignGroupBounds>();

    private List<Prop> props = new List<Prop>();

    public List<Portal> portals = new List<Portal>();

    public List<Actionable> actionProps = new List<Actionable>();

    private List<Sign> signPieces = new List<Sign>();

    public int id;

    /// <summary>
    /// The bounds entries that reach furthest in each direction, picked by CalculateBounds; one
    /// entry may fill several of these four slots.
    /// </summary>
    private SignGroupBounds xMin;

    private SignGroupBounds xMax;

    private SignGroupBounds yMin;

    private SignGroupBounds yMax;

    /// <summary>
    /// Z of the first prop added; Origin and OriginExact truncate it to an int.
    /// </summary>
    private float depth;

    /// <summary>
    /// True when EntityCreated found an existing SignGroupData, false when CreateSignGroupData
    /// built one; Unload destroys the data object only when this is false.
    /// </summary>
    private bool signGroupDataExisting;

    public static Color transparent_Color = new Color(0.11764706f, 0f, 0f, 1f);

    public static Color background_Color = new Color(0.3529412f, 0f, 0f, 1f);

    public static Color foreground_Color = new Color(0.627451f, 0f, 0f, 1f);

    public static Color highlight_Color = new Color(0.9019608f, 0f, 0f, 1f);

    /// <summary>
    /// Seconds the sign camera stays enabled. Starting at 2 keeps it rendering for about two
    /// seconds after creation; Render raises it and UpdateCamStatus counts it down.
    /// </summary>
    private float forceUpdateTime = 2f;

    /// <summary>
    /// isInZoneVisual is recomputed by UpdateZoneStatus; isInZone only copies it in Selected, so
    /// the two differ while a sign is being carried.
    /// </summary>
    public bool isInZone;

    public bool isInZoneVisual;

    /// <summary>
    /// Buffer reused by Selected, cleared on every drop.
    /// </summary>
    private List<Conductor> tempConductors = new List<Conductor>();

    /// <summary>
    /// Row-major grid with index = row * shapeWidth + column; 1 marks a filled cell. The neighbour
    /// helpers offset indices by shapeWidth, so the array length must equal shapeWidth *
    /// shapeHeight.
    /// </summary>
    public int[] shape = new int[256];

    public int shapeWidth = 16;

    public int shapeHeight = 16;

    public int shapeLength = 256;

    /// <summary>
    /// Grid object used by GenShape2; the array-based GenShape path uses shape instead.
    /// </summary>
    public SignShape signShape = new SignShape(new int[256], 16);

    public int PrefabID
    {
      get
      {
        return this.prefabID;
      }
      set
      {
        this.prefabID = value;
      }
    }

    public EntityInfo Info
    {
      get
      {
        return this.info;
      }
      set
      {
        this.info = value;
      }
    }

    public virtual bool CanSaveMidGame()
    {
      return false;
    }

    public virtual void Init()
    {
    }

    /// <summary>
    /// While a save file is written, stores the data's current local position, which can differ
    /// from the start after MoveSign. Otherwise stores the rounded Origin. A saved load restores
    /// the stored value in CreateSignGroupData.
    /// </summary>
    public void PrepSave()
    {
      if (SaveSystem.writingToSaveFile)
      {
        this.positionDefault.Value = this.signGroupData.transform.localPosition;
      }
      else
      {
        this.positionDefault.Value = this.Origin;
      }
    }

    public void EntityCreated(LevelImproved level)
    {
      this.levelImproved = level;
      // Linear search over every SignGroupData under the level; the first Guid match wins. If none
      // matches, signGroupData stays null and CreateSignGroupData builds one.
      SignGroupData[] componentsInChildren = level.GetComponentsInChildren<SignGroupData>();
      for (int i = 0; i < componentsInChildren.Length; i++)
      {
        if (componentsInChildren[i].Guid == this.info.guid)
        {
          this.signGroupData = componentsInChildren[i];
          break;
        }
      }
    }

    public void EntityStart()
    {
    }

    public void EntityAfterStart()
    {
      // Bounds must come first: UpdateTransform in sign-yard mode and CreateSignGroupData both
      // read GetBoundingBox and the origin, which need the extremes set.
      this.CalculateBounds();
      this.UpdateTransform();
      this.CreateSignGroupData();
    }

    public void CreateSignGroupData()
    {
      if (this.signGroupData == null)
      {
        // A new data object is parented under the level and placed at the saved position
        // multiplied by scaleToQuad.
        GameObject gameObject = new GameObject("SignGroupData");
        gameObject.transform.SetParent(this.levelImproved.transform);
        gameObject.transform.position = this.positionDefault.Value * GameManager.scaleToQuad;
        this.signGroupData = gameObject.AddComponent<SignGroupData>();
        this.signGroupDataExisting = false;
      }
      else
      {
        this.signGroupDataExisting = true;
      }
      if (this.signGroupData)
      {
        // Width and height stay in sign units and are rounded for Setup, e.g. a 5.4 by 3.5 box
        // becomes 5 by 4.
        float width = this.GetBoundingBox.width;
        float height = this.GetBoundingBox.height;
        Vector2 originExact = this.OriginExact;
        // The origin relative to this transform, scaled into quad units, with z flattened to 0.
        Vector3 positionLocal = this.GetPositionLocal(originExact);
        positionLocal.z = 0f;
        this.signGroupData.Setup(this.bounds, positionLocal, Mathf.RoundToInt(width), Mathf.RoundToInt(height), new Vector3(originExact.x, originExact.y, base.transform.position.z - 2f), base.transform, this.levelImproved);
        if (this.levelImproved.wasLoadedWithSave)
        {
          // A saved load overrides the position that Setup chose with the value PrepSave stored.
          this.signGroupData.transform.localPosition = this.positionDefault.Value;
        }
      }
    }

    public void UpdateTransform()
    {
      // In sign-yard mode the level picks a spot from the bounding box, so positionDefault is
      // ignored here.
      if (LevelImproved.useSignYard)
      {
        base.transform.position = LevelImproved.GetSignYardSpot(this.GetBoundingBox);
      }
      else
      {
        base.transform.position = this.positionDefault.Value;
      }
      base.transform.SetParent(this.levelImproved.transform);
    }

    public Vector3 OriginExact
    {
      get
      {
        // Unity's object truth test is false for missing or destroyed bounds, so a group with no
        // bounds props reports zero.
        if (this.xMin && this.xMax && this.yMin && this.yMax)
        {
          // Centre of the combined extents, e.g. xMin 2 and xMax 7 give 2 + 5 * 0.5 = 4.5; z is
          // depth truncated.
          return new Vector3(this.xMin.GetXMin + (this.xMax.GetXMax - this.xMin.GetXMin) * 0.5f, this.yMin.GetYMin + (this.yMax.GetYMax - this.yMin.GetYMin) * 0.5f, (int)this.depth);
        }
        return Vector3.zero;
      }
    }

    public void Use3DProp(Transform trans)
    {
      this.Use3DProp(trans, true);
    }

    /// <summary>
    /// Moves a sign-space object into the quad. The target position is computed before reparenting,
    /// because GetPosition reads the object's current sign-space position. The parent setter keeps
    /// world rotation, so the local rotation captured earlier is restored only when useWorldRot is
    /// false. The layer is copied from the data object.
    /// </summary>
    public void Use3DProp(Transform trans, bool useWorldRot)
    {
      Vector3 position = this.GetPosition(trans.position);
      Quaternion localRotation = trans.localRotation;
      trans.parent = this.signGroupData.quadTemplate.transform;
      trans.gameObject.layer = this.signGroupData.gameObject.layer;
      trans.position = position;
      if (!useWorldRot)
      {
        trans.localRotation = localRotation;
      }
    }

    /// <summary>
    /// Same conversion, but parented to the data's root transform instead of its quad template.
    /// </summary>
    public void Use3DProp_NotAttached(Transform trans, bool useWorldRot = true)
    {
      Vector3 position = this.GetPosition(trans.position);
      Quaternion localRotation = trans.localRotation;
      trans.parent = this.signGroupData.transform;
      trans.gameObject.layer = this.signGroupData.gameObject.layer;
      trans.position = position;
      if (!useWorldRot)
      {
        trans.localRotation = localRotation;
      }
    }

    /// <summary>
    /// Always applies the given local rotation after reparenting.
    /// </summary>
    public void Use3DProp(Transform trans, Quaternion localRotation)
    {
      Vector3 position = this.GetPosition(trans.position);
      trans.parent = this.signGroupData.quadTemplate.transform;
      trans.gameObject.layer = this.signGroupData.gameObject.layer;
      trans.position = position;
      trans.localRotation = localRotation;
    }

    public void AddNode(Transform node)
    {
      // Null or destroyed nodes are ignored.
      if (node)
      {
        this.signGroupData.nodes.Add(node);
      }
    }

    public void RemoveNode(Transform node)
    {
      if (node)
      {
        this.signGroupData.nodes.Remove(node);
      }
    }

    /// <summary>
    /// Reverse of Use3DProp: reparent first, then map the current quad-space position back through
    /// GetPositionInverse.
    /// </summary>
    public void TakeBack3DProp(GameObject go, Transform parent)
    {
      go.transform.SetParent(parent);
      go.transform.position = this.GetPositionInverse(go.transform.position);
    }

    /// <summary>
    /// Offset from this transform, scaled by scaleToQuad, then taken to world space through the
    /// data transform. E.g. with this at (10,5,0) and pos (12,6,0), the local point is (2,1,0) *
    /// scaleToQuad.
    /// </summary>
    public Vector3 GetPosition(Vector3 pos)
    {
      return this.signGroupData.transform.TransformPoint(GameManager.scaleToQuad * (pos - base.transform.position));
    }

    /// <summary>
    /// Same offset and scale as GetPosition but left in the data's local space.
    /// </summary>
    public Vector3 GetPositionLocal(Vector3 pos)
    {
      return GameManager.scaleToQuad * (pos - base.transform.position);
    }

    /// <summary>
    /// Treats pos as an offset that is already relative to this transform.
    /// </summary>
    public Vector3 GetPositionLocalInverse(Vector3 pos)
    {
      return this.signGroupData.transform.TransformPoint(GameManager.scaleToQuad * pos);
    }

    /// <summary>
    /// World point to the data's local space, scaled by scaleToSign, then added to this position. A
    /// round trip with GetPosition returns the input when scaleToSign is the reciprocal of
    /// scaleToQuad.
    /// </summary>
    public Vector3 GetPositionInverse(Vector3 pos)
    {
      return base.transform.position + GameManager.scaleToSign * this.signGroupData.transform.InverseTransformPoint(pos);
    }

    /// <summary>
    /// Tests each bounds rect in sign space and returns on the first hit; with no bounds the result
    /// is false.
    /// </summary>
    public bool ContainsPointSignSpace(Vector2 point)
    {
      Rect rect = default(Rect);
      for (int i = 0; i < this.bounds.Count; i++)
      {
        Rect bound = this.bounds[i].GetBound();
        rect.Set(bound.min.x, bound.min.y, bound.width, bound.height);
        if (rect.Contains(point))
        {
          return true;
        }
      }
      return false;
    }

    public bool ContainsPoint(Vector2 point)
    {
      // Only each rect's min corner goes through the data transform; the size is scaled by
      // scaleToQuad alone.
      Rect rect = default(Rect);
      for (int i = 0; i < this.bounds.Count; i++)
      {
        Rect bound = this.bounds[i].GetBound();
        Vector2 position = this.GetPosition(bound.min);
        rect.Set(position.x, position.y, bound.width * GameManager.scaleToQuad, bound.height * GameManager.scaleToQuad);
        if (rect.Contains(point))
        {
          return true;
        }
      }
      return false;
    }

    public bool Overlapping()
    {
      return this.signGroupData.Overlapping();
    }

    public Rect GetBoundingBox_Quad()
    {
      // Built the same way as the rects in ContainsPoint: transformed min corner, size scaled by
      // scaleToQuad.
      Rect boundingBox = this.GetBoundingBox;
      Vector2 position = this.GetPosition(boundingBox.min);
      boundingBox.Set(position.x, position.y, boundingBox.width * GameManager.scaleToQuad, boundingBox.height * GameManager.scaleToQuad);
      return boundingBox;
    }

    public Vector3 Origin
    {
      get
      {
        if (this.xMin && this.xMax && this.yMin && this.yMax)
        {
          // Same centre as OriginExact, but Mathf.Round sends halves to the even integer, so 4.5
          // becomes 4 and 5.5 becomes 6.
          return new Vector3(Mathf.Round(this.xMin.GetXMin + (this.xMax.GetXMax - this.xMin.GetXMin) * 0.5f), Mathf.Round(this.yMin.GetYMin + (this.yMax.GetYMax - this.yMin.GetYMin) * 0.5f), (int)this.depth);
        }
        return Vector3.zero;
      }
    }

    public Transform CamAnchorOverride
    {
      get
      {
        // Null when no data is linked yet.
        return (this.signGroupData != null) ? this.signGroupData.camAnchor : null;
      }
    }

    public CameraFollow.CameraConfig CameraConfig
    {
      get
      {
        return (this.signGroupData != null) ? this.signGroupData.camConfig : null;
      }
    }

    public bool IsSafe
    {
      get
      {
        // Reads signGroupData without a null test, so it needs the data set up first.
        return this.signGroupData.ignoreOverlap || this.isSafe;
      }
    }

    public bool IsStatic
    {
      get
      {
        return this.signGroupData != null && this.signGroupData.isStatic;
      }
    }

    public bool IgnoreOverlap
    {
      get
      {
        return this.signGroupData != null && this.signGroupData.ignoreOverlap;
      }
    }

    public float GetMinX
    {
      get
      {
        // This and the edge accessors below dereference the extremes directly and need
        // CalculateBounds to have found at least one bounds prop.
        return this.xMin.GetXMin;
      }
    }

    public Vector2 GetMinXEdge
    {
      get
      {
        // Midpoint of the left edge, e.g. x 2 and y from 1 to 4 give (2, 2.5).
        return new Vector2(this.xMin.GetXMin, this.yMin.GetYMin + (this.yMax.GetYMax - this.yMin.GetYMin) * 0.5f);
      }
    }

    public float GetMaxX
    {
      get
      {
        return this.xMax.GetXMax;
      }
    }

    public Vector2 GetMaxXEdge
    {
      get
      {
        return new Vector2(this.xMax.GetXMax, this.yMin.GetYMin + (this.yMax.GetYMax - this.yMin.GetYMin) * 0.5f);
      }
    }

    public float GetMinY
    {
      get
      {
        return this.yMin.GetYMin;
      }
    }

    public Vector2 GetMinYEdge
    {
      get
      {
        return new Vector2(this.xMin.GetXMin + (this.xMax.GetXMax - this.xMin.GetXMin) * 0.5f, this.yMin.GetYMin);
      }
    }

    public float GetMaxY
    {
      get
      {
        return this.yMax.GetYMax;
      }
    }

    public Vector2 GetMaxYEdge
    {
      get
      {
        return new Vector2(this.xMin.GetXMin + (this.xMax.GetXMax - this.xMin.GetXMin) * 0.5f, this.yMax.GetYMax);
      }
    }

    public Rect GetBoundingBox
    {
      get
      {
        // E.g. extremes x 2 to 7 and y 1 to 4 give Rect(2, 1, 5, 3).
        return new Rect(this.xMin.GetXMin, this.yMin.GetYMin, this.xMax.GetXMax - this.xMin.GetXMin, this.yMax.GetYMax - this.yMin.GetYMin);
      }
    }

    public Rect GetBoundingBoxWithMargin(float margin)
    {
      // Grows the box by margin on every side, e.g. margin 0.5 turns the box above into (1.5, 0.5,
      // 6, 4).
      return new Rect(this.xMin.GetXMin - margin, this.yMin.GetYMin - margin, this.xMax.GetXMax - this.xMin.GetXMin + margin * 2f, this.yMax.GetYMax - this.yMin.GetYMin + margin * 2f);
    }

    public int ID
    {
      get
      {
        return this.id;
      }
    }

    public string GroupName
    {
      get
      {
        return this.groupName;
      }
      set
      {
        this.groupName = value;
      }
    }

    public Prop[] Props
    {
      get
      {
        // Returns a copy, so callers can't change the internal list.
        return this.props.ToArray();
      }
    }

    public Sign[] SignPieces
    {
      get
      {
        return this.signPieces.ToArray();
      }
    }

    public int PropsLength
    {
      get
      {
        return this.props.Count;
      }
    }

    public int PortalCount
    {
      get
      {
        return this.portals.Count;
      }
    }

    public bool IsRendering
    {
      get
      {
        return this.forceUpdateTime > 0f;
      }
    }

    private void OnEnable()
    {
      // Removal in OnDisable works with a fresh delegate because delegate equality compares target
      // and method.
      TimeManager.AddToAfterUpdate(new TimeManager.UpdateActionFloat(this.UpdateCamStatus));
    }

    private void OnDisable()
    {
      TimeManager.RemoveFromAfterUpdate(new TimeManager.UpdateActionFloat(this.UpdateCamStatus));
    }

    /// <summary>
    /// Forces one render while the camera is off; an enabled camera already renders every frame.
    /// </summary>
    public void RenderNow()
    {
      if (!this.signGroupData.cam.enabled)
      {
        this.signGroupData.cam.Render();
      }
    }

    /// <summary>
    /// Only ever extends the countdown, e.g. 0.3 left plus Render(1) gives 1, while Render(0.1)
    /// leaves 0.3.
    /// </summary>
    public void Render(float time)
    {
      this.forceUpdateTime = Mathf.Max(this.forceUpdateTime, time);
    }

    public void ImportantChangeHappened()
    {
      for (int i = 0; i < this.actionProps.Count; i++)
      {
        this.actionProps[i].ImportantChange();
      }
    }

    /// <summary>
    /// Runs after each update. Each prop's DirtyTime is fed to Render, then all are zeroed at the
    /// end, so a dirty report counts once. The camera stays on while this is the current group or
    /// the countdown is positive; otherwise it is turned off.
    /// </summary>
    public void UpdateCamStatus(float dt)
    {
      if (!this.signGroupData.cam)
      {
        return;
      }
      for (int i = 0; i < this.props.Count; i++)
      {
        this.Render(this.props[i].DirtyTime);
      }
      if (LevelImproved.currentSignGroup == this || this.forceUpdateTime > 0f)
      {
        if (!this.signGroupData.cam.enabled)
        {
          this.signGroupData.cam.enabled = true;
        }
        if (this.forceUpdateTime > 0f)
        {
          // Counts down only while positive. E.g. 0.05 minus dt 0.1 gives -0.05, so on the next
          // tick the camera turns off unless this group is current.
          this.forceUpdateTime -= dt;
        }
      }
      else if (this.signGroupData.cam.enabled)
      {
        this.signGroupData.cam.enabled = false;
      }
      for (int j = 0; j < this.props.Count; j++)
      {
        this.props[j].DirtyTime = 0f;
      }
    }

    public Portal GetPortal(int index)
    {
      return this.portals[index];
    }

    public NonResetZone[] GetNonResetZones()
    {
      // Finds every NonResetZone anywhere under this object's parent, this group's own children
      // included; null when there is no parent.
      return (this.transform.parent != null) ? this.transform.parent.gameObject.GetComponentsInChildren<NonResetZone>() : null;
    }

    public void Unload()
    {
      // UnSetup runs before any destroy so the data can detach while its objects still exist;
      // Destroy itself is deferred to the end of the frame.
      this.signGroupData.UnSetup();
      if (!this.signGroupDataExisting)
      {
        UnityEngine.Object.Destroy(this.signGroupData.gameObject);
      }
      UnityEngine.Object.Destroy(this.gameObject);
    }

    public void OnEntered()
    {
      this.visited = true;
    }

    public SignGroupBounds[] GetBounds()
    {
      return this.bounds.ToArray();
    }

    /// <summary>
    /// Keeps, for each of the four directions, the bounds entry that reaches furthest. With an
    /// empty list the extremes stay unset, so Origin and OriginExact return zero.
    /// </summary>
    public void CalculateBounds()
    {
      for (int i = 0; i < this.bounds.Count; i++)
      {
        if (this.xMin == null || this.bounds[i].GetXMin < this.xMin.GetXMin)
        {
          this.xMin = this.bounds[i];
        }
        if (this.xMax == null || this.bounds[i].GetXMax > this.xMax.GetXMax)
        {
          this.xMax = this.bounds[i];
        }
        if (this.yMin == null || this.bounds[i].GetYMin < this.yMin.GetYMin)
        {
          this.yMin = this.bounds[i];
        }
        if (this.yMax == null || this.bounds[i].GetYMax > this.yMax.GetYMax)
        {
          this.yMax = this.bounds[i];
        }
      }
    }

    public void AddProp(Prop prop)
    {
      this.props.Add(prop);
      if (this.props.Count == 1)
      {
        // Depth comes from the first prop added, whatever its kind.
        this.depth = prop.transform.position.z;
      }
      // The prefab ID decides the category and the cast, so a prop with one of these IDs must be
      // of the matching type. Portal IDs also count as sign pieces. IDs in no branch end up only
      // in props.
      if (prop.prefabID == 40)
      {
        this.bounds.Add((SignGroupBounds)prop);
        return;
      }
      if (prop.prefabID == 34 || prop.prefabID == 43 || prop.prefabID == 39)
      {
        this.portals.Add((Portal)prop);
        this.signPieces.Add((Sign)prop);
        return;
      }
      if (prop.prefabID == 18 || prop.prefabID == 7 || prop.prefabID == 8 || prop.prefabID == 37 || prop.prefabID == 22 || prop.prefabID == 16 || prop.prefabID == 2 || prop.prefabID == 9 || prop.prefabID == 36 || prop.prefabID == 28 || prop.prefabID == 27 || prop.prefabID == 29 || prop.prefabID == 21 || prop.prefabID == 19 || prop.prefabID == 24 || prop.prefabID == 45 || prop.prefabID == 46 || prop.prefabID == 47)
      {
        this.actionProps.Add((Actionable)prop);
        return;
      }
      if (prop.prefabID == 11 || prop.prefabID == 12 || prop.prefabID == 13 || prop.prefabID == 14)
      {
        this.signPieces.Add((Sign)prop);
      }
    }

    public void RemoveProp(Prop prop)
    {
      // Classifies by runtime type rather than prefab ID. Props that aren't members are ignored.
      // Only direct subclasses of Portal are removed from portals and signPieces.
      if (this.props.Contains(prop))
      {
        this.props.Remove(prop);
        if (prop.GetType() == typeof(SignGroupBounds))
        {
          this.bounds.Remove((SignGroupBounds)prop);
          return;
        }
        if (prop.GetType().BaseType == typeof(Portal))
        {
          this.portals.Remove((Portal)prop);
          this.signPieces.Remove((Sign)prop);
          return;
        }
        if (prop.GetType().IsSubclassOf(typeof(Actionable)))
        {
          this.actionProps.Remove((Actionable)prop);
          return;
        }
        if (prop.GetType().IsSubclassOf(typeof(Sign)) || prop.GetType().BaseType == typeof(Sign))
        {
          this.signPieces.Remove((Sign)prop);
        }
      }
    }

    public void SetIsSafe(bool value)
    {
      this.isSafe = value;
      // Safe groups take PuzzleMode's in-zone background colour; clearing resets the background.
      if (this.isSafe)
      {
        this.signGroupData.SetColor_Background(PuzzleMode.instance.inZoneColor, true);
        return;
      }
      this.signGroupData.ResetColor_Background(true);
    }

    public void Selected(bool value)
    {
      // Pickup commits the current zone state before the sign starts moving.
      if (value)
      {
        this.isInZone = this.isInZoneVisual;
        this.signGroupData.Pickup();
        return;
      }
      // Leaving a zone on drop marks the puzzle as changed and resets the colour.
      if (this.isInZone && !this.isInZoneVisual)
      {
        PuzzleMode.instance.changesMade = true;
        this.signGroupData.ResetColor(true);
      }
      this.isInZone = this.isInZoneVisual;
      this.signGroupData.Drop();
      this.tempConductors.Clear();
      // Gathers conductors of electric-portal props; the first conductor with a closest match
      // snaps the whole sign by the gap between the two snap points, and the rest are skipped.
      for (int i = 0; i < this.actionProps.Count; i++)
      {
        if (this.actionProps[i].info.type==EntityType.ElectricPortal)
        {
          this.tempConductors.Add(((ElectricPortal)this.actionProps[i]).conductor);
        }
      }
      for (int j = 0; j < this.tempConductors.Count; j++)
      {
        Conductor conductor = this.tempConductors[j];
        Conductor closestConductor = conductor.GetClosestConductor();
        if (closestConductor)
        {
          this.signGroupData.UpdateState(true);
          this.Move(closestConductor.snapPoint.position - conductor.snapPoint.position);
          ContentManager_Audio.SetEvent("ElectricPortal_Connected", true);
          break;
        }
      }
    }

    public void UpdateZoneStatus(NonResetZone[] zones)
    {
      this.isInZoneVisual = false;
      // Every zone gets UpdateZone, even after one matches; the visual flag is true if any zone
      // contains the group.
      for (int i = 0; i < zones.Length; i++)
      {
        zones[i].UpdateZone(this);
        if (zones[i].IsInZone(this))
        {
          this.isInZoneVisual = true;
        }
      }
    }

    public void UpdateSimulation()
    {
      for (int i = 0; i < this.actionProps.Count; i++)
      {
        this.actionProps[i].UpdateSim();
      }
    }

    public void Move(Vector2 delta)
    {
      // A zero delta skips MoveSign.
      if (delta != Vector2.zero)
      {
        this.signGroupData.MoveSign(delta);
      }
    }

    public float GetDepth()
    {
      // World z of the data object, not the depth field.
      return this.signGroupData.transform.position.z;
    }

    public List<Actionable> GetResettableProps()
    {
      // A new list on each call, holding only props whose Changed is true.
      List<Actionable> list = new List<Actionable>();
      for (int i = 0; i < this.actionProps.Count; i++)
      {
        if (this.actionProps[i].Changed())
        {
          list.Add(this.actionProps[i]);
        }
      }
      return list;
    }

    public void ResetVisual(bool enable)
    {
      for (int i = 0; i < this.actionProps.Count; i++)
      {
        this.actionProps[i].ResetVisual(enable);
      }
    }

    public void ResetProps()
    {
      // Iterates a snapshot, so props added or removed during a reset don't disturb the loop.
      List<Prop> list = new List<Prop>(this.props);
      int count = list.Count;
      for (int i = 0; i < count; i++)
      {
        list[i].ResetProp();
      }
    }

    public void OnAfterReset()
    {
      for (int i = 0; i < this.props.Count; i++)
      {
        this.props[i].OnAfterResetProp();
      }
    }

    public bool HasChanged()
    {
      for (int i = 0; i < this.actionProps.Count; i++)
      {
        if (this.actionProps[i].Changed())
        {
          return true;
        }
      }
      return false;
    }

    public void UpdateShape()
    {
      // Snapshot taken because destroying a piece may remove it from signPieces during the loop.
      List<Sign> list = new List<Sign>(this.signPieces);
      int count = list.Count;
      for (int i = 0; i < count; i++)
      {
        this.levelImproved.DestroyProp(list[i]);
      }
      this.GenShape2();
    }

    /// <summary>
    /// After MakeEdges, repeatedly takes a start cell with value 1, measures a rectangle from it
    /// with FindArea, and places a SignFiller of that size at the cell's column and row. This
    /// repeats until no start cell remains, with a cap of 50 rectangles.
    /// </summary>
    public void GenShape2()
    {
      this.signShape.MakeEdges(this);
      Cell startCell = this.signShape.GetStartCell(1);
      int iterations = 0;
      while (startCell != null)
      {
        iterations++;
        if (iterations > 50)
        {
          Debug.Log("Infinite Loop");
          break;
        }
        int width;
        int height;
        this.signShape.FindArea(startCell, out width, out height);
        Vector3 position = Vector3.zero;
        int column = startCell.index % this.shapeWidth;
        // Integer division already truncates, e.g. index 37 with width 16 gives column 5 and row
        // 2.
        int row = Mathf.RoundToInt(startCell.index / this.shapeWidth);
        position.x += column;
        position.y += row;
        Prop prop = (Prop)this.levelImproved.CreateProp(EntityType.SignFiller, this.info.guid);
        prop.positionDefault = new Property<Vector3>(position);
        prop.rotationDefault = new Property<Vector3>(Vector3.zero);
        prop.UpdateTransform();
        SignFiller signFiller = (SignFiller)prop;
        signFiller.width = width;
        signFiller.height = height;
        signFiller.UpdateSize();
        startCell = this.signShape.GetStartCell(1);
      }
      this.signShape.ClearUnused();
    }

    /// <summary>
    /// Array-based path. Gaps are filled and the result saved; a grown outline is traced with
    /// FollowPath. The saved grid is then restored and cut into filler rectangles, and restored
    /// again at the end, since FindArea zeroes the cells it uses.
    /// </summary>
    public void GenShape()
    {
      this.FillGaps(this.shape);
      int[] savedShape = new int[this.shapeWidth * this.shapeHeight];
      Array.Copy(this.shape, savedShape, this.shapeWidth * this.shapeHeight);
      this.ExpandShape(this.shape);
      this.MakeOutline(this.shape);
      int startIndex = this.GetStartIndex(this.shape);
      this.FollowPath(this.shape, startIndex, Vector3.right, startIndex, 0, -1);
      Array.Copy(savedShape, this.shape, this.shapeWidth * this.shapeHeight);
      startIndex = this.GetStartIndex(this.shape);
      int iterations = 0;
      while (startIndex != -1)
      {
        iterations++;
        if (iterations > 50)
        {
          Debug.Log("Infinite Loop");
          break;
        }
        int width;
        int height;
        this.FindArea(this.shape, startIndex, startIndex, out width, out height);
        Vector3 position = Vector3.zero;
        int column = startIndex % this.shapeWidth;
        int row = Mathf.RoundToInt(startIndex / this.shapeWidth);
        position.x += column;
        position.y += row;
        Prop prop = (Prop)this.levelImproved.CreateProp(EntityType.SignFiller, this.info.guid);
        prop.positionDefault = new Property<Vector3>(position);
        prop.rotationDefault = new Property<Vector3>(Vector3.zero);
        prop.UpdateTransform();
        SignFiller signFiller = (SignFiller)prop;
        signFiller.width = width;
        signFiller.height = height;
        signFiller.UpdateSize();
        startIndex = this.GetStartIndex(this.shape);
      }
      Array.Copy(savedShape, this.shape, this.shapeWidth * this.shapeHeight);
    }

    /// <summary>
    /// All-or-nothing: the width cells from index must all be in range and filled before any is
    /// cleared. An index of -1 from N_I fails. E.g. index 20 with width 3 checks and clears cells
    /// 20 to 22.
    /// </summary>
    public bool RowClear(int index, int width)
    {
      for (int i = 0; i < width; i++)
      {
        if (index < 0 || index + i >= this.shape.Length || this.shape[index + i] != 1)
        {
          return false;
        }
      }
      for (int j = 0; j < width; j++)
      {
        this.shape[index + j] = 0;
      }
      return true;
    }

    /// <summary>
    /// Grows right from index while the cell isn't in the last column and its east neighbour is
    /// filled, clearing cells as it goes. It then adds rows above while RowClear succeeds. E.g.
    /// cells 0-2 and 16-18 filled give width 3 and height 2, with both rows cleared.
    /// </summary>
    public void FindArea(int[] data, int startIndex, int index, out int width, out int height)
    {
      width = 1;
      height = 1;
      int iterations = 0;
      while ((index + 1) % this.shapeWidth != 0 && this.E(index, data))
      {
        iterations++;
        if (iterations > 50)
        {
          Debug.Log("Infinite loop");
          break;
        }
        width++;
        this.shape[index] = 0;
        index = this.E_I(index, data.Length);
      }
      this.shape[index] = 0;
      iterations = 0;
      while (this.RowClear(this.N_I(startIndex, data.Length), width))
      {
        iterations++;
        if (iterations > 50)
        {
          Debug.Log("Infinite loop");
          break;
        }
        Debug.Log("Height: " + height);
        height++;
        startIndex += this.shapeWidth;
      }
    }

    /// <summary>
    /// Neighbour tests in flat-index terms; an index past either end of the array counts as filled,
    /// so the grid's outer border reads as solid.
    /// </summary>
    private bool N(int index, int[] data)
    {
      int neighbor = index + this.shapeWidth;
      return neighbor >= data.Length || data[neighbor] == 1;
    }

    private bool S(int index, int[] data)
    {
      int neighbor = index - this.shapeWidth;
      return neighbor <= 0 || data[neighbor] == 1;
    }

    private bool E(int index, int[] data)
    {
      int neighbor = index + 1;
      return neighbor >= data.Length || data[neighbor] == 1;
    }

    private bool W(int index, int[] data)
    {
      int neighbor = index - 1;
      return neighbor <= 0 || data[neighbor] == 1;
    }

    private bool NE(int index, int[] data)
    {
      int neighbor = index + this.shapeWidth + 1;
      return neighbor >= data.Length || data[neighbor] == 1;
    }

    private bool NW(int index, int[] data)
    {
      int neighbor = index + this.shapeWidth - 1;
      return neighbor >= data.Length || neighbor <= 0 || data[neighbor] == 1;
    }

    private bool SE(int index, int[] data)
    {
      int neighbor = index - this.shapeWidth + 1;
      return neighbor <= 0 || neighbor >= data.Length || data[neighbor] == 1;
    }

    private bool SW(int index, int[] data)
    {
      int neighbor = index - this.shapeWidth - 1;
      return neighbor <= 0 || data[neighbor] == 1;
    }

    /// <summary>
    /// Neighbour indices, or -1 when out of range; the lower bound also rejects index 0.
    /// </summary>
    private int N_I(int index, int length)
    {
      int neighbor = index + this.shapeWidth;
      return (neighbor < length) ? neighbor : -1;
    }

    private int S_I(int index, int length)
    {
      int neighbor = index - this.shapeWidth;
      return (neighbor > 0) ? neighbor : -1;
    }

    private int E_I(int index, int length)
    {
      int neighbor = index + 1;
      return (neighbor < length) ? neighbor : -1;
    }

    private int W_I(int index, int length)
    {
      int neighbor = index - 1;
      return (neighbor > 0) ? neighbor : -1;
    }

    private int NE_I(int index, int length)
    {
      int neighbor = index + this.shapeWidth + 1;
      return (neighbor < length) ? neighbor : -1;
    }

    private int NW_I(int index, int length)
    {
      int neighbor = index + this.shapeWidth - 1;
      return (neighbor < length && neighbor > 0) ? neighbor : -1;
    }

    private int SE_I(int index, int length)
    {
      int neighbor = index - this.shapeWidth + 1;
      return (neighbor > 0 && neighbor < length) ? neighbor : -1;
    }

    private int SW_I(int index, int length)
    {
      int neighbor = index - this.shapeWidth - 1;
      return (neighbor > 0) ? neighbor : -1;
    }

    /// <summary>
    /// True only when all eight neighbours are filled or out of range.
    /// </summary>
    private bool AmSurrounded(int[] data, int index)
    {
      return this.N(index, data) && this.S(index, data) && this.E(index, data) && this.W(index, data) && this.NE(index, data) && this.NW(index, data) && this.SE(index, data) && this.SW(index, data);
    }

    public void SetCell(int index, int value)
    {
      this.shape[index] = value;
    }

    /// <summary>
    /// Sets the cell and each in-range neighbour, stamping up to a 3-by-3 block.
    /// </summary>
    private void SetBlock(int[] data, int index, int value)
    {
      int length = data.Length;
      data[index] = value;
      int[] neighbors = { this.N_I(index, length), this.S_I(index, length), this.E_I(index, length), this.W_I(index, length), this.NE_I(index, length), this.NW_I(index, length), this.SE_I(index, length), this.SW_I(index, length) };
      foreach (int neighbor in neighbors)
      {
        if (neighbor != -1)
        {
          data[neighbor] = value;
        }
      }
    }

    /// <summary>
    /// Clears in b every cell filled in a, changing b in place and returning it; returns null when
    /// the lengths differ.
    /// </summary>
    private int[] SubtractShape(int[] a, int[] b)
    {
      if (a.Length != b.Length)
      {
        Debug.Log("not the same size");
        return null;
      }
      for (int i = 0; i < a.Length; i++)
      {
        if (a[i] == 1)
        {
          b[i] = 0;
        }
      }
      return b;
    }

    /// <summary>
    /// Recursive walk along filled cells. It keeps its direction while the next cell is filled,
    /// otherwise turns (north before south, east before west) and resets the straight-run length.
    /// It stops on returning to the start after at least one step, when no move is found, or after
    /// more than 100 steps.
    /// </summary>
    private void FollowPath(int[] data, int startIndex, Vector3 direction, int index, int iteration, int length)
    {
      int nextIndex = -1;
      if (direction.x == 1f)
      {
        if (this.E(index, data))
        {
          length++;
          nextIndex = this.E_I(index, data.Length);
        }
        else if (this.N(index, data))
        {
          length = 0;
          direction = Vector2.up;
          nextIndex = this.N_I(index, data.Length);
        }
        else if (this.S(index, data))
        {
          length = 0;
          direction = Vector2.down;
          nextIndex = this.S_I(index, data.Length);
        }
      }
      else if (direction.x == -1f)
      {
        if (this.W(index, data))
        {
          length++;
          nextIndex = this.W_I(index, data.Length);
        }
        else if (this.N(index, data))
        {
          length = 0;
          direction = Vector2.up;
          nextIndex = this.N_I(index, data.Length);
        }
        else if (this.S(index, data))
        {
          length = 0;
          direction = Vector2.down;
          nextIndex = this.S_I(index, data.Length);
        }
      }
      else if (direction.y == 1f)
      {
        if (this.N(index, data))
        {
          length++;
          nextIndex = this.N_I(index, data.Length);
        }
        else if (this.E(index, data))
        {
          length = 0;
          direction = Vector2.right;
          nextIndex = this.E_I(index, data.Length);
        }
        else if (this.W(index, data))
        {
          length = 0;
          direction = Vector2.left;
          nextIndex = this.W_I(index, data.Length);
        }
      }
      else if (direction.y == -1f)
      {
        if (this.S(index, data))
        {
          length++;
          nextIndex = this.S_I(index, data.Length);
        }
        else if (this.E(index, data))
        {
          length = 0;
          direction = Vector2.right;
          nextIndex = this.E_I(index, data.Length);
        }
        else if (this.W(index, data))
        {
          length = 0;
          direction = Vector2.left;
          nextIndex = this.W_I(index, data.Length);
        }
      }
      if (startIndex == index && iteration != 0)
      {
        Debug.Log("Finished" + iteration);
        return;
      }
      if (nextIndex == -1 || iteration > 100)
      {
        Debug.LogWarning("Stopped early! " + nextIndex + " " + iteration);
        return;
      }
      this.FollowPath(data, startIndex, direction, nextIndex, iteration + 1, length);
    }

    public void MakeInnerCorner(Vector2 position, Vector3 direction)
    {
      // A direction matching none of the four cases keeps the position and a zero rotation.
      Vector3 rotationDefault = Vector3.zero;
      if (direction == Vector3.up)
      {
        position.y += 1f;
        rotationDefault = new Vector3(0f, 0f, 180f);
      }
      else if (direction == Vector3.down)
      {
        position.x += 1f;
        rotationDefault = new Vector3(0f, 0f, 0f);
      }
      else if (direction == Vector3.right)
      {
        // E.g. direction right at (3,2) places the piece at (4,3) rotated 90 degrees.
        position.y += 1f;
        position.x += 1f;
        rotationDefault = new Vector3(0f, 0f, 90f);
      }
      else if (direction == Vector3.left)
      {
        rotationDefault = new Vector3(0f, 0f, -90f);
      }
      Prop prop = (Prop)this.levelImproved.CreateProp(EntityType.SignInnerCorner, this.info.guid);
      prop.positionDefault = new Property<Vector3>(position);
      prop.rotationDefault = new Property<Vector3>(rotationDefault);
      prop.UpdateTransform();
    }

    /// <summary>
    /// Same offset and rotation table as MakeEdge, without a length.
    /// </summary>
    public void MakeCorner(Vector2 position, Vector3 direction)
    {
      Vector3 rotationDefault = Vector3.zero;
      if (direction == Vector3.up)
      {
        rotationDefault = new Vector3(0f, 0f, -90f);
      }
      else if (direction == Vector3.down)
      {
        position.x += 1f;
        position.y += 1f;
        rotationDefault = new Vector3(0f, 0f, 90f);
      }
      else if (direction == Vector3.right)
      {
        position.y += 1f;
        rotationDefault = new Vector3(0f, 0f, 180f);
      }
      else if (direction == Vector3.left)
      {
        position.x += 1f;
        rotationDefault = new Vector3(0f, 0f, 0f);
      }
      Prop prop = (Prop)this.levelImproved.CreateProp(EntityType.SignCorner, this.info.guid);
      prop.positionDefault = new Property<Vector3>(position);
      prop.rotationDefault = new Property<Vector3>(rotationDefault);
      prop.UpdateTransform();
    }

    public void MakeEdge(Vector2 position, int length, Vector3 direction)
    {
      Vector3 rotationDefault = Vector3.zero;
      if (direction == Vector3.up)
      {
        rotationDefault = new Vector3(0f, 0f, -90f);
      }
      else if (direction == Vector3.down)
      {
        position.x += 1f;
        position.y += 1f;
        rotationDefault = new Vector3(0f, 0f, 90f);
      }
      else if (direction == Vector3.right)
      {
        position.y += 1f;
        rotationDefault = new Vector3(0f, 0f, 180f);
      }
      else if (direction == Vector3.left)
      {
        position.x += 1f;
        rotationDefault = new Vector3(0f, 0f, 0f);
      }
      Prop prop = (Prop)this.levelImproved.CreateProp(EntityType.SignEdge, this.info.guid);
      prop.positionDefault = new Property<Vector3>(position);
      prop.rotationDefault = new Property<Vector3>(rotationDefault);
      prop.UpdateTransform();
      SignEdge signEdge = (SignEdge)prop;
      signEdge.length = length;
      // Length is applied after the transform so UpdateLength works on the placed edge.
      signEdge.UpdateLength();
    }

    private void ExpandShape(int[] data)
    {
      // Tests read the untouched copy, so newly stamped cells don't spread further in the same
      // pass; the shape grows by one cell around its border.
      int[] original = new int[data.Length];
      Array.Copy(data, original, data.Length);
      for (int i = 0; i < original.Length; i++)
      {
        if (original[i] == 1 && !this.AmSurrounded(original, i))
        {
          this.SetBlock(data, i, 1);
        }
      }
    }

    private void FillGaps(int[] data)
    {
      int[] original = new int[data.Length];
      Array.Copy(data, original, data.Length);
      int length = data.Length;
      for (int i = 0; i < original.Length; i++)
      {
        // Checks the live grid, so fills made earlier in the pass can cause more fills. E.g. cells
        // 0 and 32 filled with 16 empty fills 16. A filled cell in row 14 fills the row-15 cell
        // above it, since past the top counts as filled.
        if (data[i] != 0)
        {
          int neighbor = this.N_I(i, length);
          if (neighbor != -1 && this.N(neighbor, data))
          {
            data[neighbor] = 1;
          }
          neighbor = this.S_I(i, length);
          if (neighbor != -1 && this.S(neighbor, data))
          {
            data[neighbor] = 1;
          }
          neighbor = this.E_I(i, length);
          if (neighbor != -1 && this.E(neighbor, data))
          {
            data[neighbor] = 1;
          }
          neighbor = this.W_I(i, length);
          if (neighbor != -1 && this.W(neighbor, data))
          {
            data[neighbor] = 1;
          }
        }
      }
    }

    private void MakeOutline(int[] data)
    {
      // Writes to a separate array so every test sees the unmodified grid; only filled cells with
      // an empty in-range neighbour survive.
      int[] outline = new int[data.Length];
      for (int i = 0; i < data.Length; i++)
      {
        if (data[i] == 1 && !this.AmSurrounded(data, i))
        {
          outline[i] = 1;
        }
      }
      Array.Copy(outline, data, data.Length);
    }

    public int GetStartIndex(int[] data)
    {
      // Lowest filled index, which is the lowest row's leftmost filled cell; -1 ends the loops in
      // GenShape.
      for (int i = 0; i < data.Length; i++)
      {
        if (data[i] == 1)
        {
          return i;
        }
      }
      return -1;
    }
  }
}
