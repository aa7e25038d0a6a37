/*
 * A Grasshopper component with no inputs emits one color and its name, and its custom attributes
 * draw a "Pick Color" button under the component body. Clicking the button opens a context menu
 * listing every color from ColorStore, sorted by name, each with a swatch. Choosing an entry
 * stores that color in SelectedColor on the owning component and expires its solution, so
 * SolveInstance runs again and outputs it. SelectedColor is the only state the component and
 * attributes share. Only the menu from the latest click is kept, and it is disposed when the next
 * one is built.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using PigmentsCore.Domains.Colors;
using DrawingColor = System.Drawing.Color;
using GrasshopperInstances = Grasshopper.Instances;

namespace PigMent.Component
{
    public class QuickColorPickerComponent : GH_Component
    {
        public QuickColorPickerComponent() 
            : base("Quick Color Picker", "QuickColor", 
                  "Quick access to named colors from PigMent presets", 
                  "PigMent", "Tools")
        { }

        /// <summary>
        /// Hidden exposure keeps the component off the ribbon panels.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override Bitmap Icon => null; // Use default icon
        /// <summary>
        /// This GUID must not change, or saved definitions can no longer match this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("c50dd00f-32f3-4668-a3b3-5c74d840204d");

        /// <summary>The color picked from the menu; null until one is picked.</summary>
        internal ColorData SelectedColor { get; set; }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // No inputs
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Outputs 0 and 1 are the indices that SolveInstance and SelectColor write to.
            pManager.AddColourParameter("Color", "C", "Selected color", GH_ParamAccess.item);
            pManager.AddTextParameter("Name", "N", "Color name", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The color picked via custom UI, else the default output
            DA.SetData(0, SelectedColor?.ToDrawingColor() ?? DrawingColor.Gray);
            // Until a color is picked, the outputs are gray and this placeholder text.
            DA.SetData(1, SelectedColor?.Name ?? "No color selected");
        }

        public override void CreateAttributes()
        {
            // These attributes supply the extra button area, its drawing and its click handling.
            m_attributes = new QuickColorPickerAttributes(this);
        }
    }

    public class QuickColorPickerAttributes : GH_ComponentAttributes
    {
        // The menu of the last click, disposed when the next one is built
        private ContextMenuStrip _menu;

        public QuickColorPickerAttributes(IGH_Component owner) : base(owner) { }

        protected override void Layout()
        {
            // Base layout runs first so Bounds holds the default size before it is enlarged. For
            // example, a body 100 wide and 60 tall becomes 120 wide and 85 tall.
            base.Layout();
            
            // Make component wider and add height for button
            Bounds = new RectangleF(
                Bounds.X,
                Bounds.Y,
                Math.Max(Bounds.Width, 120),
                Bounds.Height + 25
            );
        }

        /// <summary>
        /// The button sits 5 units in from each side and spans from 25 to 5 units above the bottom,
        /// inside the 25 added by Layout.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // Call base rendering
            base.Render(canvas, graphics, channel);
            
            // Only draw button in the objects channel, over the component drawn above
            if (channel == GH_CanvasChannel.Objects)
            {
                // Draw button below component
                RectangleF buttonBounds = new RectangleF(
                    Bounds.X + 5, 
                    Bounds.Bottom - 25,
                    Bounds.Width - 10,
                    20
                );
                
                // Draw button
                graphics.FillRectangle(Brushes.LightGray, buttonBounds);
                graphics.DrawRectangle(Pens.Black, Rectangle.Round(buttonBounds));
                
                // Draw button text
                using StringFormat format = new StringFormat
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                };
                
                graphics.DrawString(
                    "Pick Color", 
                    GH_FontServer.Standard, 
                    Brushes.Black, 
                    buttonBounds, 
                    format
                );
            }
        }

        /// <summary>
        /// This rectangle must match the one in Render, or clicks will not line up with the drawn
        /// button.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Check if click is on the button
            RectangleF buttonBounds = new RectangleF(
                Bounds.X + 5, 
                Bounds.Bottom - 25,
                Bounds.Width - 10,
                20
            );
            
            if (buttonBounds.Contains(e.CanvasLocation))
            {
                // Button clicked - show color menu
                ShowColorMenu(e.CanvasLocation);
                // Returning Handled keeps the click from reaching the base handling, which could
                // otherwise treat it as a select or drag.
                return GH_ObjectResponse.Handled;
            }
            
            return base.RespondToMouseDown(sender, e);
        }

        private void ShowColorMenu(PointF location)
        {
            // The previous menu and its items, including their swatch images, are released before
            // a new menu is built.
            if (_menu != null)
            {
                Helpers.DisposeItems(_menu.Items);
                _menu.Dispose();
            }
            ContextMenuStrip menu = _menu = new ContextMenuStrip();
            
            // Get colors and add to menu
            var colors = ColorStore.Instance.GetAllColors();
            // When the store is empty, one disabled entry shows instead of an empty menu.
            if (!colors.Any())
            {
                var noColorsItem = new ToolStripMenuItem("No colors defined");
                noColorsItem.Enabled = false;
                menu.Items.Add(noColorsItem);
            }
            else
            {
                // Entries are sorted by name, so the order does not depend on how the store keys
                // its colors.
                foreach (var colorData in colors.Values.OrderBy(c => c.Name))
                {
                    var colorItem = new ToolStripMenuItem(colorData.Name);
                    
                    // Create color swatch for menu item
                    DrawingColor displayColor = colorData.ToDrawingColor();
                    Bitmap swatch = new Bitmap(16, 16);
                    using (Graphics g = Graphics.FromImage(swatch))
                    {
                        using (SolidBrush brush = new SolidBrush(displayColor))
                            g.FillRectangle(brush, 0, 0, 16, 16);
                        // The border ends at 15 because a 1-pixel pen at 16 would fall outside the
                        // 16×16 bitmap.
                        g.DrawRectangle(Pens.Black, 0, 0, 15, 15);
                    }
                    
                    colorItem.Image = swatch;
                    
                    // Handle color selection
                    colorItem.Click += (s, ev) => 
                    {
                        // Each lambda captures its own loop colorData, so each item selects its
                        // own color.
                        SelectColor(colorData);
                    };
                    
                    menu.Items.Add(colorItem);
                }
            }
            
            // Show the menu at the clicked location
            GH_Canvas canvas = GrasshopperInstances.ActiveCanvas;
            if (canvas != null)
            {
                // The click point is in canvas coordinates, so it is projected to control pixels
                // and then to screen pixels for Show. With no active canvas, the menu is built but
                // never shown.
                Point screenPoint = canvas.PointToScreen(Point.Round(canvas.Viewport.ProjectPoint(location)));
                menu.Show(screenPoint);
            }
        }

        private void SelectColor(ColorData colorData)
        {
            // Get reference to the component's owner
            var comp = Owner as QuickColorPickerComponent;
            // Attributes owned by another component type ignore the selection.
            if (comp == null) return;
            
            // Prepare component to update outputs
            comp.SelectedColor = colorData;
            // The phase is reset and old outputs are cleared before the expire, so the next
            // solution starts from empty outputs.
            comp.Phase = GH_SolutionPhase.Blank;
            comp.ClearData();
            
            // Force recalculation
            comp.ExpireSolution(true);
            
            // Add values to outputs
            if (comp.Params.Output.Count >= 2)
            {
                // Both values go on path {0} at index 0, the same spot SolveInstance fills for an
                // item-access output.
                comp.Params.Output[0].AddVolatileData(new Grasshopper.Kernel.Data.GH_Path(0), 0, colorData.ToDrawingColor());
                comp.Params.Output[1].AddVolatileData(new Grasshopper.Kernel.Data.GH_Path(0), 0, colorData.Name);
            }
        }
    }
}
