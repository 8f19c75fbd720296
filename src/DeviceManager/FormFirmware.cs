/*
 * Lets the user tick built-in firmware images from FormMain.appArray and turns the ticked ones
 * into a queue of FormLoader.AppToSend, read from Ats once the dialog returns OK. The constructor
 * fills a private list in step with the checked list box, so a ticked index is also an index into
 * that list. Ats stays null until OK is pressed with at least one image ticked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DeviceManager
{
    public partial class FormFirmware : Form
    {
        /// <summary>
        /// Kept in the same order as checkedListBoxApp's items; buttonOk_Click uses a checked index
        /// directly as an index here.
        /// </summary>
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
                // A null info shows every image; otherwise an image for another CPU is left out of
                // both lists.
                if (info == null || h.Info.Cpu == info.Cpu)
                {
                    apps.Add(h);
                    checkedListBoxApp.Items.Add(h.Info + "  " + h.Comment);
                }
            }
        }

        /// <summary>
        /// The ticked images are queued as FormMain.FirmwareUpdate queues the host's updates,
        /// loaders first, then the applications, each in list order.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (checkedListBoxApp.CheckedIndices.Count == 0)
            {
                ComponentResourceManager resources = new ComponentResourceManager(typeof(FormFirmware));
                MessageBox.Show(resources.GetString("NoSelStr"), ResourceStrings.WarningStr, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // DialogResult is not set on this path, so the dialog stays open for the user to
                // tick something.
                return;
            }
            Ats = new Queue<FormLoader.AppToSend>();
            foreach (int i in checkedListBoxApp.CheckedIndices)
            {
                if (apps[i].Info.HostType == "LD")
                    Ats.Enqueue(new FormLoader.AppToSend(apps[i].GetBinData(), apps[i].Info.ToString(), LdrMsg.MSG_LDR, apps[i].ConfAddr));
            }
            foreach (int i in checkedListBoxApp.CheckedIndices)
            {
                if (apps[i].Info.HostType != "LD")
                    Ats.Enqueue(new FormLoader.AppToSend(apps[i].GetBinData(), apps[i].Info.ToString(), LdrMsg.MSG_APP, apps[i].ConfAddr));
            }
            DialogResult = DialogResult.OK;
        }
    }
}
