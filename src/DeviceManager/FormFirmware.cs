using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace DeviceManager
{
    public partial class FormFirmware : Form
    {
        private List<Loader.BtpHeader> apps = new List<Loader.BtpHeader>();

        public Queue<FormLoader.AppToSend> Ats { get; private set; }

        /// <summary>
        /// Lists the built-in images; with info, only those for the CPU of that loader.
        /// </summary>
        public FormFirmware(Loader.AppInfo info)
        {
            InitializeComponent();
            foreach (Loader.BtpHeader h in FormMain.appArray)
            {
                if (info == null || h.Info.Cpu == info.Cpu)
                {
                    apps.Add(h);
                    checkedListBoxApp.Items.Add(h.Info + "  " + h.Comment);
                }
            }
        }

        /// <summary>
        /// The ticked images are queued as FormMain.FirmwareUpdate queues the host's updates,
        /// loaders first (OrderBy keeps the list order within each group).
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (checkedListBoxApp.CheckedIndices.Count == 0)
            {
                ComponentResourceManager resources = new ComponentResourceManager(typeof(FormFirmware));
                MessageBox.Show(resources.GetString("NoSelStr"), ResourceStrings.WarningStr, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Ats = new Queue<FormLoader.AppToSend>();
            foreach (Loader.BtpHeader h in checkedListBoxApp.CheckedIndices.Cast<int>().Select(i => apps[i]).OrderBy(h => h.Info.HostType != "LD"))
            {
                LdrMsg msg = h.Info.HostType == "LD" ? LdrMsg.MSG_LDR : LdrMsg.MSG_APP;
                Ats.Enqueue(new FormLoader.AppToSend(h.GetBinData(), h.Info.ToString(), msg, h.ConfAddr));
            }
            DialogResult = DialogResult.OK;
        }
    }
}
