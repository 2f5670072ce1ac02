/*
 * Draws a two-point LineRenderer between two transforms, adding the renderer on first use. Set
 * must run first to store the endpoints and style the line. UpdatePosition and UpdateMaterial do
 * nothing until both endpoints and the renderer exist. Clear drops the endpoints and hides the
 * line but keeps the renderer.
 */
using UnityEngine;
namespace AlriVex
{
    public class LineVisual : MonoBehaviour
    {
        public Transform pointA;
        public Transform pointB;
        public LineRenderer line;

        public bool VisualEnabled
        {
            get
            {
                // Reads false when no renderer exists, and the setter then does nothing.
                if (line != null)
                    return line.enabled;
                else return false;
            }
            set
            {
                if (line)
                    line.enabled = value;
            }
        }
        public void Set(Transform pointA, Transform pointB, bool animateMat, float lineWidth, Color lineColor)
        {
            this.pointA = pointA;
            this.pointB = pointB;

            if (line == null)
            {
                line = gameObject.AddComponent<LineRenderer>();
            }

            if (animateMat)
            {
                line.material = PuzzleMode.ActionPropLinkMaterial;
                line.material.color = lineColor;
                // The first tiling equals the endpoint distance; UpdateMaterial later uses 16
                // times that.
                line.material.mainTextureScale = new Vector2(Vector2.Distance(pointA.position, pointB.position), 1);
            }
            else line.material = PuzzleMode.SolidLinkMaterial;


            line.startWidth = lineWidth;
            line.endWidth = lineWidth;
            line.sortingOrder = 4;
            line.positionCount = 2;
            line.numCapVertices = 2;
            line.generateLightingData = true;
            line.receiveShadows = true;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;


            line.SetPosition(0, pointA.position);
            line.SetPosition(1, pointB.position);
        }

        public void UpdatePosition()
        {
            if (!pointA || !pointB || !line) return;

            line.SetPosition(0, pointA.position);
            line.SetPosition(1, pointB.position);
        }
        public void UpdateMaterial()
        {
            if (!pointA || !pointB || !line) return;

            // For example, 0.5 units gives 8 repeats. The offset cycles from 0 to -1 every second,
            // which scrolls the texture along the line.
            line.material.mainTextureScale = new Vector2(Vector2.Distance(pointA.position, pointB.position) * 16f, 1);
            line.material.mainTextureOffset = new Vector2(-(Time.time % 1), 1);
        }

        public void Clear()
        {
            pointA = null;
            pointB = null;
            VisualEnabled = false;
        }
    }
}
