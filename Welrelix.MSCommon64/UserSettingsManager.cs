/*
 * Keeps one dialog's settings in a per-user text file under the application-data folder; the file
 * is read when the manager is built and written only by Save. Both classes share one dictionary
 * whose keys are the section and the key joined by '|'. UserInterface copies values between that
 * dictionary and WinForms controls, so a changed value reaches the file only after Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Welrelix.MSCommon64
{
    /// <summary>
    /// The settings of one dialog, kept per user in a small file ([section] and key=value lines)
    /// </summary>
    public class UserSettingsManager
    {
        private readonly string filePath;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public UserInterface UI { get; private set; }

        public UserSettingsManager(string name)
        {
            // For example, the name "Rail" gives the file Welrelix\Rail.settings under the user's
            // roaming application-data folder.
            filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welrelix", name + ".settings");
            UI = new UserInterface(values);

            if (File.Exists(filePath))
            {
                string section = "";
                foreach (string line in File.ReadAllLines(filePath))
                {
                    // Lines before any header belong to section "". The key is the text before the
                    // first '=' and the value is everything after it, so values may contain '='. A
                    // repeated key overwrites the earlier one, and lines that are neither headers
                    // nor contain '=' are skipped.
                    if (line.StartsWith("[") && line.EndsWith("]"))
                        section = line.Substring(1, line.Length - 2);
                    else if (line.Contains("="))
                        values[section + "|" + line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                }
            }
        }

        public void Save()
        {
            List<string> lines = new List<string>();
            string section = null;
            List<string> keys = new List<string>(values.Keys);
            // An ordinal sort keeps every key of a section together, so each section gets a single
            // header. Keys of section "" are written under "[]", which reads back as section "".
            keys.Sort(StringComparer.Ordinal);
            foreach (string key in keys)
            {
                string keySection = key.Substring(0, key.IndexOf('|'));
                if (keySection != section)
                {
                    section = keySection;
                    lines.Add("[" + section + "]");
                }
                lines.Add(key.Substring(key.IndexOf('|') + 1) + "=" + values[key]);
            }
            // The folder is created first, because the file cannot be written into a missing
            // directory.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllLines(filePath, lines);
        }
    }

    /// <summary>
    /// Moves values between the settings and the dialog's controls; returns false when there is no saved value
    /// </summary>
    public class UserInterface
    {
        private readonly Dictionary<string, string> values;

        internal UserInterface(Dictionary<string, string> values)
        {
            this.values = values;
        }

        private bool TryGet(string key, string section, out string value)
        {
            // A null section means "", the same section as lines read before any header.
            return values.TryGetValue((section ?? "") + "|" + key, out value);
        }

        private void Set(string key, string section, string value)
        {
            values[(section ?? "") + "|" + key] = value;
        }

        public bool SynchTextBoxFromSettings(string key, TextBox textBox, string section = null)
        {
            string value;
            if (!TryGet(key, section, out value)) return false;
            textBox.Text = value;
            return true;
        }

        public bool SynchCheckBoxFromSettings(string key, CheckBox checkBox, string section = null)
        {
            string value;
            if (!TryGet(key, section, out value)) return false;
            // Only the exact text "True" checks the box; any other stored text unchecks it.
            checkBox.Checked = value == bool.TrueString;
            return true;
        }

        public bool SynchComboBoxFromSettings(string key, ComboBox comboBox, string section = null)
        {
            string value;
            // A stored value that matches no item returns false and leaves the selection
            // unchanged.
            if (!TryGet(key, section, out value) || comboBox.FindStringExact(value) < 0) return false;
            comboBox.SelectedIndex = comboBox.FindStringExact(value);
            return true;
        }

        public void SynchSettingsFromTextBox(string key, TextBox textBox, string section = null)
        {
            Set(key, section, textBox.Text);
        }

        public void SynchSettingsFromCheckBox(string key, CheckBox checkBox, string section = null)
        {
            Set(key, section, checkBox.Checked.ToString());
        }

        public void SynchSettingsFromComboBox(string key, ComboBox comboBox, string section = null)
        {
            // The combo's Text is stored, so typed text that is not an item will not be restored
            // by SynchComboBoxFromSettings.
            Set(key, section, comboBox.Text);
        }
    }
}
