/*
 * Two small prop editors, one for ElectricPortal and one for SafePortal. Each builds a single
 * toggle whose callback stores the flag on the prop and then calls UpdateMesh, so flipping the
 * toggle rebuilds the portal's mesh.
 */
using UnityEngine;

namespace AlriVex
{
    [PedEditorDrawer(typeof(ElectricPortal))]
    public class ElectricPortal_Editor : CustomPedEditor
    {
        private ElectricPortal e;

        public ElectricPortal_Editor() : base()
        { }

        protected override void CreateUI()
        {
            e = (ElectricPortal)prop;
            // The toggle starts from the prop's current isStaticMesh value.
            inspector.CreateToggle("Static", e.isStaticMesh, SetStatic);
        }

        public void SetStatic(bool value)
        {
            e.isStaticMesh = value;
            e.UpdateMesh();
        }
    }

    [PedEditorDrawer(typeof(SafePortal))]
    public class SafePortal_Editor : CustomPedEditor
    {
        private SafePortal p;

        public SafePortal_Editor() : base()
        { }

        protected override void CreateUI()
        {
            p = (SafePortal)prop;
            // The IsPump toggle uses the same pattern: the flag is stored first, then UpdateMesh
            // runs.
            inspector.CreateToggle("IsPump", p.isPump, SetMesh);
        }

        public void SetMesh(bool value)
        {
            p.isPump = value;
            p.UpdateMesh();
        }
    }
}
