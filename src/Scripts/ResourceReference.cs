/*
 * Builds, at run time, a template GameObject for each entity type and player skin the Build steps
 * cover, as children of this component, and records them in two arrays indexed by the enum values.
 * Build runs the groups in turn, and each group composes a few helpers. These helpers create a
 * named child and register it, add positioned children whose sprites load by the child's name, add
 * 2D colliders in local space, and attach DynamicObject or StaticObject wrappers with a collision
 * mask. Some children of this component are never registered, such as the decorator meshes and the
 * splatter. They serve as templates that props point at through fields.
 */
using System.Reflection;
using UnityEngine;

namespace AlriVex
{
	//Builds the prefab of every entity type and player skin, in the plainest working form: the component,
	//the children and components its fields use, colliders where it collides, and blank placeholder art.
	//Geometry is in sign units: one cell is 1x1, props sit on the bottom-left corner of their cell unless noted.
	public class ResourceReference : MonoBehaviour
	{
		public GameObject[] prefabs;			//indexed by (int)EntityType
		public Player_Skin[] playerSkins;		//indexed by (int)Player_SkinType

		const float GRAVITY = -40f;			//same pull as the walking skins
		const int VARIANTS = 8;				//icons, decorators and component pieces to choose from
		const int HATS = 10;				//hatProgress goes up to 10
		const int LANDINGS = 8;				//elevator landing spots

		public void Build()
		{
			// Sized by the values of Hub and None, so every type up to them has a slot; a type
			// that no Build step registers stays null.
			prefabs = new GameObject[(int)EntityType.Hub + 1];
			playerSkins = new Player_Skin[(int)Player_SkinType.None + 1];

			BuildSignPieces();
			BuildMarkers();
			BuildPortals();
			BuildMovables();
			BuildSwitches();
			BuildMachines();
			BuildSkins();

			// These two go through Add rather than Prop, so no subGroup is set here and SignGroup
			// only gets its prefabID.
			Add<SignGroup>(EntityType.SignGroup).prefabID = (int)EntityType.SignGroup;
			Add<ContentManager>(EntityType.ContentManager);
		}

		#region Sign pieces

		void BuildSignPieces()
		{
			SignFiller filler = Prop<SignFiller>(EntityType.SignFiller, subGroupID.Static);
			// mesh is the very child that holds the sprite, centred in the cell.
			filler.spriteRenderer = SpriteChild(filler, "Filler", 0.5f, 0.5f);
			filler.mesh = filler.spriteRenderer.gameObject;

			SignEdge edge = Prop<SignEdge>(EntityType.SignEdge, subGroupID.Static);
			edge.spriteRenderer = SpriteChild(edge, "Edge", 0.5f, 0.5f);
			edge.mesh = edge.spriteRenderer.gameObject;
			// Solid box over the whole cell: offset 0.5 and size 1 give 0 to 1 on both axes.
			edge.boxCollider = Box(edge.gameObject, 0.5f, 0.5f, 1f, 1f, false);

			SignCorner corner = Prop<SignCorner>(EntityType.SignCorner, subGroupID.Static);
			corner.spriteRenderer = SpriteChild(corner, "Corner", 0.5f, 0.5f);
			// rounded and squared are loaded sprites, not children; the renderer starts with the
			// blank Corner sprite.
			corner.rounded = Blank("CornerRounded");
			corner.squared = Blank("CornerSquared");

			//the inner corner fills the cell where two edges meet (as SignInnerCorner3D's collider)
			SignInnerCorner inner = Prop<SignInnerCorner>(EntityType.SignInnerCorner, subGroupID.Static);
			// Sprite and box are centred at x -0.5, so they cover the cell to the left of the
			// origin (x -1 to 0).
			inner.spriteRenderer = SpriteChild(inner, "InnerCorner", -0.5f, 0.5f);
			inner.rounded = Blank("InnerCornerRounded");
			inner.squared = Blank("InnerCornerSquared");
			Box(inner.gameObject, -0.5f, 0.5f, 1f, 1f, false);

			Wall wall = Prop<Wall>(EntityType.Wall, subGroupID.Static);
			// Both wall variants sit at the origin; each child's own box covers the cell, since a
			// collider's offset is in its own object's space.
			wall.wallsList = new SpriteRenderer[] { SpriteChild(wall, "Truss", 0f, 0f), SpriteChild(wall, "Solid", 0f, 0f) };
			for (int i = 0; i < wall.wallsList.Length; i++)
				Box(wall.wallsList[i].gameObject, 0.5f, 0.5f, 1f, 1f, false);

			WallFinale finale = Prop<WallFinale>(EntityType.WallFinale, subGroupID.Static);
			SpriteChild(finale, "WallFinale", 0.5f, 0.5f);

			PropBarrier barrier = Prop<PropBarrier>(EntityType.PropBarrier, subGroupID.Static);
			barrier.spriteRenderer = SpriteChild(barrier, "PropBarrier", 0f, 0f);
			// Box covers the bottom quarter of the cell, y 0 to 0.25 (offset 0.125, height 0.25),
			// and the static object's mask is PhysicsCat.none.
			barrier.staticObject = Static(barrier.spriteRenderer.gameObject, PhysicsCat.none, Box(barrier.spriteRenderer.gameObject, 0.5f, 0.125f, 1f, 0.25f, false));

			Icon icon = Prop<Icon>(EntityType.Icon, subGroupID.Background);
			icon.spriteRenderer = SpriteChild(icon, "Icon", 0.5f, 0.5f);
			// Eight sprites, loaded as Icon 0 to Icon 7.
			icon.sprites = Blanks("Icon", VARIANTS);

			//decorator meshes are assets of their own, instantiated into the decorator
			Decorator decorator = Prop<Decorator>(EntityType.Decorator, subGroupID.Background);
			decorator.connectionPoint = Child(decorator, "ConnectionPoint", 0.5f, 0.5f).transform;
			decorator.mesh = new GameObject[VARIANTS];
			for (int i = 0; i < VARIANTS; i++)
				decorator.mesh[i] = SpriteChild(this, "Decorator " + i, 0.5f, 0.5f).gameObject;
		}

		#endregion

		#region Markers and bounds

		void BuildMarkers()
		{
			Spawn spawn = Prop<Spawn>(EntityType.Spawn, subGroupID.Utility);
			// The spawn icon sits centred on the top edge of its cell.
			spawn.spawnIcon = SpriteChild(spawn, "Spawn", 0.5f, 1f);

			PuzzleCamAnchor anchor = Prop<PuzzleCamAnchor>(EntityType.PuzzleCamAnchor, subGroupID.Utility);
			SpriteChild(anchor, "PuzzleCamAnchor", 0f, 0f);
			Zone<SignGroupBounds>(EntityType.SignGroupBounds);
			Zone<NonResetZone>(EntityType.NonResetZone);

			//the rigidbody lets carried props (tagged by type) set off the exit's trigger too
			Exit exit = Zone<Exit>(EntityType.Exit);
			exit.triggerCollider = Box(exit.gameObject, 0.5f, 0.5f, 1f, 1f, true);
			exit.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;

			LinkPuzzle link = Prop<LinkPuzzle>(EntityType.Link, subGroupID.Utility);
			link.line = link.gameObject.AddComponent<LineRenderer>();
			link.normalNode = SpriteChild(link, "NormalNode", 0f, 0f).transform;
			link.safeNode = SpriteChild(link, "SafeNode", 0f, 0f).transform;
			link.spriteNode = link.normalNode;
			// The four line materials load from Resources/Blank like the sprites.
			link.linkMatNorm = Asset<Material>("LinkNormal");
			link.linkMatNormUsed = Asset<Material>("LinkNormalUsed");
			link.linkMatBreak = Asset<Material>("LinkBreak");
			link.linkMatBreakUsed = Asset<Material>("LinkBreakUsed");
		}

		/// <summary>
		/// Utility-group bounds whose spriteMesh is a centred child named after the type, so
		/// SignGroupBounds loads the sprite Blank/SignGroupBounds.
		/// </summary>
		T Zone<T>(EntityType type) where T : BoundsBase
		{
			T bounds = Prop<T>(type, subGroupID.Utility);
			bounds.spriteMesh = SpriteChild(bounds, type.ToString(), 0.5f, 0.5f).gameObject;
			return bounds;
		}

		#endregion

		#region Portals

		void BuildPortals()
		{
			//door in a wall: the wall line runs through the origin, the trigger lies on the open side
			DoorPortal door = PortalProp<DoorPortal>(EntityType.DoorPortal);
			// Animators added here get no controller.
			door.doorAnim = door.doorSpriteRend.gameObject.AddComponent<Animator>();
			door.usedStripeRenderer = SpriteChild(door, "UsedStripe", 0f, 1f);
			door.usedAnimator = door.usedStripeRenderer.gameObject.AddComponent<Animator>();
			GameObject doorWall = Child(door, "Collider", 0f, 0f);
			// The box is 0.2 wide, so x -0.1 to 0.1, and spans y 0 to 2, colliding with every
			// category.
			door.staticObject = Static(doorWall, PhysicsCat.everything, Box(doorWall, 0f, 1f, 0.2f, 2f, false));

			//hatch in a floor: the player stands on its collider and drops through
			VerticalPortal hatch = PortalProp<VerticalPortal>(EntityType.VerticalPortal);
			hatch.ladderAnim = hatch.doorSpriteRend.gameObject.AddComponent<Animator>();
			// The hatch's used stripe sits mid-cell on the floor line, whereas a door's sits at x
			// 0, one cell up.
			hatch.usedStripeRenderer = SpriteChild(hatch, "UsedStripe", 0.5f, 0f);
			hatch.usedAnimator = hatch.usedStripeRenderer.gameObject.AddComponent<Animator>();
			hatch.internals = Child(hatch, "Internals", 0f, 0f).transform;
			hatch.doorCollider = Child(hatch, "Collider", 0f, 0f);
			// A cell-sized solid box on its own child, kept in doorCollider apart from the portal
			// root.
			hatch.staticObject = Static(hatch.doorCollider, PhysicsCat.everything, Box(hatch.doorCollider, 0.5f, 0.5f, 1f, 1f, false));

			SafePortal safe = PortalProp<SafePortal>(EntityType.SafePortal);
			// All the safe's mesh parts hang off Mesh, centred in the cell; socketMesh and
			// pumpMesh are loaded meshes, not children.
			safe.meshTransform = Child(safe, "Mesh", 0.5f, 0.5f).transform;
			safe.meshFilter = safe.meshTransform.gameObject.AddComponent<MeshFilter>();
			safe.meshTransform.gameObject.AddComponent<MeshRenderer>();
			safe.socketMesh = Asset<Mesh>("SafeSocket");
			safe.pumpMesh = Asset<Mesh>("SafePump");
			safe.paint = MeshChild(safe.meshTransform, "Paint");
			safe.bottle = MeshChild(safe.meshTransform, "Bottle");
			safe.buttonMesh = MeshChild(safe.meshTransform, "Button");
			safe.paintAnim = safe.paint.gameObject.AddComponent<Animator>();
			safe.particles = Child(safe.meshTransform, "Particles", 0f, 0f).AddComponent<ParticleSystem>();

			//reach box: a player standing on the portal's floor fits inside it
			DepthPortal depth = Prop<DepthPortal>(EntityType.DepthPortal, subGroupID.Static);
			depth.sprite = SpriteChild(depth, "DepthPortal", 0.5f, 1f);
			depth.closed = depth.sprite.sprite;
			depth.opened = Blank("DepthPortalOpen");
			// Centre (0.5, 1.5) and size 3x3 span x -1 to 2 and y 0 to 3.
			depth.center = new Vector2(0.5f, 1.5f);
			depth.size = new Vector2(3f, 3f);
			// ~0 sets every bit, so all layers count.
			depth.mask = ~0;
			depth.splatter = SplatterAsset();
			// The trigger covers the portal's cell and the one above, y 0 to 2.
			Box(depth.gameObject, 0.5f, 1f, 1f, 2f, true);
		}

		T PortalProp<T>(EntityType type) where T : Portal
		{
			T portal = Prop<T>(type, subGroupID.Static);
			// Every portal shares this layout: body and door sprites at the origin, a curve point
			// one cell up, and a trigger one cell wide and two high.
			portal.spriteRenderer = SpriteChild(portal, type.ToString(), 0f, 0f);
			portal.doorSpriteRend = SpriteChild(portal, "Door", 0f, 0f);
			portal.portalSprites = new SpriteRenderer[] { portal.doorSpriteRend };
			// normalSprite captures the door's sprite as loaded, beside the separately loaded
			// preconnected one.
			portal.normalSprite = portal.doorSpriteRend.sprite;
			portal.preconnectedSprite = Blank("DoorPreconnected");
			portal.node_Connected = Asset<Material>("NodeConnected");
			portal.node_Disconnected = Asset<Material>("NodeDisconnected");
			portal.curvePoint = Child(portal, "CurvePoint", 0f, 1f);
			portal.trigger = Box(portal.gameObject, 0.5f, 1f, 1f, 2f, true);

			MeshRenderer node = MeshChild(portal.transform, "Node");
			// nodeSize is read from the newly added component, so its field default sets the
			// node's uniform scale.
			node.transform.localScale = portal.nodeSize * Vector3.one;
			//[SerializeField] protected: set as the inspector would
			typeof(Portal).GetField("nodeMesh", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(portal, node);
			return portal;
		}

		GameObject SplatterAsset()
		{
			// Parented to this component rather than to the portal, so the portal holds it as a
			// template instead of cloning it along.
			SpriteRenderer splatter = SpriteChild(this, "Splatter", 0f, 0f);
			splatter.gameObject.AddComponent<Animator>();
			splatter.gameObject.AddComponent<Splatter>();
			return splatter.gameObject;
		}

		#endregion

		#region Movables

		void BuildMovables()
		{
			BoxCollider2D box, reach;

			//crate: origin at its bottom-left corner (Crate pushes from transform.position.x + 0.5); the player
			//stands on its top and drops through it like a platform, and passes its sides, so a latched crate follows the hands
			Crate crate = MovableProp<Crate>(EntityType.Crate, 0.5f, 0.5f, out box, out reach);
			// MovableProp set every side to everything but the player; this reopens the top to all
			// categories, player included.
			crate.myDynamicObject.collisionUp = PhysicsCat.everything;
			crate.myDynamicObject.isPlatform = true;
			crate.myDynamicObject.pushable = true;
			SpriteChild(crate, "Crate", 0.5f, 0.5f);

			//held props: origin at their centre (Key3D shifts by half a cell), the player passes through them
			Key key = MovableProp<Key>(EntityType.Key, 0f, 0f, out box, out reach);
			key.boxCollider = box;
			key.triggerCollider = reach;
			key.sprite = SpriteChild(key, "Key", 0f, 0f);

			WireSign wire = MovableProp<WireSign>(EntityType.WireSign, 0f, 0f, out box, out reach);
			wire.boxCollider = box;
			wire.triggerCollider = reach;
			wire.visual = SpriteChild(wire, "WireSign", 0f, 0f).gameObject;
			wire.conductor = ConductorChild(wire, 0f, 0f);
			wire.conductor.maxValue = 2;					//both ends
			wire.line = Child(wire, "Line", 0f, 0f).AddComponent<LineVisual>();
			wire.line.line = wire.line.gameObject.AddComponent<LineRenderer>();
			wire.line.line.enabled = false;

			ComponentPiece piece = MovableProp<ComponentPiece>(EntityType.ComponentPiece, 0f, 0f, out box, out reach);
			piece.boxCollider = box;
			piece.triggerCollider = reach;
			piece.spriteRenderer = SpriteChild(piece, "ComponentPiece", 0f, 0f);
			piece.sprite = piece.spriteRenderer;
			piece.componentsList = Blanks("Component", VARIANTS);
		}

		//tagged with its type name, as Exit.propTagStrings expects
		T MovableProp<T>(EntityType type, float x, float y, out BoxCollider2D box, out BoxCollider2D reach) where T : Movable
		{
			T movable = Prop<T>(type, subGroupID.Dynamic);
			// Unity throws when assigning a tag that isn't defined in the project, so each
			// movable's type name must exist as a tag.
			movable.gameObject.tag = type.ToString();
			// Both boxes share the offset: with 0.5 (crate) the solid box covers 0 to 1 and the
			// reach -0.5 to 1.5; with 0 (held props) -0.5 to 0.5 and -1 to 1.
			box = Box(movable.gameObject, x, y, 1f, 1f, false);
			reach = Box(movable.gameObject, x, y, 2f, 2f, true);

			// Leaving the player out of the mask lets it pass through movables unless a side is
			// reopened afterwards.
			DynamicObject dynamicObject = Dynamic(movable, movable, DynamicObject.UpdateMode.updateAndMove, PhysicsCat.everything & ~PhysicsCat.player, box);
			dynamicObject.actor = true;
			dynamicObject.gravity = GRAVITY;
			// These fields are set after Dynamic, and callers change single sides only after this
			// returns.
			dynamicObject.layer = PhysicsCat.movable;
			return movable;
		}

		#endregion

		#region Switches and devices

		void BuildSwitches()
		{
			Lever lever = Switch<Lever>(EntityType.Lever);
			// Switches put their sprite centred in the bottom cell and the status dot centred in
			// the cell above.
			lever.spriteRenderers = new SpriteRenderer[] { SpriteChild(lever, "Lever", 0.5f, 0.5f) };
			lever.statusDot = SpriteChild(lever, "StatusDot", 0.5f, 1.5f);
			lever.lineConnection = Child(lever, "Lines", 0f, 0f).AddComponent<LineConnection>();

			ButtonProp button = Switch<ButtonProp>(EntityType.Button);
			button.spriteRenderers = new SpriteRenderer[] { SpriteChild(button, "Button", 0.5f, 0.5f) };
			button.statusDot = SpriteChild(button, "StatusDot", 0.5f, 1.5f);
			button.lineConnection = Child(button, "Lines", 0f, 0f).AddComponent<LineConnection>();

			ElectricButton electricButton = Switch<ElectricButton>(EntityType.ElectricButton);
			electricButton.spriteRenderers = new SpriteRenderer[] { SpriteChild(electricButton, "ElectricButton", 0.5f, 0.5f) };
			electricButton.statusDot = SpriteChild(electricButton, "StatusDot", 0.5f, 1.5f);
			electricButton.conductor = ConductorChild(electricButton, 0.5f, 0.5f);
			electricButton.load = Child(electricButton, "Load", 0.5f, 0.5f).AddComponent<Load>();

			ComponentPortal socket = Switch<ComponentPortal>(EntityType.ComponentPortal);
			socket.componentRenderer = SpriteChild(socket, "Component", 0.5f, 0.5f);
			socket.componentSprites = Blanks("Component", VARIANTS);

			HatRack hatRack = Switch<HatRack>(EntityType.HatRack);
			hatRack.hat = SpriteChild(hatRack, "Hat", 0.5f, 1.5f);

			JoystickChair chair = Switch<JoystickChair>(EntityType.JoystickChair);
			SpriteChild(chair, "JoystickChair", 0.5f, 0.5f);

			GameboyPortal gameboy = Switch<GameboyPortal>(EntityType.GameboyPortal);
			gameboy.portal = SpriteChild(gameboy, "Portal", 0.5f, 1f).gameObject;
			gameboy.playerPoint = Child(gameboy, "PlayerPoint", 0.5f, 1f).transform;

			ElectricPortal outlet = Prop<ElectricPortal>(EntityType.ElectricPortal, subGroupID.Dynamic);
			outlet.spriteRenderer = SpriteChild(outlet, "Outlet", 0.5f, 0.5f);
			outlet.outlet = outlet.spriteRenderer.sprite;
			outlet.outletUsed = Blank("OutletUsed");
			outlet.conductor = ConductorChild(outlet, 0.5f, 0.5f, true);	//touches another sign's outlet: a dropped sign snaps onto it
			outlet.conductor.maxValue = 2;					//a wire and the world's cable
			// The conductor child also carries the mesh parts; the two conductor meshes are loaded
			// here, not assigned to the filter.
			outlet.meshFilter = outlet.conductor.gameObject.AddComponent<MeshFilter>();
			outlet.conductor.gameObject.AddComponent<MeshRenderer>();
			outlet.conductorMesh = Asset<Mesh>("Conductor");
			outlet.conductorMesh_Static = Asset<Mesh>("ConductorStatic");
			// A cell-sized trigger on the outlet root, apart from the conductor's own 3D trigger.
			Box(outlet.gameObject, 0.5f, 0.5f, 1f, 1f, true);

			ElectricBarrier electricBarrier = Prop<ElectricBarrier>(EntityType.ElectricBarrier, subGroupID.Dynamic);
			electricBarrier.spriteRenderer = SpriteChild(electricBarrier, "ElectricBarrier", 0.5f, 1f);
			electricBarrier.barrierAnimator = electricBarrier.spriteRenderer.gameObject.AddComponent<Animator>();
			// Solid box over the bottom two cells (y 0 to 2); the conductor and bracket sit
			// mid-cell on the floor line.
			electricBarrier.boxCollider = Box(electricBarrier.gameObject, 0.5f, 1f, 1f, 2f, false);
			electricBarrier.conductor = ConductorChild(electricBarrier, 0.5f, 0f);
			electricBarrier.bracket = Child(electricBarrier, "Bracket", 0.5f, 0f);

			DoorProp<Door>(EntityType.Door);
			DoorProp<CautionBarrier>(EntityType.CautionBarrier);
		}

		//a prop the player uses from within its trigger; the DynamicObject puts it in the update list
		T Switch<T>(EntityType type) where T : Actionable
		{
			T actionable = Prop<T>(type, subGroupID.Dynamic);
			// Trigger one cell wide and two high, covering the cell and the one above.
			Box(actionable.gameObject, 0.5f, 1f, 1f, 2f, true);
			// With the mask PhysicsCat.none the switch's DynamicObject collides with nothing.
			Dynamic(actionable, actionable, DynamicObject.UpdateMode.updateOnly, PhysicsCat.none);
			return actionable;
		}

		//two cells high: a solid block, and a wider trigger where a held key opens it
		void DoorProp<T>(EntityType type) where T : Door
		{
			T door = Prop<T>(type, subGroupID.Dynamic);
			door.spriteRenderers = new SpriteRenderer[] { SpriteChild(door, type.ToString(), 0.5f, 1f) };
			door.animator = door.spriteRenderers[0].gameObject.AddComponent<Animator>();
			// The solid 1x2 box lives on its own child at the origin, held in boxCollider apart
			// from the root's trigger.
			door.boxCollider = Box(Child(door, "Collider", 0f, 0f), 0.5f, 1f, 1f, 2f, false);
			// The trigger is twice as wide, x -0.5 to 1.5, reaching half a cell past each side of
			// the door.
			Box(door.gameObject, 0.5f, 1f, 2f, 2f, true);
		}

		static Conductor ConductorChild(Component parent, float x, float y, bool world = false)
		{
			GameObject go = Child(parent, "Conductor", x, y);
			// Unity reports 3D trigger contacts only when one side has a Rigidbody, so the
			// kinematic body lets this conductor meet colliders that have none.
			if (world) go.AddComponent<Rigidbody>().isKinematic = true;
			// WireWorld is assigned through the Conductor type, so both branches return a
			// Conductor.
			Conductor conductor = world ? go.AddComponent<WireWorld>() : go.AddComponent<Conductor>();
			conductor.connectionPoint = conductor.transform;
			// Wires attach and snap at the conductor's own position.
			conductor.snapPoint = conductor.transform;
			//the trigger that wires in the world touch (a cell of the sign quad)
			BoxCollider contact = conductor.gameObject.AddComponent<BoxCollider>();
			contact.isTrigger = true;
			// A 0.05-unit cube centred on the conductor.
			contact.size = 0.05f * Vector3.one;
			return conductor;
		}

		#endregion

		#region Machines

		void BuildMachines()
		{
			Saw saw = Prop<Saw>(EntityType.Saw, subGroupID.Dynamic);
			saw.sawMesh = SpriteChild(saw, "Saw", 0f, 0f).gameObject;
			// Only objects tagged Player are affected; the circle trigger keeps Unity's default
			// radius of 0.5 around the origin.
			saw.tagToBeEffectedBySaw = "Player";
			saw.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;

			//one-way platforms: only their top collides
			Platform platform = Prop<Platform>(EntityType.Platform, subGroupID.Dynamic);
			// Art sits at y 0.875, and the end caps 0.1 outside each side of the cell.
			platform.sprite = SpriteChild(platform, "Platform", 0f, 0.875f);
			platform.endCapL = SpriteChild(platform, "EndCapL", -0.1f, 0.875f).gameObject;
			platform.endCapR = SpriteChild(platform, "EndCapR", 1.1f, 0.875f).gameObject;
			// The collider spans y 0.75 to 1.0, the top quarter of the cell.
			platform.platformCollider = Box(platform.gameObject, 0.5f, 0.875f, 1f, 0.25f, false);
			OneWay(Dynamic(platform, platform, DynamicObject.UpdateMode.updateOnly, PhysicsCat.none, platform.platformCollider));

			PlatformBridge bridge = Prop<PlatformBridge>(EntityType.PlatformBridge, subGroupID.Dynamic);
			bridge.lines = Blank("BridgeLines");
			bridge.dots = Blank("BridgeDots");
			bridge.sprite = SpriteChild(bridge, "Bridge", 0f, 0.875f);
			// The bridge starts out showing the lines sprite; dots is the other loaded choice.
			bridge.sprite.sprite = bridge.lines;
			bridge.endCapL = SpriteChild(bridge, "EndCapL", -0.1f, 0.875f).gameObject;
			bridge.endCapR = SpriteChild(bridge, "EndCapR", 1.1f, 0.875f).gameObject;
			bridge.platBase = SpriteChild(bridge, "Base", 0f, 0.5f);
			bridge.statusDotPivot = Child(bridge, "StatusDotPivot", 0f, 0.5f).transform;
			// The status dot hangs off its own pivot at the base height.
			bridge.statusDot = SpriteChild(bridge.statusDotPivot, "StatusDot", 0f, 0f);
			bridge.connectionPoint = Child(bridge, "ConnectionPoint", 0f, 0f).transform;
			bridge.platformCollider = Box(bridge.gameObject, 0.5f, 0.875f, 1f, 0.25f, false);
			OneWay(Dynamic(bridge, bridge, DynamicObject.UpdateMode.updateOnly, PhysicsCat.none, bridge.platformCollider));

			JumpPad pad = Prop<JumpPad>(EntityType.JumpPad, subGroupID.Dynamic);
			pad.spriteRenderers = new SpriteRenderer[] { SpriteChild(pad, "JumpPad", 0.5f, 0.25f) };
			pad.statusDot = SpriteChild(pad, "StatusDot", 0.5f, 0.75f);
			pad.anim = pad.gameObject.AddComponent<Animation>();
			// force is the new component's default, so maxForce starts at twice that default and
			// bounceForce equals it.
			pad.maxForce = 2f * pad.force;
			// A solid box over the lower half of the cell (y 0 to 0.5), colliding with everything
			// and marked bouncy.
			DynamicObject padObject = Dynamic(pad, pad, DynamicObject.UpdateMode.updateOnly, PhysicsCat.everything, Box(pad.gameObject, 0.5f, 0.25f, 1f, 0.5f, false));
			padObject.isBouncy = true;
			padObject.bounceForce = pad.force;

			//the beam starts at the cell's centre and fires along the laser's right
			Laser laser = Prop<Laser>(EntityType.Laser, subGroupID.Dynamic);
			laser.spriteRenderers = new SpriteRenderer[] { SpriteChild(laser, "Laser", 0.5f, 0.5f) };
			laser.statusDot = SpriteChild(laser, "StatusDot", 0.5f, 0.5f);
			laser.laserOrigin = Child(laser, "Origin", 0.5f, 0.5f).transform;
			// The beam is a child of the origin, so it moves and turns with it.
			laser.spriteRenderer = SpriteChild(laser.laserOrigin, "Beam", 0f, 0f);
			laser.laserEnd = SpriteChild(laser, "LaserEnd", 0.5f, 0.5f).transform;
			laser.layermask = ~0;
			Dynamic(laser, laser, DynamicObject.UpdateMode.updateOnly, PhysicsCat.none);

			//the piston's head moves out along its up; the shaft grows along its x, turned to point up
			Piston piston = Prop<Piston>(EntityType.Piston, subGroupID.Dynamic);
			piston.statusDot = SpriteChild(piston, "StatusDot", 0f, 0f);
			// Head also sets piston.myDynamicObject, so the piston's DynamicObject is the one on
			// its head, not one on its root.
			piston.pistonTransform = Head(piston);
			piston.pistonShaft = Child(piston, "Shaft", 0f, 0f).transform;
			piston.pistonShaft.localRotation = Quaternion.Euler(0f, 0f, 90f);
			// After the 90° turn about z, offset 2 and length 4 along local x put the box from the
			// base to four cells up along the piston's up, 0.4 wide.
			piston.shaftPhysicsObject = Static(piston.pistonShaft.gameObject, PhysicsCat.none, Box(piston.pistonShaft.gameObject, 2f, 0f, 4f, 0.4f, false));
			piston.moveCurve = EaseCurve();

			Crusher crusher = Prop<Crusher>(EntityType.Crusher, subGroupID.Dynamic);
			crusher.statusDot = SpriteChild(crusher, "StatusDot", 0f, 0f);
			// Same head as the piston; the crusher's shaft stays unrotated.
			crusher.pistonTransform = Head(crusher);
			crusher.shaftTransform = Child(crusher, "Shaft", 0f, 0f).transform;
			crusher.shaftScaleFactor = 1;
			// The box is 0.4 wide and spans y 0 to 1 of the shaft.
			crusher.shaftPhysicsObject = Static(crusher.shaftTransform.gameObject, PhysicsCat.none, Box(crusher.shaftTransform.gameObject, 0f, 0.5f, 0.4f, 1f, false));
			crusher.moveCurve = EaseCurve();

			//a two cells wide cab: floor and roof ride with the craddle, its sides are open
			Elevator elevator = Prop<Elevator>(EntityType.Elevator, subGroupID.Dynamic);
			elevator.craddle = Child(elevator, "Craddle", 0f, 0f).transform;
			elevator.bottomCollider = Child(elevator.craddle, "Bottom", 0f, 0f);
			elevator.topCollider = Child(elevator.craddle, "Top", 0f, 3f);
			// The DynamicObject sits on the craddle with the elevator as its actionable; the
			// bottom box spans x 0 to 2 and y 0 to 0.25, the top one y 2.75 to 3.
			DynamicObject cab = Dynamic(elevator, elevator.craddle, DynamicObject.UpdateMode.updateAndMove, PhysicsCat.everything,
				Box(elevator.bottomCollider, 1f, 0.125f, 2f, 0.25f, false), Box(elevator.topCollider, 1f, -0.125f, 2f, 0.25f, false));
			// Dynamic set every side to everything; left and right are then cleared.
			cab.collisionLeft = cab.collisionRight = PhysicsCat.none;
			cab.IsKinematic = true;
			elevator.statusDot = SpriteChild(elevator.craddle, "StatusDot", 1f, 1.5f);
			// Eight landings, with one fewer line joining neighbouring landings.
			elevator.landingZones = new SpriteRenderer[LANDINGS];
			elevator.connectionPoints = new Transform[LANDINGS];
			elevator.lines = new SpriteRenderer[LANDINGS - 1];
			for (int i = 0; i < LANDINGS; i++)
			{
				// Landings stack to the right of the cab at x 2.5, one per cell: y 1.5, 2.5 and so
				// on up to 8.5.
				elevator.landingZones[i] = SpriteChild(elevator, "LandingZone", 2.5f, i + 1.5f);
				elevator.connectionPoints[i] = Child(elevator, "ConnectionPoint", 2.5f, i + 1.5f).transform;
				if (i > 0)
					elevator.lines[i - 1] = SpriteChild(elevator, "Line", 2.5f, i + 0.5f);
			}
			elevator.animCurve = EaseCurve();
		}

		//a kinematic head, moved by its DynamicObject; contracted it sits half a cell below the base
		static Transform Head(Actionable actionable)
		{
			GameObject head = SpriteChild(actionable, "Head", 0f, -0.5f).gameObject;
			// The DynamicObject goes on the head while the actionable keeps the back-reference,
			// and it collides with every category.
			Dynamic(actionable, head.transform, DynamicObject.UpdateMode.updateAndMove, PhysicsCat.everything, Box(head, 0f, 0f, 1f, 1f, false)).IsKinematic = true;
			return head.transform;
		}

		static void OneWay(DynamicObject platform)
		{
			// Dynamic has already set every side to none, so this upward mask is the only one that
			// collides.
			platform.collisionUp = PhysicsCat.everything;
			platform.isPlatform = true;
		}

		#endregion

		#region Player skins

		void BuildSkins()
		{
			Player_Skin_Male male = Skin<Player_Skin_Male>(Player_SkinType.PlayerSkin_Male);
			// Skin adds the Animator before the skin component, so GetComponent finds it.
			male.animator = male.GetComponent<Animator>();
			male.skinRoot = Child(male, "SkinRoot", 0f, 0f);
			// The skinned mesh renderer gets no mesh or bones here.
			male.skinnedMesh = Child(male.skinRoot.transform, "Mesh", 0f, 0f).AddComponent<SkinnedMeshRenderer>();
			male.attachPoint = Child(male.skinRoot.transform, "AttachPoint", 0f, 0.5f).transform;
			male.hatFront = SpriteChild(male.skinRoot.transform, "HatFront", 0f, 1f);
			male.hatSide = SpriteChild(male.skinRoot.transform, "HatSide", 0f, 1f);
			// Ten sprites per view, HatFront 0 to HatFront 9, matching HATS.
			male.hatFronts = Blanks("HatFront", HATS);
			male.hatSides = Blanks("HatSide", HATS);
			male.flattenMat = Asset<Material>("FlattenMale");

			Player_Skin_Female female = Skin<Player_Skin_Female>(Player_SkinType.PlayerSkin_Female);
			female.animator = female.GetComponent<Animator>();
			female.skinRoot = Child(female, "SkinRoot", 0f, 0f);
			female.skinnedMesh = Child(female.skinRoot.transform, "Mesh", 0f, 0f).AddComponent<SkinnedMeshRenderer>();
			female.attachPoint = Child(female.skinRoot.transform, "AttachPoint", 0f, 0.5f).transform;
			female.hatFront = SpriteChild(female.skinRoot.transform, "HatFront", 0f, 1f);
			female.hatSide = SpriteChild(female.skinRoot.transform, "HatSide", 0f, 1f);
			female.hatFronts = Blanks("HatFront", HATS);
			female.hatSides = Blanks("HatSide", HATS);
			female.flattenMat = Asset<Material>("FlattenFemale");

			Player_Skin_Dot dot = Skin<Player_Skin_Dot>(Player_SkinType.PlayerSkin_Dot);
			dot.animator = dot.GetComponent<Animator>();
			// Dot and marker skins draw one sprite on the skin root itself, loaded by the skin
			// type's name.
			dot.spriteRenderer = SkinSprite(dot);

			Player_Skin_MaleMarker maleMarker = Skin<Player_Skin_MaleMarker>(Player_SkinType.PlayerSkin_MaleMarker);
			maleMarker.animator = maleMarker.GetComponent<Animator>();
			maleMarker.spriteRenderer = SkinSprite(maleMarker);

			Player_Skin_FemaleMarker femaleMarker = Skin<Player_Skin_FemaleMarker>(Player_SkinType.PlayerSkin_FemaleMarker);
			femaleMarker.animator = femaleMarker.GetComponent<Animator>();
			femaleMarker.spriteRenderer = SkinSprite(femaleMarker);
		}

		//the skin's root sits on the player's centre and carries its Animator
		T Skin<T>(Player_SkinType type) where T : Player_Skin
		{
			// Skins are children of this component like props, but are recorded in playerSkins
			// rather than prefabs.
			GameObject go = Child(this, type.ToString(), 0f, 0f);
			go.AddComponent<Animator>();
			T skin = go.AddComponent<T>();
			skin.skinType = type;
			playerSkins[(int)type] = skin;
			return skin;
		}

		static SpriteRenderer SkinSprite(Player_Skin skin)
		{
			SpriteRenderer sprite = skin.gameObject.AddComponent<SpriteRenderer>();
			sprite.sprite = Blank(skin.skinType.ToString());
			return sprite;
		}

		#endregion

		#region Helpers

		T Add<T>(EntityType type) where T : Component
		{
			GameObject go = Child(this, type.ToString(), 0f, 0f);
			// The child is named after the type and stored at the type's index; registering a type
			// twice replaces the earlier one.
			prefabs[(int)type] = go;
			return go.AddComponent<T>();
		}

		T Prop<T>(EntityType type, subGroupID group) where T : Prop
		{
			T prop = Add<T>(type);
			// prefabID equals the prefab's index in prefabs.
			prop.prefabID = (int)type;
			prop.subGroup = group;
			return prop;
		}

		//parented before any component is added, so nothing wakes under the inactive root
		static GameObject Child(Component parent, string name, float x, float y)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			go.transform.localPosition = new Vector3(x, y, 0f);
			return go;
		}

		static SpriteRenderer SpriteChild(Component parent, string name, float x, float y)
		{
			SpriteRenderer sprite = Child(parent, name, x, y).AddComponent<SpriteRenderer>();
			// The child's name doubles as the asset name under Resources/Blank, so a name without
			// an asset leaves the sprite null.
			sprite.sprite = Blank(name);
			return sprite;
		}

		static MeshRenderer MeshChild(Transform parent, string name)
		{
			GameObject go = Child(parent, name, 0f, 0f);
			// The mesh filter is left empty.
			go.AddComponent<MeshFilter>();
			return go.AddComponent<MeshRenderer>();
		}

		static BoxCollider2D Box(GameObject go, float x, float y, float width, float height, bool trigger)
		{
			BoxCollider2D box = go.AddComponent<BoxCollider2D>();
			// Offset and size are in the object's local space, so a child's box moves with the
			// child.
			box.offset = new Vector2(x, y);
			box.size = new Vector2(width, height);
			box.isTrigger = trigger;
			return box;
		}

		static DynamicObject Dynamic(Actionable actionable, Component owner, DynamicObject.UpdateMode mode, PhysicsCat collision, params BoxCollider2D[] colliders)
		{
			// The component goes on owner, which may be a child such as a piston head or the
			// elevator's craddle, while actionable gets the back-reference.
			DynamicObject dynamicObject = owner.gameObject.AddComponent<DynamicObject>();
			dynamicObject.actionable = actionable;
			dynamicObject.updateMode = mode;
			dynamicObject.myCollider = colliders;
			// Every side's mask is set here; callers change single sides afterwards.
			dynamicObject.SetAllCollisionMask(collision);
			actionable.myDynamicObject = dynamicObject;
			return dynamicObject;
		}

		static StaticObject Static(GameObject go, PhysicsCat collision, params BoxCollider2D[] colliders)
		{
			StaticObject staticObject = go.AddComponent<StaticObject>();
			staticObject.myCollider = colliders;
			staticObject.SetAllCollisionMask(collision);
			return staticObject;
		}

		static AnimationCurve EaseCurve()
		{
			// Keyframe(time, value) has zero tangents, so the curve eases in and out as 3t² − 2t³:
			// 0.25 gives 0.15625 and 0.5 gives 0.5.
			return new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		}

		//blank placeholder art
		static T Asset<T>(string name) where T : Object
		{
			// Resources.Load returns null when no asset of that type exists at the path.
			return Resources.Load<T>("Blank/" + name);
		}

		static Sprite Blank(string name)
		{
			return Asset<Sprite>(name);
		}

		static Sprite[] Blanks(string name, int count)
		{
			Sprite[] sprites = new Sprite[count];
			for (int i = 0; i < count; i++)
				sprites[i] = Blank(name + " " + i);
			return sprites;
		}

		#endregion
	}
}
