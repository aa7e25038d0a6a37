using System;
using System.IO;
using Newtonsoft.Json;
using PigmentsCore.Domains.Colors;

namespace PigmentsCore.Core
{
    /// <summary>
    /// The user's preferences, kept in Settings.json in the config folder; every setter persists.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class UserSettings
    {
        private const string FileName = "Settings.json";

        /// <summary>
        /// The settings, read from the config folder on first use.
        /// </summary>
        public static UserSettings Instance { get; } = new UserSettings();

        private UserSettings()
        {
            var path = PigmentPaths.ConfigFile(FileName);
            if (File.Exists(path))
            {
                JsonConvert.PopulateObject(File.ReadAllText(path), this);
            }
        }

        /// <summary>
        /// Color library of the group context menu.
        /// </summary>
        [JsonProperty]
        public string DefaultGroupLib { get; private set; } = ColorStore.DefaultLibraryName;

        /// <summary>
        /// Color library of the panel context menu.
        /// </summary>
        [JsonProperty]
        public string DefaultPanelLib { get; private set; } = ColorStore.DefaultLibraryName;

        /// <summary>
        /// Color library of the color swatch context menu.
        /// </summary>
        [JsonProperty]
        public string DefaultSwatchesLib { get; private set; } = ColorStore.DefaultLibraryName;

        /// <summary>
        /// Gradient library of the gradient control context menu and the gradient tab.
        /// </summary>
        [JsonProperty]
        public string DefaultGradientLib { get; private set; } = GradientStore.DefaultLibraryName;

        /// <summary>
        /// The color library that always exists.
        /// </summary>
        public string DefaultColorLib => ColorStore.DefaultLibraryName;

        /// <summary>
        /// Whether colors applied to swatches get zero transparency (alpha 255).
        /// </summary>
        [JsonProperty]
        public bool ZeroTransparencyForSwatches { get; private set; }

        /// <summary>
        /// Whether colors applied to panels get zero transparency (alpha 255).
        /// </summary>
        [JsonProperty]
        public bool ZeroTransparencyForPanels { get; private set; }

        /// <summary>
        /// Whether Alt+F7…F12 create colored groups.
        /// </summary>
        [JsonProperty]
        public bool ShortcutsEnabled { get; private set; } = true;

        /// <summary>
        /// Sets the group library; null or empty is ignored, an unknown library throws.
        /// </summary>
        public void SetDefaultGroupLib(string library)
        {
            if (IsKnown(library, ColorStore.Instance.LibraryExists))
            {
                DefaultGroupLib = library;
                Save();
            }
        }

        /// <summary>
        /// Sets the panel library; null or empty is ignored, an unknown library throws.
        /// </summary>
        public void SetDefaultPanelLib(string library)
        {
            if (IsKnown(library, ColorStore.Instance.LibraryExists))
            {
                DefaultPanelLib = library;
                Save();
            }
        }

        /// <summary>
        /// Sets the swatch library; null or empty is ignored, an unknown library throws.
        /// </summary>
        public void SetDefaultSwatchLib(string library)
        {
            if (IsKnown(library, ColorStore.Instance.LibraryExists))
            {
                DefaultSwatchesLib = library;
                Save();
            }
        }

        /// <summary>
        /// Sets the gradient library; null or empty is ignored, an unknown library throws.
        /// </summary>
        public void SetDefaultGradientLib(string library)
        {
            if (IsKnown(library, GradientStore.Instance.GradientLibraryExists))
            {
                DefaultGradientLib = library;
                Save();
            }
        }

        /// <summary>
        /// Sets zero transparency for swatches.
        /// </summary>
        public void SetZeroTransparencyForSwatches(bool value)
        {
            ZeroTransparencyForSwatches = value;
            Save();
        }

        /// <summary>
        /// Sets zero transparency for panels.
        /// </summary>
        public void SetZeroTransparencyForPanels(bool value)
        {
            ZeroTransparencyForPanels = value;
            Save();
        }

        /// <summary>
        /// Turns the Alt+F7…F12 shortcuts on or off.
        /// </summary>
        public void SetShortcutsEnabled(bool value)
        {
            ShortcutsEnabled = value;
            Save();
        }

        private static bool IsKnown(string library, Func<string, bool> exists)
        {
            if (string.IsNullOrEmpty(library))
            {
                return false;
            }
            if (!exists(library))
            {
                throw new ArgumentException($"Library '{library}' does not exist.");
            }
            return true;
        }

        private void Save() => JsonFile.Write(PigmentPaths.ConfigFile(FileName), this);
    }
}
