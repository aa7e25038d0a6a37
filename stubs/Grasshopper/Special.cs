// Stand-in for Grasshopper (not the real SDK): groups, panels, colour swatches and gradient controls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI.Gradient;

namespace Grasshopper.Kernel.Special
{
    public class GH_Group : GH_DocumentObject
    {
        public GH_Group() : base("Group", "", "A group of Grasshopper objects", "Params", "Util") { }

        public Color Colour { get; set; } = Color.FromArgb(150, 170, 135, 255);
        public List<Guid> ObjectIDs { get; } = new List<Guid>();

        public void AddObject(Guid id)
        {
            if (!ObjectIDs.Contains(id))
                ObjectIDs.Add(id);
        }

        public override void CreateAttributes() => m_attributes = new GroupAttributes(this);

        /// <summary>Bounds around the members in the document, with room for the nickname on top.</summary>
        private sealed class GroupAttributes : GH_Attributes<GH_Group>
        {
            public GroupAttributes(GH_Group owner) : base(owner) { }

            public override RectangleF Bounds
            {
                get
                {
                    var members = Owner.OnPingDocument()?.Objects.Where(o => Owner.ObjectIDs.Contains(o.InstanceGuid)).ToList();
                    if (members == null || members.Count == 0)
                        return new RectangleF(Pivot, SizeF.Empty);
                    var r = members.Select(o => o.Attributes.Bounds).Aggregate(RectangleF.Union);
                    return RectangleF.FromLTRB(r.Left - 10, r.Top - 24, r.Right + 10, r.Bottom + 10);
                }
                set { }
            }
        }
    }

    public class GH_PanelProperties
    {
        public Color Colour { get; set; } = Color.FromArgb(255, 255, 250, 90);
    }

    public class GH_Panel : GH_DocumentObject
    {
        public GH_Panel() : base("Panel", "Panel", "A panel for custom notes and text values", "Params", "Input")
        {
            Attributes.Bounds = new RectangleF(0, 0, 140, 70);
        }

        public GH_PanelProperties Properties { get; } = new GH_PanelProperties();
    }

    public class GH_ColourSwatch : GH_DocumentObject
    {
        public GH_ColourSwatch() : base("Colour Swatch", "Swatch", "Colour (palette) swatch", "Params", "Input")
        {
            Attributes.Bounds = new RectangleF(0, 0, 120, 28);
        }

        public Color SwatchColour { get; set; } = Color.FromArgb(255, 255, 128, 0);
    }

    public class GH_GradientControl : GH_DocumentObject
    {
        public GH_GradientControl() : base("Gradient", "Gradient", "Represents a multiple colour gradient", "Params", "Input")
        {
            Attributes.Bounds = new RectangleF(0, 0, 160, 36);
        }

        public GH_Gradient Gradient { get; set; } = new GH_Gradient();
    }
}
