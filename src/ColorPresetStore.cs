using System.Drawing;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Forms;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;
using PigmentsCore.Domains.Rules;
using PigmentsCore.Domains.Shortcut;

namespace PigMent
{
    /// <summary>
    /// The older flat API of the Color Manager screen and the auto colorization: one color set (the active
    /// library), rules and shortcuts, handed on to ColorStore, RuleStore and ShortcutStore.
    /// </summary>
    public static class ColorPresetStore
    {
        /// <summary>
        /// The colors of the active library, keyed by name.
        /// </summary>
        public static Dictionary<string, ColorData> GetColors() => ColorStore.Instance.GetAllColors();

        /// <summary>
        /// Saves a color in the active library, replacing one of the same name.
        /// </summary>
        public static void SaveColor(string name, Eto.Drawing.Color color)
        {
            // The ColorData carries the same name as its key, so the stored entry and the
            // dictionary key match.
            ColorStore.Instance.SaveColor(name, ColorData.FromEtoColor(color, name));
        }

        /// <summary>
        /// Asks before deleting a color of the active library, naming the rules and shortcuts that use it.
        /// </summary>
        public static void RemoveColorWithWarning(string name, Control parent)
        {
            var library = ColorStore.Instance.ActiveLibraryName;
            // Only rules and shortcuts of the active library count, since the same color name can
            // exist in other libraries. Example message: "used by rule 'Wall', shortcut F7".
            var users = RuleStore.Instance.GetAll().Where(r => r.ColorName == name && r.Library == library)
                .Select(r => $"rule '{r.Prefix}'")
                .Concat(ShortcutStore.Instance.GetAll().Values.Where(s => s.ColorName == name && s.Library == library)
                    .Select(s => $"shortcut {s.Shortcut}"))
                .ToList();

            var message = users.Any()
                ? $"The color '{name}' is used by {string.Join(", ", users)}. Are you sure you want to delete it?"
                : $"Are you sure you want to delete the color '{name}'?";
            var result = MessageBox.Show(parent, message, "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxType.Warning);

            // Only the color is deleted; rules and shortcuts that name it are kept.
            if (result == DialogResult.Yes)
                ColorStore.Instance.DeleteColor(name);
        }

        /// <summary>
        /// All auto-color rules.
        /// </summary>
        public static IEnumerable<ColorRule> GetAutoColorRules() => RuleStore.Instance.GetAll();

        /// <summary>
        /// Adds an enabled rule for a color of the active library, replacing the rule of the same prefix.
        /// </summary>
        public static void AddAutoColorRule(string prefix, string colorName)
        {
            RuleStore.Instance.AddOrUpdate(prefix, colorName, ColorStore.Instance.ActiveLibraryName, true);
        }

        /// <summary>
        /// Removes the rule of a prefix.
        /// </summary>
        public static void RemoveAutoColorRule(string prefix) => RuleStore.Instance.Remove(prefix);

        /// <summary>
        /// The color of the rule matching a group nickname, or null.
        /// </summary>
        public static ColorData GetAutoColor(string nickname) => RuleStore.Instance.GetAutoColor(nickname);

        /// <summary>
        /// The shortcut keys with the names of their colors.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetShortcutAssignments()
        {
            return ShortcutStore.Instance.GetAll().Select(kvp => new KeyValuePair<string, string>(kvp.Key, kvp.Value.ColorName));
        }

        /// <summary>
        /// Assigns a color of the active library to a shortcut key.
        /// </summary>
        public static void SetShortcutAssignment(string key, string colorName)
        {
            // Only the name is filled in; the library is passed alongside it.
            ShortcutStore.Instance.Set(key, new ColorData { Name = colorName }, ColorStore.Instance.ActiveLibraryName);
        }

        /// <summary>
        /// Removes a shortcut key's assignment.
        /// </summary>
        public static void RemoveShortcutAssignment(string key) => ShortcutStore.Instance.Remove(key);

        /// <summary>
        /// The folder that holds PigMent's settings and libraries.
        /// </summary>
        public static string GetConfigFolderPath() => PigmentPaths.GetOrCreateApplicationDataPath();

        /// <summary>
        /// Writes the color libraries, rules and shortcuts to one JSON file.
        /// </summary>
        public static void ExportSettings(string path)
        {
            // Indented JSON with three sections, all libraries and not just the active one.
            File.WriteAllText(path, JsonConvert.SerializeObject(new SettingsFile
            {
                Libraries = ColorStore.Instance.GetAllLibraries(),
                Rules = RuleStore.Instance.GetAll().ToList(),
                Shortcuts = ShortcutStore.Instance.GetAll().Values.ToList()
            }, Formatting.Indented));
        }

        /// <summary>
        /// Replaces the color libraries, rules and shortcuts with those of a file written by ExportSettings.
        /// </summary>
        public static void ImportSettings(string path)
        {
            // The file is read and parsed before any store is touched, so unreadable or malformed
            // JSON throws with the settings unchanged.
            var settings = JsonConvert.DeserializeObject<SettingsFile>(File.ReadAllText(path));
            var colors = ColorStore.Instance;
            colors.ImportLibrariesDetailed(path, true);
            // Libraries that exist now but are not in the file are deleted, so afterwards the
            // library set matches the file.
            foreach (var library in colors.ListLibraries().Where(l => !settings.Libraries.ContainsKey(l)))
                colors.DeleteLibrary(library);

            // All current rules are removed first, so a prefix absent from the file does not
            // survive the import.
            foreach (var rule in RuleStore.Instance.GetAll())
                RuleStore.Instance.Remove(rule.Prefix);
            // A missing section counts as empty. Each rule keeps its own library and enabled flag
            // from the file.
            foreach (var rule in settings.Rules ?? new List<ColorRule>())
                RuleStore.Instance.AddOrUpdate(rule.Prefix, rule.ColorName, rule.Library, rule.IsEnabled);

            foreach (var key in ShortcutStore.Instance.GetAll().Keys)
                ShortcutStore.Instance.Remove(key);
            // Each shortcut keeps the library it was exported with, not the active one.
            foreach (var shortcut in settings.Shortcuts ?? new List<ColorShortcut>())
                ShortcutStore.Instance.Set(shortcut.Shortcut, new ColorData { Name = shortcut.ColorName }, shortcut.Library);
        }

        /// <summary>
        /// Shape of the export file. Property names are the JSON keys, so renaming one leaves that
        /// section unread in files written earlier.
        /// </summary>
        private class SettingsFile
        {
            public Dictionary<string, Dictionary<string, ColorData>> Libraries { get; set; }
            public List<ColorRule> Rules { get; set; }
            public List<ColorShortcut> Shortcuts { get; set; }
        }
    }
}
