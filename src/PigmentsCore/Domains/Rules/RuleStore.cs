using System;
using System.Collections.Generic;
using System.Linq;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;

namespace PigmentsCore.Domains.Rules
{
    /// <summary>
    /// Auto-color rules (group nickname prefix → color of a library), kept in Rules.json.
    /// </summary>
    public class RuleStore
    {
        private const string FileName = "Rules.json";

        private Dictionary<string, ColorRule> _rules;

        /// <summary>
        /// The store, read from the config folder on first use.
        /// </summary>
        public static RuleStore Instance { get; } = new RuleStore();

        private RuleStore()
        {
            RefreshFromFile();
        }

        /// <summary>
        /// Reloads the rules from disk.
        /// </summary>
        public void RefreshFromFile()
        {
            _rules = new Dictionary<string, ColorRule>();
            foreach (var rule in JsonFile.Read<RuleFileDto>(PigmentPaths.ConfigFile(FileName))?.Rules ?? new List<ColorRule>())
            {
                _rules[rule.Prefix] = rule;
            }
        }

        /// <summary>
        /// A copy of all rules.
        /// </summary>
        public IEnumerable<ColorRule> GetAll() => _rules.Values.ToList();

        /// <summary>
        /// Adds the rule of a prefix, or replaces it.
        /// </summary>
        public void AddOrUpdate(string prefix, string colorName, string library, bool isEnabled)
        {
            _rules[prefix] = new ColorRule(prefix, colorName, isEnabled) { Library = library };
            Save();
        }

        /// <summary>
        /// Removes the rule of a prefix; nothing happens for an unknown prefix.
        /// </summary>
        public void Remove(string prefix)
        {
            if (_rules.Remove(prefix))
            {
                Save();
            }
        }

        /// <summary>
        /// The color of the enabled rule with the longest prefix the nickname starts with, from the rule's
        /// library; null when no rule matches, the nickname is null or empty, or the color is missing.
        /// </summary>
        public ColorData GetAutoColor(string groupNickName)
        {
            if (string.IsNullOrEmpty(groupNickName))
            {
                return null;
            }
            var rule = _rules.Values
                .Where(r => r.IsEnabled && groupNickName.StartsWith(r.Prefix, StringComparison.Ordinal))
                .OrderByDescending(r => r.Prefix.Length)
                .FirstOrDefault();
            return rule != null && ColorStore.Instance.TryGetColorFromLibrary(rule.Library, rule.ColorName, out var color) ? color : null;
        }

        private void Save()
        {
            JsonFile.Write(PigmentPaths.ConfigFile(FileName), new RuleFileDto { Version = 1, Rules = _rules.Values.ToList() });
        }
    }

    /// <summary>
    /// The rules as a JSON file (Rules.json and the rules tab's import / export).
    /// </summary>
    public class RuleFileDto
    {
        /// <summary>The file format version.</summary>
        public int Version { get; set; }

        /// <summary>The rules.</summary>
        public List<ColorRule> Rules { get; set; }
    }
}
