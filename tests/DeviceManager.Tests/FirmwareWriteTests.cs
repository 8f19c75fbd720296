/*
 * Checks what FormLoader puts in its outgoing buffer for firmware chosen through the file dialog
 * or through a watched path, and how its queue moves from one image to the next. It also checks
 * how FormMain switches a host into its loader. Each loader form is built around a Loader parsed
 * from a LoaderVer answer and an empty UdpClient list. Its private state is read by reflection
 * after the form's own handlers run. FormMain's static loadFromFile, updateFile and fswPath steer
 * which path a loader form takes, so the tests set them back in finally for the tests that follow.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;
using ZalveFen;
using static DeviceManager.Tests.Wire;

namespace DeviceManager.Tests
{
    /// <summary>
    /// The loader writes of -l and -lu with no loader on the line (no UDP client), and the host
    /// update's switch to its loader.
    /// </summary>
    public class FirmwareWriteTests
    {
        private static readonly byte[] MAC = { 0x02, 0x00, 0x4D, 0x00, 0x00, 0x02 };

        // A loader found by FormDevices, with no UDP client
        private static FormLoader NewFormLoader(Queue<FormLoader.AppToSend> ats = null)
        {
            FormDevices.LdrObj o = new FormDevices.LdrObj { ucl = new List<UdpClient>(), ldr = new Loader(LoaderVer(MAC)) };
            return new FormLoader(CultureInfo.CurrentUICulture, o, ats);
        }

        private static void Open(Control c)
        {
            // Walks the whole control tree depth first and clicks every button titled Open, so the
            // dialog's button is found however deeply it is nested.
            foreach (Control b in c.Controls)
            {
                if (b is Button && b.Text == "Open")
                    ((Button)b).PerformClick();
                Open(b);
            }
        }

        private static string FirmwareFile(string name = "dm-fw-")
        {
            // The GUID keeps repeated runs from sharing a file, and the prefix decides whether the
            // file counts as an ARM loader image.
            string path = Path.Combine(Path.GetTempPath(), name + Guid.NewGuid().ToString("N") + ".bin");
            // The 300 bytes run 0 to 255 and then 0 to 43, because the byte cast wraps 256 to 0.
            File.WriteAllBytes(path, Enumerable.Range(0, 300).Select(i => (byte)i).ToArray());
            return path;
        }

        [Fact]
        public void DoubleClickWithOnlyLWritesChosenFile()
        {
            string path = FirmwareFile();
            FormMain.loadFromFile = true;
            // fsw is cleared so no watcher left in FormMain's static state by earlier code takes
            // part in this test.
            FormMain.fsw = null;
            try
            {
                using (FormLoader fl = NewFormLoader())
                {
                    StartTests.Field<OpenFileDialog>(fl, "openFileDialog1").FileName = path;
                    // Open in the file dialog once it is up
                    Timer t = new Timer { Interval = 1000 };
                    // The timer ticks on the UI thread while the dialog's modal loop runs, and it
                    // stops itself first so Open is pressed only once; the dialog has to be the
                    // last entry of Application.OpenForms for the click to reach it.
                    t.Tick += (s, e) => { t.Stop(); Open(Application.OpenForms.Cast<Control>().Last()); };
                    t.Start();
                    // The call returns only after the dialog has closed, so dataToSend has been
                    // filled by the time of the assertion.
                    Call(fl, "labelApp_DoubleClick", fl, EventArgs.Empty);

                    // Only the first 300 bytes are compared, because the buffer can be longer than
                    // the file, as with an LDR_LEN loader image.
                    Assert.Equal(File.ReadAllBytes(path), StartTests.Field<byte[]>(fl, "dataToSend").Take(300));
                }
            }
            finally
            {
                FormMain.loadFromFile = false;
                File.Delete(path);
            }
        }

        // A file named for the ARM loader goes out as a loader image, LDR_LEN bytes long
        [Theory]
        [InlineData("dm-fw-")]
        [InlineData("dm-ArmLoader-")]
        public void LoaderOpenedForWatchedFileWritesItAndLeavesItAsItIs(string name)
        {
            string path = FirmwareFile(name);
            FormMain.loadFromFile = FormMain.updateFile = true;
            FormMain.fswPath = path;
            try
            {
                using (FormLoader fl = NewFormLoader())
                {
                    // With updateFile set and fswPath naming the file, showing the form loads that
                    // file without any dialog.
                    fl.Show();
                    Assert.Equal(File.ReadAllBytes(path), StartTests.Field<byte[]>(fl, "dataToSend").Take(300));
                    // Writing leaves the file at its 300 bytes, whichever prefix it has.
                    Assert.Equal(300, new FileInfo(path).Length);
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
        public void SaveConfAnswerStartsNextImageAtItsFirstPage()
        {
            Queue<FormLoader.AppToSend> ats = new Queue<FormLoader.AppToSend>();
            // The settings image goes first with MSG_SAVE_CONF, and the 300-byte App image waits
            // behind it with MSG_APP; both have an AddrOfMacAddr of 0.
            ats.Enqueue(new FormLoader.AppToSend(new byte[] { 1, 2, 3 }, "Settings", LdrMsg.MSG_SAVE_CONF, 0));
            ats.Enqueue(new FormLoader.AppToSend(new byte[300], "App", LdrMsg.MSG_APP, 0));
            using (FormLoader fl = NewFormLoader(ats))
            {
                fl.Show();
                // sentData is read once here and checked again after ParseMsg, so the test relies
                // on FormLoader reusing this same Loader object for its next message.
                Loader sent = StartTests.Field<Loader>(fl, "sentData");
                Assert.Equal(LdrMsg.MSG_SAVE_CONF, sent.MsgID);
                // The acknowledgement echoes the request's MAC, its message and index 0, with one
                // data byte.
                Loader ack = new Loader { Mac = sent.Mac, MsgID = LdrMsg.MSG_SAVE_CONF, Index = 0, Data = new byte[] { 1 } };
                Call(fl, "ParseMsg", ack.GetBytes());
                // After the acknowledgement the queue's next image, App, starts at index 0 rather
                // than carrying on from the settings image.
                Assert.Equal(LdrMsg.MSG_APP, sent.MsgID);
                Assert.Equal(0, sent.Index);
            }
        }

        [Fact]
        public void UpdateSwitchesHostToLoaderWithItsKey()
        {
            TPv3.Init();
            Host h = Listed(MAC, Rec(ParamID.Ver, (byte)'H', (byte)'C', 2, 4, 1, 0, 0x3C, 0x2E));
            List<byte[]> sent = new List<byte[]>();
            h.SendData += (s, e) => sent.Add(e.Data);
            using (FormMain f = new FormMain())
            {
                Call(f, "StartHost", new FormDevices.SelObj { host = h, ucl = new List<UdpClient>() });
                // This DateTime record gives the host the clock whose bytes end up in the jump key
                // checked below.
                h.ParseData(Answer(MAC, HostMsgID.getData, Rec(ParamID.DateTime, 24, 5, 17, 12, 30, 0)));
                // The host's loader answers the loader search as FormMain's listener hands it on
                System.Threading.Thread loader = new System.Threading.Thread(() =>
                {
                    // The thread polls for up to 100 × 50 ms = 5 s until FormMain's connection
                    // state passes parsing to a FormDevices, which is when the loader search is
                    // listening, and then hands it the loader's answer.
                    for (int i = 0; i < 100 && !(FormMain.connState != null && FormMain.connState.Parse != null && FormMain.connState.Parse.Target is FormDevices); i++)
                        System.Threading.Thread.Sleep(50);
                    FormMain.connState.Parse(LoaderVer(MAC));
                });
                loader.Start();

                // SwitchToLoader runs on the test thread and returns the LdrObj of the loader
                // whose answer the other thread supplied.
                FormDevices.LdrObj o = (FormDevices.LdrObj)Call(f, "SwitchToLoader", h);

                loader.Join();
                Assert.Equal(MAC, o.ldr.Mac.GetAddressBytes());
                byte[] jmp = sent.Last();
                // The jmpLdr datagram is the 9-byte request header followed by a 44-byte key.
                Assert.Equal(Request(MAC, HostMsgID.jmpLdr), jmp.Take(9));
                byte[] k = jmp.Skip(9).ToArray();
                Assert.Equal(44, k.Length);
                // For each of the first 12 key bytes, adding the byte 28 further on and
                // subtracting the byte 16 further on, wrapping at 256, gives back the MAC followed
                // by the six DateTime bytes.
                Assert.Equal(MAC.Concat(new byte[] { 24, 5, 17, 12, 30, 0 }), Enumerable.Range(0, 12).Select(i => (byte)(k[i] + k[28 + i] - k[16 + i])));
            }
        }
    }
}
