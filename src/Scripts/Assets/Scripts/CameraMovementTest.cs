/*
 * A test camera mover. The J and L keys move it sideways, and the arrow keys change its speed one
 * step per press. Each frame's horizontal step is pushed into a 300-sample history, which can be
 * drawn as a red dot graph after rendering. Movement goes either to this transform or to
 * CameraFollow.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class CameraMovementTest : MonoBehaviour {
    /// <summary>
    /// Holds the last 300 per-frame steps. The oldest is at index 0 and the newest is at the end,
    /// and there is one plotted point per sample.
    /// </summary>
    private float[] data = new float[300];

    public bool useThisCam;

    public bool showGraph;
    public bool loadScenes;

    public System.Collections.Generic.List<string> scenes;

    public float min;
    public float max;

    public Material lineMaterial;
    public float moveSpeed = 10f;
    public Rect panel = new Rect(40, 40, 300, 300);
    // Use this for initialization
    void Start () {
        // Frame rate is capped at 60 so per-frame steps stay comparable.
        Application.targetFrameRate = 60;

        if (loadScenes)
        {
            for (int i = 0; i < scenes.Count; i++)
            {
                // Every listed scene is loaded additively without waiting, so the loads may
                // overlap.
                SceneManager.LoadSceneAsync(scenes[i], LoadSceneMode.Additive);
            }
        }
	}
	
	// Update is called once per frame
	void Update () {
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            moveSpeed++;
        }

        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            // Speed has no floor: at 0 the camera stops, and below 0 the keys move it the opposite
            // way.
            moveSpeed--;
        }
	}

    void LateUpdate()
    {
        float x;


        if(Input.GetKey(KeyCode.J))
        {
            x = -1;
        }
        else if (Input.GetKey(KeyCode.L))
        {
            x = 1;
        }
        else
        {
            x = 0;
        }

        // Example: with moveSpeed 10 and deltaTime 1/60, the step is 10 × 0.05 × 0.0167 ≈ 0.0083
        // units.
        Vector3 move = x * moveSpeed * 0.05f *Time.deltaTime * Vector3.right;
        Feed(move.x);

        if (useThisCam)
        {
            transform.position += move;
        }
        else
        {
            AlriVex.CameraFollow.Move(move);
        }
    }

    public void Feed(float newData)
    {
        // max is recomputed on every call, but min is never reset, so it keeps the lowest value
        // ever seen.
        max = float.NegativeInfinity;
        // Shifts every sample one slot toward the front and discards data[0], making room for the
        // new value at the end.
        for (int i = 0; i < data.Length - 1; i++)
        {
            float x = data[i + 1];
            max = Mathf.Max(max, x);
            min = Mathf.Min(min, x);
            data[i] = x;
        }
        data[data.Length - 1] = newData;
        max = Mathf.Max(max, newData);
    }

    public IEnumerator OnPostRender()
    {
        if (showGraph)
        {
            // Drawing waits for the end of the frame so the graph is drawn over the finished
            // image.
            yield return new WaitForEndOfFrame();


            CreateLineMaterial();
            // set the current material
            lineMaterial.SetPass(0);


            GL.PushMatrix();
            // set up a flat, pixel-correct coordinate system
            GL.LoadPixelMatrix();
            // draw lines
            GL.Begin(GL.LINES);
            GL.Color(Color.red);

            for (int i = 0; i < data.Length; i++)
            {
                float x = i;
                float y = data[i];

                // InverseLerp maps y into 0–1 between min and max. For example, with min −0.01,
                // max 0.01 and y 0, it gives 0.5, which is 150 px on a 300 px panel.
                y = panel.height * Mathf.InverseLerp(min, max, y);

                // LoadPixelMatrix puts (0,0) at the bottom-left, so panel.y is measured up from
                // the bottom.
                Plot(panel.x + x, panel.y + y);
            }

            GL.End();
            GL.PopMatrix();
        }
    }

    void CreateLineMaterial()
    {
        // The material is created only when none was assigned.
        if (!lineMaterial)
        {
            lineMaterial = new Material(Shader.Find("Lines/ColoredBlended"));
            lineMaterial.hideFlags = HideFlags.HideAndDontSave;
            lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
        }
    }

    void Plot(float x, float y)
    {
        // GL.LINES pairs vertices, so these four vertices make two diagonals crossing at the
        // point: a small 2×2 pixel X.
        GL.Vertex3(x - 1, y - 1, 0);
        GL.Vertex3(x + 1, y + 1, 0);
        GL.Vertex3(x - 1, y + 1, 0);
        GL.Vertex3(x + 1, y - 1, 0);
    }

}
