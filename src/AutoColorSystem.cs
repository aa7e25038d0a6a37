/*
 * Colors Grasshopper groups by nickname, using the rule color that ColorPresetStore.GetAutoColor
 * returns. Initialize hooks the document server so that every document, whether already open or
 * added later, gets ObjectsAdded and ObjectsDeleted handlers, and Cleanup unhooks them. Groups
 * among added objects are passed to ApplyAutoColorToGroup, which recolors only on a rule match.
 * ApplyAutoColorsToAllGroups applies the same step to every group of the active canvas's document.
 * A static flag keeps Initialize and Cleanup from repeating.
 */
using System;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using static Grasshopper.Instances;

namespace PigMent
{
    /// <summary>
    /// Simple auto colorization logic:
    /// 1. When groups are added, check if their name matches a rule and apply the color.
    /// </summary>
    public class AutoColorSystem
    {
        #region Static variables

        /// <summary>
        /// Prevents double subscription, which would run each handler twice per event; set only
        /// after Initialize has attached every document.
        /// </summary>
        private static bool _isInitialized;

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the core system components.
        /// </summary>
        public static void Initialize()
        {
            if (_isInitialized) return;

            // Subscribing first covers documents added later, while the loop covers those already
            // open.
            DocumentServer.DocumentAdded += OnDocumentAdded;

            for (var i = 0; i < DocumentServer.DocumentCount; i++)
            {
                var doc = DocumentServer[i];
                if (doc is not null) AttachToDocument(doc);
            }

            _isInitialized = true;
        }

        /// <summary>
        /// Cleans up subscriptions and resources.
        /// </summary>
        public static void Cleanup()
        {
            if (!_isInitialized) return;

            // Exceptions are swallowed; if one is thrown, _isInitialized stays true, so a later
            // Initialize returns early.
            try
            {
                DocumentServer.DocumentAdded -= OnDocumentAdded;

                for (var i = 0; i < DocumentServer.DocumentCount; i++)
                {
                    var doc = DocumentServer[i];
                    if (doc is not null) DetachFromDocument(doc);
                }

                _isInitialized = false;
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Event handlers

        private static void OnDocumentAdded(GH_DocumentServer sender, GH_Document doc)
        {
            AttachToDocument(doc);
        }

        private static void AttachToDocument(GH_Document doc)
        {
            if (doc is null) return;

            doc.ObjectsAdded += OnObjectsAdded;
            doc.ObjectsDeleted += OnObjectsDeleted;
        }

        private static void DetachFromDocument(GH_Document doc)
        {
            if (doc is null) return;

            try
            {
                doc.ObjectsAdded -= OnObjectsAdded;
                doc.ObjectsDeleted -= OnObjectsDeleted;
            }
            catch (Exception)
            {
            }
        }

        private static void OnObjectsAdded(object sender, GH_DocObjectEventArgs e)
        {
            // Apply auto-colors to newly added groups
            var addedGroups = e.Objects.OfType<GH_Group>();
            foreach (var group in addedGroups) ApplyAutoColorToGroup(group);
        }

        private static void OnObjectsDeleted(object sender, GH_DocObjectEventArgs e)
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Applies auto-color to a specific group based on its name.
        /// </summary>
        public static void ApplyAutoColorToGroup(GH_Group group)
        {
            // Groups without a nickname never reach the rule lookup.
            if (group is null || string.IsNullOrEmpty(group.NickName)) return;

            // A null result means no rule matched, and the group keeps its current colour.
            var autoColor = ColorPresetStore.GetAutoColor(group.NickName);
            if (autoColor is not null)
            {
                group.Colour = autoColor.ToDrawingColor();
                // Invalidate only schedules a redraw per group; the bulk method also calls Refresh
                // once after its loop.
                if (Instances.ActiveCanvas is not null) Instances.ActiveCanvas.Invalidate();
            }
        }

        /// <summary>
        /// Applies auto-colors to all existing groups in the document.
        /// </summary>
        public static void ApplyAutoColorsToAllGroups()
        {
            // Only the document on the active canvas is processed, and nothing happens when no
            // canvas is open.
            var doc = Instances.ActiveCanvas?.Document;
            if (doc is null) return;

            var allGroups = doc.Objects.OfType<GH_Group>();
            foreach (var group in allGroups) ApplyAutoColorToGroup(group);

            Instances.ActiveCanvas?.Refresh();
        }

        #endregion
    }
}
