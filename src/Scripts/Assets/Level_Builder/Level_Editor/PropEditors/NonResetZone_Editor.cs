/*
 * Builds width and height integer fields for a NonResetZone prop. Each callback writes the new
 * value onto the zone and then calls UpdateSize.
 */
using UnityEngine;

namespace AlriVex
{
    [PedEditorDrawer(typeof(NonResetZone))]
    public class NonResetZone_Editor : CustomPedEditor
    {
        private NonResetZone z;

        public NonResetZone_Editor() : base()
        { }

        protected override void CreateUI()
        {
            // The cast is kept in z so the setters below can reach the prop that created this UI.
            z = (NonResetZone)prop;
            inspector.CreateInt("Width", (int)z.width, 1, 50, SetValueWidth);
            inspector.CreateInt("Height", (int)z.height, 1, 50, SetValueHeight);
        }

        public void SetValueWidth(int value)
        {
            z.width = value;
            // Setting a field without UpdateSize would change only the stored number.
            z.UpdateSize();
        }

        public void SetValueHeight(int value)
        {
            z.height = value;
            z.UpdateSize();
        }
    }
}
