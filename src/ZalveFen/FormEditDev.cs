/*
 * Edits one Device in a dialog: its LAN address, name and serial number in the header fields, and
 * one grid row per parameter with limits, alarm and RF-block flags, scale, format and calc mode.
 * The constructor fills the form through DevToForm, which keeps parRowList so that row i stands
 * for dev.Par[i]. While the user edits, CellParsing writes each committed cell straight into the
 * matching parameter and shows back the string the parameter then yields. For the two PA500 types
 * it also keeps rows 3 to 5 tied together. On closing the user keeps, drops or goes on; the
 * toolbar saves dev to XML through DeviceSettins or loads a file of the same device type and
 * redraws the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using static ZalveFen.TPv3;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;

namespace ZalveFen
{
    public partial class FormEditDev : Form
    {
        /// <summary>
        /// The device being edited; its parameters change as cells are committed, and it is set to
        /// null when closing discards the edit or copying fails.
        /// </summary>
        public Device dev;

        /// <summary>
        /// Styles built in the constructor from colours on DeviceManager.FormMain: ifEqualsStyle
        /// marks the format cells of linked PA500 rows, relationStyle the scale cells of Par[3] and
        /// Par[4], valRelationReadonlyStyle the scale of Par[5], and readonlyStyle any locked cell.
        /// </summary>
        private readonly DataGridViewCellStyle ifEqualsStyle;
        private readonly DataGridViewCellStyle readonlyStyle;
        private readonly DataGridViewCellStyle relationStyle;
        private readonly DataGridViewCellStyle valRelationReadonlyStyle;

        public FormEditDev(Device dev, System.Globalization.CultureInfo ci, bool lanEditEnable)
        {
            // The UI culture is set before InitializeComponent because the designer code loads
            // texts and layout through ComponentResourceManager, which reads the current thread's
            // UI culture.
            Thread.CurrentThread.CurrentUICulture = ci;
            InitializeComponent();
            comboBoxLAN.Enabled = lanEditEnable;
            ifEqualsStyle = new DataGridViewCellStyle();
            ifEqualsStyle.BackColor = DeviceManager.FormMain.alarmColor;
            readonlyStyle = new DataGridViewCellStyle();
            readonlyStyle.BackColor = SystemColors.Control;
            relationStyle = new DataGridViewCellStyle();
            relationStyle.BackColor = DeviceManager.FormMain.okColor;
            valRelationReadonlyStyle = new DataGridViewCellStyle();
            valRelationReadonlyStyle.BackColor = DeviceManager.FormMain.okSelColor;
            // The calc column offers every name of the Calc enum, so a CalcStr matching one of
            // those names can be shown and picked.
            ColumnCalc.Items.AddRange(Enum.GetNames(typeof(Calc)));
            this.dev = dev;
            Text += " - " + dev.Type.ToString();
            // DevToForm needs dev assigned and the styles built, so it runs last.
            DevToForm();
        }

        /// <summary>
        /// Rebuilds the header fields and all parameter rows from dev. Each row is created, added
        /// to the grid, styled and locked where needed, then stored in parRowList in dev.Par order;
        /// when dev.Par is null the parameter tab is hidden and parRowList stays empty.
        /// </summary>
        void DevToForm() {
            parRowList.Clear();
            comboBoxLAN.Text = dev.Lan.ToString();
            textBoxName.Text = dev.Name;
            textBoxSerial.Text = dev.SerialNr;
            DataGridViewRow row;
            bool writeCmdEnable;
            if (dev.Par != null) {
                dataGridViewEditPar.Rows.Clear();
                foreach (Device.Parameter par in dev.Par) {
                    row = new DataGridViewRow();
                    // Argument order follows the designer's column order: name, unit, min RF flag,
                    // min alarm flag, min, max RF flag, max alarm flag, max, scale, format, calc.
                    row.CreateCells(dataGridViewEditPar,
                        par.NameStr, par.UnitStr,
                        par.Settings.MinRfBlockOn, par.Settings.MinAlarmOn, par.MinStr,
                        par.Settings.MaxRfBlockOn, par.Settings.MaxAlarmOn, par.MaxStr,
                        par.ScaleStr, par.FormatStr, par.CalcStr);
                    dataGridViewEditPar.Rows.Add(row);
                    // A FixedTab parameter keeps its calc mode: the cell is greyed and cannot be
                    // edited.
                    if (par.Calc == (byte)Calc.FixedTab) {
                        row.Cells["ColumnCalc"].Style = readonlyStyle;
                        row.Cells["ColumnCalc"].ReadOnly = true;
                    }
                    // The PA500 types need at least six parameters. Par[5] is derived from Par[3]
                    // and Par[4].
                    if (dev.Type.value == (byte)DeviceType.TV_PA500_III || dev.Type.value == (byte)DeviceType.TV_PA500_U) {
                        if (par == dev.Par[3] || par == dev.Par[4]) {
                            row.Cells["ColumnFormat"].Style = ifEqualsStyle;
                            row.Cells["ColumnScale"].Style = relationStyle;
                        }
                        if (par == dev.Par[5]) {
                            row.Cells["ColumnFormat"].Style = ifEqualsStyle;
                            row.Cells["ColumnScale"].Style = valRelationReadonlyStyle;
                            row.Cells["ColumnCalc"].Style = readonlyStyle;
                            // Besides the calc cell, the cell at index 6 is locked; in the
                            // designer's column order that is ColumnMaxEnable.
                            row.Cells["ColumnCalc"].ReadOnly = row.Cells[6].ReadOnly = true;
                        }
                        // Only for the PA500 types, a row already in TempTab mode gets a locked
                        // scale cell when the form is filled.
                        if (par.CalcStr == Calc.TempTab.ToString()) {
                            row.Cells["ColumnScale"].Style = readonlyStyle;
                            row.Cells["ColumnScale"].ReadOnly = true;
                        }
                    }
                    // When the device has commands but none equals either of the two start
                    // literals, both RF-block cells of the row are locked; a device with no
                    // commands leaves them editable.
                    if (dev.CmdCount > 0) {
                        writeCmdEnable = false;
                        foreach (String cmd in dev.Cmd) {
                            if (cmd == "Start" || cmd == "Старт") {
                                writeCmdEnable = true;
                                break;
                            }
                        }
                        if (!writeCmdEnable) {
                            row.Cells["ColumnRfMinOn"].Style = row.Cells["ColumnRfMaxOn"].Style = readonlyStyle;
                            row.Cells["ColumnRfMinOn"].ReadOnly = row.Cells["ColumnRfMaxOn"].ReadOnly = true;
                        }
                    }
                    // The list index equals the dev.Par index; CellParsing and FormClosing both
                    // rely on this.
                    parRowList.Add(row);
                }
            }
            else {
                tabControlParEdit.Visible = false;
            }
            RowsToGrid();
        }

        /// <summary>
        /// Holds the grid rows in dev.Par order, so finding a row here gives its parameter index.
        /// </summary>
        List<DataGridViewRow> parRowList = new List<DataGridViewRow>();

        /// <summary>
        /// Clears the grid and adds the stored rows back in list order. DevToForm has already added
        /// them, so this pass leaves the grid holding exactly the rows of parRowList.
        /// </summary>
        void RowsToGrid() {
            dataGridViewEditPar.Rows.Clear();
            foreach (DataGridViewRow row in parRowList) {
                dataGridViewEditPar.Rows.Add(row);
            }
        }

        private void comboBoxLAN_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Every key press is swallowed, so the LAN value can be changed only by picking an
            // item from the list.
            e.Handled = true;
        }

        /// <summary>
        /// Runs when a cell edit is committed. It looks the grid row up in parRowList to get the
        /// parameter, writes the typed value through the parameter's string or flag property, and
        /// puts back into e.Value what that property now returns. A row not found in the list falls
        /// back to Par[0].
        /// </summary>
        private void dataGridViewEditParameter_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
            if (e == null || e.Value == null) { return; }
            Device.Parameter par = dev.Par[0];
            int rowIndex;
            for (rowIndex = 0; rowIndex < parRowList.Count; rowIndex++) {
                if (dataGridViewEditPar.Rows[e.RowIndex] == parRowList[rowIndex]) {
                    par = dev.Par[rowIndex];
                    break;
                }
            }

            // Columns are told apart by name; name and unit are read-only, so they never reach
            // this switch with an edit.
            switch (dataGridViewEditPar.Columns[e.ColumnIndex].Name) {
                case "ColumnMinValue":
                    // Setting MinStr and then reading it back puts in the cell whatever text the
                    // parameter produces after the assignment, which may differ from what was
                    // typed.
                    par.MinStr = e.Value.ToString();
                    e.Value = par.MinStr;
                    break;
                case "ColumnMaxValue":
                    par.MaxStr = e.Value.ToString();
                    e.Value = par.MaxStr;
                    break;
                case "ColumnScale":
                    if (dev.Type.value == (byte)DeviceType.TV_PA500_III || dev.Type.value == (byte)DeviceType.TV_PA500_U) {
                        if (par == dev.Par[3] || par == dev.Par[4]) {
                            // The old scale tells whether the typed text changed the value at all;
                            // an unchanged scale leaves Par[5] as it is.
                            ushort oldScale = par.Scale;
                            par.ScaleStr = e.Value.ToString();
                            if (par.Scale != oldScale) {
                                // Par[5] scale is always the sum of Par[3] and Par[4]. The sum is
                                // computed as int, so one over 65535 is caught here and the edited
                                // scale is set back.
                                int sum = dev.Par[3].Scale + dev.Par[4].Scale;
                                if (sum > ushort.MaxValue) { par.Scale = oldScale; } else {
                                    // For example scales of 100 and 250 give Par[5] a scale of
                                    // 350, written into row 5's cell directly because that row is
                                    // not the one being edited.
                                    dev.Par[5].Scale = Convert.ToUInt16(sum);
                                    parRowList[5].Cells["ColumnScale"].Value = dev.Par[5].ScaleStr;
                                }
                            }
                            e.Value = par.ScaleStr;
                            break;
                        }
                    }
                    par.ScaleStr = e.Value.ToString();
                    e.Value = par.ScaleStr;
                    break;
                case "ColumnFormat":
                    if (dev.Type.value == (byte)DeviceType.TV_PA500_III || dev.Type.value == (byte)DeviceType.TV_PA500_U) {
                        // Par[3], Par[4] and Par[5] take a new format together. Each is set in
                        // turn: if Par[3] does not change the edit ends there; if Par[4] does not
                        // change, Par[3] is set back to Par[4]'s old format; if Par[5] does not
                        // change, both others are set back to Par[5]'s old format.
                        if (par == dev.Par[3] || par == dev.Par[4] || par == dev.Par[5]) {
                            byte format;
                            format = dev.Par[3].Format;
                            dev.Par[3].FormatStr = e.Value.ToString();
                            if (dev.Par[3].Format == format) { e.Value = par.FormatStr; break; }
                            format = dev.Par[4].Format;
                            dev.Par[4].FormatStr = e.Value.ToString();
                            if (dev.Par[4].Format == format) { dev.Par[3].FormatStr = format.ToString(); } else {
                                format = dev.Par[5].Format;
                                dev.Par[5].FormatStr = e.Value.ToString();
                                if (dev.Par[5].Format == format) {
                                    dev.Par[3].FormatStr = format.ToString();
                                    dev.Par[4].FormatStr = format.ToString();
                                }
                            }

                            // All three linked rows are redrawn, not only the edited cell, so
                            // their format, scale, max and min cells show what the parameters now
                            // hold.
                            for (int i = 3; i <= 5; i++) {
                                parRowList[i].Cells["ColumnFormat"].Value = dev.Par[i].FormatStr;
                                parRowList[i].Cells["ColumnScale"].Value = dev.Par[i].ScaleStr;
                                parRowList[i].Cells["ColumnMaxValue"].Value = dev.Par[i].MaxStr;
                                parRowList[i].Cells["ColumnMinValue"].Value = dev.Par[i].MinStr;
                            }
                            e.Value = par.FormatStr;
                            break;
                        }
                    }
                    par.FormatStr = e.Value.ToString();
                    e.Value = par.FormatStr;
                    // The scale, max and min cells of this row are read back from par after the
                    // format changes, so they show the strings par gives under the new format.
                    dataGridViewEditPar["ColumnScale", e.RowIndex].Value = par.ScaleStr;
                    dataGridViewEditPar["ColumnMaxValue", e.RowIndex].Value = par.MaxStr;
                    dataGridViewEditPar["ColumnMinValue", e.RowIndex].Value = par.MinStr;
                    break;
                case "ColumnRfMinOn":
                    // Check-box values arrive as bool; the flag is stored in Settings and read
                    // back.
                    par.Settings.MinRfBlockOn = (bool)e.Value;
                    e.Value = par.Settings.MinRfBlockOn;
                    break;
                case "ColumnMinEnable":
                    par.Settings.MinAlarmOn = (bool)e.Value;
                    e.Value = par.Settings.MinAlarmOn;
                    break;
                case "ColumnRfMaxOn":
                    par.Settings.MaxRfBlockOn = (bool)e.Value;
                    e.Value = par.Settings.MaxRfBlockOn;
                    break;
                case "ColumnMaxEnable":
                    par.Settings.MaxAlarmOn = (bool)e.Value;
                    e.Value = par.Settings.MaxAlarmOn;
                    break;
                case "ColumnCalc":
                    // Choosing SigmaI1I2 is refused: the cell keeps the parameter's current calc
                    // mode.
                    if ((string)e.Value == Calc.SigmaI1I2.ToString()) {
                        e.Value = par.CalcStr; break;
                    }
                    else {
                        if ((string)e.Value == Calc.TempTab.ToString()) {
                            // For Par[3] and Par[4] of the PA500 types, TempTab changes only the
                            // mode. Every other row gets fixed values and a locked scale cell.
                            if ((dev.Type.value != (byte)DeviceType.TV_PA500_III && dev.Type.value != (byte)DeviceType.TV_PA500_U) || (par != dev.Par[3] && par != dev.Par[4])) {
                                // Any row other than Par[3] and Par[4] of a PA500 type gets fixed
                                // format, scale, min and max values with TempTab; its scale cell
                                // is locked and the four cells are refreshed to show the new
                                // values.
                                par.Format = 0x00;
                                par.Scale = 130;
                                par.Min = 0;
                                par.Max = 70;
                                dataGridViewEditPar["ColumnScale", e.RowIndex].Style = readonlyStyle;
                                dataGridViewEditPar["ColumnScale", e.RowIndex].ReadOnly = true;

                                dataGridViewEditPar["ColumnScale", e.RowIndex].Value = par.ScaleStr;
                                dataGridViewEditPar["ColumnMaxValue", e.RowIndex].Value = par.MaxStr;
                                dataGridViewEditPar["ColumnMinValue", e.RowIndex].Value = par.MinStr;
                                dataGridViewEditPar["ColumnFormat", e.RowIndex].Value = par.FormatStr;
                            }
                        }
                        else {
                            // Leaving TempTab unlocks the scale cell and gives it back the
                            // column's default style.
                            if (par.CalcStr == Calc.TempTab.ToString()) {
                                dataGridViewEditPar["ColumnScale", e.RowIndex].Style = ColumnScale.DefaultCellStyle;
                                dataGridViewEditPar["ColumnScale", e.RowIndex].ReadOnly = false;
                            }
                        }
                        // The new mode is stored last, so the checks above still see the previous
                        // CalcStr.
                        par.CalcStr = (string)e.Value;
                        e.Value = par.CalcStr;
                    }
                    break;
            }
            // ParsingApplied tells the grid that e.Value is final and needs no further conversion.
            e.ParsingApplied = true;
        }

        private void dataGridViewEditParameter_Leave(object sender, EventArgs e)
        {
            // When focus leaves the grid, no cell stays selected.
            dataGridViewEditPar.ClearSelection();
        }

        /// <summary>
        /// Asks Yes, No or Cancel on every close and stores the answer in the form's DialogResult.
        /// Yes copies the header fields and every row of parRowList into dev; Cancel keeps the form
        /// open; No, or any exception while copying, sets dev to null.
        /// </summary>
        private void FormEdit_FormClosing(object sender, FormClosingEventArgs e)
        {
            // EndEdit commits a cell still being edited, so its value passes through CellParsing
            // before the rows are read.
            dataGridViewEditPar.EndEdit();
            dataGridViewEditPar.ClearSelection();
            DialogResult = MessageBox.Show(this, DeviceManager.ResourceStrings.EditDevCloseStr, DeviceManager.ResourceStrings.EditDevCloseHeaderStr,
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            switch (DialogResult) {
                case DialogResult.Yes:
                    try {
                        // byte.Parse throws on text that is not a whole number from 0 to 255; the
                        // catch then reports the error and sets dev to null.
                        dev.Lan = byte.Parse(comboBoxLAN.Text);
                        dev.Name = textBoxName.Text;
                        dev.SerialNr = textBoxSerial.Text;
                        if (tabControlParEdit.Visible) {
                            // Row i of parRowList is read for dev.Par[i]; the casts expect bool in
                            // flag cells and string in the others.
                            for (int i = 0; i < dev.Par.Length; i++) {
                                dev.Par[i].Settings.MinRfBlockOn = (bool)parRowList[i].Cells["ColumnRfMinOn"].Value;
                                dev.Par[i].Settings.MinAlarmOn = (bool)parRowList[i].Cells["ColumnMinEnable"].Value;
                                dev.Par[i].MinStr = (string)parRowList[i].Cells["ColumnMinValue"].Value;
                                dev.Par[i].Settings.MaxRfBlockOn = (bool)parRowList[i].Cells["ColumnRfMaxOn"].Value;
                                dev.Par[i].Settings.MaxAlarmOn = (bool)parRowList[i].Cells["ColumnMaxEnable"].Value;
                                dev.Par[i].MaxStr = (string)parRowList[i].Cells["ColumnMaxValue"].Value;
                                dev.Par[i].ScaleStr = (string)parRowList[i].Cells["ColumnScale"].Value;
                                dev.Par[i].FormatStr = (string)parRowList[i].Cells["ColumnFormat"].Value;
                                dev.Par[i].CalcStr = (string)parRowList[i].Cells["ColumnCalc"].Value;
                            }
                        }
                    }
                    catch (Exception exc) {
                        MessageBox.Show(exc.Message + "\r\nnull is returned");
                        dev = null;
                    }
                    break;
                case DialogResult.Cancel:
                    e.Cancel = true;
                    break;
                default:
                    dev = null;
                    break;
            }
        }

        /// <summary>
        /// Loads a DeviceSettins XML file into dev. The reader refuses DTDs and resolves no
        /// external references. Values are applied only when the stored type byte equals dev's
        /// type, after which DevToForm redraws everything; any read or parse error is shown in a
        /// message box, and the stream is closed in every case.
        /// </summary>
        private void toolStripButtonOpen_Click(object sender, EventArgs e)
        {
            openFileDialog1.Title = DeviceManager.ResourceStrings.EditDevOpenFileHeaderStr;
            if (openFileDialog1.ShowDialog() == DialogResult.OK) {
                XmlSerializer formatter = new XmlSerializer(typeof(DeviceSettins));
                DeviceSettins settins;
                System.IO.FileStream fs = new System.IO.FileStream(openFileDialog1.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                try {
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                    readerSettings.XmlResolver = null;
                    settins = (DeviceSettins)formatter.Deserialize(XmlReader.Create(fs, readerSettings));
                    if (dev.Type.value == settins.type) {
                        dev.Name = settins.name;
                        dev.SerialNr = settins.serial;
                        dev.Lan = settins.lan;
                        // settins.par is indexed up to dev.ParCount; a file with fewer entries
                        // throws and lands in the catch below.
                        for (int i = 0; i < dev.ParCount; i++) {
                            dev.Par[i].Min = settins.par[i].min;
                            dev.Par[i].Max = settins.par[i].max;
                            dev.Par[i].Scale = settins.par[i].scale;
                            dev.Par[i].Settings.settings = settins.par[i].settings;
                            dev.Par[i].Calc = settins.par[i].calc;
                            dev.Par[i].Format = settins.par[i].format;
                        }
                        DevToForm();
                    }
                    else {
                        MessageBox.Show("Type of device error!!!");
                    }
                }
                catch (Exception ex) {
                    MessageBox.Show(ex.Message);
                }
                finally {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Writes dev, not the grid, to XML; EndEdit first pushes a pending cell edit into dev
        /// through CellParsing.
        /// </summary>
        private void toolStripButtonSave_Click(object sender, EventArgs e)
        {
            dataGridViewEditPar.EndEdit();
            saveFileDialog1.Title = DeviceManager.ResourceStrings.EditDevSaveFileHeaderStr;
            if (saveFileDialog1.ShowDialog() == DialogResult.OK) {
                // One ParSettings per parameter, holding the raw numbers and the settings byte
                // rather than display strings.
                DeviceSettins.ParSettings[] parsettins = new DeviceSettins.ParSettings[dev.ParCount];
                for (int i = 0; i < dev.ParCount; i++) {
                    parsettins[i] = new DeviceSettins.ParSettings(dev.Par[i].Min,
                        dev.Par[i].Max, dev.Par[i].Scale,
                        dev.Par[i].Settings.settings, dev.Par[i].Calc, dev.Par[i].Format);
                }
                DeviceSettins settins = new DeviceSettins(dev.Type.value, dev.Name, dev.SerialNr, dev.Lan, parsettins);
                XmlSerializer formatter = new XmlSerializer(typeof(DeviceSettins));
                System.IO.FileStream fs = new System.IO.FileStream(saveFileDialog1.FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                formatter.Serialize(fs, settins);
                fs.Close();
            }
        }
        
        /// <summary>
        /// Data shape of the XML file: XmlSerializer writes its public fields and needs the
        /// parameterless constructors to read it back.
        /// </summary>
        [Serializable]
        public class DeviceSettins
        {
            public byte type;
            public string name;
            public string serial;
            public byte lan;
            public ParSettings[] par;

            public DeviceSettins() { }

            public DeviceSettins(byte type, string name, string serial, byte lan, ParSettings[] par)
            {
                this.type = type;
                this.name = name;
                this.serial = serial;
                this.lan = lan;
                this.par = par;
            }

            /// <summary>
            /// Per-parameter record; settings is the byte behind Parameter.Settings, holding the
            /// alarm and RF-block flags together.
            /// </summary>
            public class ParSettings
            {
                public ushort min;
                public ushort max;
                public ushort scale;
                public byte settings;
                public byte calc;
                public byte format;
                public ParSettings()
                { }
                public ParSettings(ushort min, ushort max, ushort scale, byte settings, byte calc, byte format)
                {
                    this.min = min;
                    this.max = max;
                    this.scale = scale;
                    this.settings = settings;
                    this.calc = calc;
                    this.format = format;
                }
            }
        }
    }
}
