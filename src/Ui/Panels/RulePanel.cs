/*
 * Builds a settings panel for prefix-based group coloring rules kept in RuleStore.Instance, with
 * colors taken from the libraries in ColorStore.Instance. The constructor builds the input, list
 * and import/export sections, then fills the library dropdown and the rules list. After each
 * change to the store, LoadRules rebuilds the list from scratch and marks rules whose color can't
 * be found. _currentLibraryForRules holds the library used for new rules and drives the shared
 * color dropdown. The public RefreshLibraries and RefreshColors let outside code resync the panel
 * after libraries or colors change.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Newtonsoft.Json;
using PigmentsCore.Domains.Colors;
using PigmentsCore.Domains.Rules;

namespace PigMent.Ui.Panels
{
	public class RulePanel : StackLayout
	{
		private readonly TextBox _prefixBox;
		private readonly ColorDropDownWithIcons _colorDropDown;
		private readonly ListBox _rulesList;
		private readonly DropDown _libraryDropdown;
		private readonly CheckBox _enabledCheckbox;
		/// <summary>
		/// Library name that new rules are saved with and that the color dropdown is filled from;
		/// seeded from ColorStore's active library and changed only when the user picks a different
		/// library.
		/// </summary>
		private string _currentLibraryForRules;

		public RulePanel()
		{
			HorizontalContentAlignment = HorizontalAlignment.Stretch;
			Padding = 10;
			Spacing = 15;

			// Initialize controls
			_prefixBox = new TextBox { PlaceholderText = "Enter group prefix..." };
			_colorDropDown = new ColorDropDownWithIcons();
			_enabledCheckbox = new CheckBox { Text = "Enabled", Checked = true };
			_libraryDropdown = new DropDown { Width = 200 };
			_rulesList = new ListBox();

			// LoadLibraries unhooks this handler while it fills the dropdown, so subscribing here
			// before that call does not cause a library switch during construction.
			_libraryDropdown.SelectedIndexChanged += OnLibraryChanged;
			// Set before LoadLibraries so that call can preselect this library and load its
			// colors.
			_currentLibraryForRules = ColorStore.Instance.ActiveLibraryName;

			Items.Add(CreateRuleInputSection());
			Items.Add(CreateRulesListSection());
			Items.Add(CreateImportExportSection());

			// Runs after every control exists and the current library is known; LoadRules comes
			// last because it only reads the stores.
			LoadLibraries();
			LoadRules();
		}

		private GroupBox CreateRuleInputSection()
		{
			var group = new GroupBox
			{
				Text = "Add New Rule",
				Padding = 10
			};

			var layout = new DynamicLayout
			{
				DefaultSpacing = new Eto.Drawing.Size(6, 6),
				Padding = new Padding(10)
			};

			layout.BeginVertical();

			layout.Add(new Label
			{
				Text = "Automatically color groups based on their name prefix.",
				Wrap = WrapMode.Word,
				TextAlignment = TextAlignment.Left
			}, null, false);

			layout.AddSeparateRow();

			var table = new TableLayout
			{
				Spacing = new Eto.Drawing.Size(6, 6),
				Rows =
				{
					new TableRow(
						new TableCell(new Label { Text = "Group Prefix:", TextAlignment = TextAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Width = 120}),
						_prefixBox
					),
					new TableRow(
						new TableCell(new Label { Text = "Default State:", TextAlignment = TextAlignment.Left, VerticalAlign = VerticalAlign.Middle, Width = 120}),
						_enabledCheckbox
					),
					new TableRow(
						new TableCell(new Label { Text = "Color Source:", TextAlignment = TextAlignment.Left, VerticalAlign = VerticalAlign.Middle, Width = 120}),
						_libraryDropdown
					),
					new TableRow(
						new TableCell(new Label { Text = "Color:", TextAlignment = TextAlignment.Left, VerticalAlign = VerticalAlign.Middle, Width = 120}),
						_colorDropDown
					)
				}
			};

			layout.Add(table);
			layout.AddSeparateRow();

			var addRuleButton = new Button { Text = "Add Rule", Width = 100 };
			addRuleButton.Click += AddRule;

			// The leading null takes up the spare width, so the button sits at the right end of
			// the row.
			layout.AddSeparateRow(null, addRuleButton);

			layout.EndVertical();
			group.Content = layout;
			return group;
		}

		private GroupBox CreateRulesListSection()
		{
			var group = new GroupBox
			{
				Text = "Auto Color Rules",
				Padding = 10
			};

			var stackLayout = new StackLayout { Spacing = 10 };

			// Buttons section
			var buttonsStackLayout = new StackLayout
			{
				Orientation = Orientation.Horizontal,
				Spacing = 5,
			};

			var buttonDelete = new Button { Text = "Delete Selected" };
			buttonDelete.Click += DeleteRule;

			var buttonToggle = new Button { Text = "Toggle Enabled" };
			buttonToggle.Click += ToggleRule;

			var buttonEdit = new Button { Text = "Edit Selected" };
			buttonEdit.Click += EditRule;

			var buttonClear = new Button { Text = "Clear All Rules" };
			buttonClear.Click += ClearAllRules;

			buttonsStackLayout.Items.Add(buttonDelete);
			buttonsStackLayout.Items.Add(buttonToggle);
			buttonsStackLayout.Items.Add(buttonEdit);
			buttonsStackLayout.Items.Add(buttonClear);

			// Rules list section
			stackLayout.Items.Add(new StackLayoutItem(
				new Panel
				{
					Padding = 10,
					Content = _rulesList
				}, HorizontalAlignment.Stretch, true));
			// The buttons go below the list, which was added with expand set so it takes the
			// remaining height.
			stackLayout.Items.Add(buttonsStackLayout);

			group.Content = stackLayout;
			return group;
		}


		/// <summary>
		/// Repopulates the library dropdown and reselects the current library, then reloads the
		/// color dropdown for that library.
		/// </summary>
		private void LoadLibraries()
		{
			var libraries = ColorStore.Instance.ListLibraries().ToList();

			// Clearing the items and setting SelectedKey in code would otherwise fire
			// OnLibraryChanged; the finally block reattaches the handler even if filling the list
			// throws.
			_libraryDropdown.SelectedIndexChanged -= OnLibraryChanged;

			try
			{
				_libraryDropdown.Items.Clear();
				foreach (var lib in libraries)
				{
					_libraryDropdown.Items.Add(lib);
				}

				// With no current library, nothing is selected after the clear.
				if (!string.IsNullOrEmpty(_currentLibraryForRules))
				{
					_libraryDropdown.SelectedKey = _currentLibraryForRules;
				}
			}
			finally
			{
				_libraryDropdown.SelectedIndexChanged += OnLibraryChanged;
			}

			// Runs after the handler is back and whether or not the key matched an entry, so the
			// color list always follows _currentLibraryForRules.
			RefreshColorDropdown(_currentLibraryForRules);
		}

		/// <summary>
		/// Asks ColorStore to load the named library and then has the color dropdown read from it.
		/// On any exception it shows an error and leaves the dropdown as it was.
		/// </summary>
		private void RefreshColorDropdown(string lib)
		{
			try
			{
				// LoadLibrary must come first, because RefreshFromCurrentLibrary reads whatever
				// library is now loaded.
				ColorStore.Instance.LoadLibrary(lib);
				_colorDropDown.RefreshFromCurrentLibrary();
			}
			catch (System.Exception ex)
			{
				MessageBox.Show($"Failed to refresh color dropdown: {ex.Message}. Library was likely deleted", "Error", MessageBoxType.Error);
				return;
			}
		}

		/// <summary>
		/// Rebuilds the whole list from the store, sorted by prefix, so it is safe to call after
		/// any add, remove, import or library change.
		/// </summary>
		public void LoadRules()
		{
			_rulesList.Items.Clear();
			var allRules = RuleStore.Instance.GetAll().OrderBy(r => r.Prefix);

			foreach (var rule in allRules)
			{
				// Each rule is checked against its own library, not the panel's current one, so
				// rules from other libraries are still validated.
				var colorExists = ColorStore.Instance.TryGetColorFromLibrary(rule.Library, rule.ColorName, out _);
				string displayText = rule.IsEnabled ? "Enabled" : "Disabled";
				if (!colorExists)
				{
					displayText += " (Color Missing)";
				}

				// For example, an enabled rule with prefix "Wall", color "Red" and library "Basic"
				// whose color is gone shows as "Wall → Red (Basic) [Enabled (Color Missing)]".
				string ruleText = $"{rule.Prefix} → {rule.ColorName} ({rule.Library}) [{displayText}]";

				// Tag holds the rule object that delete, toggle and edit read back; it is a
				// snapshot from the last rebuild.
				_rulesList.Items.Add(new ListItem
				{
					Text = ruleText,
					Key = rule.Prefix,
					Tag = rule
				});
			}
		}

		private StackLayout CreateImportExportSection()
		{
			var importButton = new Button { Text = "Import Rules" };
			var exportButton = new Button { Text = "Export Rules" };

			importButton.Click += ImportRules;
			exportButton.Click += ExportRules;

			return new StackLayout
			{
				Orientation = Orientation.Horizontal,
				Spacing = 10,
				Items = { importButton, exportButton }
			};
		}

		/// <summary>
		/// Writes every stored rule to a JSON file the user chooses; cancelling the dialog does
		/// nothing.
		/// </summary>
		private void ExportRules(object sender, EventArgs e)
		{
			var dialog = new SaveFileDialog
			{
				Filters = { new FileDialogFilter("JSON Files", ".json") },
				Title = "Export Auto Color Rules"
			};

			if (dialog.ShowDialog(this) == DialogResult.Ok)
			{
				try
				{
					// Wraps the rules in a versioned object, the same RuleFileDto shape that
					// ImportRules reads back.
					var data = new RuleFileDto
					{
						Version = 1,
						Rules = RuleStore.Instance.GetAll().ToList()
					};

					string json = JsonConvert.SerializeObject(data, Formatting.Indented);
					// WriteAllText replaces any existing file at that path.
					System.IO.File.WriteAllText(dialog.FileName, json);
					MessageBox.Show(this, $"Rules exported successfully.", "Export Complete", MessageBoxType.Information);
				}
				catch (System.Exception ex)
				{
					MessageBox.Show(this, $"Failed to export rules: {ex.Message}", "Error", MessageBoxType.Error);
				}
			}
		}

		/// <summary>
		/// Replaces all stored rules with those in a chosen JSON file, keeping only rules whose
		/// color exists in its library.
		/// </summary>
		private void ImportRules(object sender, EventArgs e)
		{
			var dialog = new OpenFileDialog
			{
				Filters = { new FileDialogFilter("JSON Files", ".json") },
				Title = "Import Auto Color Rules"
			};

			if (dialog.ShowDialog(this) == DialogResult.Ok)
			{
				try
				{
					string json = System.IO.File.ReadAllText(dialog.FileName);
					// A file holding only "null" deserializes to null, which the next check
					// reports as an invalid format.
					var data = JsonConvert.DeserializeObject<RuleFileDto>(json);

					if (data?.Rules == null)
						throw new System.Exception("Invalid rule file format.");

					// Ask before replacing the rules when some colors can't be found
					var missing = data.Rules
						.Where(r => !ColorStore.Instance.TryGetColorFromLibrary(r.Library, r.ColorName, out _))
						.Select(r => $"{r.Prefix} → {r.ColorName} ({r.Library})").ToList();
					// The prompt appears only when at least one color is missing; answering No
					// returns before the store is touched. If every color is missing and the user
					// says Yes, the store ends up empty.
					if (missing.Any() && MessageBox.Show(this, $"These colors were not found, so their rules will be skipped:\n{string.Join("\n", missing)}\n\nDo you want to replace your rules with the others?",
							"Colors Not Found", MessageBoxButtons.YesNo, MessageBoxType.Question) != DialogResult.Yes)
						return;

					// Clear existing rules
					var existingRules = RuleStore.Instance.GetAll().ToList();
					// The list is taken with ToList before removing, so removal does not change
					// the sequence being looped over. An exception partway through leaves the
					// rules removed so far deleted and goes to the error message.
					foreach (var rule in existingRules)
					{
						RuleStore.Instance.Remove(rule.Prefix);
					}

					// Import new rules
					foreach (var rule in data.Rules)
					{
						// Applies the same lookup as the prompt above, so exactly the listed rules
						// are left out.
						if (ColorStore.Instance.TryGetColorFromLibrary(rule.Library, rule.ColorName, out _))
						{
							RuleStore.Instance.AddOrUpdate(rule.Prefix, rule.ColorName, rule.Library, rule.IsEnabled);
						}
					}

					LoadRules();
					MessageBox.Show(this, "Rules imported successfully.", "Import Complete", MessageBoxType.Information);
				}
				catch (System.Exception ex)
				{
					MessageBox.Show(this, $"Failed to import rules: {ex.Message}", "Error", MessageBoxType.Error);
				}
			}
		}

		/// <summary>
		/// Switches the library used for new rules when the user picks another entry.
		/// </summary>
		private void OnLibraryChanged(object sender, EventArgs e)
		{
			var selectedLib = _libraryDropdown.SelectedKey;
			// Null covers a cleared selection; reselecting the same library skips a needless
			// reload.
			if (selectedLib != null && selectedLib != _currentLibraryForRules)
			{
				_currentLibraryForRules = selectedLib;
				RefreshColorDropdown(_currentLibraryForRules);
			}
		}

		/// <summary>
		/// Takes the event-handler signature but does the same two steps as the public
		/// RefreshColors below.
		/// </summary>
		private void RefreshColors(object sender, EventArgs e)
		{
			RefreshColorDropdown(_currentLibraryForRules);
			LoadRules(); // Refresh rules list
		}

		/// <summary>
		/// Checks the input, confirms before overwriting a rule with the same prefix, then saves
		/// and resets the prefix and enabled fields. The library and color choices are kept for the
		/// next rule.
		/// </summary>
		private void AddRule(object sender, EventArgs e)
		{
			// Trimming turns a whitespace-only prefix into "", which the check below rejects, and
			// null text stays null.
			string prefix = _prefixBox.Text?.Trim();
			string colorName = _colorDropDown.SelectedColorName;

			if (string.IsNullOrEmpty(prefix))
			{
				MessageBox.Show(this, "Please enter a prefix.", "Invalid Input", MessageBoxType.Warning);
				return;
			}
			else if (string.IsNullOrEmpty(colorName))
			{
				MessageBox.Show(this, "Please select a color.", "Invalid Input", MessageBoxType.Warning);
				return;
			}
			else if (!ColorStore.Instance.TryGetColorFromLibrary(_currentLibraryForRules, colorName, out _))
			{
				MessageBox.Show(this, $"Color '{colorName}' does not exist in library '{_currentLibraryForRules}'.", "Color Not Found", MessageBoxType.Warning);
				return;
			}

			try
			{
				// If rule with same prefix exists, ask for confirmation
				var existingRule = RuleStore.Instance.GetAll().FirstOrDefault(r => r.Prefix == prefix);
				if (existingRule != null)
				{
					if (MessageBox.Show(this, $"A rule for prefix '{prefix}' already exists. Do you want to update it?", "Rule Exists", MessageBoxButtons.YesNo, MessageBoxType.Question) != DialogResult.Yes)
					{
						return;
					}
				}

				// Add or update rule
				RuleStore.Instance.AddOrUpdate(prefix, colorName, _currentLibraryForRules, _enabledCheckbox.Checked ?? true);
				_prefixBox.Text = string.Empty;
				_enabledCheckbox.Checked = true;
				LoadRules();
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(this, $"Failed to add rule: {ex.Message}", "Error", MessageBoxType.Error);
			}
		}

		private void DeleteRule(object sender, EventArgs e)
		{
			// The pattern match fails when nothing is selected, which leads to the warning at the
			// end.
			if (_rulesList.SelectedValue is ListItem item && item.Tag is ColorRule rule)
			{
				if (MessageBox.Show($"Delete auto rule for prefix '{rule.Prefix}'?",
					"Confirm Delete", MessageBoxButtons.YesNo, MessageBoxType.Question) == DialogResult.Yes)
				{
					try
					{
						RuleStore.Instance.Remove(rule.Prefix);
						LoadRules();
						MessageBox.Show(this, "Rule deleted successfully.", "Rule Deleted", MessageBoxType.Information);
					}
					catch (System.Exception ex)
					{
						MessageBox.Show(this, $"Failed to delete rule: {ex.Message}", "Error", MessageBoxType.Error);
					}
				}
				return;
			}
			MessageBox.Show(this, "Please select a rule to delete.", "No Selection", MessageBoxType.Warning);
		}

		private void ToggleRule(object sender, EventArgs e)
		{
			// Flips the enabled state by saving the same prefix, color and library with the
			// opposite flag, then rebuilds the list.
			if (_rulesList.SelectedValue is ListItem item && item.Tag is ColorRule rule)
			{
				try
				{
					// Toggle the IsEnabled state
					RuleStore.Instance.AddOrUpdate(rule.Prefix, rule.ColorName, rule.Library, !rule.IsEnabled);
					LoadRules();
				}
				catch (System.Exception ex)
				{
					MessageBox.Show(this, $"Failed to toggle rule: {ex.Message}", "Error", MessageBoxType.Error);
				}
				return;
			}
			MessageBox.Show(this, "Please select a rule to toggle.", "No Selection", MessageBoxType.Warning);
		}

		private void EditRule(object sender, EventArgs e)
		{
			if (_rulesList.SelectedValue is ListItem item && item.Tag is ColorRule rule)
			{
				ShowEditRuleDialog(rule);
			}
			else
			{
				MessageBox.Show(this, "Please select a rule to edit.", "No Selection", MessageBoxType.Warning);
			}
		}

		/// <summary>
		/// Removes each rule by prefix after one confirmation.
		/// </summary>
		private void ClearAllRules(object sender, EventArgs e)
		{
			// The count is taken before deleting, so the final message can report how many were
			// removed.
			var allRules = RuleStore.Instance.GetAll().ToList();

			if (!allRules.Any())
			{
				MessageBox.Show(this, "No rules to clear.", "No Rules", MessageBoxType.Information);
				return;
			}

			if (MessageBox.Show(this, $"Are you sure you want to delete all {allRules.Count} rules? This cannot be undone.",
				"Clear All Rules", MessageBoxButtons.YesNo, MessageBoxType.Question) == DialogResult.Yes)
			{
				try
				{
					foreach (var rule in allRules)
					{
						RuleStore.Instance.Remove(rule.Prefix);
					}
					LoadRules();
					MessageBox.Show(this, $"All {allRules.Count} rules have been deleted.", "Rules Cleared", MessageBoxType.Information);
				}
				catch (System.Exception ex)
				{
					MessageBox.Show(this, $"Failed to clear rules: {ex.Message}", "Error", MessageBoxType.Error);
				}
			}
		}

		/// <summary>
		/// Opens a modal editor with its own controls, separate from the panel's inputs. The store
		/// changes only when Save passes every check, and the list reloads only when the dialog
		/// returns true.
		/// </summary>
		private void ShowEditRuleDialog(ColorRule rule)
		{
			var dialog = new Dialog<bool>
			{
				Title = $"Edit Rule: {rule.Prefix}",
				Padding = 20,
				Resizable = false,
				Width = 400
			};

			// Prefix input
			var prefixBox = new TextBox { Text = rule.Prefix, Width = 200 };

			// Library dropdown
			var libraryDropdown = new DropDown { Width = 200 };
			var libraries = ColorStore.Instance.ListLibraries().ToList();
			foreach (var lib in libraries)
			{
				libraryDropdown.Items.Add(lib);
			}
			// The initial selection is set before the change handler is attached, so it triggers
			// no refresh; the colors are loaded explicitly below instead.
			libraryDropdown.SelectedKey = rule.Library;

			// Color dropdown with icons
			var colorDropdown = new ColorDropDownWithIcons();
			libraryDropdown.SelectedIndexChanged += (s, args) =>
			{
				var selectedLib = libraryDropdown.SelectedKey;
				if (selectedLib != null)
				{
					// Refreshes only this dialog's dropdown from the chosen library, unlike the
					// panel, which first asks ColorStore to load the library.
					colorDropdown.RefreshFromLibrary(selectedLib);
				}
			};

			// Load colors for initial library
			colorDropdown.RefreshFromLibrary(rule.Library);
			colorDropdown.SetSelectedColorName(rule.ColorName);

			// Enabled checkbox
			var enabledCheckbox = new CheckBox
			{
				Text = "Enabled",
				Checked = rule.IsEnabled
			};

			var saveButton = new Button { Text = "Save" };
			var cancelButton = new Button { Text = "Cancel" };

			saveButton.Click += (s, args) =>
			{
				string prefix = prefixBox.Text?.Trim();
				string lib = libraryDropdown.SelectedKey;
				string colorName = colorDropdown.SelectedColorName;
				// Here an indeterminate checkbox counts as disabled, unlike AddRule, which treats
				// it as enabled.
				bool enabled = enabledCheckbox.Checked ?? false;

				if (string.IsNullOrEmpty(prefix))
				{
					MessageBox.Show(this, "Please enter a prefix.", "Invalid Input", MessageBoxType.Warning);
					return;
				}

				if (string.IsNullOrEmpty(lib))
				{
					MessageBox.Show(this, "Please select a library.", "Invalid Input", MessageBoxType.Warning);
					return;
				}

				if (string.IsNullOrEmpty(colorName))
				{
					MessageBox.Show(this, "Please select a color.", "Invalid Input", MessageBoxType.Warning);
					return;
				}

				if (!ColorStore.Instance.TryGetColorFromLibrary(lib, colorName, out _))
				{
					MessageBox.Show(this, $"Color '{colorName}' does not exist in library '{lib}'.", "Color Not Found", MessageBoxType.Warning);
					return;
				}

				try
				{
					// Update rule
					if (prefix != rule.Prefix)
					{
						// Prefix changed, update entire rule
						RuleStore.Instance.Remove(rule.Prefix);
					}

					RuleStore.Instance.Remove(rule.Prefix);
					// The rule is stored under the possibly new prefix. Because the old prefix was
					// removed first, renaming "Wall" to "Walls" leaves no rule under "Wall".
					RuleStore.Instance.AddOrUpdate(prefix, colorName, lib, enabled);


					// Closing with true makes ShowModal return true. Failed checks return earlier
					// without closing, so the user can correct the input.
					dialog.Close(true);
				}
				catch (System.Exception ex)
				{
					MessageBox.Show($"Failed to update rule: {ex.Message}", "Error", MessageBoxType.Error);
				}
			};

			// Closing with false skips the reload and the success message.
			cancelButton.Click += (s, args) => dialog.Close(false);

			dialog.Content = new StackLayout
			{
				Spacing = 15,
				Items =
				{
					new TableLayout
					{
						Spacing = new Eto.Drawing.Size(10, 10),
						Rows =
						{
							new TableRow(new Label { Text = "Prefix:" }, prefixBox),
							new TableRow(new Label { Text = "Library:" }, libraryDropdown),
							new TableRow(new Label { Text = "Color:" }, colorDropdown),
							new TableRow(new Label(), enabledCheckbox)
						}
					},
					new StackLayout
					{
						Orientation = Orientation.Horizontal,
						Spacing = 10,
						Items = { saveButton, cancelButton }
					}
				}
			};

			if (dialog.ShowModal(this))
			{
				LoadRules();
				MessageBox.Show(this, "Rule updated successfully.", "Rule Updated", MessageBoxType.Information);
			}
		}

		/// <summary>
		/// Repopulates the libraries while keeping the current one selected, then rebuilds the
		/// rules list.
		/// </summary>
		public void RefreshLibraries()
		{
			LoadLibraries();
			LoadRules(); // Refresh rules to update "Color Missing" status
		}

		/// <summary>
		/// Reloads the current library's colors into the dropdown and rebuilds the list so "(Color
		/// Missing)" markers match the store.
		/// </summary>
		public void RefreshColors()
		{
			RefreshColorDropdown(_currentLibraryForRules);
			LoadRules();
		}
	}
}
