/*
 * Builds width and height integer fields for a SignGroupBounds prop. Each callback stores the
 * value on the bounds and then calls UpdateSize.
 */
using UnityEngine;

namespace AlriVex
{
    [PedEditorDrawer(typeof(SignGroupBounds))]
    public class SignGroupBounds_Editor : CustomPedEditor
    {
        private SignGroupBounds b;

        public SignGroupBounds_Editor() : base()
        { }

        protected override void CreateUI()
        {
            // The cast result is stored in b so the setter callbacks can modify this prop.
            b = (SignGroupBounds)prop;
            inspector.CreateInt("Width", (int)b.width, 1, 50, SetValueWidth);
            inspector.CreateInt("Height", (int)b.height, 1, 50, SetValueHeight);
        }

        public void SetValueWidth(int value)
        {
            b.width = value;
            b.UpdateSize();
        }

        public void SetValueHeight(int value)
        {
            b.height = value;
            b.UpdateSize();
        }
    }
}
