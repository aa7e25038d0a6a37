using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PigmentsCore.Core;

namespace PigmentsCore.Domains.Colors
{
    /// <summary>
    /// Named color libraries (library → color name → color) and the active library, kept in ColorLibraries.json.
    /// </summary>
    public class ColorStore
    {
        internal const string DefaultLibraryName = "DefaultColorLib";
        private const string FileName = "ColorLibraries.json";

        private Dictionary<string, Dictionary<string, ColorData>> _libraries;

        /// <summary>
        /// The store, read from the config folder on first use.
        /// </summary>
        public static ColorStore Instance { get; } = new ColorStore();

        private ColorStore()
        {
            RefreshAllLibsFromFile();
        }

        /// <summary>
        /// The library that GetAllColors, SaveColor, DeleteColor and RenameColor work on.
        /// </summary>
        public string ActiveLibraryName { get; private set; } = DefaultLibraryName;

        /// <summary>
        /// Reloads every library from disk; the default library is made when missing, and the active
        /// library falls back to it when it no longer exists.
        /// </summary>
        public void RefreshAllLibsFromFile()
        {
            _libraries = JsonFile.Read<LibrariesFile>(PigmentPaths.ConfigFile(FileName))?.Libraries
                ?? new Dictionary<string, Dictionary<string, ColorData>>();
            if (!_libraries.ContainsKey(DefaultLibraryName))
            {
                _libraries[DefaultLibraryName] = new Dictionary<string, ColorData>();
                Save();
            }
            if (!_libraries.ContainsKey(ActiveLibraryName))
            {
                ActiveLibraryName = DefaultLibraryName;
            }
        }

        /// <summary>
        /// The library names, sorted.
        /// </summary>
        public List<string> ListLibraries() => _libraries.Keys.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();

        /// <summary>
        /// All libraries, keyed by name.
        /// </summary>
        public Dictionary<string, Dictionary<string, ColorData>> GetAllLibraries() => _libraries;

        /// <summary>
        /// The colors of the active library, keyed by name.
        /// </summary>
        public Dictionary<string, ColorData> GetAllColors() => _libraries[ActiveLibraryName];

        /// <summary>
        /// The colors of a library; empty for an unknown library.
        /// </summary>
        public IEnumerable<ColorData> GetAllColorFromLib(string library)
        {
            return library != null && _libraries.TryGetValue(library, out var colors) ? colors.Values : Enumerable.Empty<ColorData>();
        }

        /// <summary>
        /// Looks a color up in a library; false for a null or unknown library or color.
        /// </summary>
        public bool TryGetColorFromLibrary(string library, string colorName, out ColorData color)
        {
            color = null;
            return library != null && colorName != null
                && _libraries.TryGetValue(library, out var colors) && colors.TryGetValue(colorName, out color);
        }

        /// <summary>
        /// Makes a library the active one; throws for an unknown library.
        /// </summary>
        public void LoadLibrary(string name)
        {
            Require(name);
            ActiveLibraryName = name;
        }

        /// <summary>
        /// Adds an empty library; throws for an empty or existing name.
        /// </summary>
        public void CreateLibrary(string name)
        {
            Add(name, new Dictionary<string, ColorData>());
        }

        /// <summary>
        /// Whether a library of that name exists.
        /// </summary>
        public bool LibraryExists(string name) => name != null && _libraries.ContainsKey(name);

        /// <summary>
        /// Copies a library under a new name; throws for an unknown source or an empty or existing target.
        /// </summary>
        public void CopyLibrary(string source, string target)
        {
            Require(source);
            Add(target, _libraries[source].ToDictionary(kv => kv.Key,
                kv => new ColorData { Name = kv.Value.Name, R = kv.Value.R, G = kv.Value.G, B = kv.Value.B, A = kv.Value.A }));
        }

        /// <summary>
        /// Deletes a library; the default library is made again (empty) when deleted, and the active
        /// library falls back to it.
        /// </summary>
        public void DeleteLibrary(string name)
        {
            Require(name);
            _libraries.Remove(name);
            if (!_libraries.ContainsKey(DefaultLibraryName))
            {
                _libraries[DefaultLibraryName] = new Dictionary<string, ColorData>();
            }
            if (ActiveLibraryName == name)
            {
                ActiveLibraryName = DefaultLibraryName;
            }
            Save();
        }

        /// <summary>
        /// Adds or replaces a color in the active library.
        /// </summary>
        public void SaveColor(string name, ColorData color)
        {
            GetAllColors()[name] = color;
            Save();
        }

        /// <summary>
        /// Removes a color from the active library.
        /// </summary>
        public void DeleteColor(string name)
        {
            if (GetAllColors().Remove(name))
            {
                Save();
            }
        }

        /// <summary>
        /// Renames a color of the active library; false when the color is missing or the new name exists.
        /// </summary>
        public bool RenameColor(string oldName, string newName)
        {
            var colors = GetAllColors();
            if (!colors.TryGetValue(oldName, out var color) || colors.ContainsKey(newName))
            {
                return false;
            }
            colors.Remove(oldName);
            color.Name = newName;
            colors[newName] = color;
            Save();
            return true;
        }

        /// <summary>
        /// Writes libraries (null = all) with the export date to a JSON file.
        /// </summary>
        public void ExportLibraries(string path, IEnumerable<string> names)
        {
            var selected = (names ?? _libraries.Keys).ToList();
            selected.ForEach(Require);
            JsonFile.Write(path, new LibrariesFile
            {
                ExportDate = DateTime.Now,
                Libraries = selected.ToDictionary(n => n, n => _libraries[n])
            });
        }

        /// <summary>
        /// Describes an export file: date, libraries, colors and the libraries that exist here already.
        /// </summary>
        public LibraryExportInfo GetExportFileInfo(string path)
        {
            var file = ReadExport(path);
            var names = file.Libraries.Keys.ToList();
            return new LibraryExportInfo
            {
                ExportDate = file.ExportDate,
                LibraryNames = names,
                LibraryCount = names.Count,
                TotalColors = file.Libraries.Values.Sum(c => c?.Count ?? 0),
                ConflictingLibraries = names.Where(LibraryExists).ToList()
            };
        }

        /// <summary>
        /// Imports the libraries of an export file; existing ones are replaced when overwriteExisting, else skipped.
        /// </summary>
        public LibraryImportResult ImportLibrariesDetailed(string path, bool overwriteExisting)
        {
            var file = ReadExport(path);
            var result = new LibraryImportResult { TotalLibraries = file.Libraries.Count };
            foreach (var library in file.Libraries)
            {
                if (string.IsNullOrWhiteSpace(library.Key) || library.Value == null)
                {
                    result.FailedLibraries[library.Key] = "The library has no name or no colors.";
                }
                else if (LibraryExists(library.Key) && !overwriteExisting)
                {
                    result.SkippedLibraries.Add(library.Key);
                }
                else
                {
                    _libraries[library.Key] = library.Value;
                    result.SuccessfulImports++;
                }
            }
            Save();
            return result;
        }

        private static LibrariesFile ReadExport(string path)
        {
            var file = JsonFile.Read<LibrariesFile>(path) ?? throw new FileNotFoundException($"File '{path}' not found.");
            if (file.Libraries == null)
            {
                throw new InvalidDataException("The file holds no color libraries.");
            }
            return file;
        }

        private void Require(string name)
        {
            if (!LibraryExists(name))
            {
                throw new ArgumentException($"Color library '{name}' does not exist.");
            }
        }

        private void Add(string name, Dictionary<string, ColorData> colors)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("The library name cannot be empty.");
            }
            if (LibraryExists(name))
            {
                throw new InvalidOperationException($"Color library '{name}' already exists.");
            }
            _libraries[name] = colors;
            Save();
        }

        private void Save()
        {
            JsonFile.Write(PigmentPaths.ConfigFile(FileName), new LibrariesFile { ExportDate = DateTime.Now, Libraries = _libraries });
        }

        private class LibrariesFile
        {
            public int Version { get; set; } = 1;
            public DateTime ExportDate { get; set; }
            public Dictionary<string, Dictionary<string, ColorData>> Libraries { get; set; }
        }
    }

    /// <summary>
    /// What an export file holds (ColorStore.GetExportFileInfo).
    /// </summary>
    public class LibraryExportInfo
    {
        /// <summary>When the file was written.</summary>
        public DateTime ExportDate { get; internal set; }

        /// <summary>The libraries in the file.</summary>
        public List<string> LibraryNames { get; internal set; }

        /// <summary>How many libraries the file holds.</summary>
        public int LibraryCount { get; internal set; }

        /// <summary>How many colors the file holds.</summary>
        public int TotalColors { get; internal set; }

        /// <summary>The file's libraries that exist here already.</summary>
        public List<string> ConflictingLibraries { get; internal set; }

        /// <summary>Whether any library of the file exists here already.</summary>
        public bool HasConflicts => ConflictingLibraries.Count > 0;
    }

    /// <summary>
    /// The outcome of ColorStore.ImportLibrariesDetailed.
    /// </summary>
    public class LibraryImportResult
    {
        /// <summary>How many libraries the file holds.</summary>
        public int TotalLibraries { get; internal set; }

        /// <summary>How many libraries were imported.</summary>
        public int SuccessfulImports { get; internal set; }

        /// <summary>Libraries left out because they exist here already.</summary>
        public List<string> SkippedLibraries { get; } = new List<string>();

        /// <summary>Libraries that could not be imported, with the reason.</summary>
        public Dictionary<string, string> FailedLibraries { get; } = new Dictionary<string, string>();

        /// <summary>Whether no library failed.</summary>
        public bool IsSuccess => FailedLibraries.Count == 0;
    }
}
