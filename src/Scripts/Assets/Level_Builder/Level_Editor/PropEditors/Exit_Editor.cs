/*
 * Builds the inspector controls for an Exit prop: two integer fields for width and height and a
 * dropdown for its prop tag. Each control's callback writes the chosen value straight back onto
 * the same Exit instance.
 */
using UnityEngine;

namespace AlriVex
{
    [PedEditorDrawer(typeof(Exit))]
    public class Exit_Editor : CustomPedEditor
    {
        private Exit e;

        public Exit_Editor() : base()
        { }

        protected override void CreateUI()
        {
            e = (Exit)prop;
            // The (int) cast drops any fractional part of the stored size, so a width of 3.7 would
            // be shown as 3.
            inspector.CreateInt("Width", (int)e.width, 1, 50, SetValueWidth);
            inspector.CreateInt("Height", (int)e.height, 1, 50, SetValueHeight);

            inspector.CreateDropdown(Exit.propTagStrings, e.propTagIndex, SetPropType);
        }

        public void SetValueWidth(int value)
        {
            e.width = value;
            // A size change is followed by UpdateSize on the Exit; the tag change below stores
            // only the index.
            e.UpdateSize();
        }

        public void SetValueHeight(int value)
        {
            e.height = value;
            e.UpdateSize();
        }

        public void SetPropType(int index)
        {
            e.propTagIndex = index;
        }
    }
}
