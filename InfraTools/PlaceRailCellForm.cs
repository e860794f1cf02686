/*
 * Dialog that collects the settings for placing cells along a curve: a cell name picked from the
 * attached cell libraries, a count, a spacing, start, side and height offsets, and a horizontal
 * flag. When the form is shown it lists the cells, fills in defaults and then restores saved
 * values. Each numeric box checks itself on Validating and updates the shared allValuesOk flag.
 * The caller reads that flag through IsValidInput, collects the values with GetToolSettings and
 * stores them with SaveSettings. Picking a cell sets the spacing to that cell's measured width.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Welrelix.MSCommon64;

namespace InfraTools
{
	class PlaceRailCellForm : Bentley.MstnPlatformNET.WinForms.Adapter
	{
		GroupBox groupBox1;
		GroupBox groupBox2;
		Label label2;
		Label label1;
		TextBox TextBox_CellFilter;
		ComboBox ComboBox_Cells;
		TextBox TextBox_zOffset;
		TextBox TextBox_SideOffset;
		TextBox TextBox_StartOffset;
		TextBox TextBox_CellCount;
		Label label6;
		Label label5;
		Label label4;
		Label label3;
		CheckBox CheckBox_PlaceHorizontal;
		Label label7;
		TextBox TextBox_CellDist;
		PictureBox pictureBox_CellAlignement;
		ErrorProvider errorProvider;

		/// <summary>
		/// Keys in the settings store; only the horizontal flag is written under the named section,
		/// the others use the manager's default section.
		/// </summary>
		private string SectionCellOptions { get { return "cell-options"; } }
		private string KeyComboCellname { get { return "Name"; } }
		private string KeyTextCellCount { get { return "Count"; } }
		private string KeyTextCellDistance { get { return "Distance"; } }
		private string KeyTextCellStartOffset { get { return "StartOffset"; } }
		private string KeyTextCellSideOffset { get { return "SideOffset"; } }
		private string KeyTextCellZOffset { get { return "ZOffset"; } }
		private string KeyCheckCellHorizontal { get { return "Horizontal"; } }

		/// <summary>
		/// Stays null until the form is first shown, so SaveSettings does nothing before that.
		/// </summary>
		private UserSettingsManager mgr = null;
		/// <summary>
		/// Starts true, so fields that were never validated count as valid.
		/// </summary>
		private bool allValuesOk = true;
		/// <summary>
		/// Set while saved values are restored, so restoring the cell name does not overwrite the
		/// restored spacing with the cell's width.
		/// </summary>
		private bool DialogIsUpdating = false;

		internal PlaceRailCellForm()
		{
			this.InitializeComponent();
			// Set after InitializeComponent, so this title replaces the one the designer code
			// assigns.
			this.Text = "Placera celler längs kurva";
			// With EnableAllowFocusChange a cancelled Validating does not hold focus by itself, so
			// each failing handler calls Focus on its box.
			this.AutoValidate = AutoValidate.EnableAllowFocusChange;
		}

		#region UI Event handlers

		void FrmPlaceRailCell_Shown(object sender, EventArgs e)
		{
			this.mgr = new UserSettingsManager("PlaceCellAlong");
			// Selecting the first listed cell fires the selection handler, which writes the cell
			// width into the spacing box; the defaults below then reset it to 0 before saved
			// values are applied.
			LoadCells("");
			this.TextBox_CellCount.Text = "1";
			this.TextBox_CellDist.Text = "0";
			this.TextBox_SideOffset.Text = "0";
			this.TextBox_StartOffset.Text = "0";
			this.TextBox_zOffset.Text = "0";
			this.CheckBox_PlaceHorizontal.Checked = false;

			SynchDialogFromSettings(mgr);
			this.Invalidate();
		}

		/// <summary>
		/// Reflects only the most recent validation; it is not recomputed here.
		/// </summary>
		internal bool IsValidInput() { return allValuesOk; }

		internal void SaveSettings()
		{
			if (this.mgr != null)
			{
				// Values are copied only when allValuesOk is true, but Save runs either way.
				SynchSettingsFromDialog(this.mgr);
				this.mgr.Save();
			}
		}

		internal RailCellParameters GetToolSettings()
		{
			RailCellParameters cellParam = new RailCellParameters();
			cellParam.cellName = this.ComboBox_Cells.Text;
			// A comma becomes a period so "1,5" parses as 1.5 with the shared format; a box that
			// fails to parse leaves its value at 0.
			double.TryParse(TextBox_StartOffset.Text.Replace(',', '.'), System.Globalization.NumberStyles.Float, Globals.NumberFormat, out cellParam.startOffset);
			double.TryParse(TextBox_SideOffset.Text.Replace(',', '.'), System.Globalization.NumberStyles.Float, Globals.NumberFormat, out cellParam.sideOffset);
			double.TryParse(TextBox_zOffset.Text.Replace(',', '.'), System.Globalization.NumberStyles.Float, Globals.NumberFormat, out cellParam.zOffset);
			// Parsed with the current culture; text that fails gives a count of 0.
			int.TryParse(TextBox_CellCount.Text, out cellParam.cellCount);
			double.TryParse(TextBox_CellDist.Text.Replace(',', '.'), System.Globalization.NumberStyles.Float, Globals.NumberFormat, out cellParam.cellDistance);
			cellParam.placeHorizontal = CheckBox_PlaceHorizontal.Checked;
			return cellParam;
		}

		private void ComboBox_Cells_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Skipped during settings restore and when the combo text is empty.
			if(ComboBox_Cells.Text.Length > 0 && !DialogIsUpdating)
			{
				// A temporary cell is created at the origin only to measure it, then removed from
				// the model below.
				Element cellElement = DgnHelper.CreateCOMCell(ComboBox_Cells.Text, DPoint3d.Zero);
				if (cellElement != null)
				{
					DRange3d range;
					(cellElement as CellHeaderElement).CalcElementRange(out range);
					// The X extent of the range, turned into master units and written with two
					// decimals; a width of 2.3456 becomes "2.35".
					this.TextBox_CellDist.Text = String.Format("{0:F2}", DgnHelper.UOR2MU(range.High.X - range.Low.X));
					cellElement.DeleteFromModel();
				}
				else
				{
					DgnHelper.ShowMessage(OutputMessagePriority.Error, "Cannot create cell: " + ComboBox_Cells.Text);
				}
			}
		}

		private void TextBox_CellFilter_Leave(object sender, EventArgs e)
		{
			// The list is rebuilt when the filter box loses focus; an empty filter lists every
			// cell.
			LoadCells(this.TextBox_CellFilter.Text);
		}

		private void CheckBox_PlaceHorizontal_CheckedChanged(object sender, EventArgs e)
		{
			if (CheckBox_PlaceHorizontal.Checked)
			{
				pictureBox_CellAlignement.Image = global::InfraTools.Properties.Resources.Horizontal;
			}
			else
			{
				pictureBox_CellAlignement.Image = global::InfraTools.Properties.Resources.Aligned;
			}
		}

		private void TextBox_CellCount_Validating(object sender, CancelEventArgs e)
		{
			int count = 0;
			// Rejects text that does not parse and any count below 1, so "0" and "abc" both fail.
			if (!Int32.TryParse(this.TextBox_CellCount.Text, out count) || count < 1)
			{
				e.Cancel = true;
				this.TextBox_CellCount.Focus();
				errorProvider.SetError(TextBox_CellCount, "Antalet måste vara > 0");
				allValuesOk = false;
			}
			else
			{
				e.Cancel = false;
				errorProvider.SetError(TextBox_CellCount, String.Empty);
				// Other boxes may still show errors, so the overall flag is recomputed across all
				// of them instead of being set to true.
				allValuesOk = NoFieldHasError();
			}
		}

		private void TextBox_CellDist_Validating(object sender, CancelEventArgs e)
		{
			double value = 0;
			// Accepts a comma or period decimal; negative values fail, zero passes.
			if (!Double.TryParse(TextBox_CellDist.Text.Replace(',', '.'), System.Globalization.NumberStyles.Float, Globals.NumberFormat, out value) || value < 0)
			{
				e.Cancel = true;
				TextBox_CellDist.Focus();
				errorProvider.SetError(TextBox_CellDist, "Avståndet måste vara >= 0");
				allValuesOk = false;
			}
			else
			{
				e.Cancel = false;
				errorProvider.SetError(TextBox_CellDist, String.Empty);
				allValuesOk = NoFieldHasError();
			}
		}

		private void TextBox_StartOffset_Validating(object sender, CancelEventArgs e)
		{
			double value = 0;
			// Same rule as the spacing box: parseable and not negative.
			if (!Double.TryParse(TextBox_StartOffset.Text.Replace(',', '.'), System.Globalization.NumberStyles.Float, Globals.NumberFormat, out value) || value < 0)
			{
				e.Cancel = true;
				TextBox_StartOffset.Focus();
				errorProvider.SetError(TextBox_StartOffset, "Avståndet måste vara >= 0");
				allValuesOk = false;
			}
			else
			{
				e.Cancel = false;
				errorProvider.SetError(TextBox_StartOffset, String.Empty);
				allValuesOk = NoFieldHasError();
			}
		}

		private void TextBox_SideOffset_Validating(object sender, CancelEventArgs e)
		{
			double value = 0;
			// Same rule as the spacing box: parseable and not negative.
			if (!Double.TryParse(TextBox_SideOffset.Text.Replace(',', '.'), System.Globalization.NumberStyles.Float, Globals.NumberFormat, out value) || value < 0)
			{
				e.Cancel = true;
				TextBox_SideOffset.Focus();
				errorProvider.SetError(TextBox_SideOffset, "Sidoläget måste vara >= 0");
				allValuesOk = false;
			}
			else
			{
				e.Cancel = false;
				errorProvider.SetError(TextBox_SideOffset, String.Empty);
				allValuesOk = NoFieldHasError();
			}
		}

		private void TextBox_zOffset_Validating(object sender, CancelEventArgs e)
		{
			bool success;
			double value;
			// Negative heights are allowed; only text that does not parse fails.
			success = Double.TryParse(TextBox_zOffset.Text.Replace(',', '.'), System.Globalization.NumberStyles.Float, Globals.NumberFormat, out value);
			if (!success)
			{
				e.Cancel = true;
				TextBox_zOffset.Focus();
				errorProvider.SetError(TextBox_zOffset, "Ogiltigt höjdvärde");
				allValuesOk = false;
			}
			else
			{
				e.Cancel = false;
				errorProvider.SetError(TextBox_zOffset, "");
				allValuesOk = NoFieldHasError();
			}
		}
		#endregion //UI Event handlers

		/// <summary>
		/// True when none of the validated fields shows an error.
		/// </summary>
		private bool NoFieldHasError()
		{
			// Checks the error text of all five validated boxes; any non-empty text makes the form
			// invalid.
			foreach (Control field in new Control[] { TextBox_CellCount, TextBox_CellDist, TextBox_StartOffset, TextBox_SideOffset, TextBox_zOffset })
			{
				if (errorProvider.GetError(field).Length > 0)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Reads cell libraries and fills combo box.
		/// </summary>
		/// <param name="wildCard">Specification of which cells to list.</param>
		private void LoadCells(string wildCard)
		{
			// Library list without file names in any other case, cell tools or referenced cells.
			CellLibraryCollection clc = new CellLibraryCollection(CellLibraryOptions.FileNameInCAPS | CellLibraryOptions.ExcludeCellTools | CellLibraryOptions.ExcludeReferencedCells);
			this.ComboBox_Cells.Items.Clear();

			foreach (CellLibraryInfo cli in clc)
			{
				DgnModel dModel;
				StatusInt stat;
				dModel = (cli.File).LoadRootModelById(out stat, (cli.File).FindModelIdByName(cli.Name));
				// An empty wildcard keeps every cell; otherwise only names that
				// InfraUtils.IsMatchStr accepts for the pattern are added.
				if (wildCard.Length == 0 || (wildCard.Length > 0) && InfraUtils.IsMatchStr(wildCard, cli.Name))
				{
					ComboBox_Cells.Items.Add(cli.Name);
				}
			}
			// Selects the first entry, or none when the list is empty; changing the index fires
			// the selection handler.
			ComboBox_Cells.SelectedIndex = ComboBox_Cells.Items.Count > 0 ? 0 : -1;
		}

		private void SynchDialogFromSettings(UserSettingsManager mgr)
		{
			if (mgr != null)
			{
				UserInterface ui = mgr.UI;
				Debug.Assert(ui != null, "SynchDialogFromSettings UI is null");
				// The flag brackets the whole restore so the combo change inside it does not
				// recompute the spacing.
				DialogIsUpdating = true;
				ui.SynchComboBoxFromSettings(KeyComboCellname, ComboBox_Cells);
				ui.SynchTextBoxFromSettings(KeyTextCellCount, TextBox_CellCount);
				ui.SynchTextBoxFromSettings(KeyTextCellDistance, TextBox_CellDist);
				ui.SynchTextBoxFromSettings(KeyTextCellStartOffset, TextBox_StartOffset);
				ui.SynchTextBoxFromSettings(KeyTextCellSideOffset, TextBox_SideOffset);
				ui.SynchTextBoxFromSettings(KeyTextCellZOffset, TextBox_zOffset);
				// Only the checkbox is read from the "cell-options" section, matching where
				// SynchSettingsFromDialog writes it.
				ui.SynchCheckBoxFromSettings(KeyCheckCellHorizontal, CheckBox_PlaceHorizontal, SectionCellOptions);
				DialogIsUpdating = false;
			}
		}

		private void SynchSettingsFromDialog(UserSettingsManager mgr)
		{
			// Nothing is written while any field is invalid, so the previously stored values
			// remain.
			if ((mgr != null) && (this.allValuesOk))
			{
				UserInterface ui = mgr.UI;
				Debug.Assert(ui != null, "SynchSettingsFromDialog UI is null");
				ui.SynchSettingsFromComboBox(KeyComboCellname, ComboBox_Cells);
				ui.SynchSettingsFromTextBox(KeyTextCellCount, this.TextBox_CellCount);
				ui.SynchSettingsFromTextBox(KeyTextCellDistance, TextBox_CellDist);
				ui.SynchSettingsFromTextBox(KeyTextCellStartOffset, TextBox_StartOffset);
				ui.SynchSettingsFromTextBox(KeyTextCellSideOffset, TextBox_SideOffset);
				ui.SynchSettingsFromTextBox(KeyTextCellZOffset, TextBox_zOffset);
				ui.SynchSettingsFromCheckBox(KeyCheckCellHorizontal, CheckBox_PlaceHorizontal, SectionCellOptions);
			}
		}


		#region /// <summary>Required designer variable.</summary>
		private System.ComponentModel.IContainer components = null;
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// The container owns the error provider, so disposing it also releases that component.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region /// <summary>Required method for Designer support - do not modify</summary>
		/// <summary>
		/// Builds the controls and layout and wires the Shown, selection, filter-leave, checkbox
		/// and Validating handlers used above.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlaceRailCellForm));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.TextBox_CellFilter = new System.Windows.Forms.TextBox();
			this.ComboBox_Cells = new System.Windows.Forms.ComboBox();
			this.TextBox_CellDist = new System.Windows.Forms.TextBox();
			this.TextBox_CellCount = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.pictureBox_CellAlignement = new System.Windows.Forms.PictureBox();
			this.CheckBox_PlaceHorizontal = new System.Windows.Forms.CheckBox();
			this.TextBox_zOffset = new System.Windows.Forms.TextBox();
			this.TextBox_SideOffset = new System.Windows.Forms.TextBox();
			this.TextBox_StartOffset = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox_CellAlignement)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.label7);
			this.groupBox1.Controls.Add(this.TextBox_CellFilter);
			this.groupBox1.Controls.Add(this.ComboBox_Cells);
			this.groupBox1.Controls.Add(this.TextBox_CellDist);
			this.groupBox1.Controls.Add(this.TextBox_CellCount);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Location = new System.Drawing.Point(14, 14);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(369, 108);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Cell";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(40, 52);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(32, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "Filter:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(47, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(27, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Cell:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(202, 78);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(66, 13);
			this.label7.TabIndex = 12;
			this.label7.Text = "Avstånd (m):";
			this.label7.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// TextBox_CellFilter
			// 
			this.TextBox_CellFilter.BackColor = System.Drawing.SystemColors.Info;
			this.TextBox_CellFilter.Location = new System.Drawing.Point(80, 49);
			this.TextBox_CellFilter.Name = "TextBox_CellFilter";
			this.TextBox_CellFilter.Size = new System.Drawing.Size(274, 20);
			this.TextBox_CellFilter.TabIndex = 1;
			this.TextBox_CellFilter.Leave += new System.EventHandler(this.TextBox_CellFilter_Leave);
			// 
			// ComboBox_Cells
			// 
			this.ComboBox_Cells.FormattingEnabled = true;
			this.ComboBox_Cells.Location = new System.Drawing.Point(80, 19);
			this.ComboBox_Cells.Name = "ComboBox_Cells";
			this.ComboBox_Cells.Size = new System.Drawing.Size(274, 21);
			this.ComboBox_Cells.TabIndex = 0;
			this.ComboBox_Cells.SelectedIndexChanged += new System.EventHandler(this.ComboBox_Cells_SelectedIndexChanged);
			// 
			// TextBox_CellDist
			// 
			this.TextBox_CellDist.Location = new System.Drawing.Point(274, 75);
			this.TextBox_CellDist.Name = "TextBox_CellDist";
			this.TextBox_CellDist.Size = new System.Drawing.Size(80, 20);
			this.TextBox_CellDist.TabIndex = 11;
			this.TextBox_CellDist.Validating += new System.ComponentModel.CancelEventHandler(this.TextBox_CellDist_Validating);
			// 
			// TextBox_CellCount
			// 
			this.TextBox_CellCount.Location = new System.Drawing.Point(80, 75);
			this.TextBox_CellCount.Name = "TextBox_CellCount";
			this.TextBox_CellCount.Size = new System.Drawing.Size(80, 20);
			this.TextBox_CellCount.TabIndex = 7;
			this.TextBox_CellCount.Validating += new System.ComponentModel.CancelEventHandler(this.TextBox_CellCount_Validating);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(38, 78);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(34, 13);
			this.label3.TabIndex = 3;
			this.label3.Text = "Antal:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.pictureBox_CellAlignement);
			this.groupBox2.Controls.Add(this.CheckBox_PlaceHorizontal);
			this.groupBox2.Controls.Add(this.TextBox_zOffset);
			this.groupBox2.Controls.Add(this.TextBox_SideOffset);
			this.groupBox2.Controls.Add(this.TextBox_StartOffset);
			this.groupBox2.Controls.Add(this.label6);
			this.groupBox2.Controls.Add(this.label5);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Location = new System.Drawing.Point(14, 128);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(372, 141);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Läge";
			// 
			// pictureBox_CellAlignement
			// 
			this.pictureBox_CellAlignement.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox_CellAlignement.Image")));
			this.pictureBox_CellAlignement.Location = new System.Drawing.Point(233, 19);
			this.pictureBox_CellAlignement.Name = "pictureBox_CellAlignement";
			this.pictureBox_CellAlignement.Size = new System.Drawing.Size(85, 85);
			this.pictureBox_CellAlignement.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox_CellAlignement.TabIndex = 14;
			this.pictureBox_CellAlignement.TabStop = false;
			// 
			// CheckBox_PlaceHorizontal
			// 
			this.CheckBox_PlaceHorizontal.AutoSize = true;
			this.CheckBox_PlaceHorizontal.Location = new System.Drawing.Point(233, 110);
			this.CheckBox_PlaceHorizontal.Name = "CheckBox_PlaceHorizontal";
			this.CheckBox_PlaceHorizontal.Size = new System.Drawing.Size(115, 17);
			this.CheckBox_PlaceHorizontal.TabIndex = 13;
			this.CheckBox_PlaceHorizontal.Text = "Placera horisontellt";
			this.CheckBox_PlaceHorizontal.UseVisualStyleBackColor = true;
			this.CheckBox_PlaceHorizontal.CheckedChanged += new System.EventHandler(this.CheckBox_PlaceHorizontal_CheckedChanged);
			// 
			// TextBox_zOffset
			// 
			this.TextBox_zOffset.Location = new System.Drawing.Point(80, 75);
			this.TextBox_zOffset.Name = "TextBox_zOffset";
			this.TextBox_zOffset.Size = new System.Drawing.Size(80, 20);
			this.TextBox_zOffset.TabIndex = 10;
			this.TextBox_zOffset.Validating += new System.ComponentModel.CancelEventHandler(this.TextBox_zOffset_Validating);
			// 
			// TextBox_SideOffset
			// 
			this.TextBox_SideOffset.Location = new System.Drawing.Point(80, 49);
			this.TextBox_SideOffset.Name = "TextBox_SideOffset";
			this.TextBox_SideOffset.Size = new System.Drawing.Size(80, 20);
			this.TextBox_SideOffset.TabIndex = 9;
			this.TextBox_SideOffset.Validating += new System.ComponentModel.CancelEventHandler(this.TextBox_SideOffset_Validating);
			// 
			// TextBox_StartOffset
			// 
			this.TextBox_StartOffset.Location = new System.Drawing.Point(80, 19);
			this.TextBox_StartOffset.Name = "TextBox_StartOffset";
			this.TextBox_StartOffset.Size = new System.Drawing.Size(80, 20);
			this.TextBox_StartOffset.TabIndex = 8;
			this.TextBox_StartOffset.Validating += new System.ComponentModel.CancelEventHandler(this.TextBox_StartOffset_Validating);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(10, 78);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(64, 13);
			this.label6.TabIndex = 6;
			this.label6.Text = "Rök +/- (m):";
			this.label6.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(6, 52);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(68, 13);
			this.label5.TabIndex = 5;
			this.label5.Text = "Sidoläge (m):";
			this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(19, 22);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(55, 13);
			this.label4.TabIndex = 4;
			this.label4.Text = "Offset (m):";
			this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// PlaceRailCellFrom
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(399, 281);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Name = "FrmPlaceRailCell";
			this.Text = "Placera cell längs kurva";
			this.Shown += new System.EventHandler(this.FrmPlaceRailCell_Shown);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox_CellAlignement)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
