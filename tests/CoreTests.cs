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
    /// The rules the jobs rest on: rule matching, library and color edits, export / import, gradients, settings.
    /// </summary>
    public class CoreTests
    {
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

            Assert.Equal(blue.ToDrawingColor(), rules.GetAutoColor("IN_XYZ").ToDrawingColor());
            Assert.Equal(red.ToDrawingColor(), rules.GetAutoColor("IN other").ToDrawingColor());
            Assert.Null(rules.GetAutoColor("OUT Results"));
            Assert.Null(rules.GetAutoColor("in lower"));
            Assert.Null(rules.GetAutoColor(""));
            Assert.Null(rules.GetAutoColor(null));
        }

        [Fact]
        public void RenameColor_RefusesAnExistingOrMissingName()
        {
            Ui.Color("DefaultColorLib", "Red", 255, 0, 0);
            Ui.Color("DefaultColorLib", "Blue", 0, 0, 255);

            Assert.False(Colors.RenameColor("Red", "Blue"));
            Assert.False(Colors.RenameColor("Green", "Lime"));
            Assert.True(Colors.RenameColor("Red", "Crimson"));

            Colors.RefreshAllLibsFromFile();
            Assert.Equal(new[] { "Blue", "Crimson" }, Colors.GetAllColors().Keys.OrderBy(k => k));
            Assert.Equal(255, Colors.GetAllColors()["Crimson"].R);
        }

        [Fact]
        public void DeletingTheActiveLibrary_FallsBackToTheDefault_WhichAlwaysExists()
        {
            Ui.Color("Mine", "Red", 255, 0, 0);
            Colors.LoadLibrary("Mine");

            Colors.DeleteLibrary("Mine");
            Assert.Equal("DefaultColorLib", Colors.ActiveLibraryName);
            Assert.Throws<ArgumentException>(() => Colors.LoadLibrary("Mine"));

            Colors.DeleteLibrary("DefaultColorLib");
            Assert.Equal(new[] { "DefaultColorLib" }, Colors.ListLibraries());
            Assert.Throws<InvalidOperationException>(() => Colors.CreateLibrary("DefaultColorLib"));
        }

        [Fact]
        public void ImportLibraries_ReportsConflicts_AndSkipsOrOverwritesThem()
        {
            Ui.Color("Shared", "Red", 255, 0, 0);
            Ui.Color("Only", "Blue", 0, 0, 255);
            var file = Path.Combine(_folder, "export.json");
            Colors.ExportLibraries(file, new[] { "Shared", "Only" });
            Colors.DeleteLibrary("Only");
            Colors.LoadLibrary("Shared");
            Colors.SaveColor("Red", new ColorData { Name = "Red", G = 9 });

            var info = Colors.GetExportFileInfo(file);
            Assert.Equal(new[] { "Shared" }, info.ConflictingLibraries);
            Assert.Equal(2, info.TotalColors);

            var skipped = Colors.ImportLibrariesDetailed(file, false);
            Assert.Equal(new[] { "Shared" }, skipped.SkippedLibraries);
            Assert.Equal(1, skipped.SuccessfulImports);
            Assert.Equal(9, Colors.GetAllLibraries()["Shared"]["Red"].G);
            Assert.True(Colors.TryGetColorFromLibrary("Only", "Blue", out _));

            var replaced = Colors.ImportLibrariesDetailed(file, true);
            Assert.Equal(2, replaced.SuccessfulImports);
            Assert.True(replaced.IsSuccess);
            Assert.Equal(255, Colors.GetAllLibraries()["Shared"]["Red"].R);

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

            Assert.Equal(new[] { 0, 0.25, 1 }, gradient.GradientParams);
            var mid = gradient.GetInterpolatedColor(0.625);
            Assert.Equal((100, 50, 0), (mid.R, mid.G, mid.B));
            gradient.LinearInterpolation = false;
            var eased = gradient.GetInterpolatedColor(0.4375);
            Assert.Equal((31, 84, 0), (eased.R, eased.G, eased.B));

            gradient.ReverseGradient();
            Assert.Equal(new[] { 0, 0.75, 1 }, gradient.GradientParams);
            Assert.Equal(new[] { 200, 0, 0 }, gradient.Colors.Select(c => c.R));
            Assert.Equal(100, gradient.Colors[1].G);
        }

        [Fact]
        public void Settings_RefuseAnUnknownLibrary_IgnoreNone_AndPersist()
        {
            var settings = UserSettings.Instance;
            Ui.Color("Mine", "Red", 255, 0, 0);

            settings.SetDefaultPanelLib("Mine");
            settings.SetDefaultPanelLib(null);
            Assert.Throws<ArgumentException>(() => settings.SetDefaultGroupLib("Nowhere"));
            Assert.Throws<ArgumentException>(() => settings.SetDefaultGradientLib("Mine"));

            Assert.Equal("Mine", settings.DefaultPanelLib);
            Assert.Equal("DefaultColorLib", settings.DefaultGroupLib);
            Assert.Contains("\"Mine\"", File.ReadAllText(Path.Combine(_folder, "PigMent", "Settings.json")));
        }
    }
}
