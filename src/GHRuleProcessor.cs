using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;
using PigmentsCore.Domains.Rules;

namespace PigMent
{
    public class GHRuleProcessor
    {
        #region GH Rules

        /// <summary>
        /// Applies auto-color to a group if it has a matching nickname rule.
        /// </summary>
        public static void ApplyAutoColorToGroup(GH_Group group, bool invalidate = true)
        {
            // Rules are looked up by nickname, so unnamed groups can never match and are skipped.
            if (group == null || string.IsNullOrEmpty(group.NickName))
                return;

            // Only process if the group has a nickname
            var autoColor = RuleStore.Instance.GetAutoColor(group.NickName);
            if (autoColor != null)
            {
                group.Colour = autoColor.ToDrawingColor();

                // Batch callers pass false and redraw once at the end instead of once per group.
                if (Instances.ActiveCanvas != null && invalidate)
                {
                    Instances.ActiveCanvas.Invalidate();
                }
            }
            return;
        }


        /// <summary>
        /// Applies auto-color to all groups with matching nickname rules.
        /// </summary>
        public static void ApplyAutoColorsToAllGroups()
        {
            var doc = Instances.ActiveCanvas?.Document;
            if (doc == null) return;

            var groups = doc.Objects.OfType<GH_Group>().ToArray();
            if (!groups.Any()) return;

            foreach (var group in groups)
            {
                // One undo event is recorded per group, before its color changes.
                group.Attributes.DocObject.RecordUndoEvent("Auto Color");
                ApplyAutoColorToGroup(group, false);
            }

            // A single redraw after every group has been processed.
            Instances.ActiveCanvas?.Invalidate();
            Instances.ActiveCanvas?.Refresh();
        }
        #endregion


    }
}
