/*
 * Builds the inspector panel for whichever prop is selected in the editor. CustomPedEditor creates
 * the common controls (type label, GUID field and a transform readout), then calls the virtual
 * CreateUI so a subclass can add controls for its own prop type. Each subclass is tied to one prop
 * type by the PedEditorDrawer attribute, casts prop to that type, and wires each control to a
 * setter that writes a field and then calls the prop's update method. The remaining virtual hooks
 * let an editor adjust drag and placement positions, refresh on move or rotate, or claim the next
 * selection (used for linking). Initialize must run before any other member, since the shared
 * fields are null until then.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

namespace AlriVex
{
    /// <summary>
    /// Base editor, also used as-is for any prop type that has no registered drawer.
    /// </summary>
    public class CustomPedEditor
    {
        /// <summary>
        /// Set once by Initialize and shared by the base and every subclass.
        /// </summary>
        protected EditorPedUI pedUI;
        protected PropInspector inspector;
        protected Prop prop;

        /// <summary>
        /// Holds the Text created in CreateBaseUI so moves and rotations can update it without
        /// rebuilding the inspector.
        /// </summary>
        private Text transformInfo;

        /// <summary>
        /// Stores the collaborators and builds the inspector from scratch. Clearing first removes
        /// the controls left by the previously selected prop's editor.
        /// </summary>
        public void Initialize (Prop p, PropInspector i, EditorPedUI u)
        {
            pedUI = u;
            inspector = i;
            prop = p;
            inspector.Clear();

            CreateBaseUI();
        }

        /// <summary>
        /// Rebuilds every control from the prop's current state. List editors call it after adding
        /// or removing entries because the number of rows changes.
        /// </summary>
        public void RefreshUI()
        {
            inspector.Clear();
            CreateBaseUI();
        }

        void CreateBaseUI()
        {
            inspector.CreateText(prop.info.type.ToString());
            // Edits go through the virtual GUIDChanged, so a subclass can change how the value is
            // stored.
            inspector.CreateString(0,"GUID", prop.info.guid, 20, GUIDChanged);
            transformInfo = inspector.CreateText(prop.transform.localPosition + "\n" + prop.transform.eulerAngles );

            // Runs last so type-specific controls come after the common ones.
            CreateUI();
        }

        /// <summary>
        /// Empty here, so props without a drawer show only the common controls.
        /// </summary>
        protected virtual void CreateUI ()
        {

        }

        /// <summary>
        /// Lets an editor shift the spot where a new prop is placed; the base returns it unchanged.
        /// </summary>
        public virtual Vector3 OnPropPlace (Vector3 pos)
        {
            return pos;
        }

        /// <summary>
        /// Rewrites the readout in the same format as CreateBaseUI: local position on one line and
        /// transform.eulerAngles on the next.
        /// </summary>
        public virtual void OnPropMoved ()
        {
            transformInfo.text = prop.transform.localPosition + "\n" + prop.transform.eulerAngles;
        }

        /// <summary>
        /// Adjusts a position while a prop is dragged; the base returns the input unchanged.
        /// </summary>
        public virtual Vector3 OnPropMove (Vector3 pos)
        {
            return pos;
        }

        /// <summary>
        /// Same refresh as OnPropMoved; overrides should call the base to keep the readout current.
        /// </summary>
        public virtual void OnPropRotate ()
        {
            transformInfo.text = prop.transform.localPosition + "\n" + prop.transform.eulerAngles;
        }

        /// <summary>
        /// Stores the string as given, with no check for empty or duplicate values.
        /// </summary>
        public virtual void GUIDChanged (string value)
        {
            prop.info.guid = value;
        }

        /// <summary>
        /// Consulted before the selection moves to p. Returning false keeps the current prop
        /// selected, which the link editors use to capture the clicked prop instead.
        /// </summary>
        public virtual bool CanChangeSelected(Prop p)
        {
            return true;
        }
    }

    /// <summary>
    /// The attribute argument names the prop type this editor serves; EditorPedUI maps it to this
    /// class.
    /// </summary>
    [PedEditorDrawer(typeof(DoorPortal))]
    public class DoorPortal_Editor : CustomPedEditor
    {
        private DoorPortal dp;
        private Text portalMode;

        protected override void CreateUI()
        {
            // The cast relies on the attribute pairing; a prop of another type would throw
            // InvalidCastException here.
            dp = (DoorPortal)prop;
            portalMode = inspector.CreateText(dp.GetPortalMode().ToString());
            inspector.CreateButton("PortalMode", Button_PortalMode);
            inspector.CreateButton("Direction", Button_ChangeDirection);
        }

        public void Button_PortalMode ()
        {
            // Toggles between normal and preConnnected; any mode other than normal becomes normal.
            dp.SetPortalMode(dp.GetPortalMode() == Portal.PortalMode.normal ? Portal.PortalMode.preConnnected : Portal.PortalMode.normal);
            // The label is read back from the prop, so it shows the mode SetPortalMode actually
            // kept.
            portalMode.text = dp.GetPortalMode().ToString();
        }

        public void Button_ChangeDirection ()
        {
            // Only the x component is passed, truncated to int: for example, 1.0 gives 1, -1.0
            // gives -1 and 0.7 gives 0.
            Vector3 dir = dp.GetOpenDirection;
            dp.ChangeDoorDirection((int)dir.x);
        }
    }

    [PedEditorDrawer(typeof(VerticalPortal))]
    public class VerticalPortal_Editor : CustomPedEditor
    {
        private VerticalPortal vp;
        private Text portalMode;

        protected override void CreateUI()
        {
            vp = (VerticalPortal)prop;
            portalMode = inspector.CreateText(vp.GetPortalMode().ToString());
            inspector.CreateButton("PortalMode", Button_PortalMode);
            inspector.CreateButton("Direction", Button_ChangeDirection);
        }

        public void Button_PortalMode()
        {
            vp.SetPortalMode(vp.GetPortalMode() == Portal.PortalMode.normal ? Portal.PortalMode.preConnnected : Portal.PortalMode.normal);
            portalMode.text = vp.GetPortalMode().ToString();
        }

        public void Button_ChangeDirection()
        {
            // Flips between entrance and exit, and any other value becomes entrance.
            // UpdateDoorDirection follows so the prop reflects the new field.
            vp.doorFunction = vp.doorFunction == VerticalPortal.DoorFunction.entrance ? VerticalPortal.DoorFunction.exit : VerticalPortal.DoorFunction.entrance;
            vp.UpdateDoorDirection();
        }
    }

    [PedEditorDrawer(typeof(SignEdge))]
    public class SignEdge_Editor : CustomPedEditor
    {
        private SignEdge e;
        protected override void CreateUI()
        {
            e = (SignEdge)prop;
            // The 1..50 range applies only to the control; SetLength itself does not clamp.
            inspector.CreateInt("Length", e.length, 1, 50, SetLength);
        }

        public void SetLength (int l)
        {
            e.length = l;
            // Runs after the assignment so the update sees the new length.
            e.UpdateLength();
        }
    }

    [PedEditorDrawer(typeof(SignFiller))]
    public class SignFiller_Editor : CustomPedEditor
    {
        private SignFiller f;
        protected override void CreateUI()
        {
            f = (SignFiller)prop;
            // Width and height have separate callbacks, but each writes its own field and then
            // calls UpdateSize.
            inspector.CreateInt("Width", f.width, 1, 50, SetValueWidth);
            inspector.CreateInt("Height", f.height, 1, 50, SetValueHeight);
        }

        public void SetValueWidth (int value)
        {
            f.width = value;
            f.UpdateSize();
        }

        public void SetValueHeight (int value)
        {
            f.height = value;
            f.UpdateSize();
        }
    }

    [PedEditorDrawer(typeof(Platform))]
    public class Platform_Editor : CustomPedEditor
    {
        private Platform p;
        protected override void CreateUI()
        {
            p = (Platform)prop;
            inspector.CreateInt("Length", p.length, 1, 50, SetLength);
            // The selected index is endCapState itself, so the order of Platform.endCapStateString
            // must follow the state numbering.
            inspector.CreateDropdown(Platform.endCapStateString,p.endCapState, SetEndCap);
        }

        public void SetLength (int l)
        {
            p.length = l;
            // A length change refreshes the body first and then the end caps.
            p.UpdateLength();
            p.UpdateEndCaps();
        }

        public void SetEndCap(int value)
        {
            p.endCapState = value;
            p.UpdateEndCaps();
        }
    }

    [PedEditorDrawer(typeof(PlatformBridge))]
    public class PlatformBridge_Editor : CustomPedEditor
    {
        private PlatformBridge p;
        protected override void CreateUI()
        {
            p = (PlatformBridge)prop;
            inspector.CreateInt("Length", p.length, 1, 50, SetLength);
            // Reuses Platform's option list, so bridge end-cap values share Platform's numbering.
            inspector.CreateDropdown(Platform.endCapStateString, p.endCapState, SetEndCap);
            inspector.CreateButton("Switch Base", SwitchBase);
        }

        public void SetLength(int l)
        {
            // This setter clamps before the prop sees the value: for example, 0 becomes 1 and 75
            // becomes 50.
            l = Mathf.Clamp(l, 1, 50);
            p.length = l;
            p.UpdateLength();
            p.UpdateEndCaps();
        }

        public void SetEndCap(int value)
        {
            p.endCapState = value;
            p.UpdateEndCaps();
        }

        public void SwitchBase ()
        {
            // Toggles the side flag; UpdateBase then applies it.
            p.onRight = !p.onRight;
            p.UpdateBase();
        }
    }

    [PedEditorDrawer(typeof(Wall))]
    public class Wall_Editor : CustomPedEditor
    {
        private Wall w;
        protected override void CreateUI()
        {
            w = (Wall)prop;
            inspector.CreateInt("Length", w.length, 1, 50, SetLength);
            // The dropdown index is w.index directly, so 0 is Truss and 1 is Solid.
            inspector.CreateDropdown(new List<string> { "Truss","Solid" }, w.index, SetWallType);
        }

        public void SetLength(int l)
        {
            w.length = l;
            w.UpdateWall();
        }

        public void SetWallType (int value)
        {
            w.index = value;
            w.UpdateWall();
        }
    }

    [PedEditorDrawer(typeof(JumpPad))]
    public class JumpPad_Editor : CustomPedEditor
    {
        private JumpPad j;

        protected override void CreateUI()
        {
            j = (JumpPad)prop;
            // Force and maxForce are both truncated to int for the control. For example, Force
            // 12.8 with maxForce 30.5 shows 12 in a 1..30 range.
            inspector.CreateInt("Force", (int)j.Force, 1, (int)j.maxForce, SetForce);
        }

        public void SetForce (int force)
        {
            // Only the value is stored; no update method is called afterwards.
            j.Force = force;
        }
    }

    [PedEditorDrawer(typeof(PropBarrier))]
    public class PropBarrier_Editor : CustomPedEditor
    {
        private PropBarrier b;

        protected override void CreateUI()
        {
            b = (PropBarrier)prop;
            inspector.CreateInt("Length", b.length, 1, 50, SetLength);
        }

        /// <summary>
        /// Refreshes the base readout first, then has the barrier update its orientation.
        /// </summary>
        public override void OnPropRotate()
        {
            base.OnPropRotate();
            b.UpdateOrientation();
        }

        public void SetLength(int l)
        {
            b.length = l;
            b.UpdateLength();
        }
    }

    [PedEditorDrawer(typeof(Saw))]
    public class Saw_Editor : CustomPedEditor
    {
        private Saw s;

        protected override void CreateUI()
        {
            s = (Saw)prop;
            // Size is limited to 1..10, a narrower range than the length controls.
            inspector.CreateInt("Size", s.sawDiam, 1, 10, SetSize);
        }

        public void SetSize (int l)
        {
            s.sawDiam = l;
            s.UpdateSaw();
        }
    }

    [PedEditorDrawer(typeof(Key))]
    public class Key_Editor : CustomPedEditor
    {
        /// <summary>
        /// Drops the drag position by half a unit; for example, y 3.0 becomes 2.5.
        /// </summary>
        public override Vector3 OnPropMove(Vector3 pos)
        {
            pos.y -= 0.5f;
            base.OnPropMove(pos);
            return pos;
        }

        public override Vector3 OnPropPlace(Vector3 pos)
        {
            // Applies the same half-unit drop at placement, so placed and dragged props match in
            // height.
            pos.y -= 0.5f;
            return pos;
        }
    }

    [PedEditorDrawer(typeof(WireSign))]
    public class WireSign_Editor : CustomPedEditor
    {
        /// <summary>
        /// Same half-unit downward offset as Key_Editor, for both moving and placing.
        /// </summary>
        public override Vector3 OnPropMove(Vector3 pos)
        {
            pos.y -= 0.5f;
            base.OnPropMove(pos);
            return pos;
        }

        public override Vector3 OnPropPlace(Vector3 pos)
        {
            pos.y -= 0.5f;
            return pos;
        }
    }

    [PedEditorDrawer(typeof(Decorator))]
    public class Decorator_Editor : CustomPedEditor
    {
        private Decorator d;

        protected override void CreateUI()
        {
            d = (Decorator)prop;
            // Options come from the prop's own sprite list, and d.index selects both the shown
            // option and the sprite UpdateSprite applies.
            inspector.CreateDropdown(d.GetSpriteList(), d.index, SetSprite);
        }

        public void SetSprite(int value)
        {
            d.index = value;
            d.UpdateSprite();
        }
    }

    [PedEditorDrawer(typeof(Icon))]
    public class Icon_Editor : CustomPedEditor
    {
        private Icon d;

        protected override void CreateUI()
        {
            d = (Icon)prop;
            // Same pattern as Decorator_Editor, using the icon's sprite list.
            inspector.CreateDropdown(d.GetSpriteList(), d.index, SetSprite);
        }

        public void SetSprite(int value)
        {
            d.index = value;
            d.UpdateSprite();
        }
    }

    [PedEditorDrawer(typeof(SignCorner))]
    public class SignCorner_Editor : CustomPedEditor
    {
        private SignCorner c;

        protected override void CreateUI()
        {
            c = (SignCorner)prop;
            // The toggle writes squareCorner, then UpdateSprite redraws from it.
            inspector.CreateToggle("Squared", c.squareCorner, SetCorner);
        }

        public void SetCorner(bool value)
        {
            c.squareCorner = value;
            c.UpdateSprite();
        }
    }

    [PedEditorDrawer(typeof(SignInnerCorner))]
    public class SignInnerCorner_Editor : CustomPedEditor
    {
        private SignInnerCorner c;

        protected override void CreateUI()
        {
            c = (SignInnerCorner)prop;
            // Same squared-corner toggle as SignCorner_Editor.
            inspector.CreateToggle("Squared", c.squareCorner, SetCorner);
        }

        public void SetCorner(bool value)
        {
            c.squareCorner = value;
            c.UpdateSprite();
        }
    }

    [PedEditorDrawer(typeof(ComponentPiece))]
    public class ComponentPiece_Editor : CustomPedEditor
    {
        private ComponentPiece c;

        protected override void CreateUI()
        {
            c = (ComponentPiece)prop;
            // index picks the entry from GetSpriteList, and UpdateComponent applies it.
            inspector.CreateDropdown(c.GetSpriteList(), c.index, SetType);
        }

        public void SetType(int value)
        {
            c.index = value;
            c.UpdateComponent();
        }

        /// <summary>
        /// Same half-unit downward offset as Key_Editor.
        /// </summary>
        public override Vector3 OnPropMove(Vector3 pos)
        {
            pos.y -= 0.5f;
            base.OnPropMove(pos);
            return pos;
        }

        public override Vector3 OnPropPlace(Vector3 pos)
        {
            pos.y -= 0.5f;
            return pos;
        }
    }

    [PedEditorDrawer(typeof(Piston))]
    public class Piston_Editor : CustomPedEditor
    {
        private Piston p;

        protected override void CreateUI()
        {
            p = (Piston)prop;
            // Every wrapped field edited here (canMove, currentState, currentDelay,
            // skipFirstDelay) is written through Value and then passed to MakeDefaultValue, in
            // that order.
            inspector.CreateToggle("Loop on Play", p.canMove.Value, CanMove);
            // Contracted maps to index 0 and any other state to 1. StartingState maps 0 back to
            // CONTRACTED_STATE and any other index to EXTENDED_STATE.
            inspector.CreateDropdown(Piston.stateStrings, p.currentState.Value == Piston.CONTRACTED_STATE ? 0 : 1, StartingState);
            // Length is truncated to int for display and limited to 1..40.
            inspector.CreateInt("Length", (int)p.length, 1, 40, SetLength);
            // The stored delay is 100 times the shown value. A stored 2500 shows as 25, and a
            // stored 2550 also shows 25 because integer division drops the remainder.
            inspector.CreateInt("Delay", p.currentDelay.Value / 100, 1, 60, SetDelay);
            // Casting the enum to int selects the option, so the order of Piston.delayStrings must
            // match the enum.
            inspector.CreateDropdown(Piston.delayStrings, (int)p.delay, SetDelayPosition);
            inspector.CreateToggle("Skip First Delay", p.skipFirstDelay.Value, SetSkipFirstDelay);
        }

        public void CanMove(bool value)
        {
            p.canMove.Value = value;
            p.canMove.MakeDefaultValue();
        }

        public void StartingState (int index)
        {
            int value = index == 0 ? Piston.CONTRACTED_STATE : Piston.EXTENDED_STATE;
            p.currentState.Value = value;
            p.currentState.MakeDefaultValue();
            // Recomputes the position at once so the editor shows the chosen starting state.
            p.UpdatePistonPosition();
        }

        public void SetLength (int l)
        {
            p.length = l;
            // Only an extended piston is repositioned; a contracted one stays put when its length
            // changes.
            if (p.currentState.Value == Piston.EXTENDED_STATE) p.UpdatePistonPosition();

        }

        public void SetDelay (int d)
        {
            // Converts the shown value back to storage; for example, 5 becomes 500.
            d *= 100;
            p.currentDelay.Value = d;
            p.currentDelay.MakeDefaultValue();
        }

        public void SetDelayPosition (int value)
        {
            // Plain enum cast with no range check, so any int from the dropdown is stored.
            p.delay = (Piston.Delay)value;
        }

        public void SetSkipFirstDelay (bool value)
        {
            p.skipFirstDelay.Value = value;
            p.skipFirstDelay.MakeDefaultValue();
        }
    }

    /// <summary>
    /// Mirrors Piston_Editor, using the crusher's own state constants and option lists and a 1..50
    /// length range.
    /// </summary>
    [PedEditorDrawer(typeof(Crusher))]
    public class Crusher_Editor : CustomPedEditor
    {
        private Crusher c;

        protected override void CreateUI()
        {
            c = (Crusher)prop;
            inspector.CreateToggle("Loop on Play", c.canMove.Value, CanMove);
            inspector.CreateDropdown(Crusher.stateStrings, c.currentState.Value == Crusher.CONTRACTED_STATE ? 0 : 1, StartingState);
            inspector.CreateInt("Length", (int)c.length, 1, 50, SetLength);
            inspector.CreateInt("Delay", c.currentDelay.Value / 100, 1, 60, SetDelay);
            inspector.CreateDropdown(Crusher.DelayStrings, (int)c.delay, SetDelayPosition);
            inspector.CreateToggle("Skip First Delay", c.skipFirstDelay.Value, SetSkipFirstDelay);
        }

        public void CanMove(bool value)
        {
            c.canMove.Value = value;
            c.canMove.MakeDefaultValue();
        }

        public void StartingState(int index)
        {
            int value = index == 0 ? Crusher.CONTRACTED_STATE : Crusher.EXTENDED_STATE;
            c.currentState.Value = value;
            c.currentState.MakeDefaultValue();
            c.UpdateCrusherPosition();
        }

        public void SetLength(int l)
        {
            c.length = l;
            // As with the piston, only an extended crusher is repositioned when its length
            // changes.
            if (c.currentState.Value == Crusher.EXTENDED_STATE) c.UpdateCrusherPosition();
        }

        public void SetDelay(int d)
        {
            // Same times-100 storage as Piston_Editor.SetDelay.
            d *= 100;
            c.currentDelay.Value = d;
            c.currentDelay.MakeDefaultValue();
        }

        public void SetDelayPosition(int value)
        {
            c.delay = (Piston.Delay)value;
        }

        public void SetSkipFirstDelay(bool value)
        {
            c.skipFirstDelay.Value = value;
            c.skipFirstDelay.MakeDefaultValue();
        }
    }

    [PedEditorDrawer(typeof(Elevator))]
    public class Elevator_Editor : CustomPedEditor
    {
        public Elevator e;

        protected override void CreateUI()
        {
            e = (Elevator)prop;

            inspector.CreateButton("Add", AddZone);

            // Creates one row per landing spot: a start button, a level field and a remove button,
            // each created with the row index i. The handlers below read inspector.index as that
            // row.
            for (int i = 0; i < e.landingSpots.Count; i++)
            {
                inspector.CreateButton(i, "Spot " + i, SetStart);
                inspector.CreateInt(i,"Level", e.landingSpots[i], 1, 50, SetLandingZone);
                inspector.CreateButton(i, "X", RemoveZone);
            }
        }

        /// <summary>
        /// Makes the row's spot the start. currentState and targetIndex both get the row index and
        /// go through MakeDefaultValue, then the position is recomputed.
        /// </summary>
        public void SetStart()
        {
            e.currentState.Value = inspector.index;
            e.currentState.MakeDefaultValue();
            e.targetIndex.Value = inspector.index;
            e.targetIndex.MakeDefaultValue();
            e.UpdateElevatorPosition();
        }

        public void AddZone ()
        {
            // The new spot is one level above the last; for example, levels 1 and 4 gain a 5.
            e.landingSpots.Add(e.landingSpots.Last + 1);
            e.UpdateVisuals();
            // A rebuild is needed because the row count changed.
            RefreshUI();
        }

        public void RemoveZone ()
        {
            // After the removal, visuals and position are refreshed and the rows are rebuilt so
            // their indices match the shorter list.
            e.landingSpots.RemoveAt(inspector.index);
            e.UpdateVisuals();
            e.UpdateElevatorPosition();
            RefreshUI();
        }

        public void SetLandingZone(int value)
        {
            // Writes the edited row's level; no rebuild is needed because the row count is
            // unchanged.
            e.landingSpots[inspector.index] = value;
            e.UpdateVisuals();
        }
    }

    [PedEditorDrawer(typeof(Lever))]
    public class Lever_Editor : CustomPedEditor
    {
        private Lever l;

        /// <summary>
        /// Set by the Add button. While it is true, the next selection is treated as a link target
        /// instead of a selection change.
        /// </summary>
        private bool addingProp;
        protected override void CreateUI()
        {
            l = (Lever)prop;
            inspector.CreateToggle("IsOn", l.isOn.Value, SetIsOn);
            inspector.CreateButton("Add", AddProp);

            for (int i = 0; i < l.linkProp.Count; i++)
            {
                // Each linked prop gets a button with its name that selects it and an x button
                // that unlinks it, both tagged with the row index.
                inspector.CreateButton(i, l.linkProp[i].name, SelectProp);
                inspector.CreateButton(i, "x", RemoveProp);
            }
        }

        public void SetIsOn(bool value)
        {
            l.isOn.Value = value;
            l.isOn.MakeDefaultValue();
        }

        public void AddProp()
        {
            // Only arms link mode; the link itself is made in CanChangeSelected when a prop is
            // next selected.
            addingProp = true;
        }

        public void RemoveProp()
        {
            int index = inspector.index;
            // RemoveLink receives the linked prop itself, looked up by the row index.
            l.RemoveLink(l.linkProp[index]);
            RefreshUI();
        }

        /// <summary>
        /// In link mode, links the lever to p, appends p's link values, signals an isOn change,
        /// disarms and rebuilds. It then returns false so the lever stays selected. The cast throws
        /// if p is not an Actionable.
        /// </summary>
        public override bool CanChangeSelected(Prop p)
        {
            if (addingProp)
            {
                Actionable.LinkProps(l, (Actionable)p);
                l.values.Add(p.InitLinkValues());
                l.isOn.Changed();
                addingProp = false;
                RefreshUI();
                return false;
            }
            return true;
        }

        public void SelectProp ()
        {
            // Passes the linked prop to EditorPedUI, which hands it to the editor as the new
            // selection.
            pedUI.SetSelectedProp(l.linkProp[inspector.index]);
        }
    }

    /// <summary>
    /// Same link editing as Lever_Editor, except that adding a link does not call isOn.Changed.
    /// </summary>
    [PedEditorDrawer(typeof(ButtonProp))]
    public class ButtonProp_Editor : CustomPedEditor
    {
        private ButtonProp b;

        private bool addingProp;
        protected override void CreateUI()
        {
            b = (ButtonProp)prop;
            inspector.CreateToggle("IsOn", b.isOn.Value, SetIsOn);
            inspector.CreateButton("Add", AddProp);

            for (int i = 0; i < b.linkProp.Count; i++)
            {
                inspector.CreateButton(i, b.linkProp[i].name, SelectProp);
                inspector.CreateButton(i, "x", RemoveProp);
            }
        }

        public void SetIsOn (bool value)
        {
            b.isOn.Value = value;
            b.isOn.MakeDefaultValue();
        }

        public void AddProp()
        {
            addingProp = true;
        }

        public void RemoveProp()
        {
            int index = inspector.index;
            b.RemoveLink(b.linkProp[index]);
            RefreshUI();
        }

        public override bool CanChangeSelected(Prop p)
        {
            if (addingProp)
            {
                Actionable.LinkProps(b, (Actionable)p);
                b.values.Add(p.InitLinkValues());
                addingProp = false;
                RefreshUI();
                return false;
            }
            return true;
        }

        public void SelectProp()
        {
            pedUI.SetSelectedProp(b.linkProp[inspector.index]);
        }
    }
}
