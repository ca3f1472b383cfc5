/*
 * Lets the user view and edit the keyboard shortcuts kept by SettingsManager. Stored hotkey
 * strings mark Ctrl, Shift and Alt with ^, + and %. LoadShortcuts turns each one into a modifier
 * prefix and a key for a grid row, with name-only group header rows between them. Choosing a row
 * fills two combo boxes. Closing either drop-down filters the key list for the chosen prefix,
 * writes both values back to the row and reruns the duplicate check. ApplyButton_Click refuses to
 * save while duplicates are flagged. Otherwise it converts each row back to the ^+% form and
 * passes it to the SettingsManager setter chosen by the row's position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using BrateLin.Managers;
using BrateLin.Models;
using System.Windows.Controls.Primitives;

namespace BrateLin.Controls
{
    public partial class SettingsShortCutControl : UserControl
    {
        private System.Windows.Forms.Form _form = null;
        /// <summary>
        /// Row order is significant: ApplyButton_Click maps each row to a setting by its index in
        /// this collection.
        /// </summary>
        public ObservableCollection<SettingsShortCutModel> Shortcuts { get; set; }
            = new ObservableCollection<SettingsShortCutModel>();

        /// <summary>
        /// A separate copy of the selected row, rebuilt on each selection and updated together with
        /// the row when a drop-down closes.
        /// </summary>
        private SettingsShortCutModel SettingsShortCutModel;

        /// <summary>
        /// Each prefix ends with "+", the same form produced when a row's combination is split at
        /// its last "+".
        /// </summary>
        public List<string> MainCombinations { get; set; } = new List<string>
        {
            "Ctrl+", "Alt+", "Ctrl+Shift+", "Ctrl+Alt+", "Shift+Alt+", "Ctrl+Shift+Alt+"
        };

        public List<string> AdditionalKeys { get; set; } = new List<string>
        {
            "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N",
            "O", "P", "Q", "R", "S", "T", "U", "V", "W", "Y", "X", "Z", "F1", "F2", "F3", "F4", "F5", "F6", "F7", "F8", "F9", "F10", "F11", "F12"
        };

        /// <summary>
        /// For a given prefix, the keys listed here are removed from the choices offered in the key
        /// combo box.
        /// </summary>
        private Dictionary<string, HashSet<string>> restrictedShortcuts = new Dictionary<string, HashSet<string>>
        {
            { "Ctrl+", new HashSet<string> { "C", "V", "X", "Z", "S", "A", "P", "F", "B", "I", "U" } },
            { "Shift+", new HashSet<string> { "Space", "F2", "F11" } },
            { "Alt+", new HashSet<string> { "Enter", "F1", "F8" } },
            { "Ctrl+Shift+", new HashSet<string> { "L", "U" } },
            { "Ctrl+Alt+", new HashSet<string> { "F9" } },
            { "Shift+Alt+", new HashSet<string> { "Right Arrow", "Left Arrow" } },
            { "Ctrl+Shift+Alt+", new HashSet<string> { "F9" } }
        };

        private bool duplicateFound;
        /// <summary>
        /// Stays -1 until a row is selected; while it is -1, closing a drop-down filters the keys
        /// but changes no row.
        /// </summary>
        private int selectedRowIndex = -1;

        public SettingsShortCutControl(System.Windows.Forms.Form form)
        {
            InitializeComponent();
            _form = form;
            this.DataContext = this;
            LoadShortcuts();
            // The grid stays read-only and edits happen only through the combo boxes. These stay
            // disabled until a row with a combination is selected.
            ShortcutsDataGrid.IsReadOnly = true;
            mainCombinationComboBox.IsEnabled = false;
            additionalKeyComboBox.IsEnabled = false;

            // One handler serves both combo boxes, so changing either the prefix or the key
            // commits the pair.
            mainCombinationComboBox.DropDownClosed += ComboBox_DropDownClosed;
            additionalKeyComboBox.DropDownClosed += ComboBox_DropDownClosed;
        }

        private void LoadShortcuts()
        {
            // Header rows get only a Name. They therefore sit at indexes 0, 4 and 10, which have
            // no case in ApplyButton_Click. The shortcut rows fill indexes 1–3, 5–9 and 11–12.
            Shortcuts.Add(new SettingsShortCutModel { Name = "Анализ функций" });
            // Leading spaces in names indent entries under their header; selection trims them off
            // the copy.
            Shortcuts.Add(new SettingsShortCutModel
            {
                Name = "   Влияющие",
                MainCombination = GetMainCombination(SettingsManager.InfluenceFormulaHotkey),
                AdditionalKey = GetAdditionalKey(SettingsManager.InfluenceFormulaHotkey)
            });
            Shortcuts.Add(new SettingsShortCutModel
            {
                Name = "   Зависимые",
                MainCombination = GetMainCombination(SettingsManager.DependFormulaHotkey),
                AdditionalKey = GetAdditionalKey(SettingsManager.DependFormulaHotkey)
            });
            Shortcuts.Add(new SettingsShortCutModel
            {
                Name = "   Закрыть все окна",
                MainCombination = GetMainCombination(SettingsManager.CloseAllDescribeFormulaWindowsHotkey),
                AdditionalKey = GetAdditionalKey(SettingsManager.CloseAllDescribeFormulaWindowsHotkey)
            });

            Shortcuts.Add(new SettingsShortCutModel { Name = "Макросы" });
            Shortcuts.Add(new SettingsShortCutModel
            {
                Name = "   Формат",
                MainCombination = GetMainCombination(SettingsManager.FormatMacroHotkey),
                AdditionalKey = GetAdditionalKey(SettingsManager.FormatMacroHotkey)
            });
            Shortcuts.Add(new SettingsShortCutModel
            {
                Name = "   Вставка",
                MainCombination = GetMainCombination(SettingsManager.PasteMacroHotkey),
                AdditionalKey = GetAdditionalKey(SettingsManager.PasteMacroHotkey)
            });
            Shortcuts.Add(new SettingsShortCutModel
            {
                Name = "   Заливка",
                MainCombination = GetMainCombination(SettingsManager.FillMacroHotkey),
                AdditionalKey = GetAdditionalKey(SettingsManager.FillMacroHotkey)
            });
            Shortcuts.Add(new SettingsShortCutModel
            {
                Name = "   Оси",
                MainCombination = GetMainCombination(SettingsManager.AxisMacroHotkey),
                AdditionalKey = GetAdditionalKey(SettingsManager.AxisMacroHotkey)
            });
            Shortcuts.Add(new SettingsShortCutModel
            {
                Name = "   Удалить внешние связи",
                MainCombination = GetMainCombination(SettingsManager.RemoveExternalLinksMacroHotkey),
                AdditionalKey = GetAdditionalKey(SettingsManager.RemoveExternalLinksMacroHotkey)
            });

            Shortcuts.Add(new SettingsShortCutModel { Name = "Анализ файлов" });
            Shortcuts.Add(new SettingsShortCutModel
            {
                Name = "   Выделить ячейки",
                MainCombination = GetMainCombination(SettingsManager.HighlightingCellsHotkey),
                AdditionalKey = GetAdditionalKey(SettingsManager.HighlightingCellsHotkey)
            });
            Shortcuts.Add(new SettingsShortCutModel
            {
                Name = "   Анализ веса",
                MainCombination = GetMainCombination(SettingsManager.WeightAnalyzeHotkey),
                AdditionalKey = GetAdditionalKey(SettingsManager.WeightAnalyzeHotkey)
            });
        }

        public static string GetMainCombination(string value)
        {
            // A leading ^ means Ctrl; "+" anywhere means Shift and "%" means Alt. Example: "^+a"
            // starts with ^, contains "+" but no "%", giving "Ctrl+Shift+". "%{F4}" gives "Alt+".
            // A string with none of these marks gives an empty prefix.
            if (value.StartsWith("^"))
            {
                if (value.Contains("+"))
                {
                    return value.Contains("%") ? "Ctrl+Shift+Alt+" : "Ctrl+Shift+";
                }
                return value.Contains("%") ? "Ctrl+Alt+" : "Ctrl+";
            }
            else if (value.Contains("%"))
            {
                return value.Contains("+") ? "Shift+Alt+" : "Alt+";
            }
            else if (value.Contains("+"))
            {
                return "Shift+";
            }
            return string.Empty;
        }

        public static string GetAdditionalKey(string value)
        {
            // Prefixes are stripped only in the order ^, +, %, each at most once. Example:
            // "^+%{F9}" loses ^, then +, then %, leaving "{F9}". The braces are then removed,
            // giving "F9"; "^a" gives "A".
            foreach (var prefix in new[] { "^", "+", "%" })
            {
                if (value.StartsWith(prefix))
                {
                    value = value.Substring(prefix.Length);
                }
            }
            if (value.StartsWith("{") && value.EndsWith("}"))
            {
                value = value.Substring(1, value.Length - 2);
            }
            return value.ToUpper();
        }

        private void ShortcutsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ShortcutsDataGrid.SelectedItem is SettingsShortCutModel selectedShortcut)
            {
                selectedRowIndex = Shortcuts.IndexOf(selectedShortcut);

                // Header rows have no combination, so both combo boxes are cleared and disabled
                // for them.
                if (string.IsNullOrEmpty(selectedShortcut.Combination))
                {
                    mainCombinationComboBox.Text = "";
                    additionalKeyComboBox.Text = "";
                    mainCombinationComboBox.IsEnabled = false;
                    additionalKeyComboBox.IsEnabled = false;
                }
                else
                {
                    mainCombinationComboBox.IsEnabled = true;
                    additionalKeyComboBox.IsEnabled = true;

                    string combination = selectedShortcut.Combination.Trim();
                    // Splitting at the last "+" keeps the modifier chain together. "Ctrl+Shift+A"
                    // becomes "Ctrl+Shift+" and "A". With no "+", the whole text becomes the
                    // prefix and the key is empty.
                    int lastPlusIndex = combination.LastIndexOf('+');
                    string mainCombination = lastPlusIndex >= 0 ? combination.Substring(0, lastPlusIndex + 1) : combination;
                    string additionalKey = lastPlusIndex >= 0 ? combination.Substring(lastPlusIndex + 1) : string.Empty;

                    SettingsShortCutModel = new SettingsShortCutModel
                    {
                        Name = selectedShortcut.Name.Trim(),
                        MainCombination = mainCombination,
                        AdditionalKey = additionalKey
                    };

                    mainCombinationComboBox.Text = mainCombination;
                    additionalKeyComboBox.Text = additionalKey;

                    // ✅ Применяем ограничения при выборе строки
                    if (mainCombinationComboBox.SelectedItem is string currentMainCombination)
                    {
                        UpdateAdditionalKeys(currentMainCombination);
                    }
                }
            }
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Filtering runs before the key text is read. A key the new prefix forbids is replaced
            // by the first allowed key before it is saved to the row.
            if (mainCombinationComboBox.SelectedItem is string selectedMainCombination)
            {
                UpdateAdditionalKeys(selectedMainCombination);
            }

            if (selectedRowIndex >= 0)
            {
                string newCombination = mainCombinationComboBox.Text;
                string newKey = additionalKeyComboBox.Text;

                Shortcuts[selectedRowIndex].MainCombination = newCombination;
                Shortcuts[selectedRowIndex].AdditionalKey = newKey;

                if (SettingsShortCutModel != null)
                {
                    SettingsShortCutModel.MainCombination = newCombination;
                    SettingsShortCutModel.AdditionalKey = newKey;
                }

                // Rechecked on every commit, so the flag ApplyButton_Click tests reflects the
                // latest edit.
                CheckForDuplicates();
            }
        }

        private void UpdateAdditionalKeys(string mainCombination)
        {
            HashSet<string> restrictedKeys;
            // Filters a copy so AdditionalKeys keeps all 38 entries. Example: "Ctrl+" removes its
            // 11 listed keys, leaving 27 choices. A prefix with no entry keeps the full list.
            List<string> filteredKeys = new List<string>(AdditionalKeys);

            if (restrictedShortcuts.TryGetValue(mainCombination, out restrictedKeys))
            {
                filteredKeys.RemoveAll(k => restrictedKeys.Contains(k));
            }

            string? previousSelection = additionalKeyComboBox.SelectedItem as string;
            additionalKeyComboBox.ItemsSource = filteredKeys;

            // Сброс выбора, если текущее значение недоступно
            if (!filteredKeys.Contains(previousSelection))
            {
                additionalKeyComboBox.SelectedIndex = filteredKeys.Count > 0 ? 0 : -1;
            }
        }

        private void CheckForDuplicates()
        {
            // All warnings are cleared first, so a row that is no longer duplicated loses its
            // mark.
            duplicateFound = false;

            foreach (var shortcut in Shortcuts)
            {
                shortcut.Alarm = null;
            }

            for (int i = 0; i < Shortcuts.Count; i++)
            {
                var currentShortcut = Shortcuts[i];

                // Rows without a combination are skipped as the outer row. As the inner row, their
                // empty combination cannot equal a non-empty one, so headers are never flagged.
                if (string.IsNullOrEmpty(currentShortcut.Combination))
                    continue;

                for (int j = 0; j < Shortcuts.Count; j++)
                {
                    if (i == j) continue;

                    // Both rows of every matching pair get the warning mark, so each conflicting
                    // shortcut is shown.
                    if (currentShortcut.Combination == Shortcuts[j].Combination)
                    {
                        currentShortcut.Alarm = "⚠";
                        Shortcuts[j].Alarm = "⚠";
                        duplicateFound = true;
                    }
                }
            }

            if (!duplicateFound)
            {
                duplicateFound = false;
            }
        }

        public void ResetButton_Click()
        {
            // Changes only SettingsManager; the rows already loaded in the grid are not rebuilt
            // here.
            SettingsManager.SetDefaultShortCutsSettings();
        }

        public void RecoveryButton_Click()
        {
            SettingsManager.LoadSettings();
        }

        public bool ApplyButton_Click()
        {
            // Nothing is saved while the last duplicate check found a clash.
            if (duplicateFound)
            {
                return false;
            }

            foreach (var shortcut in Shortcuts)
            {
                // The index picks the setting, matching the order built in LoadShortcuts; header
                // indexes match no case and are passed over.
                switch (Shortcuts.IndexOf(shortcut))
                {
                    case 1: SettingsManager.UpdateInfluenceFormulaHotkey(ConvertHotKeyToSystemType(shortcut.Combination)); break;
                    case 2: SettingsManager.UpdateDependFormulaHotkey(ConvertHotKeyToSystemType(shortcut.Combination)); break;
                    case 3: SettingsManager.UpdateCloseAllDescribeFormulaWindowsHotkey(ConvertHotKeyToSystemType(shortcut.Combination)); break;
                    case 5: SettingsManager.UpdateFormatMacroHotkey(ConvertHotKeyToSystemType(shortcut.Combination)); break;
                    case 6: SettingsManager.UpdatePasteMacroHotkey(ConvertHotKeyToSystemType(shortcut.Combination)); break;
                    case 7: SettingsManager.UpdateFillMacroHotkey(ConvertHotKeyToSystemType(shortcut.Combination)); break;
                    case 8: SettingsManager.UpdateAxisMacroHotkey(ConvertHotKeyToSystemType(shortcut.Combination)); break;
                    case 9: SettingsManager.UpdateRemoveExternalLinksMacroHotkey(ConvertHotKeyToSystemType(shortcut.Combination)); break;
                    case 11: SettingsManager.UpdateHighlightingCellsHotkey(ConvertHotKeyToSystemType(shortcut.Combination)); break;
                    case 12: SettingsManager.UpdateWeightAnalyzeHotkey(ConvertHotKeyToSystemType(shortcut.Combination)); break;
                }
            }

            return true;
        }

        private string ConvertHotKeyToSystemType(string value)
        {
            // Reverses the splitting used when loading. A null value gives -1 here and ends up as
            // an empty string.
            int lastPlusIndex = value?.LastIndexOf('+') ?? -1;
            string mainPart = lastPlusIndex >= 0 ? value.Substring(0, lastPlusIndex + 1) : value;
            // Separators are removed before Shift is mapped to "+", so the result holds only
            // modifier marks. Example: "Ctrl+Shift+" becomes "CtrlShift", then "^+".
            mainPart = mainPart?.Replace("+", "");
            mainPart = mainPart?.Replace("Ctrl", "^").Replace("Shift", "+").Replace("Alt", "%");

            string modifierKey = lastPlusIndex >= 0 && value != null ? value.Substring(lastPlusIndex + 1) : string.Empty;
            // Function keys are wrapped in braces and other keys lowercased. Example:
            // "Ctrl+Shift+F9" gives "^+{F9}" and "Alt+A" gives "%a", which GetMainCombination and
            // GetAdditionalKey read back as the same prefix and key.
            modifierKey = modifierKey.ToUpper() switch
            {
                "F1" => "{F1}", "F2" => "{F2}", "F3" => "{F3}", "F4" => "{F4}",
                "F5" => "{F5}", "F6" => "{F6}", "F7" => "{F7}", "F8" => "{F8}",
                "F9" => "{F9}", "F10" => "{F10}", "F11" => "{F11}", "F12" => "{F12}",
                _ => modifierKey.ToLower()
            };

            return mainPart + modifierKey;
        }
    }
}
