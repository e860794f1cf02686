/*
 * Dialog for moving cells along a curve, holding a distance and a horizontal-placement flag.
 * Values are stored with UserSettingsManager under "MoveCellAlong" and loaded into the controls
 * when the form is shown. SaveSettings writes them back only while the distance has passed
 * validation. GetToolSettings packs the current control values into RailCellParameters for the
 * caller.
 */
using System;
using Welrelix.MSCommon64;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.WinForms;

namespace InfraTools
{
    public class MoveCellAlongForm : Adapter
    {
        private CheckBox CheckBox_PlaceHorizontal;
        private PictureBox PictureBox_CellAlignement;
        private Label label1;
        private TextBox TextBox_CellDistance;
        private ErrorProvider errorProvider;

        /// <summary>
        /// The check box is stored under this section, while the distance text box is synced with a
        /// null section.
        /// </summary>
        private string SectionCellOptions { get { return "cell-options"; } }
        private string KeyTextCellDistance { get { return "Avstånd"; } }
        private string KeyCheckCellHorizontal { get { return "Horizontal"; } }

        /// <summary>
        /// Stays null until the form is shown, so calling SaveSettings before that does nothing.
        /// </summary>
        UserSettingsManager mgr = null;
        /// <summary>
        /// Set by the distance Validating handler and starts as true, so values count as valid
        /// until a check fails.
        /// </summary>
        bool allValuesOk = true;

        private System.ComponentModel.IContainer components = null;

        public MoveCellAlongForm()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();

            this.Text = "Flytta celler längs kurva";
        }

        #region "Settings" section

        internal bool IsValidInput() { return this.allValuesOk; }

        private void SynchDialogFromSettings(UserSettingsManager mgr)
        {
            if (mgr != null)
            {
                UserInterface ui = mgr.UI;
                Debug.Assert(ui != null, "SynchDialogFromSettings UI is null");

                ui.SynchTextBoxFromSettings(KeyTextCellDistance, TextBox_CellDistance, null);
                ui.SynchCheckBoxFromSettings(KeyCheckCellHorizontal, CheckBox_PlaceHorizontal, SectionCellOptions);
            }
        }

        private void SynchSettingsFromDialog(UserSettingsManager mgr)
        {
            // Only save valid values
            if (mgr != null && allValuesOk)
            {
                UserInterface ui = mgr.UI;
                Debug.Assert(ui != null, "SynchSettingsFromDialog UI is null");

                ui.SynchSettingsFromTextBox(KeyTextCellDistance, TextBox_CellDistance, null);
                ui.SynchSettingsFromCheckBox(KeyCheckCellHorizontal, CheckBox_PlaceHorizontal, SectionCellOptions);
            }
        }

        #endregion

        internal void SaveSettings()
        {
            if (mgr != null)
            {
                SynchSettingsFromDialog(mgr);
                mgr.Save();
            }
        }

        internal RailCellParameters GetToolSettings()
        {
            RailCellParameters cellParam = new RailCellParameters();
            // The return value is ignored. Text that cannot be parsed yields 0, and a negative
            // value passes through unchanged, because no validation is checked here.
            double.TryParse(TextBox_CellDistance.Text, out cellParam.cellDistance);
            cellParam.placeHorizontal = CheckBox_PlaceHorizontal.Checked;

            return cellParam;
        }

        private void MoveCellAlongForm_Shown(object sender, EventArgs e)
        {
            mgr = new UserSettingsManager("MoveCellAlong");

            // Baseline values. The settings sync that follows may replace them.
            TextBox_CellDistance.Text = "0";

            // The Checked setter raises CheckedChanged only when the value changes. Going true
            // then false from the designer's false fires the handler twice and leaves the Aligned
            // image showing for the unchecked state.
            CheckBox_PlaceHorizontal.Checked = true;
            CheckBox_PlaceHorizontal.Checked = false;

            SynchDialogFromSettings(mgr);
            this.Invalidate();
        }

        private void CheckBox_PlaceHorizontal_CheckedChanged(object sender, EventArgs e)
        {
            if (CheckBox_PlaceHorizontal.Checked)
            {
                PictureBox_CellAlignement.Image = global::InfraTools.Properties.Resources.Horizontal;
            }
            else
            {
                PictureBox_CellAlignement.Image = global::InfraTools.Properties.Resources.Aligned;
            }
        }

        private void TextBox_CellDistance_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            double dist = 0;

            // Rejects text that cannot be parsed and negative values. For example, "-1" or "abc"
            // fails, while "0" and "2.5" pass.
            if (!double.TryParse(this.TextBox_CellDistance.Text, out dist) || dist < 0)
            {
                // Cancelling keeps focus in the box until the input is corrected, and the error
                // provider shows the message beside it.
                e.Cancel = true;
                this.TextBox_CellDistance.Focus();
                this.errorProvider.SetError(this.TextBox_CellDistance, "Avståndet måste vara >= 0");
                // This blocks SynchSettingsFromDialog from saving until a later validation
                // succeeds.
                this.allValuesOk = false;
            }
            else
            {
                e.Cancel = false;
                this.errorProvider.SetError(this.TextBox_CellDistance, String.Empty);
                this.allValuesOk = true;
            }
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
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            CheckBox_PlaceHorizontal = new CheckBox();
            PictureBox_CellAlignement = new PictureBox();
            label1 = new Label();
            TextBox_CellDistance = new TextBox();
            errorProvider = new ErrorProvider(components);
            ((System.ComponentModel.ISupportInitialize)PictureBox_CellAlignement).BeginInit();
            ((System.ComponentModel.ISupportInitialize)errorProvider).BeginInit();
            SuspendLayout();
            // 
            // CheckBox_PlaceHorizontal
            // 
            CheckBox_PlaceHorizontal.AutoSize = true;
            CheckBox_PlaceHorizontal.Location = new Point(68, 49);
            CheckBox_PlaceHorizontal.Name = "CheckBox_PlaceHorizontal";
            CheckBox_PlaceHorizontal.Size = new Size(117, 17);
            CheckBox_PlaceHorizontal.TabIndex = 0;
            CheckBox_PlaceHorizontal.Text = "Placera Horisontellt";
            CheckBox_PlaceHorizontal.UseVisualStyleBackColor = true;
            CheckBox_PlaceHorizontal.CheckedChanged += CheckBox_PlaceHorizontal_CheckedChanged;
            // 
            // PictureBox_CellAlignement
            // 
            PictureBox_CellAlignement.Location = new Point(191, 14);
            PictureBox_CellAlignement.Name = "PictureBox_CellAlignement";
            PictureBox_CellAlignement.Size = new Size(85, 85);
            PictureBox_CellAlignement.TabIndex = 1;
            PictureBox_CellAlignement.TabStop = false;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(13, 17);
            label1.Name = "label1";
            label1.Size = new Size(49, 13);
            label1.TabIndex = 2;
            label1.Text = "Avstånd:";
            // 
            // TextBox_CellDistance
            // 
            TextBox_CellDistance.Location = new Point(68, 14);
            TextBox_CellDistance.Name = "TextBox_CellDistance";
            TextBox_CellDistance.Size = new Size(87, 20);
            TextBox_CellDistance.TabIndex = 3;
            TextBox_CellDistance.Validating += TextBox_CellDistance_Validating;
            // 
            // errorProvider
            // 
            errorProvider.ContainerControl = this;
            // 
            // MoveCellAlongForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(288, 109);
            Controls.Add(TextBox_CellDistance);
            Controls.Add(label1);
            Controls.Add(PictureBox_CellAlignement);
            Controls.Add(CheckBox_PlaceHorizontal);
            Name = "MoveCellAlongForm";
            Text = "Form1";
            Shown += MoveCellAlongForm_Shown;
            ((System.ComponentModel.ISupportInitialize)PictureBox_CellAlignement).EndInit();
            ((System.ComponentModel.ISupportInitialize)errorProvider).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
