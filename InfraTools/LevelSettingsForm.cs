/*
 * Lists level settings files (*.dat) from a shared folder and a local folder, applies a chosen
 * file or a reset to views, and saves view level settings into the local folder. Local entries are
 * shown with a leading "*", and each handler uses that prefix to choose between localDir and
 * datDir. Apply and reset both go through LevelApplyTool, a full save goes through LevelSaveTool,
 * and a description-only save edits the file directly through LevelSettingsFile. The list is
 * rebuilt when the form is shown and each time the first tab is selected again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.WinForms;

using Welrelix.MSCommon64;

namespace InfraTools
{
    public class LevelSettingsForm : Adapter
    {
        private ListView ListView_SettingsFiles;
        private Button Button_Apply;
        private Button Button_ResetAll;
        private CheckBox CheckBox_AllViews;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private Button Button_Save;
        private Label label2;
        private Label label1;
        private TextBox TextBox_Description;
        private TextBox TextBox_Filename;
        private CheckBox CheckBox_SkipDgnlibs;
        private CheckBox CheckBox_SkipModels;
        private CheckBox CheckBox_SkipEmptyLevels;
        private TextBox textBox1;
        private CheckBox CheckBox_UpdateDescriptionOnly;

        /// <summary>
        /// Folder under LOCALAPPDATA. Every save writes here, and list entries from this folder
        /// carry the "*" prefix.
        /// </summary>
        private string localDir = String.Empty;
        /// <summary>
        /// Shared folder taken from a configuration variable. It falls back to localDir when the
        /// variable resolves to an empty string.
        /// </summary>
        private string datDir = String.Empty;

        private IContainer components = null;

        public LevelSettingsForm() : base()
        {
            InitializeComponent();

            AttachAsTopLevelForm(InfraTools.Addin, true, "Hantera lagerinställningar");

            localDir = DgnHelper.GetCfgVariable("$(LOCALAPPDATA)", true) + @"\TRVADM\";
            datDir = DgnHelper.GetCfgVariable("$(ZALLERA_LEVELS_DIR)", true);

            // In the fallback case both fields hold the same path, and LoadFiles then skips its
            // shared pass so no file is listed twice.
            if (datDir == String.Empty)
            {
                datDir = localDir;
            }

            this.Text = "Hantera lagerinställningar";
        }

        #region Windows Forms Designer generated code

        /// <summary>
        /// Disposes resources used by the form.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            ListView_SettingsFiles = new ListView();
            Button_Apply = new Button();
            Button_ResetAll = new Button();
            CheckBox_AllViews = new CheckBox();
            tabControl1 = new TabControl();
            tabPage1 = new TabPage();
            tabPage2 = new TabPage();
            CheckBox_SkipDgnlibs = new CheckBox();
            CheckBox_SkipModels = new CheckBox();
            CheckBox_SkipEmptyLevels = new CheckBox();
            textBox1 = new TextBox();
            Button_Save = new Button();
            label2 = new Label();
            label1 = new Label();
            TextBox_Description = new TextBox();
            TextBox_Filename = new TextBox();
            CheckBox_UpdateDescriptionOnly = new CheckBox();
            tabControl1.SuspendLayout();
            tabPage1.SuspendLayout();
            tabPage2.SuspendLayout();
            SuspendLayout();
            // 
            // ListView_SettingsFiles
            // 
            ListView_SettingsFiles.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            ListView_SettingsFiles.FullRowSelect = true;
            ListView_SettingsFiles.GridLines = true;
            ListView_SettingsFiles.HideSelection = false;
            ListView_SettingsFiles.Location = new Point(6, 6);
            ListView_SettingsFiles.MultiSelect = false;
            ListView_SettingsFiles.Name = "ListView_SettingsFiles";
            ListView_SettingsFiles.ShowGroups = false;
            ListView_SettingsFiles.Size = new Size(380, 235);
            ListView_SettingsFiles.Sorting = SortOrder.Ascending;
            ListView_SettingsFiles.TabIndex = 0;
            ListView_SettingsFiles.UseCompatibleStateImageBehavior = false;
            ListView_SettingsFiles.SelectedIndexChanged += ListView_SettingsFiles_SelectedIndexChanged;
            ListView_SettingsFiles.DoubleClick += ListView_SettingsFiles_DoubleClick;
            // 
            // Button_Apply
            // 
            Button_Apply.Location = new Point(9, 252);
            Button_Apply.Name = "Button_Apply";
            Button_Apply.Size = new Size(244, 41);
            Button_Apply.TabIndex = 1;
            Button_Apply.Text = "Tillämpa";
            Button_Apply.UseVisualStyleBackColor = true;
            Button_Apply.Click += Button_Apply_Click;
            // 
            // Button_ResetAll
            // 
            Button_ResetAll.Location = new Point(259, 252);
            Button_ResetAll.Name = "Button_ResetAll";
            Button_ResetAll.Size = new Size(127, 41);
            Button_ResetAll.TabIndex = 2;
            Button_ResetAll.Text = "Allt ByLevel";
            Button_ResetAll.UseVisualStyleBackColor = true;
            Button_ResetAll.Click += Button_ResetAll_Click;
            // 
            // CheckBox_AllViews
            // 
            CheckBox_AllViews.AutoSize = true;
            CheckBox_AllViews.Location = new Point(13, 303);
            CheckBox_AllViews.Name = "CheckBox_AllViews";
            CheckBox_AllViews.Size = new Size(99, 17);
            CheckBox_AllViews.TabIndex = 3;
            CheckBox_AllViews.Text = "Alla öppna vyer";
            CheckBox_AllViews.UseVisualStyleBackColor = true;
            CheckBox_AllViews.CheckedChanged += CheckBox_AllViews_CheckedChanged;
            // 
            // tabControl1
            // 
            tabControl1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Location = new Point(12, 12);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new Size(407, 355);
            tabControl1.TabIndex = 4;
            tabControl1.SelectedIndexChanged += tabControl1_SelectedIndexChanged;
            // 
            // tabPage1
            // 
            tabPage1.Controls.Add(ListView_SettingsFiles);
            tabPage1.Controls.Add(CheckBox_AllViews);
            tabPage1.Controls.Add(Button_Apply);
            tabPage1.Controls.Add(Button_ResetAll);
            tabPage1.Location = new Point(4, 22);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(3);
            tabPage1.Size = new Size(399, 329);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "Tillämpa";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            tabPage2.Controls.Add(CheckBox_UpdateDescriptionOnly);
            tabPage2.Controls.Add(CheckBox_SkipDgnlibs);
            tabPage2.Controls.Add(CheckBox_SkipModels);
            tabPage2.Controls.Add(CheckBox_SkipEmptyLevels);
            tabPage2.Controls.Add(textBox1);
            tabPage2.Controls.Add(Button_Save);
            tabPage2.Controls.Add(label2);
            tabPage2.Controls.Add(label1);
            tabPage2.Controls.Add(TextBox_Description);
            tabPage2.Controls.Add(TextBox_Filename);
            tabPage2.Location = new Point(4, 22);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new Padding(3);
            tabPage2.Size = new Size(399, 329);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "Spara";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // CheckBox_SkipDgnlibs
            // 
            CheckBox_SkipDgnlibs.AutoSize = true;
            CheckBox_SkipDgnlibs.Location = new Point(92, 163);
            CheckBox_SkipDgnlibs.Name = "CheckBox_SkipDgnlibs";
            CheckBox_SkipDgnlibs.Size = new Size(142, 17);
            CheckBox_SkipDgnlibs.TabIndex = 8;
            CheckBox_SkipDgnlibs.Text = "Skippa lager från dgnlibs";
            CheckBox_SkipDgnlibs.UseVisualStyleBackColor = true;
            // 
            // CheckBox_SkipModels
            // 
            CheckBox_SkipModels.AutoSize = true;
            CheckBox_SkipModels.Location = new Point(92, 140);
            CheckBox_SkipModels.Name = "CheckBox_SkipModels";
            CheckBox_SkipModels.Size = new Size(141, 17);
            CheckBox_SkipModels.TabIndex = 7;
            CheckBox_SkipModels.Text = "Bearbeta bara unika filer";
            CheckBox_SkipModels.UseVisualStyleBackColor = true;
            // 
            // CheckBox_SkipEmptyLevels
            // 
            CheckBox_SkipEmptyLevels.AutoSize = true;
            CheckBox_SkipEmptyLevels.Location = new Point(92, 117);
            CheckBox_SkipEmptyLevels.Name = "CheckBox_SkipEmptyLevels";
            CheckBox_SkipEmptyLevels.Size = new Size(122, 17);
            CheckBox_SkipEmptyLevels.TabIndex = 6;
            CheckBox_SkipEmptyLevels.Text = "Skippa släckta lager";
            CheckBox_SkipEmptyLevels.UseVisualStyleBackColor = true;
            // 
            // textBox1
            // 
            textBox1.BorderStyle = BorderStyle.None;
            textBox1.Location = new Point(18, 203);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(358, 37);
            textBox1.TabIndex = 5;
            textBox1.Text = "Använd Level Manager för att sätta önskad utseende i en vy. Klicka på Spara och välj sedan vyn med ett musklick.";
            // 
            // Button_Save
            // 
            Button_Save.Location = new Point(18, 246);
            Button_Save.Name = "Button_Save";
            Button_Save.Size = new Size(358, 44);
            Button_Save.TabIndex = 4;
            Button_Save.Text = "Spara";
            Button_Save.UseVisualStyleBackColor = true;
            Button_Save.Click += Button_Save_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(15, 49);
            label2.Name = "label2";
            label2.Size = new Size(65, 13);
            label2.TabIndex = 3;
            label2.Text = "Beskrivning:";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(34, 23);
            label1.Name = "label1";
            label1.Size = new Size(46, 13);
            label1.TabIndex = 2;
            label1.Text = "Filnamn:";
            // 
            // TextBox_Description
            // 
            TextBox_Description.Location = new Point(92, 46);
            TextBox_Description.Name = "TextBox_Description";
            TextBox_Description.Size = new Size(284, 20);
            TextBox_Description.TabIndex = 1;
            // 
            // TextBox_Filename
            // 
            TextBox_Filename.Location = new Point(92, 20);
            TextBox_Filename.Name = "TextBox_Filename";
            TextBox_Filename.Size = new Size(284, 20);
            TextBox_Filename.TabIndex = 0;
            // 
            // CheckBox_UpdateDescriptionOnly
            // 
            CheckBox_UpdateDescriptionOnly.AutoSize = true;
            CheckBox_UpdateDescriptionOnly.Location = new Point(18, 296);
            CheckBox_UpdateDescriptionOnly.Name = "CheckBox_UpdateDescriptionOnly";
            CheckBox_UpdateDescriptionOnly.Size = new Size(168, 17);
            CheckBox_UpdateDescriptionOnly.TabIndex = 9;
            CheckBox_UpdateDescriptionOnly.Text = "Uppdatera endast beskrivning";
            CheckBox_UpdateDescriptionOnly.UseVisualStyleBackColor = true;
            // 
            // LevelSettingsForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(428, 376);
            Controls.Add(tabControl1);
            MaximumSize = new Size(600, 415);
            MinimumSize = new Size(444, 415);
            Name = "LevelSettingsForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "LevelSettingsForm";
            Shown += LevelSettingsForm_Shown;
            tabControl1.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            tabPage1.PerformLayout();
            tabPage2.ResumeLayout(false);
            tabPage2.PerformLayout();
            ResumeLayout(false);

        }

        #endregion

        #region === UI Events

        void LevelSettingsForm_Shown(object sender, EventArgs e)
        {
            // Set up the columns
            ListView_SettingsFiles.View = System.Windows.Forms.View.Details;

            ColumnHeader header1 = new ColumnHeader();
            ColumnHeader header2 = new ColumnHeader();

            header1.Text = "Filnamn";
            header1.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
            header1.Width = 150;

            header2.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
            header2.Text = "Beskrivning";

            // Add the columns and listitems to the listview.
            ListView_SettingsFiles.Columns.Add(header1);
            ListView_SettingsFiles.Columns.Add(header2);

            LoadFiles();
            ListView_SettingsFiles.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.None);
            // Widens the description column to fit its header, while LoadFiles has already sized
            // the file name column to its content.
            ListView_SettingsFiles.AutoResizeColumn(1, ColumnHeaderAutoResizeStyle.HeaderSize);

            // These save-tab defaults are set on every Shown and replace the designer values.
            CheckBox_SkipEmptyLevels.Checked = true;
            CheckBox_SkipModels.Checked = false;
            CheckBox_SkipDgnlibs.Checked = true;

            CheckBox_AllViews.Checked = true;
        }

        private void ListView_SettingsFiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ListView_SettingsFiles.SelectedItems.Count > 0)
            {
                string filename = ListView_SettingsFiles.SelectedItems[0].Text;
                // Removes the local "*" marker so the text box holds the bare name that Apply and
                // Save append to a folder path.
                filename = filename.StartsWith("*") ? filename.Substring(1) : filename;

                TextBox_Filename.Text = filename;
                TextBox_Description.Text = ListView_SettingsFiles.SelectedItems[0].SubItems[1].Text;
            }
        }
        private void ListView_SettingsFiles_DoubleClick(object sender, EventArgs e)
        {
            if (ListView_SettingsFiles.SelectedItems.Count > 0)
            {
                string filename = ListView_SettingsFiles.SelectedItems[0].Text;
                // The prefix picks the folder. For example, "*road.dat" opens localDir +
                // "road.dat", and "road.dat" opens datDir + "road.dat".
                filename = filename.StartsWith("*") ? this.localDir + filename.Substring(1) : this.datDir + filename;

                System.Diagnostics.Process.Start("notepad.exe", "\"" + filename + "\"");
            }
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list is reloaded only when the apply tab becomes active, so files saved on the
            // save tab show up there.
            if (tabControl1.SelectedIndex == 0)
            {
                // Update file list on activate
                LoadFiles();
            }
        }

        private void Button_Apply_Click(object sender, EventArgs e)
        {
            if (ListView_SettingsFiles.SelectedItems.Count > 0)
            {
                LevelApplyTool tool = new LevelApplyTool(0, 0);

                string filename = ListView_SettingsFiles.SelectedItems[0].Text;
                // Only the folder comes from the selected entry. The file name is taken from
                // TextBox_Filename, so editing that box after a selection changes which file in
                // that folder is applied.
                string dir = filename.StartsWith("*") ? this.localDir : this.datDir;

                tool.SetFileName(dir + TextBox_Filename.Text, CheckBox_AllViews.Checked);
                tool.InstallTool();
            }
            else
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "Ingen inställningsfil har valts", String.Empty, OutputMessageAlert.Dialog);
            }
        }

        private void Button_ResetAll_Click(object sender, EventArgs e)
        {
            LevelApplyTool tool = new LevelApplyTool(0, 0);

            // Passes null in place of a path. This argument is the only difference from
            // Button_Apply_Click.
            tool.SetFileName(null, CheckBox_AllViews.Checked);
            tool.InstallTool();
        }

        private void Button_Save_Click(object sender, EventArgs e)
        {
            // Only an empty name is rejected. There is no check on the extension or on whether the
            // file exists.
            if (TextBox_Filename.Text.Length > 0)
            {
                string filename = TextBox_Filename.Text;
                // Both branches work in localDir, whichever folder the selected entry came from.
                string dir = this.localDir;

                if (CheckBox_UpdateDescriptionOnly.Checked)
                {
                    // A description-only update rewrites the named file without starting the
                    // interactive tool.
                    LevelSettingsFile settingsFile = new LevelSettingsFile(dir + filename);
                    settingsFile.UpdateDescription(TextBox_Description.Text);
                }
                else
                {
                    LevelSaveTool tool = new LevelSaveTool(0, 0);

                    LevelFormParameters param = new LevelFormParameters();
                    param.Filename = filename;
                    param.Description = TextBox_Description.Text;
                    param.SkipOff = CheckBox_SkipEmptyLevels.Checked;
                    param.SkipModels = CheckBox_SkipModels.Checked;
                    param.SkipDgnlibs = CheckBox_SkipDgnlibs.Checked;

                    // The folder and the bare file name are passed separately. The tool is then
                    // installed, and textBox1 tells the user to pick the view with a mouse click.
                    tool.SetParameters(dir, param);
                    tool.InstallTool();
                }
            }
            else
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "Ingen inställningsfil har valts", String.Empty, OutputMessageAlert.Dialog);
            }
        }

        private void CheckBox_AllViews_CheckedChanged(object sender, EventArgs e)
        {

        }

        #endregion

        #region === Implementation

        /// <summary>
        /// Rebuilds the list: shared files first under their plain names, then local files with the
        /// "*" prefix. A file is listed only when its Read() returns true, and its description
        /// fills the second column.
        /// </summary>
        private void LoadFiles()
        {
            ListView_SettingsFiles.Items.Clear();

            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(datDir);

                string[] s = new string[2];

                // the shared folder, when it is there and not the local one (listed below)
                if (dirInfo.Exists && datDir != localDir)
                {
                    foreach (System.IO.FileInfo fInfo in dirInfo.GetFiles("*.dat"))
                    {
                        LevelSettingsFile settingsFile = new LevelSettingsFile(fInfo.FullName);

                        if (settingsFile.Read())
                        {
                            s[0] = fInfo.Name;
                            s[1] = settingsFile.Description;

                            ListView_SettingsFiles.Items.Add(new ListViewItem(s));
                        }
                    }
                }

                // The local folder is scanned unconditionally. If it does not exist, GetFiles
                // throws, the catch below reports it, and the shared entries already added stay in
                // the list.
                dirInfo = new DirectoryInfo(localDir);
                foreach (System.IO.FileInfo fInfo in dirInfo.GetFiles("*.dat"))
                {
                    LevelSettingsFile settingsFile = new LevelSettingsFile(fInfo.FullName);

                    if (settingsFile.Read())
                    {
                        s[0] = "*" + fInfo.Name;
                        s[1] = settingsFile.Description;

                        ListView_SettingsFiles.Items.Add(new ListViewItem(s));
                    }

                }

                ListView_SettingsFiles.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.ColumnContent);
            }
            catch (Exception e)
            {
                // The error is reported without a dialog alert, so the form stays usable with a
                // partial list.
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "LoadFiles: " + e.Message, String.Empty, OutputMessageAlert.None);
            }
        }

        #endregion
    }
}
