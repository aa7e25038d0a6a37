using System;
using System.Drawing;
using System.IO;
using Eto.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Plugin;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;
using PigmentsCore.Domains.Rules;
using static System.Windows.Forms.ColorDialog;

namespace PigMent
{
    /// <summary>
    /// Grasshopper assembly info. Its static constructor also wires up the menu, group context
    /// menu, shortcut and auto-color systems.
    /// </summary>
    public class PigMentInfo : GH_AssemblyInfo
    {

        // Safe initialization flag to prevent multiple initializations
        private static readonly bool _isInitialized;

        /// <summary>
        /// Static constructor ensures proper initialization and prevents race conditions
        /// </summary>
        static PigMentInfo()
        {
            // Any failure during setup is swallowed so that loading the assembly info is not
            // blocked. Systems set up before the failure stay active, and those after it are
            // skipped.
            try
            {
                if (!_isInitialized)
                {
                    // Initialize MenuIntegration for menu events
                    MenuIntegration.Initialize();

                    // Initialize group context menu handler
                    GroupContextMenuHandler.Initialize();

                    // Initialize ShortCutHandler
                    ShortCutHandler.Initialize();

                    // Initialize auto colorization of added groups
                    AutoColorSystem.Initialize();

                    // Clean up when library unloads
                    AppDomain.CurrentDomain.ProcessExit += OnApplicationExit;
                    // Both events call CleanupSystems, so on a shutdown that raises both, each
                    // Cleanup runs twice.
                    AppDomain.CurrentDomain.DomainUnload += OnDomainUnload;

                    _isInitialized = true;

                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Name displayed in Grasshopper
        /// </summary>
        public override string Name => "PigMent";

        /// <summary>
        /// Plugin icon shown in Grasshopper.
        /// </summary>
        public override Bitmap Icon
        {
            get
            {
                // The name must match the embedded resource's manifest name exactly. A mismatch
                // yields a null stream and no icon.
                using (Stream stream = typeof(PigMentInfo).Assembly.GetManifestResourceStream("PigMents_Icon.png"))
                {
                    if (stream == null) return null;
                    // A copy, as a bitmap read from a stream needs the stream while it lives
                    using (var image = new Bitmap(stream))
                        return new Bitmap(image);
                }
            }
        }

        /// <summary>
        /// Short description of the plugin.
        /// </summary>
        public override string Description => "PigMent is a Grasshopper plugin for group color management. Features customizable color presets, automatic color assignment rules, and dynamic color schemes for enhanced organization in Grasshopper.";

        /// <summary>
        /// Unique ID for the plugin.
        /// </summary>
        public override Guid Id => new Guid("6e6ba901-3893-4fe1-81cb-339f46895f65");

        /// <summary>
        /// Author name.
        /// </summary>
        public override string AuthorName => "Jane Doe, Example Studio";

        /// <summary>
        /// Author contact or website.
        /// </summary>
        public override string AuthorContact => "contact@studio.example";

        /// <summary>
        /// Read from the assembly's own version, so it follows the build rather than a hard-coded
        /// string.
        /// </summary>
        public override string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();

        /// <summary>
        /// Event handler for application exit - ensures cleanup happens
        /// </summary>
        private static void OnApplicationExit(object sender, EventArgs e)
        {
            CleanupSystems();
        }

        /// <summary>
        /// Event handler for domain unload - ensures cleanup happens
        /// </summary>
        private static void OnDomainUnload(object sender, EventArgs e)
        {
            CleanupSystems();
        }

        /// <summary>
        /// Cleanup all systems in reverse order
        /// </summary>
        private static void CleanupSystems()
        {
            // Runs in the reverse of the order used in the static constructor. An exception in one
            // step skips every cleanup after it.
            try
            {
                // Cleanup in reverse order
                AutoColorSystem.Cleanup();
                ShortCutHandler.Cleanup();
                GroupContextMenuHandler.Cleanup();
                MenuIntegration.Cleanup();
            }
            catch (Exception )
            {
                // Ignore cleanup errors during shutdown
            }
        }

    }
}
