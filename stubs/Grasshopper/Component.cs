// Stand-in for Grasshopper (not the real SDK): components, their parameters, output data and attributes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path
    {
        public GH_Path(params int[] path) { }
    }
}

namespace Grasshopper.Kernel
{
    public interface IGH_Component : IGH_DocumentObject
    {
        GH_ComponentParamServer Params { get; }
    }

    public interface IGH_Param
    {
        string NickName { get; }

        /// <summary>The stand-in keeps one list per parameter (the path is not used).</summary>
        IReadOnlyList<object> VolatileData { get; }

        /// <summary>Puts data at the index (padding with nulls), replacing what was there.</summary>
        bool AddVolatileData(GH_Path path, int index, object data);

        void ClearData();
    }

    public interface IGH_DataAccess
    {
        bool SetData(int paramIndex, object data);
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public abstract class GH_Component : GH_DocumentObject, IGH_Component
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            RegisterInputParams(new GH_InputParamManager());
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public abstract Guid ComponentGuid { get; }
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public GH_SolutionPhase Phase { get; set; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public override void CreateAttributes() => m_attributes = new GH_ComponentAttributes(this);

        public void ClearData()
        {
            foreach (var param in Params.Input.Concat(Params.Output))
                param.ClearData();
        }

        /// <summary>Clears the outputs; with recompute runs SolveInstance again at once and redraws the canvas.</summary>
        public override void ExpireSolution(bool recompute)
        {
            ClearData();
            Phase = GH_SolutionPhase.Blank;
            if (!recompute)
                return;
            Phase = GH_SolutionPhase.Computing;
            // The real ExpireSolution(true) asks the owning document for a new solution. This stub
            // solves only this component, synchronously, before returning.
            SolveInstance(new DataAccess(this));
            Phase = GH_SolutionPhase.Computed;
            base.ExpireSolution(true);
        }

        /// <summary>
        /// The stub's input manager has no Add methods, unlike the real GH_InputParamManager.
        /// Components here therefore cannot register inputs.
        /// </summary>
        public class GH_InputParamManager
        {
            internal GH_InputParamManager() { }
        }

        public class GH_OutputParamManager
        {
            private readonly GH_Component _owner;

            internal GH_OutputParamManager(GH_Component owner) => _owner = owner;

            /// <summary>
            /// Only the nickname is kept here, and name, description and access are ignored. The
            /// real manager builds a typed colour or text parameter that holds all of them.
            /// </summary>
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param(nickname));

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param(nickname));

            private int Add(IGH_Param param)
            {
                _owner.Params.Output.Add(param);
                return _owner.Params.Output.Count - 1;
            }
        }

        private sealed class Param : IGH_Param
        {
            private readonly List<object> _data = new List<object>();

            public Param(string nickname) => NickName = nickname;

            public string NickName { get; }
            public IReadOnlyList<object> VolatileData => _data;

            public bool AddVolatileData(GH_Path path, int index, object data)
            {
                while (_data.Count <= index)
                    _data.Add(null);
                _data[index] = data;
                return true;
            }

            public void ClearData() => _data.Clear();
        }

        private sealed class DataAccess : IGH_DataAccess
        {
            private readonly GH_Component _owner;

            public DataAccess(GH_Component owner) => _owner = owner;

            /// <summary>
            /// Always writes path {0}, index 0, so each output holds one value per solve. The real
            /// SetData places the item at the path and index of the current iteration.
            /// </summary>
            public bool SetData(int paramIndex, object data) =>
                _owner.Params.Output[paramIndex].AddVolatileData(new GH_Path(0), 0, data);
        }
    }
}

namespace Grasshopper.Kernel.Attributes
{
    /// <summary>A plain box over the bounds with the nickname and the output nicknames (and a colour output's colour).</summary>
    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        private const int Row = 20;
        private RectangleF _box;

        public GH_ComponentAttributes(IGH_Component component) : base(component) { }

        protected override void Layout()
        {
            var rows = Math.Max(1, Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count));
            Bounds = _box = new RectangleF(Pivot.X, Pivot.Y, Math.Max(90, Owner.NickName.Length * 7 + 50), rows * Row + 4);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects)
                return;
            graphics.FillRectangle(Brushes.Gainsboro, Bounds);
            graphics.DrawRectangle(Pens.Black, Rectangle.Round(Bounds));
            var centre = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            graphics.DrawString(Owner.NickName, GH_FontServer.Standard, Brushes.Black, new RectangleF(_box.X, _box.Y, _box.Width - 30, _box.Height), centre);
            for (var i = 0; i < Owner.Params.Output.Count; i++)
            {
                var output = Owner.Params.Output[i];
                var y = _box.Y + 2 + i * Row;
                graphics.DrawString(output.NickName, GH_FontServer.Standard, Brushes.Black, _box.Right - 28, y + 3);
                if (output.VolatileData.FirstOrDefault() is Color colour)
                {
                    using var brush = new SolidBrush(colour);
                    graphics.FillRectangle(brush, _box.Right - 14, y + 4, 10, 10);
                }
            }
        }
    }
}
