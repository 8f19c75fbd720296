/*
 * Checks FormFirmware's list of built-in images from FormMain.appArray and the upload queue its OK
 * button builds. With a null AppInfo every image is listed, and the test relies on the list's
 * indexes matching appArray's. With an AppInfo only images for its CPU are listed.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace DeviceManager.Tests
{
    public class FormFirmwareTests
    {
        private static CheckedListBox List(FormFirmware f)
        {
            return (CheckedListBox)f.Controls["checkedListBoxApp"];
        }

        [Fact]
        public void OkQueuesTickedLoaderFirst()
        {
            Loader.BtpHeader[] apps = FormMain.appArray;
            // The last loader image (HostType LD) and the last other image are picked, so one of
            // each is ticked.
            int ldr = Array.FindLastIndex(apps, h => h.Info.HostType == "LD");
            int app = Array.FindLastIndex(apps, h => h.Info.HostType != "LD");
            using (FormFirmware f = new FormFirmware(null))
            {
                // The application is ticked before the loader, so the loader-first order asserted
                // below does not come from the order of ticking.
                List(f).SetItemChecked(app, true);
                List(f).SetItemChecked(ldr, true);
                f.Show();
                ((Button)f.Controls["buttonOk"]).PerformClick();

                Assert.Equal(DialogResult.OK, f.DialogResult);
                FormLoader.AppToSend[] ats = f.Ats.ToArray();
                Assert.Equal(2, ats.Length);
                Assert.Equal(LdrMsg.MSG_LDR, ats[0].Msg);
                // Each queued entry carries the image's GetBinData bytes, and its ConfAddr as
                // AddrOfMacAddr.
                Assert.Equal(apps[ldr].GetBinData(), ats[0].Data);
                Assert.Equal(apps[ldr].Info.ToString(), ats[0].Name);
                Assert.Equal(apps[ldr].ConfAddr, ats[0].AddrOfMacAddr);
                Assert.Equal(LdrMsg.MSG_APP, ats[1].Msg);
                Assert.Equal(apps[app].GetBinData(), ats[1].Data);
                Assert.Equal(apps[app].ConfAddr, ats[1].AddrOfMacAddr);
            }
        }

        [Fact]
        public void InfoKeepsOnlyThatCpu()
        {
            // The header is the type LD followed by the CPU byte that the test varies; the rest is
            // zero.
            byte[] hdr = { (byte)'L', (byte)'D', (byte)Loader.CPU_TYPE.ATMega128, 1, 0, 0, 0, 0 };
            using (FormFirmware f = new FormFirmware(new Loader.AppInfo(hdr)))
                Assert.Empty(List(f).Items);
            hdr[2] = (byte)Loader.CPU_TYPE.AT91SAM7X;
            using (FormFirmware f = new FormFirmware(new Loader.AppInfo(hdr)))
                Assert.Equal(22, List(f).Items.Count); // every built-in image is for the AT91SAM7X
        }
    }
}
