/*
 * Checks the core stores and settings directly through their singletons, with no window involved.
 * A fresh configuration folder is set up per test instance before each test runs. Ui.Color adds a
 * named colour to a library and returns it. Each test traces one rule: how a prefix rule is
 * matched, how the default library survives deletion, how import skips libraries, how gradient
 * stops are placed and blended, and how a null setting is treated.
 */
using System;
using System.IO;
using System.Linq;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;
using PigmentsCore.Domains.Rules;
using Xunit;

namespace PigMent.Tests
{
    /// <summary>
    /// The core's rules: rule matching, library deletion, import, gradients, settings.
    /// </summary>
    public class CoreTests
    {
        /// <summary>
        /// Also the folder where the import test writes its export file.
        /// </summary>
        private readonly string _folder = Ui.FreshConfig();

        private static ColorStore Colors => ColorStore.Instance;

        [Fact]
        public void GetAutoColor_TakesTheLongestEnabledPrefix_WithItsColourPresent()
        {
            var red = Ui.Color("A", "Red", 255, 0, 0);
            var blue = Ui.Color("B", "Blue", 0, 0, 255);
            var rules = RuleStore.Instance;
            rules.AddOrUpdate("IN", "Red", "A", true);
            rules.AddOrUpdate("IN_X", "Blue", "B", true);
            rules.AddOrUpdate("IN_XY", "Red", "A", false);
            rules.AddOrUpdate("OUT", "Gone", "A", true);

            // "IN_XYZ" starts with IN, IN_X and IN_XY. IN_XY is disabled, so the longest enabled
            // match is IN_X, which gives Blue from library B.
            Assert.Equal(blue.ToDrawingColor(), rules.GetAutoColor("IN_XYZ").ToDrawingColor());
            // Only IN matches here, so the result is Red from library A.
            Assert.Equal(red.ToDrawingColor(), rules.GetAutoColor("IN other").ToDrawingColor());
            // OUT matches, but its colour "Gone" exists nowhere. The result is null, with no
            // fallback to another rule.
            Assert.Null(rules.GetAutoColor("OUT Results"));
            // Matching is case-sensitive: "in" does not match IN.
            Assert.Null(rules.GetAutoColor("in lower"));
            // Empty and null names both give null rather than throwing.
            Assert.Null(rules.GetAutoColor(""));
            Assert.Null(rules.GetAutoColor(null));
        }

        [Fact]
        public void DeletingTheDefaultLibrary_RecreatesIt_AndADeletedLibraryCannotBeLoaded()
        {
            Ui.Color("Mine", "Red", 255, 0, 0);
            Colors.DeleteLibrary("Mine");
            Assert.Throws<ArgumentException>(() => Colors.LoadLibrary("Mine"));

            // Deleting the default library leaves it in place, and here it is the only library,
            // since Mine was already deleted.
            Colors.DeleteLibrary("DefaultColorLib");
            Assert.Equal(new[] { "DefaultColorLib" }, Colors.ListLibraries());
        }

        [Fact]
        public void ImportLibraries_WithoutOverwrite_SkipsExistingOnes_AndRefusesAFileWithoutLibraries()
        {
            Ui.Color("Shared", "Red", 255, 0, 0);
            Ui.Color("Only", "Blue", 0, 0, 255);
            var file = Path.Combine(_folder, "export.json");
            Colors.ExportLibraries(file, new[] { "Shared", "Only" });
            Colors.DeleteLibrary("Only");
            Colors.LoadLibrary("Shared");
            // Saves into Shared, the library just loaded, so Red there now has G = 9 and differs
            // from the exported copy.
            Colors.SaveColor("Red", new ColorData { Name = "Red", G = 9 });

            // false means no overwrite. Shared already exists and is skipped, while the deleted
            // Only is imported as the single success.
            var skipped = Colors.ImportLibrariesDetailed(file, false);
            Assert.Equal(new[] { "Shared" }, skipped.SkippedLibraries);
            Assert.Equal(1, skipped.SuccessfulImports);
            Assert.Equal(9, Colors.GetAllLibraries()["Shared"]["Red"].G);
            Assert.True(Colors.TryGetColorFromLibrary("Only", "Blue", out _));

            // An empty JSON object holds no libraries, and reading its export info throws
            // InvalidDataException.
            File.WriteAllText(file, "{}");
            Assert.Throws<InvalidDataException>(() => Colors.GetExportFileInfo(file));
        }

        [Fact]
        public void Gradient_InterpolatesBetweenNeighbours_AndReversesInOrder()
        {
            var gradient = new ColorGradient();
            gradient.AddStop(new ColorData { R = 200 }, 1);
            gradient.AddStop(new ColorData { B = 100 }, 0);
            gradient.AddStop(new ColorData { G = 100 }, 0.25);

            // Stops are kept sorted by parameter whatever the order of adding: 0 (B 100), 0.25 (G
            // 100), 1 (R 200).
            Assert.Equal(new[] { 0, 0.25, 1 }, gradient.GradientParams);
            // 0.625 lies halfway between 0.25 and 1: (0.625 − 0.25) / 0.75 = 0.5, giving R 100, G
            // 50, B 0.
            var mid = gradient.GetInterpolatedColor(0.625);
            Assert.Equal((100, 50, 0), (mid.R, mid.G, mid.B));
            gradient.LinearInterpolation = false;
            // Here t = (0.4375 − 0.25) / 0.75 = 0.25. The expected R 31 and G 84 equal the eased
            // value 3t² − 2t³ = 0.15625 applied to that segment: R 31.25, G 84.375.
            var eased = gradient.GetInterpolatedColor(0.4375);
            Assert.Equal((31, 84, 0), (eased.R, eased.G, eased.B));

            // Each parameter p becomes 1 − p and the order flips, so 0.25 becomes 0.75 and the
            // colours run R 200, 0, 0.
            gradient.ReverseGradient();
            Assert.Equal(new[] { 0, 0.75, 1 }, gradient.GradientParams);
            Assert.Equal(new[] { 200, 0, 0 }, gradient.Colors.Select(c => c.R));
            Assert.Equal(100, gradient.Colors[1].G);
        }

        [Fact]
        public void Settings_IgnoreNone()
        {
            var settings = UserSettings.Instance;
            Ui.Color("Mine", "Red", 255, 0, 0);

            settings.SetDefaultPanelLib("Mine");
            // Null is ignored, and the earlier library stays the default.
            settings.SetDefaultPanelLib(null);

            Assert.Equal("Mine", settings.DefaultPanelLib);
        }
    }
}
