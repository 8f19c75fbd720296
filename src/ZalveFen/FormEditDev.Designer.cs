namespace ZalveFen
{
    partial class FormEditDev
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormEditDev));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle11 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle12 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle13 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle14 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle15 = new System.Windows.Forms.DataGridViewCellStyle();
            this.panel1 = new System.Windows.Forms.Panel();
            this.textBoxSerial = new System.Windows.Forms.TextBox();
            this.labelSerial = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.labelName = new System.Windows.Forms.Label();
            this.comboBoxLAN = new System.Windows.Forms.ComboBox();
            this.labelLAN = new System.Windows.Forms.Label();
            this.tabControlParEdit = new System.Windows.Forms.TabControl();
            this.tabPagePar = new System.Windows.Forms.TabPage();
            this.dataGridViewEditPar = new System.Windows.Forms.DataGridView();
            this.ColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnUnit = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnRfMinOn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ColumnMinEnable = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ColumnMinValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnRfMaxOn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ColumnMaxEnable = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ColumnMaxValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnScale = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnFormat = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.ColumnCalc = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.toolStripDevEdit = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonOpen = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSave = new System.Windows.Forms.ToolStripButton();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.panel1.SuspendLayout();
            this.tabControlParEdit.SuspendLayout();
            this.tabPagePar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewEditPar)).BeginInit();
            this.toolStripDevEdit.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.textBoxSerial);
            this.panel1.Controls.Add(this.labelSerial);
            this.panel1.Controls.Add(this.textBoxName);
            this.panel1.Controls.Add(this.labelName);
            this.panel1.Controls.Add(this.comboBoxLAN);
            this.panel1.Controls.Add(this.labelLAN);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // textBoxSerial
            // 
            resources.ApplyResources(this.textBoxSerial, "textBoxSerial");
            this.textBoxSerial.Name = "textBoxSerial";
            // 
            // labelSerial
            // 
            resources.ApplyResources(this.labelSerial, "labelSerial");
            this.labelSerial.Name = "labelSerial";
            // 
            // textBoxName
            // 
            resources.ApplyResources(this.textBoxName, "textBoxName");
            this.textBoxName.Name = "textBoxName";
            // 
            // labelName
            // 
            resources.ApplyResources(this.labelName, "labelName");
            this.labelName.Name = "labelName";
            // 
            // comboBoxLAN
            // 
            this.comboBoxLAN.Items.AddRange(new object[] {
            resources.GetString("comboBoxLAN.Items"),
            resources.GetString("comboBoxLAN.Items1"),
            resources.GetString("comboBoxLAN.Items2"),
            resources.GetString("comboBoxLAN.Items3"),
            resources.GetString("comboBoxLAN.Items4"),
            resources.GetString("comboBoxLAN.Items5"),
            resources.GetString("comboBoxLAN.Items6"),
            resources.GetString("comboBoxLAN.Items7"),
            resources.GetString("comboBoxLAN.Items8"),
            resources.GetString("comboBoxLAN.Items9"),
            resources.GetString("comboBoxLAN.Items10"),
            resources.GetString("comboBoxLAN.Items11"),
            resources.GetString("comboBoxLAN.Items12"),
            resources.GetString("comboBoxLAN.Items13")});
            resources.ApplyResources(this.comboBoxLAN, "comboBoxLAN");
            this.comboBoxLAN.Name = "comboBoxLAN";
            this.comboBoxLAN.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.comboBoxLAN_KeyPress);
            // 
            // labelLAN
            // 
            resources.ApplyResources(this.labelLAN, "labelLAN");
            this.labelLAN.Name = "labelLAN";
            // 
            // tabControlParEdit
            // 
            this.tabControlParEdit.Controls.Add(this.tabPagePar);
            resources.ApplyResources(this.tabControlParEdit, "tabControlParEdit");
            this.tabControlParEdit.Name = "tabControlParEdit";
            this.tabControlParEdit.SelectedIndex = 0;
            // 
            // tabPagePar
            // 
            this.tabPagePar.Controls.Add(this.dataGridViewEditPar);
            resources.ApplyResources(this.tabPagePar, "tabPagePar");
            this.tabPagePar.Name = "tabPagePar";
            this.tabPagePar.UseVisualStyleBackColor = true;
            // 
            // dataGridViewEditPar
            // 
            this.dataGridViewEditPar.AllowUserToAddRows = false;
            this.dataGridViewEditPar.AllowUserToDeleteRows = false;
            this.dataGridViewEditPar.AllowUserToResizeColumns = false;
            this.dataGridViewEditPar.AllowUserToResizeRows = false;
            this.dataGridViewEditPar.BackgroundColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewEditPar.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridViewEditPar.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewEditPar.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnName,
            this.ColumnUnit,
            this.ColumnRfMinOn,
            this.ColumnMinEnable,
            this.ColumnMinValue,
            this.ColumnRfMaxOn,
            this.ColumnMaxEnable,
            this.ColumnMaxValue,
            this.ColumnScale,
            this.ColumnFormat,
            this.ColumnCalc});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewEditPar.DefaultCellStyle = dataGridViewCellStyle2;
            resources.ApplyResources(this.dataGridViewEditPar, "dataGridViewEditPar");
            this.dataGridViewEditPar.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dataGridViewEditPar.Name = "dataGridViewEditPar";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewEditPar.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dataGridViewEditPar.RowHeadersVisible = false;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewEditPar.RowsDefaultCellStyle = dataGridViewCellStyle4;
            this.dataGridViewEditPar.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dataGridViewEditPar.ShowCellToolTips = false;
            this.dataGridViewEditPar.CellParsing += new System.Windows.Forms.DataGridViewCellParsingEventHandler(this.dataGridViewEditParameter_CellParsing);
            this.dataGridViewEditPar.Leave += new System.EventHandler(this.dataGridViewEditParameter_Leave);
            // 
            // ColumnName
            // 
            this.ColumnName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnName.DefaultCellStyle = dataGridViewCellStyle5;
            resources.ApplyResources(this.ColumnName, "ColumnName");
            this.ColumnName.Name = "ColumnName";
            this.ColumnName.ReadOnly = true;
            this.ColumnName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnUnit
            // 
            this.ColumnUnit.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle6.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnUnit.DefaultCellStyle = dataGridViewCellStyle6;
            resources.ApplyResources(this.ColumnUnit, "ColumnUnit");
            this.ColumnUnit.Name = "ColumnUnit";
            this.ColumnUnit.ReadOnly = true;
            this.ColumnUnit.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnRfMinOn
            // 
            this.ColumnRfMinOn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle7.NullValue = false;
            dataGridViewCellStyle7.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnRfMinOn.DefaultCellStyle = dataGridViewCellStyle7;
            resources.ApplyResources(this.ColumnRfMinOn, "ColumnRfMinOn");
            this.ColumnRfMinOn.Name = "ColumnRfMinOn";
            this.ColumnRfMinOn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // ColumnMinEnable
            // 
            this.ColumnMinEnable.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle8.NullValue = false;
            dataGridViewCellStyle8.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnMinEnable.DefaultCellStyle = dataGridViewCellStyle8;
            resources.ApplyResources(this.ColumnMinEnable, "ColumnMinEnable");
            this.ColumnMinEnable.Name = "ColumnMinEnable";
            this.ColumnMinEnable.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // ColumnMinValue
            // 
            this.ColumnMinValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle9.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnMinValue.DefaultCellStyle = dataGridViewCellStyle9;
            resources.ApplyResources(this.ColumnMinValue, "ColumnMinValue");
            this.ColumnMinValue.Name = "ColumnMinValue";
            this.ColumnMinValue.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ColumnMinValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnRfMaxOn
            // 
            this.ColumnRfMaxOn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            dataGridViewCellStyle10.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle10.NullValue = false;
            dataGridViewCellStyle10.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnRfMaxOn.DefaultCellStyle = dataGridViewCellStyle10;
            resources.ApplyResources(this.ColumnRfMaxOn, "ColumnRfMaxOn");
            this.ColumnRfMaxOn.Name = "ColumnRfMaxOn";
            this.ColumnRfMaxOn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // ColumnMaxEnable
            // 
            this.ColumnMaxEnable.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            dataGridViewCellStyle11.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle11.NullValue = false;
            dataGridViewCellStyle11.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnMaxEnable.DefaultCellStyle = dataGridViewCellStyle11;
            resources.ApplyResources(this.ColumnMaxEnable, "ColumnMaxEnable");
            this.ColumnMaxEnable.Name = "ColumnMaxEnable";
            this.ColumnMaxEnable.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // ColumnMaxValue
            // 
            this.ColumnMaxValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle12.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnMaxValue.DefaultCellStyle = dataGridViewCellStyle12;
            resources.ApplyResources(this.ColumnMaxValue, "ColumnMaxValue");
            this.ColumnMaxValue.Name = "ColumnMaxValue";
            this.ColumnMaxValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnScale
            // 
            this.ColumnScale.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle13.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnScale.DefaultCellStyle = dataGridViewCellStyle13;
            resources.ApplyResources(this.ColumnScale, "ColumnScale");
            this.ColumnScale.Name = "ColumnScale";
            this.ColumnScale.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnFormat
            // 
            this.ColumnFormat.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            dataGridViewCellStyle14.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnFormat.DefaultCellStyle = dataGridViewCellStyle14;
            this.ColumnFormat.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.Nothing;
            resources.ApplyResources(this.ColumnFormat, "ColumnFormat");
            this.ColumnFormat.Items.AddRange(new object[] {
            "0",
            "1",
            "2",
            "3"});
            this.ColumnFormat.Name = "ColumnFormat";
            // 
            // ColumnCalc
            // 
            this.ColumnCalc.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle15.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.ColumnCalc.DefaultCellStyle = dataGridViewCellStyle15;
            this.ColumnCalc.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.Nothing;
            resources.ApplyResources(this.ColumnCalc, "ColumnCalc");
            this.ColumnCalc.Name = "ColumnCalc";
            this.ColumnCalc.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // toolStripDevEdit
            // 
            this.toolStripDevEdit.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonOpen,
            this.toolStripButtonSave});
            resources.ApplyResources(this.toolStripDevEdit, "toolStripDevEdit");
            this.toolStripDevEdit.Name = "toolStripDevEdit";
            // 
            // toolStripButtonOpen
            // 
            this.toolStripButtonOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.toolStripButtonOpen, "toolStripButtonOpen");
            this.toolStripButtonOpen.Name = "toolStripButtonOpen";
            this.toolStripButtonOpen.Click += new System.EventHandler(this.toolStripButtonOpen_Click);
            // 
            // toolStripButtonSave
            // 
            this.toolStripButtonSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.toolStripButtonSave, "toolStripButtonSave");
            this.toolStripButtonSave.Name = "toolStripButtonSave";
            this.toolStripButtonSave.Click += new System.EventHandler(this.toolStripButtonSave_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.DefaultExt = "xml";
            resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "xml";
            resources.ApplyResources(this.saveFileDialog1, "saveFileDialog1");
            // 
            // FormEditDev
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControlParEdit);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStripDevEdit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FormEditDev";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormEdit_FormClosing);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tabControlParEdit.ResumeLayout(false);
            this.tabPagePar.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewEditPar)).EndInit();
            this.toolStripDevEdit.ResumeLayout(false);
            this.toolStripDevEdit.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox textBoxSerial;
        private System.Windows.Forms.Label labelSerial;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.ComboBox comboBoxLAN;
        private System.Windows.Forms.Label labelLAN;
        private System.Windows.Forms.TabControl tabControlParEdit;
        private System.Windows.Forms.TabPage tabPagePar;
        private System.Windows.Forms.DataGridView dataGridViewEditPar;
        private System.Windows.Forms.ToolStrip toolStripDevEdit;
        private System.Windows.Forms.ToolStripButton toolStripButtonOpen;
        private System.Windows.Forms.ToolStripButton toolStripButtonSave;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnUnit;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnRfMinOn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnMinEnable;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMinValue;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnRfMaxOn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnMaxEnable;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMaxValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnScale;
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnFormat;
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnCalc;
    }
}
