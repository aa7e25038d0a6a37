// Stand-in for Grasshopper (not the real SDK): the static entry points the plug-in uses,
// and the plug-in loading Grasshopper does with a .gha.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        public delegate void CanvasCreatedEventHandler(GH_Canvas canvas);

        public static event CanvasCreatedEventHandler CanvasCreated;

        /// <summary>The canvas of the editor window; set by the editor.</summary>
        public static GH_Canvas ActiveCanvas { get; set; }

        public static GH_DocumentServer DocumentServer { get; } = new GH_DocumentServer();

        /// <summary>Raised by the editor once the canvas sits in its window.</summary>
        public static void RaiseCanvasCreated(GH_Canvas canvas) => CanvasCreated?.Invoke(canvas);
    }
}

namespace Grasshopper.Plugin
{
    /// <summary>What Grasshopper does with a plug-in assembly: load it (or take the copy already loaded), create its
    /// GH_AssemblyInfo (which runs the plug-in's start-up code) and collect its component types.</summary>
    public sealed class GH_AssemblyLoader
    {
        private GH_AssemblyLoader(GH_AssemblyInfo info, IReadOnlyList<Type> componentTypes)
        {
            Info = info;
            ComponentTypes = componentTypes;
        }

        public GH_AssemblyInfo Info { get; }
        public IReadOnlyList<Type> ComponentTypes { get; }

        public static GH_AssemblyLoader Load(string path)
        {
            var name = AssemblyName.GetAssemblyName(path).Name;
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
                ?? Assembly.LoadFrom(path);
            var types = assembly.GetExportedTypes()
                .Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).ToList();
            var infoType = types.FirstOrDefault(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t))
                ?? throw new InvalidOperationException($"{path} holds no GH_AssemblyInfo.");
            return new GH_AssemblyLoader((GH_AssemblyInfo)Activator.CreateInstance(infoType),
                types.Where(t => typeof(GH_Component).IsAssignableFrom(t)).ToList());
        }

        /// <summary>A new instance of the registered component with this name, or null.</summary>
        public GH_Component CreateComponent(string name) =>
            ComponentTypes.Select(t => (GH_Component)Activator.CreateInstance(t)).FirstOrDefault(c => c.Name == name);
    }
}
