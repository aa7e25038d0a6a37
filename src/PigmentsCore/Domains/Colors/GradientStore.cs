using System;
using System.Collections.Generic;
using System.Linq;
using PigmentsCore.Core;

namespace PigmentsCore.Domains.Colors
{
    /// <summary>
    /// Gradient libraries (library → gradient name → gradient) and the current library, kept in
    /// GradientLibraries.json.
    /// </summary>
    public class GradientStore
    {
        internal const string DefaultLibraryName = "DefaultGradientLib";
        private const string FileName = "GradientLibraries.json";

        private Dictionary<string, Dictionary<string, ColorGradient>> _libraries;
        private string _current = DefaultLibraryName;

        /// <summary>
        /// The store, read from the config folder on first use.
        /// </summary>
        public static GradientStore Instance { get; } = new GradientStore();

        private GradientStore()
        {
            RefreshAllLibsFromFile();
        }

        /// <summary>
        /// Reloads every library from disk; the default library is made when missing, and the current
        /// library falls back to it when it no longer exists.
        /// </summary>
        public void RefreshAllLibsFromFile()
        {
            _libraries = JsonFile.Read<StoreFile>(PigmentPaths.ConfigFile(FileName))?.Libraries
                ?? new Dictionary<string, Dictionary<string, ColorGradient>>();
            if (!_libraries.ContainsKey(DefaultLibraryName))
            {
                _libraries[DefaultLibraryName] = new Dictionary<string, ColorGradient>();
                Save();
            }
            LoadGradientLibrary(_current);
        }

        /// <summary>
        /// Makes a library the current one; an unknown library falls back to the default library.
        /// </summary>
        public void LoadGradientLibrary(string name)
        {
            _current = GradientLibraryExists(name) ? name : DefaultLibraryName;
        }

        /// <summary>
        /// The library names, sorted.
        /// </summary>
        public IEnumerable<string> ListGradientLibraries() => _libraries.Keys.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();

        /// <summary>
        /// The gradients of the current library, keyed by name.
        /// </summary>
        public Dictionary<string, ColorGradient> GetAllGradients() => _libraries[_current];

        /// <summary>
        /// The gradients of a library; empty for an unknown library.
        /// </summary>
        public IEnumerable<ColorGradient> GetAllGradientFromLibrary(string library)
        {
            return GradientLibraryExists(library) ? _libraries[library].Values : Enumerable.Empty<ColorGradient>();
        }

        /// <summary>
        /// All libraries, keyed by name.
        /// </summary>
        public Dictionary<string, Dictionary<string, ColorGradient>> GetAllLibraries() => _libraries;

        /// <summary>
        /// Whether a library of that name exists.
        /// </summary>
        public bool GradientLibraryExists(string name) => name != null && _libraries.ContainsKey(name);

        /// <summary>
        /// Makes an empty library; an existing library of that name is emptied.
        /// </summary>
        public void CreateGradientLibrary(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("The library name cannot be empty.");
            }
            _libraries[name] = new Dictionary<string, ColorGradient>();
            Save();
        }

        /// <summary>
        /// Deletes a library; the default library is made again (empty) when deleted, and the current
        /// library falls back to it.
        /// </summary>
        public void DeleteGradientLibrary(string name)
        {
            if (!GradientLibraryExists(name))
            {
                throw new ArgumentException($"Gradient library '{name}' does not exist.");
            }
            _libraries.Remove(name);
            if (!_libraries.ContainsKey(DefaultLibraryName))
            {
                _libraries[DefaultLibraryName] = new Dictionary<string, ColorGradient>();
            }
            LoadGradientLibrary(_current);
            Save();
        }

        /// <summary>
        /// Adds or replaces a gradient in the current library (its stops sorted by position).
        /// </summary>
        public void SaveGradient(string name, ColorGradient gradient)
        {
            gradient.SortStops();
            GetAllGradients()[name] = gradient;
            Save();
        }

        /// <summary>
        /// Removes a gradient from the current library.
        /// </summary>
        public void DeleteGradient(string name)
        {
            if (GetAllGradients().Remove(name))
            {
                Save();
            }
        }

        /// <summary>
        /// Whether the current library holds a gradient of that name.
        /// </summary>
        public bool HasGradient(string name) => GetAllGradients().ContainsKey(name);

        private void Save()
        {
            JsonFile.Write(PigmentPaths.ConfigFile(FileName), new StoreFile { Libraries = _libraries });
        }

        private class StoreFile
        {
            public int Version { get; set; } = 1;
            public Dictionary<string, Dictionary<string, ColorGradient>> Libraries { get; set; }
        }
    }

    /// <summary>
    /// One gradient library as a JSON file (the gradient tab's import / export).
    /// </summary>
    public class GradientLibraryFileDto
    {
        /// <summary>The file format version.</summary>
        public int Version { get; set; }

        /// <summary>The library's name.</summary>
        public string Name { get; set; }

        /// <summary>The library's gradients, keyed by name.</summary>
        public Dictionary<string, ColorGradient> Gradients { get; set; }
    }
}
