/*
 * Keeps a pooled link between two portals, drawn as a line and judged valid or broken by its
 * direction. The static usedLinks and availLinks form the pool: GetLink reuses the last freed link
 * or creates one, and FreeLink returns a link, unhooks its portals and hides it. Each side holds a
 * portal and optionally a loose transform point, which overrides that end when drawing and shows a
 * sprite node. UpdateLines redraws every used link, picking its material, width and open or close
 * sound. PrepSave stores portal guids, which EntityStart resolves to reconnect after loading.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
    public class LinkPuzzle : Link
    {
        public Transform spriteNode;
        public Transform normalNode;
        public Transform safeNode;

        /// <summary>
        /// Copied from the portals in PrepSave and resolved back into portals in EntityStart.
        /// </summary>
        [SaveField(10, "A")]
        public string pointAGuid;
        [SaveField(11, "B")]
        public string pointBGuid;

        /// <summary>
        /// The axis the line must roughly follow to be valid; zero marks a safe link that is never
        /// broken and uses the safe node, widths and sound.
        /// </summary>
        [SaveField(12, "BD")]
        public Vector3 breakDirection;
        [SaveField(13, "U")]
        public Property<bool> used;

        /// <summary>
        /// Index into the parallel openSounds and closeSounds arrays: 0 horizontal, 1 vertical, 2
        /// safe.
        /// </summary>
        public int soundIndex;
        public static readonly string[] openSounds = new string[] { "DoorPortal_Opened", "VerticalPortal_Opened", "SafePortal_Opened" };
        public static readonly string[] closeSounds = new string[] { "DoorPortal_Closed", "VerticalPortal_Closed", "SafePortal_Closed" };

        /// <summary>
        /// Result of the last direction test; together with IsConnected it drives the open and
        /// close sounds.
        /// </summary>
        public bool isValid;
        public bool isDisabled;

        public Transform pointA;
        public Transform pointB;

        public Vector3 linePointA;
        public Vector3 linePointB;

        public LineRenderer line;
        public Material linkMatNorm;
        public Material linkMatNormUsed;
        public Material linkMatBreak;
        public Material linkMatBreakUsed;

        /// <summary>
        /// The previous open state, so each sound plays once per transition.
        /// </summary>
        public bool openLastFrame;

        static public float minWidth = 0.02f, maxWidth = 0.045f;
        static public float minWidthSafe = 0.025f, maxWidthSafe = 0.055f;
        /// <summary>
        /// maxDistanceVisual is the length at which widths reach their minimum.
        /// </summary>
        static public float maxDistance = 2f, maxDistanceVisual = 1f;
        static public float breakingDistanceThreshold = 1f;

        /// <summary>
        /// Links in use; UpdateLines and EnableLines walk only this list.
        /// </summary>
        static public List<LinkPuzzle> usedLinks = new List<LinkPuzzle>();
        /// <summary>
        /// Freed links waiting for reuse, taken from the end.
        /// </summary>
        static public List<LinkPuzzle> availLinks = new List<LinkPuzzle>();
        /// <summary>
        /// True while in use and false once pooled; CanSaveMidGame returns it.
        /// </summary>
        bool saveMidGame;

        static public float MAX_LINE_ANGLE = 150;
        /// <summary>
        /// cos 75 degrees, about 0.259, so the line must stay within half of MAX_LINE_ANGLE of
        /// breakDirection.
        /// </summary>
        static public float DOT_BREAK_THRESHOLD = Mathf.Cos(Mathf.Deg2Rad * MAX_LINE_ANGLE / 2);

        public override void PrepSave()
        {
            // Both portals must be set when this runs.
            pointAGuid = portalA.info.guid;
            pointBGuid = portalB.info.guid;
        }
        public override void EntityStart()
        {
            base.EntityStart();

            // For first level activation, create property.
            if (used == null)
            {
                used = new Property<bool>(false);
            }

            // The portals are looked up by saved guid and then joined as a fresh connection.
            Portal a = (Portal)levelImproved.GetProp(pointAGuid);
            Portal b = (Portal)levelImproved.GetProp(pointBGuid);

            LinkPortalsInternal(a, b);

            UpdateAttributes();
        }

        public override bool CanSaveMidGame() => saveMidGame;

        public bool IsFullyConnected
        {
            get
            {
                // Fully connected means both portals are present and no loose point overrides
                // either end.
                if (portalA && portalB && pointA == null && pointB == null)
                {
                    return true;
                }
                else return false;
            }
        }
        public bool IsConnected
        {
            get
            {
                if (portalA && portalB)
                {
                    return true;
                }
                else return false;
            }
        }
        void Awake()
        {
            // The copies give each link its own materials, so the tiling set per link does not
            // touch the shared assets or other links.
            linkMatBreak = Instantiate(linkMatBreak);
            linkMatBreakUsed = Instantiate(linkMatBreakUsed);
            linkMatNorm = Instantiate(linkMatNorm);
            linkMatNormUsed = Instantiate(linkMatNormUsed);
        }

        static public void EnableLines(bool value)
        {
            for (int i = 0; i < usedLinks.Count; i++)
            {
                var l = usedLinks[i];
                l.line.enabled = value;
            }
        }

        /// <summary>
        /// The last frame UpdateLines ran; a second run in the same frame is logged.
        /// </summary>
        static public int frame;
        
        static public void UpdateLines()
        {
            if (frame == Time.frameCount) Debug.Log("Lines updated " + Time.frameCount);
            frame = Time.frameCount;
            
            for (int i = 0; i < usedLinks.Count; i++)
            {
                var l = usedLinks[i];
                l.UpdateLine();
            }
        }

        public void UpdateLine()
        {
            if (portalA || pointA)
            {
                if (portalB || pointB)
                {
                    // Validity uses portal nodes whenever a portal exists; the drawing below uses
                    // loose points first.
                    Vector3 pA = GetDoorANode(true);
                    Vector3 pB = GetDoorBNode(true);

                    // For example, with breakDirection right, A at x 1 and B at x 0 give dot 1 and
                    // the line is valid; A straight above B gives dot 0, under the threshold, so
                    // it is broken. A zero breakDirection matches neither branch, so safe links
                    // stay valid.
                    float dot = Utilities.DotProduct(breakDirection, (pA - pB).normalized);

                    if ((breakDirection == Vector3.right || breakDirection == Vector3.left) && dot < DOT_BREAK_THRESHOLD)
                    {
                        UpdateLineVisual(false);
                    }
                    else if ((breakDirection == Vector3.up || breakDirection == Vector3.down) && dot < DOT_BREAK_THRESHOLD)
                    {
                        UpdateLineVisual(false);
                    }
                    else UpdateLineVisual(true);

                    pA = GetDoorANode(false);
                    pB = GetDoorBNode(false);

                    // Passing the transform as the node flag moves the shared sprite node to a
                    // side with a loose point; with both set, side B wins because it is written
                    // last.
                    UpdateLinePointA(pA, pointA);
                    UpdateLinePointB(pB, pointB);

                    float width;

                    if (breakDirection == Vector3.zero)
                    {
                        // Width shrinks with length up to maxDistanceVisual: at 0.5 units a safe
                        // link gets 0.04 and a normal one 0.0325; at 1 or more, 0.025 and 0.02.
                        width = Mathf.Lerp(maxWidthSafe, minWidthSafe, Mathf.Clamp01(Vector3.Distance(pA, pB) / maxDistanceVisual));
                    }
                    else width = Mathf.Lerp(maxWidth, minWidth, Mathf.Clamp01(Vector3.Distance(pA, pB) / maxDistanceVisual));

                    line.startWidth = width;
                    line.endWidth = width;
                }
            }

            if (isValid && IsConnected)
            {
                if (!openLastFrame)
                {
                    ContentManager_Audio.SetEvent(openSounds[soundIndex]);
                }
                openLastFrame = true;
            }
            else
            {
                if (openLastFrame)
                {
                    ContentManager_Audio.SetEvent(closeSounds[soundIndex]);
                }
                openLastFrame = false;
            }
        }

        static public LinkPuzzle GetLink(Vector3 direction)
        {
            LinkPuzzle link;

            if (availLinks.Count > 0)
            {
                // A pooled link may belong to an older level, and ChangeLevel moves it to the
                // current one.
                link = TakeLinkUsed();
                if (!link.levelImproved.IsCurrent)
                {
                    link.ChangeLevel(LevelImproved.current, "-1");
                }
            }
            else link = CreateLink();

            link.breakDirection = direction;
            // Refreshes the sound index and sprite node for the new direction.
            link.UpdateAttributes();

            return link;
        }

        void UpdateAttributes()
        {
            // Directions other than zero or the four axes leave soundIndex as it was.
            if (breakDirection == Vector3.zero)
            {
                soundIndex = 2;
            }
            else if (breakDirection == Vector3.left || breakDirection == Vector3.right)
            {
                soundIndex = 0;
            }
            else if (breakDirection == Vector3.up || breakDirection == Vector3.down)
            {
                soundIndex = 1;
            }

            if (breakDirection == Vector3.zero)
            {
                // Both nodes start hidden; EnableNode shows the chosen one once a loose point
                // exists.
                spriteNode = safeNode;
                safeNode.gameObject.SetActive(false);
                normalNode.gameObject.SetActive(false);
            }
            else
            {
                spriteNode = normalNode;
                normalNode.gameObject.SetActive(false);
                safeNode.gameObject.SetActive(false);
            }
        }
        static LinkPuzzle CreateLink()
        {
            LinkPuzzle link = (LinkPuzzle)LevelImproved.current.CreateProp(EntityType.Link, "-1");
            link.positionDefault = new Property<Vector3>(Vector3.zero);
            link.rotationDefault = new Property<Vector3>(Vector3.zero);
            link.UpdateTransform();
            usedLinks.Add(link);

            if (link.used == null)
            {
                link.used = new Property<bool>(false);
            }

            return link;
        }

        static LinkPuzzle TakeLinkUsed()
        {
            // Takes the most recently freed link, so availLinks must not be empty; GetLink checks
            // this.
            LinkPuzzle link = availLinks[availLinks.Count - 1];
            availLinks.Remove(link);
            usedLinks.Add(link);

            link.saveMidGame = true;
            link.gameObject.SetActive(true);

            // For first level activation, create property.
            if (link.used == null)
            {
                link.used = new Property<bool>(false);
            }

            return link;
        }

        static public bool FreeLink(LinkPuzzle linkToFree)
        {
            // Null returns false, so callers can free a portal's link even when it has none.
            if (linkToFree == null) return false;

            availLinks.Add(linkToFree);

            if (usedLinks.Contains(linkToFree))
                usedLinks.Remove(linkToFree);

            // Pooled links are left out of mid-game saves and are hidden with their portals
            // unhooked.
            linkToFree.saveMidGame = false;
            linkToFree.gameObject.SetActive(false);
            linkToFree.Clear();
            linkToFree.EnableNode(false);
            return true;
        }

        public void UpdateLinePointA(Vector3 point, bool node)
        {
            linePointA = point;
            line.SetPosition(0, point);
            if (node)
                spriteNode.position = point;
        }
        public void UpdateLinePointB(Vector3 point, bool node)
        {
            linePointB = point;
            line.SetPosition(1, point);
            if (node)
                spriteNode.position = point;
        }

        public void LinkPortalsInternal(Portal A, Portal B)
        {
            // Portals that refuse each other leave everything unchanged.
            if (!A.CanConnect(B))
                return;

            // Old doors (Freeing)
            FreeLink(A.Link);
            FreeLink(B.Link);

            portalA = A;
            portalB = B;

            portalA.Link = this;
            portalB.Link = this;

            saveMidGame = true;
            gameObject.SetActive(true);

            // Starting as open keeps the first UpdateLine from playing the open sound for a link
            // joined here or loaded from a save.
            openLastFrame = true;

            usedLinks.Add(this);
        }

        Vector3 GetDoorANode(bool prioritizePortal)
        {
            Vector3 node;

            // With prioritizePortal the loose point is used only when the side has no portal;
            // without it the loose point wins whenever it is set. The z offset is added either
            // way.
            if (pointA != null && (!prioritizePortal || portalA == null))
            {
                node = pointA.position;
            }
            else node = portalA.Node.position;

            node.z += zOffset;

            return node;
        }
        Vector3 GetDoorBNode(bool prioritizePortal)
        {
            Vector3 node;

            if (pointB != null && (!prioritizePortal || portalB == null))
            {
                node = pointB.position;
            }
            else node = portalB.Node.position;

            node.z += zOffset;

            return node;
        }

        static public float zOffset = 0.005f;

        public void PlaySound(bool open)
        {
            if (open)
            {
                // Uses the door-portal events whatever soundIndex is.
                ContentManager_Audio.SetEvent("DoorPortal_Opened");
            }
            else ContentManager_Audio.SetEvent("DoorPortal_Closed");
        }

        public void ClearPoints()
        {
            pointA = null;
            pointB = null;

            EnableNode(false);
        }

        public bool SideConnected(Portal p)
        {
            // A side with a loose point counts as not connected, and a portal on neither side
            // counts as connected.
            if ((p == portalA && pointA) || (p == portalB && pointB))
            {
                return false;
            }
            else return true;
        }

        public void SetEmptySide(Portal p)
        {
            // Fills side A first, then B, keeping that side's loose point; with both portals set
            // nothing changes.
            if (portalA == null)
            {
                SetSideA(p, pointA);
            }
            else if (portalB == null)
            {
                SetSideB(p, pointB);
            }
        }

        public void SetOtherSide(Portal p, Portal other)
        {
            // Any portal other than portalA is treated as side B, so its other side is A.
            if (p == portalA)
            {
                SetSideB(other, pointB);
            }
            else SetSideA(other, pointA);
        }

        public void SetSidePoint(Portal p, Transform point)
        {
            if (p == portalA)
            {
                pointA = point;
            }
            else
            {
                pointB = point;
            }

            // This only shows the node; clearing both points here leaves it as it was.
            if (pointA || pointB)
            {
                EnableNode(true);
            }
        }

        public void SetSideA(Portal portalA, Transform pointA)
        {
            if (portalA)
            {
                // Replacing a different portal detaches the old one so its Link no longer points
                // here.
                if (this.portalA != null && portalA != this.portalA)
                {
                    this.portalA.Link = null;
                }

                this.portalA = portalA;
                this.portalA.Link = this;

            }
            else if (this.portalA)
            {
                this.portalA.Link = null;
                this.portalA = null;
            }

            this.pointA = pointA;

            // The node is shown exactly when either side has a loose point.
            if (this.pointA || pointB) EnableNode(true);
            else EnableNode(false);
        }

        public void SetSideB(Portal portalB, Transform pointB)
        {
            if (portalB)
            {
                if (this.portalB != null && portalB != this.portalB)
                {
                    this.portalB.Link = null;
                }

                this.portalB = portalB;
                this.portalB.Link = this;

            }
            else if (this.portalB)
            {
                this.portalB.Link = null;
                this.portalB = null;
            }

            this.pointB = pointB;

            if (pointA || this.pointB) EnableNode(true);
            else EnableNode(false);
        }

        public void RemoveSide(Portal p)
        {
            // A portal on neither side is ignored.
            if (portalA == p)
            {
                portalA.Link = null;
                portalA = null;
            }
            else if (portalB == p)
            {
                portalB.Link = null;
                portalB = null;
            }
        }

        public void EnableNode(bool value)
        {
            spriteNode.gameObject.SetActive(value);

            Vector3 direction = Vector3.zero;

            // The node turns by the open direction of the portal opposite the loose point, so
            // portalB must be set when pointA is, and the reverse.
            if (pointA)
                direction = portalB.GetOpenDirection;
            else if (pointB)
                direction = portalA.GetOpenDirection;

            // The z angle is -90 for up, 90 for down, 180 for right and 0 for left; any other
            // direction keeps the current rotation.
            if (direction == Vector3.up)
            {
                spriteNode.rotation = Quaternion.Euler(spriteNode.rotation.x, spriteNode.rotation.y, -90);
            }
            else if (direction == Vector3.down)
            {
                spriteNode.rotation = Quaternion.Euler(spriteNode.rotation.x, spriteNode.rotation.y, 90);
            }
            else if (direction == Vector3.right)
            {
                spriteNode.rotation = Quaternion.Euler(spriteNode.rotation.x, spriteNode.rotation.y, 180);
            }
            else if (direction == Vector3.left)
            {
                spriteNode.rotation = Quaternion.Euler(spriteNode.rotation.x, spriteNode.rotation.y, 0);
            }
        }

        public void EnableLine(bool value)
        {
            line.enabled = value;
        }

        public void UpdateLineVisual(bool isValid)
        {
            this.isValid = isValid;

            if (!isValid)
            {
                float scale;

                // Distance / radius
                scale = (Vector2.Distance(GetDoorANode(false), GetDoorBNode(false)) / 2) / 0.05f;

                if (used.Value)
                {
                    scale = scale * 0.5f;

                    linkMatBreakUsed.mainTextureScale = new Vector2(scale, 1);

                    // The material is assigned only when it differs, so later frames do not
                    // reassign it.
                    if (line.sharedMaterial != linkMatBreakUsed)
                        line.material = linkMatBreakUsed;
                }
                else
                {
                    linkMatBreak.mainTextureScale = new Vector2(scale, 1);

                    if (line.sharedMaterial != linkMatBreak)
                        line.material = linkMatBreak;
                }
            }
            else
            {
                if (used.Value)
                {
                    linkMatNormUsed.mainTextureScale = new Vector2((Vector2.Distance(GetDoorANode(false), GetDoorBNode(false)) / 2) / 0.05f, 1);
                    if (line.sharedMaterial != linkMatNormUsed)
                        line.material = linkMatNormUsed;
                }
                else if (line.sharedMaterial != linkMatNorm)
                    line.material = linkMatNorm;
            }
        }

        public void Clear()
        {
            pointA = null;
            pointB = null;

            if (portalA != null)
            {
                portalA.Link = null;
                portalA = null;
            }
            if (portalB != null)
            {
                portalB.Link = null;
                portalB = null;
            }

            line.SetPosition(0, Vector3.zero);
            line.SetPosition(1, Vector3.zero);
            used.Value = false;

            spriteNode.gameObject.SetActive(false);
        }
        public override void Init()
        {
            base.Init();

            saveMidGame = true;
            gameObject.SetActive(true);

            EnableLine(true);
            line.startWidth = maxWidth;
            line.endWidth = maxWidth;
        }

        /// <summary>
        /// Activation is ignored.
        /// </summary>
        public override void Activate(bool activate)
        {
        }

        public override void ResetProp()
        {
            used.Value = false;
        }

        public override void OnDestroyProp()
        {
            Debug.Log("On destroy Link");

            // Leaving both pools keeps the static methods from walking a destroyed link.
            if (usedLinks.Contains(this))
                usedLinks.Remove(this);
            if (availLinks.Contains(this))
                availLinks.Remove(this);

            Clear();
            EnableLine(false);
            saveMidGame = false;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Unity destruction also removes the link from both static lists.
        /// </summary>
        public void OnDestroy()
        {
            if (usedLinks.Contains(this))
                usedLinks.Remove(this);
            if (availLinks.Contains(this))
                availLinks.Remove(this);
        }
    }
}
