using UnityEngine;

namespace AlriVex
{
public class ObjectSelectionPostProcess : MonoBehaviour
{
    public Color[] colors;//colors of the objects found in the mask photo
    private Camera cam;
    private Shader objectColorShader;
    public string layer;
    public RenderTexture rt;
    public int screenDownRes;
    public Texture2D tex;
    public Color selectedColor;
    public SpriteRenderer[] objects;

    void Start()
    {
        cam = GetComponent<Camera>();
        // screenDownRes must be non-zero. Linear read/write stops sRGB conversion from shifting
        // the lookup colours.
        rt = new RenderTexture(Screen.width / screenDownRes, Screen.height / screenDownRes, 16, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
        // The camera is disabled so it renders only when the lookup image is built.
        cam.enabled = false;
        cam.targetTexture = rt;
        objectColorShader = Shader.Find("Hidden/ObjectColoring");
        tex = new Texture2D(rt.width, rt.height);
    }

    void OnDestroy()
    {
        if (rt)
            Destroy(rt);
        if (tex)
            Destroy(tex);
    }

    //foreach object create a random color
    private Color RandomColor()
    {
        return new Color(Random.value, Random.value, Random.value, 1);
    }

    bool AlmostEqual(Color a, Color b, float threshold)//compare 2 colors for roughly equal values
    {
        // Alpha is ignored. Each of r, g and b must differ by less than threshold.
        if (Mathf.Abs(a.r - b.r) < threshold && Mathf.Abs(a.g - b.g) < threshold && Mathf.Abs(a.b - b.b) < threshold)
            return true;
        return false;
    }

    void CreateLookupImage(SpriteRenderer[] objects)//create a rendered colored object map of the attached camera for sampling later
    {
        colors = new Color[objects.Length];
        cam.clearFlags = CameraClearFlags.SolidColor;
        for (int i = 0; i < objects.Length; i++)
        {
            // Each object is moved onto the lookup layer only while it renders, then its own layer
            // is restored.
            int previous = objects[i].gameObject.layer;
            objects[i].gameObject.layer = LayerMask.NameToLayer(layer);
            Color c = RandomColor();
            colors[i] = c;
            // Each object gets a random colour. Two objects can end up with colours within the
            // match threshold.
            Shader.SetGlobalColor("_ObjectColor", c);
            cam.RenderWithShader(objectColorShader, "RenderType");
            objects[i].gameObject.layer = previous;
            //continue rendering on top of the previous image after the first iteration
            if(i == 0)
                cam.clearFlags = CameraClearFlags.Nothing;
        }
    }
    public int GetClickedObject(SpriteRenderer[] objects, float orthographicSize)
    {
        Debug.Log(objects.Length);
            this.objects = objects;//store objects for debugging
            cam.orthographicSize = orthographicSize;
            CreateLookupImage(objects);//create image mask texture
            RenderTexture.active = rt;
            tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);//reads image as Texture2D
            tex.Apply();
            RenderTexture.active = null;
            Vector2 m = Input.mousePosition;
            // Mouse pixels are scaled into the texture. At 800, 600 with screenDownRes 2, the
            // pixel read is 400, 300.
            selectedColor = tex.GetPixel((int)m.x / screenDownRes, (int)m.y / screenDownRes);//converts mouse position into mask texture space
        int selectedObject = -1;

        for (int i = 0; i < colors.Length; i++)//find what object has the same color as the one clicked
        {
                // If several colours match, the last index wins. The result is -1 when nothing
                // matches.
                if (AlmostEqual(selectedColor, colors[i], .03f))
                {
                    selectedObject = i;
                }
        }
        return selectedObject;
    }
}
}
