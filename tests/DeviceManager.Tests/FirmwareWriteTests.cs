using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZalveFen;

namespace DeviceManager.Tests
{
    /// <summary>
    /// The loader writes of -l, -lu and the host update, with no loader on the line (no UDP client).
    /// </summary>
    public class FirmwareWriteTests
    {
        private static readonly byte[] MAC = { 0x02, 0x00, 0x4D, 0x00, 0x00, 0x02 };

        // A loader found by FormDevices: the MSG_VER answer [54 FF][MAC][MSG_VER][index][AppInfo][key]
        private static FormLoader NewFormLoader()
        {
            byte[] answer = new byte[] { 0x54, 0xFF }.Concat(MAC).Concat(new byte[] { 0, 0, 0, (byte)'L', (byte)'D', 2, 2, 0, 0, 0x3C, 0x30 })
                .Concat(MAC).Concat(new byte[] { 0xFF, 0xFF }).ToArray();
            FormDevices.LdrObj o = new FormDevices.LdrObj { ucl = new List<UdpClient>(), ldr = new Loader(answer) };
            return new FormLoader(CultureInfo.CurrentUICulture, o, null);
        }

        private static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        private static void Open(Control c)
        {
            foreach (Control b in c.Controls)
            {
                if (b is Button && b.Text == "Open")
                    ((Button)b).PerformClick();
                Open(b);
            }
        }

        private static string FirmwareFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "dm-fw-" + Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(path, Enumerable.Range(0, 300).Select(i => (byte)i).ToArray());
            return path;
        }

        [Fact]
        public void DoubleClickWithOnlyLWritesChosenFile()
        {
            string path = FirmwareFile();
            FormMain.loadFromFile = true;
            FormMain.fsw = null;
            try
            {
                using (FormLoader fl = NewFormLoader())
                {
                    ((OpenFileDialog)Field(fl, "openFileDialog1")).FileName = path;
                    // Open in the file dialog once it is up
                    Timer t = new Timer { Interval = 1000 };
                    t.Tick += (s, e) => { t.Stop(); Open(Application.OpenForms.Cast<Control>().Last()); };
                    t.Start();
                    fl.GetType().GetMethod("label1_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(fl, new object[] { fl, EventArgs.Empty });

                    Assert.Equal(File.ReadAllBytes(path), ((byte[])Field(fl, "dataToSend")).Take(300));
                }
            }
            finally
            {
                FormMain.loadFromFile = false;
                File.Delete(path);
            }
        }

        [Fact]
        public void LoaderOpenedForWatchedFileWritesIt()
        {
            string path = FirmwareFile();
            FormMain.loadFromFile = FormMain.updateFile = true;
            FormMain.fswPath = path;
            try
            {
                using (FormLoader fl = NewFormLoader())
                {
                    fl.Show();
                    Assert.Equal(File.ReadAllBytes(path), ((byte[])Field(fl, "dataToSend")).Take(300));
                }
            }
            finally
            {
                FormMain.loadFromFile = FormMain.updateFile = false;
                FormMain.fswPath = null;
                File.Delete(path);
            }
        }

        [Fact]
        public void JmpLdrCarriesHostKey()
        {
            TPv3.Init();
            byte[] ver = { (byte)HostMsgID.getInfo, (byte)ParamID.Ver, 8, (byte)'H', (byte)'C', 2, 4, 1, 0, 0x3C, 0x2E };
            Host h = Host.ParseInfo(ver, 0x54, TPv3.DeviceType.Host, new PhysicalAddress(MAC));
            h.ParseData(new byte[] { 0x54, (byte)TPv3.DeviceType.Host }.Concat(MAC)
                .Concat(new byte[] { (byte)HostMsgID.getData, (byte)ParamID.DateTime, 6, 24, 5, 17, 12, 30, 0 }).ToArray());
            byte[] sent = null;
            h.SendData += (s, e) => sent = e.Data;

            // as FormMain.SwitchToLoader sends it
            h.SendMsg(HostMsgID.jmpLdr, Loader.GetLoaderKey(h.Key2()));

            Assert.Equal(new byte[] { 0x54, 0x01 }.Concat(MAC).Concat(new byte[] { (byte)HostMsgID.jmpLdr }), sent.Take(9));
            byte[] k = sent.Skip(9).ToArray();
            Assert.Equal(44, k.Length);
            Assert.Equal(MAC.Concat(new byte[] { 24, 5, 17, 12, 30, 0 }), Enumerable.Range(0, 12).Select(i => (byte)(k[i] + k[28 + i] - k[16 + i])));
        }
    }
}
