/*
 * A MonoBehaviour holding a private camera and replacement shader, with an empty Start.
 */
using UnityEngine;

public class RenderMask : MonoBehaviour {

    private Camera cam;
	private Shader replacementShader;

    void Start () {
	}
}
