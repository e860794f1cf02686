/*
 * Modeless dialog that saves chosen models of the active design file as separate DGN files in a
 * folder. When shown, it fills a checked list with every model of the active file, with sheets
 * pre-checked, and proposes the active file's folder. Export first saves a full copy of the active
 * file once per checked model. It then reopens each copy, makes that model active and default,
 * optionally copies in nested references, and deletes all other models, before reopening the
 * original file. The model name links the list entry, the output file name and the keyins.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Welrelix.MSCommon64;       // DgnHelper

namespace InfraTools
{
	public class ExportModelsForm : Bentley.MstnPlatformNET.WinForms.Adapter
	{
        public ExportModelsForm()
		{
			InitializeComponent();
            // Hooks the form into the host application window as a top-level form.
            AttachAsTopLevelForm(InfraTools.Addin, true, "Exportera modeller");

            this.Text = "Exportera modeller";

        }

        // Event rutiner

        private void ExportModelsForm_Shown(object sender, EventArgs e)
        {
            // Hämta filens egenskaper
            TextBox_ExportFolder.Text = System.IO.Path.GetDirectoryName(DgnHelper.GetActiveDesignFile().GetFileName());

            // Sätt upp listvyn
            ListView_Models.View = System.Windows.Forms.View.Details;
            ColumnHeader column1 = new ColumnHeader();
            ColumnHeader column2 = new ColumnHeader();
            ColumnHeader column3 = new ColumnHeader();

            column1.Text = "Modellnamn";
            column1.TextAlign = HorizontalAlignment.Left;
            column1.Width = 150;

            column2.TextAlign = HorizontalAlignment.Left;
            column2.Text = "Typ";

            column3.TextAlign = HorizontalAlignment.Left;
            column3.Text = "Beskrivning";

            ListView_Models.Columns.Add(column1);
            ListView_Models.Columns.Add(column2);
            ListView_Models.Columns.Add(column3);

            ListView_Models.Focus();

            // Fyll i modellistan
            int itemIndex = 0;
            // Items are added in model-index order, so itemIndex always addresses the item just
            // added.
            foreach (Bentley.DgnPlatformNET.ModelIndex modelInfo in DgnHelper.GetActiveDesignFile().GetModelIndexCollection())
            {
                string modelType = "Design";
                // Any model that is neither Drawing nor Sheet is shown as Design.
                if (modelInfo.ModelType == DgnModelType.Drawing) modelType = "Drawing";
                if (modelInfo.ModelType == DgnModelType.Sheet) modelType = "Sheet";

                ListView_Models.Items.Add(modelInfo.Name);
                ListView_Models.Items[itemIndex].SubItems.Add(modelType);
                ListView_Models.Items[itemIndex].SubItems.Add(modelInfo.Description);
                ListView_Models.Items[itemIndex].Selected = modelInfo.ModelType == DgnModelType.Sheet;
                // Checked copies Selected at once, so every sheet model starts checked and will be
                // exported unless the user unchecks it.
                ListView_Models.Items[itemIndex].Checked = ListView_Models.Items[itemIndex].Selected;
                itemIndex++;

            }

            // Column 0 keeps its fixed 150 width, column 1 fits its content and column 2 fits its
            // header.
            ListView_Models.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.None);
            ListView_Models.AutoResizeColumn(1, ColumnHeaderAutoResizeStyle.ColumnContent);
            ListView_Models.AutoResizeColumn(2, ColumnHeaderAutoResizeStyle.HeaderSize);
        }

        private void ListView_Models_SelectedIndexChanged(object sender, EventArgs e)
        {
            
        }

        private void ListView_Models_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
        }

        private void Button_SelectFolder_Click(object sender, EventArgs e)
        {
            // Select URI folder
            using (var folderBrowserDialog1 = new FolderBrowserDialog())
            {
                folderBrowserDialog1.Description = "Välj mapp";
                folderBrowserDialog1.SelectedPath = TextBox_ExportFolder.Text;

                var result = folderBrowserDialog1.ShowDialog();
                // A cancelled dialog or a blank path keeps the current folder text.
                if (result == DialogResult.OK && !string.IsNullOrWhiteSpace(folderBrowserDialog1.SelectedPath))
                {
                    TextBox_ExportFolder.Text = folderBrowserDialog1.SelectedPath;
                }
            }
        }

        private void Button_Export_Click(object sender, EventArgs e)
        {
            // Kolla att directoryt finns
            if (Directory.Exists(TextBox_ExportFolder.Text))
            {
                DialogResult dialogResult = MessageBox.Show("Vill du exportera markerade modeller? " + Environment.NewLine + " Existerande filer kommer att skrivas över.", "Fel", MessageBoxButtons.OKCancel);
                if (dialogResult == DialogResult.OK)
                {
                    // A slash is appended before the call because ExportModels builds each output
                    // as path plus model name plus .dgn; folder out and model Sheet1 give
                    // out/Sheet1.dgn.
                    string outPath = TextBox_ExportFolder.Text;
                    // Skriv alla dgn-filer till katalogen
                    ExportModels(outPath + "/");
                }
            }
            else
            {
                MessageBox.Show("Mappen " + TextBox_ExportFolder.Text + " finns inte", "Fel", MessageBoxButtons.OK);
            }
        }

        private void ExportModels(string path)
        {
            DesignFile activeDgnPathFile = null;
            // The active file's path is kept so the original can be reopened after the exported
            // copies have been opened in its place.
            string activePath = DgnHelper.GetActiveDesignFile().GetFileName();

            int exportedCount = 0;
            try
            {
                // The first pass only writes files, so every copy exists before any is opened;
                // exportedCount counts these saves.
                foreach (ListViewItem listItem in ListView_Models.CheckedItems)
                {
                    string modelName = listItem.Text;

                    // Hitta modell-id
                    ModelId modelId = DgnHelper.GetActiveDesignFile().FindModelIdByName(modelName);

                    // Ladda upp en referens till modellen
                    DgnModel model = DgnHelper.GetActiveDesignFile().LoadRootModelById(out StatusInt errorCode, modelId);

                    // Skriv modellen till disk
                    string outFile = path + modelName + ".dgn";
                    // DoSaveTo saves the whole file that holds the model, so each output at first
                    // contains every model of the active file.
                    model.GetDgnFile().DoSaveTo(outFile, DgnFileFormatType.Current);
                    exportedCount++;
                }


                // Klipp bort nestade referenser
                foreach (ListViewItem listItem in ListView_Models.CheckedItems)
                {
                    string modelName = listItem.Text;

                    // Öppna, rensa nestade referenser och spara som ny
                    string outFile = path + modelName + ".dgn";
                    // Opening a copy replaces the active design file; the keyins and UnNest below
                    // then act on this copy.
                    activeDgnPathFile = Utilities.ComApp.OpenDesignFile(outFile, false, MsdV7Action.AskUser);

                    // The model references are copied to a separate collection first, because
                    // deleting from Models while enumerating it would change the collection being
                    // enumerated.
                    Collection<ModelReference> modelsCol = new Collection<ModelReference>();
                    foreach (ModelReference tempRef in activeDgnPathFile.Models)
                        modelsCol.Add(tempRef);

                    // The kept model is made active and default before the others are deleted.
                    DgnHelper.RunKeyinCommand("model active " + modelName);
                    DgnHelper.RunKeyinCommand("model setdefault " + modelName);
                    // UnNest gets an empty argument, the same call shape as the keyin command
                    // given no text.
                    if (CheckBox_Unnest.Checked) UnNestAttachments.UnNest("");

                    foreach (ModelReference tempRef in modelsCol)
                    {
                        if (!tempRef.Name.Equals(modelName))
                        {
                            activeDgnPathFile.Models.Delete(tempRef);
                        }
                    }


                }

                // Öppna huvud-modellen igen
                activeDgnPathFile = Utilities.ComApp.OpenDesignFile(activePath, false, MsdV7Action.AskUser);

                MessageBox.Show("Exporterade " + exportedCount.ToString() + " modeller till " + Environment.NewLine + path, "Information", MessageBoxButtons.OK);
            }
            catch (Exception ex)
            {
                // After the message, the original is reopened only if activeDgnPathFile is set,
                // which happens once a copy has been opened; a failure during the first pass
                // leaves the original active.
                DgnHelper.ShowMessage(OutputMessagePriority.Error, ex.Message, "", OutputMessageAlert.None);

                // Öppna huvud-modellen igen, om en exporterad fil är öppen
                if (activeDgnPathFile != null)
                    Utilities.ComApp.OpenDesignFile(activePath, false, MsdV7Action.AskUser);
            }

        }

        /// <summary>
        /// Disposes the designer component container, which owns the tooltip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.TextBox_ExportFolder = new System.Windows.Forms.TextBox();
            this.Button_SelectFolder = new System.Windows.Forms.Button();
            this.Button_Export = new System.Windows.Forms.Button();
            this.ListView_Models = new System.Windows.Forms.ListView();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.CheckBox_Unnest = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Exportmapp";
            // 
            // TextBox_ExportFolder
            // 
            this.TextBox_ExportFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TextBox_ExportFolder.Location = new System.Drawing.Point(12, 26);
            this.TextBox_ExportFolder.Name = "TextBox_ExportFolder";
            this.TextBox_ExportFolder.Size = new System.Drawing.Size(607, 20);
            this.TextBox_ExportFolder.TabIndex = 1;
            // 
            // Button_SelectFolder
            // 
            this.Button_SelectFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.Button_SelectFolder.Location = new System.Drawing.Point(625, 21);
            this.Button_SelectFolder.Name = "Button_SelectFolder";
            this.Button_SelectFolder.Size = new System.Drawing.Size(27, 28);
            this.Button_SelectFolder.TabIndex = 2;
            this.Button_SelectFolder.Text = "...";
            this.toolTip1.SetToolTip(this.Button_SelectFolder, "Välj mapp för export");
            this.Button_SelectFolder.UseVisualStyleBackColor = true;
            this.Button_SelectFolder.Click += new System.EventHandler(this.Button_SelectFolder_Click);
            // 
            // Button_Export
            // 
            this.Button_Export.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Button_Export.Location = new System.Drawing.Point(12, 337);
            this.Button_Export.Name = "Button_Export";
            this.Button_Export.Size = new System.Drawing.Size(607, 41);
            this.Button_Export.TabIndex = 4;
            this.Button_Export.Text = "Exportera";
            this.Button_Export.UseVisualStyleBackColor = true;
            this.Button_Export.Click += new System.EventHandler(this.Button_Export_Click);
            // 
            // ListView_Models
            // 
            this.ListView_Models.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ListView_Models.CheckBoxes = true;
            this.ListView_Models.FullRowSelect = true;
            this.ListView_Models.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.ListView_Models.HideSelection = false;
            this.ListView_Models.Location = new System.Drawing.Point(12, 52);
            this.ListView_Models.MultiSelect = false;
            this.ListView_Models.Name = "ListView_Models";
            this.ListView_Models.Size = new System.Drawing.Size(607, 251);
            this.ListView_Models.TabIndex = 5;
            this.ListView_Models.UseCompatibleStateImageBehavior = false;
            this.ListView_Models.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.ListView_Models_ItemChecked);
            this.ListView_Models.SelectedIndexChanged += new System.EventHandler(this.ListView_Models_SelectedIndexChanged);
            // 
            // CheckBox_Unnest
            // 
            this.CheckBox_Unnest.AutoSize = true;
            this.CheckBox_Unnest.Location = new System.Drawing.Point(13, 310);
            this.CheckBox_Unnest.Name = "CheckBox_Unnest";
            this.CheckBox_Unnest.Size = new System.Drawing.Size(171, 17);
            this.CheckBox_Unnest.TabIndex = 6;
            this.CheckBox_Unnest.Text = "Kopiera in nestade referensfiler";
            this.CheckBox_Unnest.UseVisualStyleBackColor = true;
            // 
            // ExportModelsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(664, 381);
            this.Controls.Add(this.CheckBox_Unnest);
            this.Controls.Add(this.ListView_Models);
            this.Controls.Add(this.Button_Export);
            this.Controls.Add(this.Button_SelectFolder);
            this.Controls.Add(this.TextBox_ExportFolder);
            this.Controls.Add(this.label1);
            this.MaximumSize = new System.Drawing.Size(800, 420);
            this.MinimumSize = new System.Drawing.Size(520, 420);
            this.Name = "ExportModelsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ExportModelsForm";
            this.Shown += new System.EventHandler(this.ExportModelsForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label label1;
		private TextBox TextBox_ExportFolder;
		private Button Button_SelectFolder;
		private Button Button_Export;
		private ListView ListView_Models;
		private global::System.Windows.Forms.ToolTip toolTip1;
        private global::System.Windows.Forms.CheckBox CheckBox_Unnest;
        /// <summary>
        /// Container created in InitializeComponent; it owns toolTip1 and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}
