namespace DeviceManager
{
    partial class FormEditHost
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormEditHost));
            this.labelName = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.labelIp = new System.Windows.Forms.Label();
            this.textBoxIp = new System.Windows.Forms.TextBox();
            this.labelMask = new System.Windows.Forms.Label();
            this.textBoxMask = new System.Windows.Forms.TextBox();
            this.labelGateway = new System.Windows.Forms.Label();
            this.textBoxGateway = new System.Windows.Forms.TextBox();
            this.labelHtmlPort = new System.Windows.Forms.Label();
            this.textBoxHtmlPort = new System.Windows.Forms.TextBox();
            this.labelUdpPort = new System.Windows.Forms.Label();
            this.textBoxUdpPort = new System.Windows.Forms.TextBox();
            this.labelLogin = new System.Windows.Forms.Label();
            this.textBoxLogin = new System.Windows.Forms.TextBox();
            this.labelHtmlPass = new System.Windows.Forms.Label();
            this.textBoxHtmlPass = new System.Windows.Forms.TextBox();
            this.labelPass = new System.Windows.Forms.Label();
            this.textBoxPass = new System.Windows.Forms.TextBox();
            this.labelMode = new System.Windows.Forms.Label();
            this.comboBoxMode = new System.Windows.Forms.ComboBox();
            this.labelPhone = new System.Windows.Forms.Label();
            this.textBoxPhone = new System.Windows.Forms.TextBox();
            this.labelRepSms = new System.Windows.Forms.Label();
            this.numericUpDownRepSms = new System.Windows.Forms.NumericUpDown();
            this.labelSmsLang = new System.Windows.Forms.Label();
            this.comboBoxSmsLang = new System.Windows.Forms.ComboBox();
            this.labelDate = new System.Windows.Forms.Label();
            this.dateTimePickerDate = new System.Windows.Forms.DateTimePicker();
            this.labelTime = new System.Windows.Forms.Label();
            this.dateTimePickerTime = new System.Windows.Forms.DateTimePicker();
            this.checkBoxDaylight = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanelAdd = new System.Windows.Forms.FlowLayoutPanel();
            this.labelDns = new System.Windows.Forms.Label();
            this.textBoxDns = new System.Windows.Forms.TextBox();
            this.labelSmtp = new System.Windows.Forms.Label();
            this.textBoxSmtp = new System.Windows.Forms.TextBox();
            this.labelEmail = new System.Windows.Forms.Label();
            this.textBoxEmail = new System.Windows.Forms.TextBox();
            this.labelBaud = new System.Windows.Forms.Label();
            this.comboBoxBaud = new System.Windows.Forms.ComboBox();
            this.labelCharLen = new System.Windows.Forms.Label();
            this.comboBoxCharLen = new System.Windows.Forms.ComboBox();
            this.labelParity = new System.Windows.Forms.Label();
            this.comboBoxParity = new System.Windows.Forms.ComboBox();
            this.labelStopBit = new System.Windows.Forms.Label();
            this.comboBoxStopBit = new System.Windows.Forms.ComboBox();
            this.labelRstMode = new System.Windows.Forms.Label();
            this.comboBoxRstMode = new System.Windows.Forms.ComboBox();
            this.labelRstTime = new System.Windows.Forms.Label();
            this.dateTimePickerRst = new System.Windows.Forms.DateTimePicker();
            this.checkBoxSnmp = new System.Windows.Forms.CheckBox();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.flowLayoutPanelAdd.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRepSms)).BeginInit();
            this.SuspendLayout();
            // 
            // labelName
            // 
            resources.ApplyResources(this.labelName, "labelName");
            this.labelName.Name = "labelName";
            this.labelName.Text = ResourceStrings.HostNameStr;
            // 
            // textBoxName
            // 
            resources.ApplyResources(this.textBoxName, "textBoxName");
            this.textBoxName.Name = "textBoxName";
            // 
            // labelIp
            // 
            resources.ApplyResources(this.labelIp, "labelIp");
            this.labelIp.Name = "labelIp";
            this.labelIp.Text = ResourceStrings.IpAddrStr;
            // 
            // textBoxIp
            // 
            resources.ApplyResources(this.textBoxIp, "textBoxIp");
            this.textBoxIp.Name = "textBoxIp";
            // 
            // labelMask
            // 
            resources.ApplyResources(this.labelMask, "labelMask");
            this.labelMask.Name = "labelMask";
            this.labelMask.Text = ResourceStrings.MaskStr;
            // 
            // textBoxMask
            // 
            resources.ApplyResources(this.textBoxMask, "textBoxMask");
            this.textBoxMask.Name = "textBoxMask";
            // 
            // labelGateway
            // 
            resources.ApplyResources(this.labelGateway, "labelGateway");
            this.labelGateway.Name = "labelGateway";
            this.labelGateway.Text = ResourceStrings.GatewayStr;
            // 
            // textBoxGateway
            // 
            resources.ApplyResources(this.textBoxGateway, "textBoxGateway");
            this.textBoxGateway.Name = "textBoxGateway";
            // 
            // labelHtmlPort
            // 
            resources.ApplyResources(this.labelHtmlPort, "labelHtmlPort");
            this.labelHtmlPort.Name = "labelHtmlPort";
            this.labelHtmlPort.Text = ResourceStrings.HtmlPortStr;
            // 
            // textBoxHtmlPort
            // 
            resources.ApplyResources(this.textBoxHtmlPort, "textBoxHtmlPort");
            this.textBoxHtmlPort.Name = "textBoxHtmlPort";
            // 
            // labelUdpPort
            // 
            resources.ApplyResources(this.labelUdpPort, "labelUdpPort");
            this.labelUdpPort.Name = "labelUdpPort";
            this.labelUdpPort.Text = ResourceStrings.UdpPortStr;
            // 
            // textBoxUdpPort
            // 
            resources.ApplyResources(this.textBoxUdpPort, "textBoxUdpPort");
            this.textBoxUdpPort.Name = "textBoxUdpPort";
            // 
            // labelLogin
            // 
            resources.ApplyResources(this.labelLogin, "labelLogin");
            this.labelLogin.Name = "labelLogin";
            this.labelLogin.Text = ResourceStrings.HtmlLoginStr;
            // 
            // textBoxLogin
            // 
            resources.ApplyResources(this.textBoxLogin, "textBoxLogin");
            this.textBoxLogin.Name = "textBoxLogin";
            // 
            // labelHtmlPass
            // 
            resources.ApplyResources(this.labelHtmlPass, "labelHtmlPass");
            this.labelHtmlPass.Name = "labelHtmlPass";
            this.labelHtmlPass.Text = ResourceStrings.HtmlPassStr;
            // 
            // textBoxHtmlPass
            // 
            resources.ApplyResources(this.textBoxHtmlPass, "textBoxHtmlPass");
            this.textBoxHtmlPass.Name = "textBoxHtmlPass";
            this.textBoxHtmlPass.UseSystemPasswordChar = true;
            // 
            // labelPass
            // 
            resources.ApplyResources(this.labelPass, "labelPass");
            this.labelPass.Name = "labelPass";
            this.labelPass.Text = ResourceStrings.PassStr;
            // 
            // textBoxPass
            // 
            resources.ApplyResources(this.textBoxPass, "textBoxPass");
            this.textBoxPass.Name = "textBoxPass";
            this.textBoxPass.UseSystemPasswordChar = true;
            // 
            // labelMode
            // 
            resources.ApplyResources(this.labelMode, "labelMode");
            this.labelMode.Name = "labelMode";
            this.labelMode.Text = ResourceStrings.ModeStr;
            // 
            // comboBoxMode
            // 
            resources.ApplyResources(this.comboBoxMode, "comboBoxMode");
            this.comboBoxMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxMode.Name = "comboBoxMode";
            // 
            // labelPhone
            // 
            resources.ApplyResources(this.labelPhone, "labelPhone");
            this.labelPhone.Name = "labelPhone";
            this.labelPhone.Text = ResourceStrings.PhoneStr;
            // 
            // textBoxPhone
            // 
            resources.ApplyResources(this.textBoxPhone, "textBoxPhone");
            this.textBoxPhone.Name = "textBoxPhone";
            // 
            // labelRepSms
            // 
            resources.ApplyResources(this.labelRepSms, "labelRepSms");
            this.labelRepSms.Name = "labelRepSms";
            this.labelRepSms.Text = ResourceStrings.RepSmsStr;
            // 
            // numericUpDownRepSms
            // 
            resources.ApplyResources(this.numericUpDownRepSms, "numericUpDownRepSms");
            this.numericUpDownRepSms.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.numericUpDownRepSms.Name = "numericUpDownRepSms";
            // 
            // labelSmsLang
            // 
            resources.ApplyResources(this.labelSmsLang, "labelSmsLang");
            this.labelSmsLang.Name = "labelSmsLang";
            this.labelSmsLang.Text = ResourceStrings.SmsLangStr;
            // 
            // comboBoxSmsLang
            // 
            resources.ApplyResources(this.comboBoxSmsLang, "comboBoxSmsLang");
            this.comboBoxSmsLang.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSmsLang.Items.AddRange(new object[] {
            resources.GetString("comboBoxSmsLang.Items"),
            resources.GetString("comboBoxSmsLang.Items1"),
            resources.GetString("comboBoxSmsLang.Items2")});
            this.comboBoxSmsLang.Name = "comboBoxSmsLang";
            // 
            // labelDate
            // 
            resources.ApplyResources(this.labelDate, "labelDate");
            this.labelDate.Name = "labelDate";
            this.labelDate.Text = ResourceStrings.DateStr;
            // 
            // dateTimePickerDate
            // 
            resources.ApplyResources(this.dateTimePickerDate, "dateTimePickerDate");
            this.dateTimePickerDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dateTimePickerDate.Name = "dateTimePickerDate";
            // 
            // labelTime
            // 
            resources.ApplyResources(this.labelTime, "labelTime");
            this.labelTime.Name = "labelTime";
            this.labelTime.Text = ResourceStrings.TimeStr;
            // 
            // dateTimePickerTime
            // 
            resources.ApplyResources(this.dateTimePickerTime, "dateTimePickerTime");
            this.dateTimePickerTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dateTimePickerTime.Name = "dateTimePickerTime";
            this.dateTimePickerTime.ShowUpDown = true;
            // 
            // checkBoxDaylight
            // 
            resources.ApplyResources(this.checkBoxDaylight, "checkBoxDaylight");
            this.checkBoxDaylight.Name = "checkBoxDaylight";
            this.checkBoxDaylight.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanelAdd
            // 
            resources.ApplyResources(this.flowLayoutPanelAdd, "flowLayoutPanelAdd");
            this.flowLayoutPanelAdd.Controls.Add(this.labelDns);
            this.flowLayoutPanelAdd.Controls.Add(this.textBoxDns);
            this.flowLayoutPanelAdd.Controls.Add(this.labelSmtp);
            this.flowLayoutPanelAdd.Controls.Add(this.textBoxSmtp);
            this.flowLayoutPanelAdd.Controls.Add(this.labelEmail);
            this.flowLayoutPanelAdd.Controls.Add(this.textBoxEmail);
            this.flowLayoutPanelAdd.Controls.Add(this.labelBaud);
            this.flowLayoutPanelAdd.Controls.Add(this.comboBoxBaud);
            this.flowLayoutPanelAdd.Controls.Add(this.labelCharLen);
            this.flowLayoutPanelAdd.Controls.Add(this.comboBoxCharLen);
            this.flowLayoutPanelAdd.Controls.Add(this.labelParity);
            this.flowLayoutPanelAdd.Controls.Add(this.comboBoxParity);
            this.flowLayoutPanelAdd.Controls.Add(this.labelStopBit);
            this.flowLayoutPanelAdd.Controls.Add(this.comboBoxStopBit);
            this.flowLayoutPanelAdd.Controls.Add(this.labelRstMode);
            this.flowLayoutPanelAdd.Controls.Add(this.comboBoxRstMode);
            this.flowLayoutPanelAdd.Controls.Add(this.labelRstTime);
            this.flowLayoutPanelAdd.Controls.Add(this.dateTimePickerRst);
            this.flowLayoutPanelAdd.Controls.Add(this.checkBoxSnmp);
            this.flowLayoutPanelAdd.Name = "flowLayoutPanelAdd";
            // 
            // labelDns
            // 
            resources.ApplyResources(this.labelDns, "labelDns");
            this.labelDns.Name = "labelDns";
            this.labelDns.Text = ResourceStrings.DnsIpStr;
            // 
            // textBoxDns
            // 
            resources.ApplyResources(this.textBoxDns, "textBoxDns");
            this.textBoxDns.Name = "textBoxDns";
            // 
            // labelSmtp
            // 
            resources.ApplyResources(this.labelSmtp, "labelSmtp");
            this.labelSmtp.Name = "labelSmtp";
            this.labelSmtp.Text = ResourceStrings.SmtpServerStr;
            // 
            // textBoxSmtp
            // 
            resources.ApplyResources(this.textBoxSmtp, "textBoxSmtp");
            this.textBoxSmtp.Name = "textBoxSmtp";
            // 
            // labelEmail
            // 
            resources.ApplyResources(this.labelEmail, "labelEmail");
            this.labelEmail.Name = "labelEmail";
            this.labelEmail.Text = ResourceStrings.EmailStr;
            // 
            // textBoxEmail
            // 
            resources.ApplyResources(this.textBoxEmail, "textBoxEmail");
            this.textBoxEmail.Name = "textBoxEmail";
            // 
            // labelBaud
            // 
            resources.ApplyResources(this.labelBaud, "labelBaud");
            this.labelBaud.Name = "labelBaud";
            this.labelBaud.Text = ResourceStrings.BaudRateStr;
            // 
            // comboBoxBaud
            // 
            resources.ApplyResources(this.comboBoxBaud, "comboBoxBaud");
            this.comboBoxBaud.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxBaud.Name = "comboBoxBaud";
            // 
            // labelCharLen
            // 
            resources.ApplyResources(this.labelCharLen, "labelCharLen");
            this.labelCharLen.Name = "labelCharLen";
            // 
            // comboBoxCharLen
            // 
            resources.ApplyResources(this.comboBoxCharLen, "comboBoxCharLen");
            this.comboBoxCharLen.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCharLen.Name = "comboBoxCharLen";
            // 
            // labelParity
            // 
            resources.ApplyResources(this.labelParity, "labelParity");
            this.labelParity.Name = "labelParity";
            // 
            // comboBoxParity
            // 
            resources.ApplyResources(this.comboBoxParity, "comboBoxParity");
            this.comboBoxParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxParity.Name = "comboBoxParity";
            // 
            // labelStopBit
            // 
            resources.ApplyResources(this.labelStopBit, "labelStopBit");
            this.labelStopBit.Name = "labelStopBit";
            // 
            // comboBoxStopBit
            // 
            resources.ApplyResources(this.comboBoxStopBit, "comboBoxStopBit");
            this.comboBoxStopBit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxStopBit.Name = "comboBoxStopBit";
            // 
            // labelRstMode
            // 
            resources.ApplyResources(this.labelRstMode, "labelRstMode");
            this.labelRstMode.Name = "labelRstMode";
            this.labelRstMode.Text = ResourceStrings.RstStr;
            // 
            // comboBoxRstMode
            // 
            resources.ApplyResources(this.comboBoxRstMode, "comboBoxRstMode");
            this.comboBoxRstMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRstMode.Name = "comboBoxRstMode";
            this.comboBoxRstMode.SelectedIndexChanged += new System.EventHandler(this.comboBoxRstMode_SelectedIndexChanged);
            // 
            // labelRstTime
            // 
            resources.ApplyResources(this.labelRstTime, "labelRstTime");
            this.labelRstTime.Name = "labelRstTime";
            // 
            // dateTimePickerRst
            // 
            resources.ApplyResources(this.dateTimePickerRst, "dateTimePickerRst");
            this.dateTimePickerRst.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePickerRst.Name = "dateTimePickerRst";
            this.dateTimePickerRst.ShowUpDown = true;
            // 
            // checkBoxSnmp
            // 
            resources.ApplyResources(this.checkBoxSnmp, "checkBoxSnmp");
            this.checkBoxSnmp.Name = "checkBoxSnmp";
            this.checkBoxSnmp.Text = ResourceStrings.SnmpStr;
            // 
            // buttonOk
            // 
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.Image = global::DeviceManager.Properties.Resources.Ok16x16;
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Image = global::DeviceManager.Properties.Resources.Cancel16x16;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // FormEditHost
            // 
            this.AcceptButton = this.buttonOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.flowLayoutPanelAdd);
            this.Controls.Add(this.checkBoxDaylight);
            this.Controls.Add(this.dateTimePickerTime);
            this.Controls.Add(this.labelTime);
            this.Controls.Add(this.dateTimePickerDate);
            this.Controls.Add(this.labelDate);
            this.Controls.Add(this.comboBoxSmsLang);
            this.Controls.Add(this.labelSmsLang);
            this.Controls.Add(this.numericUpDownRepSms);
            this.Controls.Add(this.labelRepSms);
            this.Controls.Add(this.textBoxPhone);
            this.Controls.Add(this.labelPhone);
            this.Controls.Add(this.comboBoxMode);
            this.Controls.Add(this.labelMode);
            this.Controls.Add(this.textBoxPass);
            this.Controls.Add(this.labelPass);
            this.Controls.Add(this.textBoxHtmlPass);
            this.Controls.Add(this.labelHtmlPass);
            this.Controls.Add(this.textBoxLogin);
            this.Controls.Add(this.labelLogin);
            this.Controls.Add(this.textBoxUdpPort);
            this.Controls.Add(this.labelUdpPort);
            this.Controls.Add(this.textBoxHtmlPort);
            this.Controls.Add(this.labelHtmlPort);
            this.Controls.Add(this.textBoxGateway);
            this.Controls.Add(this.labelGateway);
            this.Controls.Add(this.textBoxMask);
            this.Controls.Add(this.labelMask);
            this.Controls.Add(this.textBoxIp);
            this.Controls.Add(this.labelIp);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormEditHost";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.flowLayoutPanelAdd.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRepSms)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label labelIp;
        private System.Windows.Forms.TextBox textBoxIp;
        private System.Windows.Forms.Label labelMask;
        private System.Windows.Forms.TextBox textBoxMask;
        private System.Windows.Forms.Label labelGateway;
        private System.Windows.Forms.TextBox textBoxGateway;
        private System.Windows.Forms.Label labelHtmlPort;
        private System.Windows.Forms.TextBox textBoxHtmlPort;
        private System.Windows.Forms.Label labelUdpPort;
        private System.Windows.Forms.TextBox textBoxUdpPort;
        private System.Windows.Forms.Label labelLogin;
        private System.Windows.Forms.TextBox textBoxLogin;
        private System.Windows.Forms.Label labelHtmlPass;
        private System.Windows.Forms.TextBox textBoxHtmlPass;
        private System.Windows.Forms.Label labelPass;
        private System.Windows.Forms.TextBox textBoxPass;
        private System.Windows.Forms.Label labelMode;
        private System.Windows.Forms.ComboBox comboBoxMode;
        private System.Windows.Forms.Label labelPhone;
        private System.Windows.Forms.TextBox textBoxPhone;
        private System.Windows.Forms.Label labelRepSms;
        private System.Windows.Forms.NumericUpDown numericUpDownRepSms;
        private System.Windows.Forms.Label labelSmsLang;
        private System.Windows.Forms.ComboBox comboBoxSmsLang;
        private System.Windows.Forms.Label labelDate;
        private System.Windows.Forms.DateTimePicker dateTimePickerDate;
        private System.Windows.Forms.Label labelTime;
        private System.Windows.Forms.DateTimePicker dateTimePickerTime;
        private System.Windows.Forms.CheckBox checkBoxDaylight;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelAdd;
        private System.Windows.Forms.Label labelDns;
        private System.Windows.Forms.TextBox textBoxDns;
        private System.Windows.Forms.Label labelSmtp;
        private System.Windows.Forms.TextBox textBoxSmtp;
        private System.Windows.Forms.Label labelEmail;
        private System.Windows.Forms.TextBox textBoxEmail;
        private System.Windows.Forms.Label labelBaud;
        private System.Windows.Forms.ComboBox comboBoxBaud;
        private System.Windows.Forms.Label labelCharLen;
        private System.Windows.Forms.ComboBox comboBoxCharLen;
        private System.Windows.Forms.Label labelParity;
        private System.Windows.Forms.ComboBox comboBoxParity;
        private System.Windows.Forms.Label labelStopBit;
        private System.Windows.Forms.ComboBox comboBoxStopBit;
        private System.Windows.Forms.Label labelRstMode;
        private System.Windows.Forms.ComboBox comboBoxRstMode;
        private System.Windows.Forms.Label labelRstTime;
        private System.Windows.Forms.DateTimePicker dateTimePickerRst;
        private System.Windows.Forms.CheckBox checkBoxSnmp;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCancel;
    }
}
