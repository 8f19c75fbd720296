using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using DeviceManager.PacketRes;
using ZalveFen;

namespace DeviceManager
{
    /// <summary>
    /// Edits a host's settings; OK sends them with setData, after which the host restarts.
    /// </summary>
    public partial class FormEditHost : Form
    {
        Host host;

        public FormEditHost(Host host, CultureInfo ci)
        {
            this.host = host;
            // This is set before InitializeComponent, so ApplyResources loads the strings for this
            // culture.
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            InitializeComponent();
            if (host.type != TPv3.DeviceType.TV_CPU5000_U && host.type != TPv3.DeviceType.Host)
                labelSmsLang.Text = ResourceStrings.HisAndSmsLangStr;
            comboBoxMode.Items.AddRange(ResourceStrings.HostMode.Split(';'));
            comboBoxBaud.Items.AddRange(Host.RS232_Settings.BaudStr);
            comboBoxCharLen.Items.AddRange(Host.RS232_Settings.CharLenStr);
            comboBoxParity.Items.AddRange(Host.RS232_Settings.ParityStr);
            comboBoxStopBit.Items.AddRange(Host.RS232_Settings.StopBitStr);
            comboBoxRstMode.Items.AddRange(Host.RstTime.Mode);

            HostCfg cfg = host.hostCfg;
            textBoxName.Text = cfg.name.Data;
            textBoxIp.Text = host.IpString;
            textBoxMask.Text = host.MaskString;
            textBoxGateway.Text = host.GatewayString;
            textBoxHtmlPort.Text = host.httpCfg.Port.ToString();
            textBoxUdpPort.Text = cfg.udpPort.ToString();
            textBoxLogin.Text = host.httpCfg.login.Data;
            textBoxHtmlPass.Text = host.httpCfg.password.Data;
            textBoxPass.Text = cfg.cmdPass.Data;
            comboBoxMode.SelectedIndex = cfg.mode;
            textBoxPhone.Text = cfg.gsmPhone.Data;
            numericUpDownRepSms.Value = cfg.gsmRepTime;
            comboBoxSmsLang.SelectedIndex = (int)cfg.smsLang;
            dateTimePickerDate.Value = dateTimePickerTime.Value = cfg.dateTime ?? DateTime.Now;
            checkBoxDaylight.Checked = cfg.daylight;
            textBoxDns.Text = cfg.DnsString;
            textBoxSmtp.Text = cfg.Smtp.Data;
            textBoxEmail.Text = cfg.Email.Data;
            comboBoxBaud.SelectedIndex = cfg.rs232.BaudIndex;
            comboBoxCharLen.SelectedIndex = cfg.rs232.CharLenIndex;
            comboBoxParity.SelectedIndex = cfg.rs232.ParityIndex;
            comboBoxStopBit.SelectedIndex = cfg.rs232.StopBitIndex;
            comboBoxRstMode.SelectedIndex = cfg.Rst.ModeIndex;
            dateTimePickerRst.Value = DateTime.Today + cfg.Rst.Time.TimeOfDay;
            checkBoxSnmp.Checked = host.Snmp.EnableSnmp;

            // The extra settings show only when the host has them
            ParamID[] add = host.AddFields ?? new ParamID[0];
            labelDns.Visible = textBoxDns.Visible = add.Contains(ParamID.DnsAddr);
            labelSmtp.Visible = textBoxSmtp.Visible = add.Contains(ParamID.SmtpServer);
            labelEmail.Visible = textBoxEmail.Visible = add.Contains(ParamID.Email);
            labelBaud.Visible = comboBoxBaud.Visible = labelCharLen.Visible = comboBoxCharLen.Visible =
                labelParity.Visible = comboBoxParity.Visible = labelStopBit.Visible = comboBoxStopBit.Visible = add.Contains(ParamID.RS232);
            labelRstMode.Visible = comboBoxRstMode.Visible = labelRstTime.Visible = dateTimePickerRst.Visible = add.Contains(ParamID.RstTime);
            checkBoxSnmp.Visible = add.Contains(ParamID.SnmpData);
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, ResourceStrings.EditHostSaveDataStr, ResourceStrings.InfoStr, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            string bad = SaveData();
            if (bad != null)
                MessageBox.Show(this, bad, ResourceStrings.ErrStr, MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
                DialogResult = DialogResult.OK;
        }

        private void comboBoxRstMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            dateTimePickerRst.CustomFormat = Host.RstTime.TimeFormat[comboBoxRstMode.SelectedIndex];
        }

        /// <summary>
        /// Writes the fields into the host's settings and sends them (setData). Returns null when they
        /// went out; else the field that does not parse, and nothing is written or sent.
        /// </summary>
        internal string SaveData()
        {
            IPAddress ip, mask, gateway, dns;
            ushort httpPort, udpPort;
            if (!ParseIp(textBoxIp, out ip))
                return labelIp.Text + " " + textBoxIp.Text;
            if (!ParseIp(textBoxMask, out mask))
                return labelMask.Text + " " + textBoxMask.Text;
            if (!ParseIp(textBoxGateway, out gateway))
                return labelGateway.Text + " " + textBoxGateway.Text;
            if (!ParseIp(textBoxDns, out dns))
                return labelDns.Text + " " + textBoxDns.Text;
            if (!ushort.TryParse(textBoxHtmlPort.Text, out httpPort))
                return labelHtmlPort.Text + " " + textBoxHtmlPort.Text;
            if (!ushort.TryParse(textBoxUdpPort.Text, out udpPort))
                return labelUdpPort.Text + " " + textBoxUdpPort.Text;

            HostCfg cfg = host.hostCfg;
            cfg.name.Data = textBoxName.Text;
            cfg.ip = ip;
            cfg.mask = mask;
            cfg.gateway = gateway;
            host.httpCfg.Port = httpPort;
            cfg.udpPort = udpPort;
            host.httpCfg.login.Data = textBoxLogin.Text;
            host.httpCfg.password.Data = textBoxHtmlPass.Text;
            cfg.cmdPass.Data = textBoxPass.Text;
            cfg.mode = comboBoxMode.SelectedIndex;
            cfg.gsmPhone.Data = textBoxPhone.Text;
            cfg.gsmRepTime = (byte)numericUpDownRepSms.Value;
            cfg.smsLang = (Loader.BIN_LANG)comboBoxSmsLang.SelectedIndex;
            cfg.dateTime = dateTimePickerDate.Value.Date + dateTimePickerTime.Value.TimeOfDay;
            cfg.daylight = checkBoxDaylight.Checked;
            cfg.dns = dns;
            cfg.Smtp.Data = textBoxSmtp.Text;
            cfg.Email.Data = textBoxEmail.Text;
            cfg.rs232.BaudIndex = comboBoxBaud.SelectedIndex;
            cfg.rs232.CharLenIndex = comboBoxCharLen.SelectedIndex;
            cfg.rs232.ParityIndex = comboBoxParity.SelectedIndex;
            cfg.rs232.StopBitIndex = comboBoxStopBit.SelectedIndex;
            cfg.Rst.ModeIndex = comboBoxRstMode.SelectedIndex;
            cfg.Rst.Time = dateTimePickerRst.Value;
            host.Snmp.EnableSnmp = checkBoxSnmp.Checked;
            host.SendMsg(HostMsgID.setData);
            return null;
        }

        // An IPv4 address written as four numbers
        private static bool ParseIp(TextBox t, out IPAddress ip)
        {
            return IPAddress.TryParse(t.Text, out ip) && ip.AddressFamily == AddressFamily.InterNetwork && t.Text.Split('.').Length == 4;
        }
    }
}
