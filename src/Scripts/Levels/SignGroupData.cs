/*
 * Renders a group of sign content with its own camera into a single-channel render texture, shows
 * it on a quad, and moves the group as a 2D physics body. Setup builds the camera, texture,
 * material, quad and (for non-static groups) colliders only on its first call; every call re-aims
 * the camera and resets the colours. UnSetup disables the camera and parents it back. Callers move
 * the body with MoveSign or MoveTo and set DepthIndex, then UpdateDepth and UpdateState ease the
 * quad's z, tilt and colours toward their targets. Overlapping fills the list that NextLowestIndex
 * reads.
 */
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace AlriVex
{
	public class SignGroupData : MonoBehaviour
	{
		/// <summary>
		/// SetupColliders subtracts this from each collider's width and height, leaving 0.03 clear
		/// on each side.
		/// </summary>
		public const float COLLIDER_MARGIN = 0.06f;

		[ReadOnly]
		public string Guid;

		[ReadOnly]
		public bool initialized = false;
		public SignMaterial signMat;
		public Material signMaterial;
		public Mesh optionalMesh;
		public bool alwaysUpdate;
		public bool isStatic;
		public float scale = 1.0f;
		public bool allowCameraRotation = true;
		public bool ignoreOverlap;
		public bool useLightprobes;
		public Transform reflectionProbeAnchor;
		public Transform camAnchor;
		public CameraFollow.CameraConfig camConfig;
		public Rigidbody2D myrigidbody;
		public enum SignMaterial {solid, solid_decal, solid_fade, paper}
		//COLORS
		public Color bgColor_Default = Color.white;
		public Color propColor_Default = Color.black;
		/// <summary>
		/// bgColor and propColor are the colours last written to the material; the _Target fields
		/// are where UpdateColor eases them.
		/// </summary>
		Color bgColor = Color.white;
		Color propColor = Color.black;
		Color bgColor_Target = Color.white;
		Color propColor_Target = Color.black;
		/// <summary>
		/// UpdateColor lerps by 5 * deltaTime, so at 60 fps each step closes about 8% of the
		/// remaining gap.
		/// </summary>
		const float depthColorSmooth = 5f;

		/// <summary>
		/// Render texture pixels per sign unit: a 4 by 2 sign gets a 128x64 texture.
		/// </summary>
		public int texelsPerUnit = 32;
		[Tooltip("Texels per sign unity base on 256 size texture. Put to -1 for a 1:1 sign to texture.")]
		public int texelsPerUnit_Style = 32;
		[HideInInspector]
		public MeshRenderer quadTemplate;
		Material matTemplate;
		/// <summary>
		/// Owned here, and released in OnDestroy and CreateNewRT.
		/// </summary>
		RenderTexture rt;
		
		public Camera cam;

		public List<Transform> nodes = new List<Transform>();
		public float nodeZ = 0.005f;
		/// <summary>
		/// Left null for static groups, which never get colliders.
		/// </summary>
		List<Collider2D> colliders;
		LevelImproved myLevel;

		float depth;
		const float POS_SMOOTHING = 0.5f;
		const float ROT_SMOOTHING = 20f;
		public float zRot;
		private float depthColor;
		int depthIndex;
		public int DepthIndex {
			get{return depthIndex;}
			set{depthIndex = value;}
		}

		public void OnDestroy()
		{
			if(rt && rt.IsCreated())
			rt.Release();
		}

		int colliderLayer;
		public void Setup( List<SignGroupBounds> bounds, Vector3 quadPos, int width, int height, Vector3 camPos, Transform camParent, LevelImproved level)
		{
			myLevel = level;
			// level is used at once, so it must not be null; its colliderLayer picks the physics
			// layer for this group's colliders.
			colliderLayer = LayerMask.NameToLayer("SignGroup/Collide" + myLevel.colliderLayer);
		
			if(!initialized)
			{
				rt = new RenderTexture(width * texelsPerUnit, height * texelsPerUnit, 0, RenderTextureFormat.R8, RenderTextureReadWrite.Linear);
				rt.useMipMap = true;
				cam = Instantiate(Resources.Load<Camera>("SignCam"));
				if(signMaterial)
				{
					matTemplate = new Material(signMaterial);
					if(texelsPerUnit_Style != -1 && matTemplate.HasProperty("_Style"))
					{
						// A texelsPerUnit_Style of 32 gives tiling 8, so a width of 4 sets the x
						// scale of _Style to 0.5.
						Vector2 tiling = new Vector2(256f / texelsPerUnit_Style, 256f / texelsPerUnit_Style);
						Vector2 scale = new Vector2(width / tiling.x, height / tiling.y);
						matTemplate.SetTextureScale("_Style", scale);
					}
				}
				else
				{
					matTemplate = 	new Material(Resources.Load<Material>("SignMaterials/" + signMat.ToString()));
				}
				
				quadTemplate = 	Instantiate(Resources.Load<MeshRenderer>("SignQuad"), transform);

				if(reflectionProbeAnchor)
				{
					quadTemplate.probeAnchor = reflectionProbeAnchor;
				}

				if(!useLightprobes)
				quadTemplate.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;

				if(optionalMesh)
				{
					quadTemplate.GetComponent<MeshFilter>().mesh = optionalMesh;
				}
				else 
				{
					// Built with 0.005 corner jitter and no flips.
					Mesh meshSign = SignUtility.CreateSignMesh(width * GameManager.scaleToQuad, height * GameManager.scaleToQuad, 0.005f, true, false, 1f, 1f);
					quadTemplate.GetComponent<MeshFilter>().mesh = meshSign; 
					Debug.LogWarning("SignGroupData needs a generated mesh: " + myLevel.name);
				}
				if(!isStatic)
				{
					SetupColliders(bounds);
				}

				// Without a config, the group gets one that is enabled and offset one unit
				// forward.
				if(camConfig == null)
				{
					camConfig = new CameraFollow.CameraConfig();
					camConfig.useConfig = true;
					camConfig.offset = Vector3.forward;
				}
			}

			// Repeated calls land here and only rebind the camera, texture, colours and quad
			// position.
			cam.enabled = true;
			cam.targetTexture = rt; 
			// An orthographic size of half the height lets the camera see exactly height units
			// vertically, and the aspect set next matches the texture.
			cam.orthographicSize = height / 2f;
			cam.aspect = (float)width / (float)height;
			cam.transform.position = camPos;
			cam.transform.SetParent(camParent);
			matTemplate.mainTexture = rt;

			bgColor_Target = bgColor_Default;
			propColor_Target = propColor_Default;
			SetColor_Background(bgColor_Default, false);
			SetColor_Prop(propColor_Default, false);
			// The transparent colour is the background colour with alpha 0.
			SetTransparentColor(new Color(bgColor_Default.r, bgColor_Default.g, bgColor_Default.b, 0f));

			quadTemplate.sharedMaterial = matTemplate;
			quadTemplate.transform.localPosition = quadPos;
			
			if(!initialized)
			{
				// childCount is read once because reparenting shrinks the list; taking child 0
				// each time walks through the original children as they move out.
				for(int i = transform.childCount, j = 0; j < i; j++)
				{
					Transform child = transform.GetChild(0);
					if(child != quadTemplate.transform)
					{
						child.SetParent(quadTemplate.transform);
					}
					child.gameObject.layer = gameObject.layer;
				}
				initialized = true;
			}
		}
		public void UnSetup()
		{
			// Reverses Setup's camera changes; the texture and quad stay.
			cam.enabled = false;
			cam.transform.SetParent(transform);
		}

		/// <summary>
		/// Here width and height are pixel sizes, not multiplied by texelsPerUnit as in Setup.
		/// </summary>
		public void CreateNewRT(int width, int height)
		{
			rt.Release();
			rt = new RenderTexture(width, height, 0, RenderTextureFormat.R8, RenderTextureReadWrite.Linear);
			rt.useMipMap = true;
			cam.targetTexture = rt;
			matTemplate.mainTexture = rt;
		}

		public void SetupColliders(List<SignGroupBounds> bounds)
		{
				// With no gravity, heavy drag and frozen rotation, the body moves only where
				// MovePosition sends it and settles quickly after contacts.
				myrigidbody = gameObject.AddComponent<Rigidbody2D>();
				myrigidbody.gravityScale = 0;
				myrigidbody.drag = 30f;
				myrigidbody.bodyType = RigidbodyType2D.Dynamic;
				myrigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;
				myrigidbody.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
				
				colliders = new List<Collider2D>();

				for(int i = 0; i < bounds.Count; i++)
				{
					float width = (bounds[i].width * GameManager.scaleToQuad) - COLLIDER_MARGIN;
					float height = (bounds[i].height * GameManager.scaleToQuad ) - COLLIDER_MARGIN;
					// Bounds thinner than the margin after shrinking get no collider.
					if(width < SignGroupData.COLLIDER_MARGIN || height < COLLIDER_MARGIN)
					continue;
					GameObject bound = new GameObject("Collider");
					bound.layer = colliderLayer;
					bound.transform.SetParent(transform);
					bound.transform.position = transform.position + (Vector3)bounds[i].positionDefault.Value * GameManager.scaleToQuad;

					BoxCollider2D coll = bound.AddComponent<BoxCollider2D>();
					
					coll.size = new Vector3(width, height, 1f);
					// Offsetting by half the size plus 0.03 puts the box's lower-left corner 0.03
					// in from the bound's position, so it ends 0.03 short of the far edge.
					coll.offset += new Vector2(width * 0.5f + 0.03f, height * 0.5f+ 0.03f);
					colliders.Add(coll);
				}
		}

		public void SetVisualActive(bool active)
		{
			quadTemplate.enabled = active;
		}

		/// <summary>
		/// A shared buffer, so Overlapping sees at most 10 hits.
		/// </summary>
		static Collider2D[] tempColliders = new Collider2D[10];

		public void Pickup()
		{

		}
		public void Drop()
		{
			// Dropping clears the tilt and recomputes depth from DepthIndex.
			UpdateDepth(false);
		}

		public void UpdateState(bool completeNow)
		{
			if(!initialized)
			return;
			UpdateColor(completeNow);
			
			Vector3 targetPos = quadTemplate.transform.localPosition;
			targetPos.z = depth;
			
			if(completeNow)
			{
				quadTemplate.transform.localPosition = targetPos;
				quadTemplate.transform.localRotation = Quaternion.Euler(0,0,zRot);
			}
			else
			{

				// Moves z toward depth at 0.5 units per second and the tilt toward zRot at 20
				// degrees per second.
				quadTemplate.transform.localPosition = Vector3.MoveTowards(quadTemplate.transform.localPosition, targetPos, POS_SMOOTHING * Time.deltaTime);
				quadTemplate.transform.localRotation = Quaternion.Euler(0,0,Mathf.MoveTowards(quadTemplate.transform.localEulerAngles.z, zRot, ROT_SMOOTHING * Time.deltaTime));
			}
			for(int i = 0; i < nodes.Count; i++)
			{
				// Nodes keep their x and y but take the world z of nodeZ along the parent's
				// forward axis.
				float z = transform.parent.transform.TransformPoint(Vector3.forward * nodeZ).z;
				Vector3 pos = nodes[i].transform.position;
				pos.z = z;
				nodes[i].transform.position = pos;	
			}
		}

		public void MoveSign(Vector2 delta)
		{
			myrigidbody.MovePosition(myrigidbody.position + delta);
		}

		public Vector2 GetPosition()
		{
			return myrigidbody.position;
		}
		public void MoveTo(Vector2 pos)
		{
			myrigidbody.MovePosition(pos);
		}

		public void UpdateDepth(bool rotate)
		{
			if(rotate)
			{
				// Raised groups get a 2 degree tilt, which UpdateState eases in.
				zRot = 2f;
			}
			else {
				zRot = 0f;
			}
			// Each depth index moves the quad 0.015 toward negative z: index 3 gives -0.045.
			depth = -0.015000001f * (depthIndex);
		}

		/// <summary>
		/// Returns the highest DepthIndex among overlapping groups that is still below this one, or
		/// -1; it reads the list from the last Overlapping call.
		/// </summary>
		public int NextLowestIndex()
		{
			int lowest = -1;
			for(int i = 0; i < overlapping.Count; i++)
			{
				int tempIndex = overlapping[i].DepthIndex;
				if(tempIndex > lowest && tempIndex < DepthIndex)
				lowest = tempIndex; 
			}
			return lowest;
		}

		List<SignGroupData> overlapping = new List<SignGroupData>();
		public bool Overlapping()
		{
			// Static groups, and groups whose bounds were all too small for colliders, never
			// overlap.
			if(isStatic || (colliders != null && colliders.Count == 0))
			return false;

			ContactFilter2D contacter = new ContactFilter2D();

			// Only colliders within half a unit of this group's z and on its collider layer count.
			contacter.minDepth = transform.position.z - 0.5f;
			contacter.maxDepth = transform.position.z + 0.5f;
			contacter.useDepth = true;
			contacter.layerMask = 1 << colliderLayer;
			contacter.useLayerMask = true;

			int count = myrigidbody.OverlapCollider(contacter, tempColliders);
			overlapping.Clear();
			for(int i = 0; i < count; i++)
			{
				// Colliders are children of their group's object, so the parent holds the
				// SignGroupData; several hits from one group add it only once.
				SignGroupData other = tempColliders[i].transform.parent.GetComponent<SignGroupData>();
				if(!overlapping.Contains(other))
				overlapping.Add(other);
			}
			if(count > 0)
				return true;
			
			return false;
		}

		//COLOR_EFFECTS
		public void UpdateColor(bool completeNow = false)
		{
			if(completeNow)
			{
				// Brightening grows with the depth index and is capped at 0.2 from index 4 on:
				// index 2 gives 0.1.
				float colorW = (float)depthIndex / (float)Mathf.Max(1, 4);
				depthColor =  Mathf.Lerp(0, 0.2f, colorW);
				SetColor_Background(bgColor_Target, false);
				SetColor_Prop(propColor_Target, false);
			}
			else 
			{
				float colorW = (float)depthIndex / (float)Mathf.Max(1, 4);
				// In the eased case, depth brightening and both colours move 5 * deltaTime of the
				// way toward their targets.
				depthColor =  Mathf.Lerp(depthColor, Mathf.Lerp(0, 0.2f, colorW), depthColorSmooth * Time.deltaTime);
				
				SetColor_Background(Color.Lerp(bgColor, bgColor_Target, depthColorSmooth * Time.deltaTime), false);
				SetColor_Prop(Color.Lerp(propColor, propColor_Target, depthColorSmooth * Time.deltaTime), false);
			}
		}

		public void PulseColor_Background(Color bg)
		{
			// Shows bg at once, then restores the earlier target so UpdateColor fades back.
			Color target = bgColor_Target;

  			SetColor_Background(bg, false);
			SetColor_Background(target, true);
		}

		public void SetColor_Background(Color bg, bool interpolate)
		{
			// Interpolating only sets the target for UpdateColor; otherwise the colour is applied
			// now.
			if(interpolate)
			bgColor_Target = bg;
			else {
				bgColor = bg;
				// Adds the depth brightening to each channel and clamps: 0.95 with depthColor 0.1
				// becomes 1.0.
				Color bgTemp = new Color(Mathf.Clamp01(bg.r + depthColor), Mathf.Clamp01(bg.g + depthColor), Mathf.Clamp01(bg.b + depthColor), bg.a);
				matTemplate.SetColor("_ColorBG", bgTemp);
			}
		}
		public void SetColor_Prop(Color prop, bool interpolate)
		{
			if(interpolate)
			propColor_Target = prop;
			else {
				propColor = prop;
				Color propTemp = new Color(Mathf.Clamp01(prop.r + depthColor), Mathf.Clamp01(prop.g + depthColor), Mathf.Clamp01(prop.b + depthColor), prop.a);
				matTemplate.SetColor("_ColorFG", propTemp);
			}
		}

		public void SetTransparentColor(Color t)
		{
			matTemplate.SetColor("_ColorTP", t);
		}
		
		/// <summary>
		/// Returns to the inspector defaults, either at once or eased.
		/// </summary>
		public void ResetColor(bool interpolate)
		{
			SetColor_Background(bgColor_Default, interpolate);
			SetColor_Prop(propColor_Default, interpolate);
		}

		public void ResetColor_Background(bool interpolate)
		{
			SetColor_Background(bgColor_Default, interpolate);
		}
		public void ResetColor_Foreground(bool interpolate)
		{
			SetColor_Prop(propColor_Default, interpolate);
		}

	}
}
