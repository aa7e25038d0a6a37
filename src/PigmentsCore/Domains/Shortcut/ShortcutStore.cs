using System.Collections.Generic;
using System.Linq;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;

namespace PigmentsCore.Domains.Shortcut
{
    /// <summary>
    /// Alt+F7…F12 assignments (key → color of a library), kept in Shortcuts.json.
    /// </summary>
    public class ShortcutStore
    {
        private const string FileName = "Shortcuts.json";

        private Dictionary<string, ColorShortcut> _shortcuts;

        /// <summary>
        /// The store, read from the config folder on first use.
        /// </summary>
        public static ShortcutStore Instance { get; } = new ShortcutStore();

        private ShortcutStore()
        {
            RefreshFromFile();
        }

        /// <summary>
        /// Reloads the assignments from disk.
        /// </summary>
        public void RefreshFromFile()
        {
            _shortcuts = new Dictionary<string, ColorShortcut>();
            foreach (var shortcut in JsonFile.Read<ShortcutFileDto>(PigmentPaths.ConfigFile(FileName))?.Shortcuts ?? new List<ColorShortcut>())
            {
                _shortcuts[shortcut.Shortcut] = shortcut;
            }
        }

        /// <summary>
        /// A copy of the assignments, keyed by "F7"…"F12".
        /// </summary>
        public Dictionary<string, ColorShortcut> GetAll() => new Dictionary<string, ColorShortcut>(_shortcuts);

        /// <summary>
        /// Assigns a color (by name) of a library to a key, replacing any earlier assignment.
        /// </summary>
        public void Set(string key, ColorData color, string library)
        {
            _shortcuts[key] = new ColorShortcut { Shortcut = key, ColorName = color.Name, Library = library };
            Save();
        }

        /// <summary>
        /// Removes a key's assignment; nothing happens for an unassigned key.
        /// </summary>
        public void Remove(string key)
        {
            if (_shortcuts.Remove(key))
            {
                Save();
            }
        }

        /// <summary>
        /// The color assigned to a key, as its library holds it now; null when unassigned or missing.
        /// </summary>
        public ColorData GetColorByShortcut(string key)
        {
            return key != null && _shortcuts.TryGetValue(key, out var shortcut)
                && ColorStore.Instance.TryGetColorFromLibrary(shortcut.Library, shortcut.ColorName, out var color) ? color : null;
        }

        private void Save()
        {
            JsonFile.Write(PigmentPaths.ConfigFile(FileName), new ShortcutFileDto { Version = 1, Shortcuts = _shortcuts.Values.ToList() });
        }
    }

    /// <summary>
    /// One assignment: a key and the color name and library it stands for.
    /// </summary>
    public class ColorShortcut
    {
        /// <summary>The key, "F7"…"F12".</summary>
        public string Shortcut { get; set; }

        /// <summary>The color's name in its library.</summary>
        public string ColorName { get; set; }

        /// <summary>The color library.</summary>
        public string Library { get; set; }
    }

    /// <summary>
    /// The assignments as a JSON file (Shortcuts.json and the shortcuts tab's import / export).
    /// </summary>
    public class ShortcutFileDto
    {
        /// <summary>The file format version.</summary>
        public int Version { get; set; }

        /// <summary>The assignments.</summary>
        public List<ColorShortcut> Shortcuts { get; set; }
    }
}
