/*
 * Runs FormDevices and FormMain through their private handlers, called by reflection, with host
 * answers built in Host.cs's formats. It checks the device list, the tree and grid, the host box,
 * history, alarm reports and a live serial-line session. Connected gives FormMain a listed host
 * with an empty UdpClient list and one type 79 node at LAN 2, named by its attribute records.
 * Values then supplies readings whose first parameter carries a chosen alarm byte. Tests that
 * change FormMain.devEdit, the current directory or TPv3.deviceConst put them back in finally,
 * since these are shared across the process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DeviceManager;
using Xunit;
using ZalveFen;
using static DeviceManager.Tests.Wire;

namespace DeviceManager.Tests
{
    /// <summary>
    /// The device list, host and serial-port monitoring, history and the alarm report, driven
    /// through the forms' own handlers with host answers in the formats Host.cs reads.
    /// </summary>
    public class MonitoringTests
    {
        private static readonly byte[] MAC = { 0x02, 0x00, 0x4D, 0x00, 0x00, 0x09 };
        private const byte DEV_TYPE = 79;

        private static byte[] Node(TPv3.Message_ID id, params byte[] payload)
        {
            // Puts node index 0 and the message id in front of the payload inside a NodeData
            // record.
            return Rec(ParamID.NodeData, new byte[] { 0, (byte)id }.Concat(payload).ToArray());
        }

        // [54][Host][MAC][HostMsgID][records]
        private static byte[] Answer(HostMsgID id, params byte[][] records)
        {
            return Wire.Answer(MAC, id, records);
        }

        // Data, group 1: attribute i (all three, as a host sends them)
        private static byte[] Attr(byte i, string text)
        {
            // The length byte counts one more than the text, so "Amp" gives 4.
            return Node(TPv3.Message_ID.Data, new byte[] { 2, 1, i, (byte)(text.Length + 1) }.Concat(Encoding.ASCII.GetBytes(text)).ToArray());
        }

        // getInfo's records: Ver and TxName
        private static readonly byte[][] INFO = { Rec(ParamID.Ver, (byte)'H', (byte)'C', 0, 1, 0, 0, 1, 0),
            Rec(ParamID.TxName, Encoding.ASCII.GetBytes("Tower")) };

        // getDev: the node's readings, the first parameter with the given alarm byte
        private static byte[] Values(byte alarm)
        {
            // The leading 0 is the node's alarm byte; each parameter then gets the value 0x04D2 =
            // 1234, its alarm and a zero count.
            List<byte> vv = new List<byte> { 0 };
            for (int i = 0; i < TPv3.deviceConst[DEV_TYPE].parameter.Length; i++)
                vv.AddRange(new byte[] { 0xD2, 0x04, (byte)(i == 0 ? alarm : 0), 0 });
            return Answer(HostMsgID.getDev, Rec(ParamID.DateTime, 26, 1, 2, 3, 4, 5),
                Node(TPv3.Message_ID.VarValues, vv.ToArray()), Node(TPv3.Message_ID.ClearLine));
        }

        // FormMain connected to a host picked in the device list, after its getData answer
        private static FormMain Connected(List<byte[]> sent)
        {
            FormMain f = new FormMain();
            f.Show();
            FormDevices.SelObj so = new FormDevices.SelObj();
            so.host = Wire.Listed(MAC, INFO);
            so.ucl = new List<UdpClient>();
            // SendData is hooked before StartHost, so the host's first requests are collected too.
            so.host.SendData += (s, e) => sent.Add(e.Data);
            Call(f, "StartHost", so);
            // The getData answer goes through FormMain's own ParseMsg, and attributes 0 to 2 carry
            // "1.0", "Amp" and "SN1"; attribute 1 is the name later seen in textBoxName.
            Call(f, "ParseMsg", Answer(HostMsgID.getData, Rec(ParamID.TxName, Encoding.ASCII.GetBytes("Tower")),
                Rec(ParamID.Nodes, DEV_TYPE, 2), Node(TPv3.Message_ID.Response, DEV_TYPE, 0),
                Attr(0, "1.0"), Attr(1, "Amp"), Attr(2, "SN1"), Node(TPv3.Message_ID.ClearLine)));
            return f;
        }

        private static FormDevices Listed()
        {
            FormDevices f = new FormDevices(CultureInfo.CreateSpecificCulture("en-EN"), false);
            f.Show();
            // The host is listed from this getInfo answer before the serial ports are scanned.
            Call(f, "ParseMsg", Answer(HostMsgID.getInfo, INFO));
            // The serial ports follow a second later; the buttons come back after them
            Button select = StartTests.Field<Button>(f, "buttonSelect");
            // Waits up to 50 × 100 ms = 5 s, pumping messages so the form's timers can run.
            for (int i = 0; i < 50 && !select.Enabled; i++)
            {
                System.Threading.Thread.Sleep(100);
                Application.DoEvents();
            }
            return f;
        }

        [Fact]
        public void DeviceListSelectsHostAndSelectWithoutRowAborts()
        {
            FormDevices f = Listed();
            DataGridView grid = StartTests.Field<DataGridView>(f, "dataGridViewDev");
            Assert.Equal("Tower (54)", grid.Rows[0].Cells[1].Value);
            grid.Rows[0].Selected = true;
            Call(f, "buttonSelect_Click", f, EventArgs.Empty);
            Assert.Equal(DialogResult.OK, f.DialogResult);
            Assert.Equal("Tower", ((FormDevices.SelObj)f.currObj).host.hostCfg.name.Data);

            f = Listed();
            // A fresh list with its selection cleared: Select has to abort and leave currObj null.
            StartTests.Field<DataGridView>(f, "dataGridViewDev").ClearSelection();
            Call(f, "buttonSelect_Click", f, EventArgs.Empty);
            Assert.Equal(DialogResult.Abort, f.DialogResult);
            Assert.Null(f.currObj);
        }

        [Fact]
        public void HostAnswersFillTreeGridAndBoxAndSilenceClearsForm()
        {
            List<byte[]> sent = new List<byte[]>();
            using (FormMain f = Connected(sent))
            {
                TreeView tree = StartTests.Field<TreeView>(f, "treeView1");
                // Values(1) puts an alarm on the first parameter, which is what later fills the
                // warning box.
                Call(f, "ParseMsg", Values(1));
                Assert.Contains(StartTests.Field<TextBox>(f, "textBoxHostInfo").Lines, l => l.EndsWith("Tower"));
                // Selecting the node fills the grid with one row per parameter and fills the name
                // box from attribute 1.
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                DataGridView grid = StartTests.Field<DataGridView>(f, "dataGridView1");
                Assert.Equal(TPv3.deviceConst[DEV_TYPE].parameter.Length, grid.Rows.Count);
                Assert.Equal("Amp", StartTests.Field<TextBox>(f, "textBoxName").Text);
                Assert.NotEmpty(StartTests.Field<TextBox>(f, "textBoxWarn").Lines);
                // Two polls without an answer: the host is given up
                Call(f, "SendUdpMsg");
                Call(f, "SendUdpMsg");
                Assert.Empty(tree.Nodes);
                // Byte 8 of the last datagram, the HostMsgID after the MAC, shows that the
                // unanswered poll was getDev.
                Assert.Equal((byte)HostMsgID.getDev, sent.Last()[8]);
            }
        }

        // Pumps the form's messages until done holds, for up to 20 s
        private static void WaitFor(Func<bool> done)
        {
            // Between checks, DoEvents lets queued UI messages and timer ticks run on this thread.
            for (int i = 0; i < 200 && !done(); i++)
            {
                System.Threading.Thread.Sleep(100);
                Application.DoEvents();
            }
        }

        [Fact]
        public void SerialPortDevicesAppearInTreeWithTheirValues()
        {
            // tests/run.sh links the stand-in's RS-485 bus here, with stubs/modemshim.c preloaded
            string port = Environment.GetEnvironmentVariable("DM_TTY");
            Assert.True(File.Exists(port), "no serial line at DM_TTY: run the tests through tests/run.sh");
            using (FormMain f = new FormMain())
            {
                f.Show();
                Call(f, "StartRS485", port);
                try
                {
                    TreeView tree = StartTests.Field<TreeView>(f, "treeView1");
                    Func<TPv3.Device[]> devs = () => tree.Nodes[0].Nodes.Cast<TPv3.Device>().ToArray();
                    // Waits until three devices are listed and each has at least one nonzero
                    // parameter value.
                    WaitFor(() => devs().Length == 3 && devs().All(d => d.Par != null && d.Par.Any(p => p.Val != 0)));
                    Assert.Equal(new byte[] { 2, 3, 4 }, devs().Select(d => d.Lan).OrderBy(l => l));
                    Assert.All(devs(), d => Assert.Contains(d.Par, p => p.Val != 0));

                    tree.SelectedNode = tree.Nodes[0].Nodes[0];
                    Application.DoEvents();
                    TPv3.Device dev = devs()[0];
                    DataGridView grid = StartTests.Field<DataGridView>(f, "dataGridView1");
                    Assert.Equal(dev.Par.Length, grid.Rows.Count);
                    // The grid can lag behind the device's values, so the test waits for the first
                    // cell to match ValueStr before asserting it.
                    WaitFor(() => (string)grid.Rows[0].Cells[1].Value == dev.Par[0].ValueStr);
                    Assert.Equal(dev.Par[0].ValueStr, grid.Rows[0].Cells[1].Value);
                }
                finally
                {
                    // ClearForm is in finally, so it runs even when an assertion throws.
                    Call(f, "ClearForm");
                }
            }
        }

        [Fact]
        public void EmptyEventGroupsAndNoTypeLeaveStatusWarningsAndNameReadable()
        {
            // No alarms and an empty first status group: both stay null in the device
            TPv3.deviceConst[DEV_TYPE].evt = new[] { new TPv3.DeviceJson.NameFlTrValue[0], new TPv3.DeviceJson.NameFlTrValue[0],
                new[] { new TPv3.DeviceJson.NameFlTrValue("Door", "Closed", "Open", 1) } };
            try
            {
                TPv3.Device dev = new TPv3.Device(0, 2, DEV_TYPE);
                // ParseMsg returns true, and the only warning comes from the one non-empty group.
                Assert.True(dev.ParseMsg(0x81, new byte[] { 0, 2, 0, 1 }, TPv3.Message_ID.VarData));
                Assert.Equal(new[] { "Door, Open" }, dev.Warnings);
                // A device reset to no type takes a new LAN under the Unknown name
                dev.ParseMsg(0x81, new byte[0], TPv3.Message_ID.Error);
                dev.Lan = 3;
                Assert.Equal(ResourceStrings.DevTypeUnknown + "(3)", dev.Text);
            }
            finally
            {
                // Init restores the device table changed above for the tests that follow.
                TPv3.Init();
            }
        }

        [Fact]
        public void HistoryIsReadAndCleared()
        {
            List<byte[]> sent = new List<byte[]>();
            using (FormMain f = Connected(sent))
            {
                TextBox box = StartTests.Field<TextBox>(f, "textBoxHistory");
                // Each button sends its own HostMsgID, read from byte 8 of the last datagram.
                Call(f, "buttonHisRead_Click", f, EventArgs.Empty);
                Assert.Equal((byte)HostMsgID.getHis, sent.Last()[8]);
                Call(f, "ParseMsg", Answer(HostMsgID.getHis, Rec(ParamID.HisData, Encoding.ASCII.GetBytes("Amp(2): Stop"))));
                // Each history line is given a running number and a tab.
                Assert.Equal(new[] { "1\tAmp(2): Stop" }, box.Lines);
                Call(f, "buttonHisClear_Click", f, EventArgs.Empty);
                Assert.Equal((byte)HostMsgID.clrHis, sent.Last()[8]);
                Assert.Empty(box.Lines);
                Call(f, "buttonClrAl_Click", f, EventArgs.Empty);
                Assert.Equal((byte)HostMsgID.clrAl, sent.Last()[8]);
            }
        }

        [Fact]
        public void NewAlarmInEditModeWritesReport()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dm-rep-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string old = Environment.CurrentDirectory;
            FormMain.devEdit = true;
            try
            {
                // Reports are written under the current directory, so it points at a fresh
                // temporary folder and is put back in finally.
                Environment.CurrentDirectory = dir;
                using (FormMain f = Connected(new List<byte[]>()))
                {
                    // A reading without an alarm writes no report and creates no Reports folder.
                    Call(f, "ParseMsg", Values(0));
                    Assert.False(Directory.Exists(Path.Combine(dir, "Reports")));
                    // The first alarm on parameter 0 writes exactly one report*.html, and it names
                    // the host, the device as Amp(2) and that parameter.
                    Call(f, "ParseMsg", Values(1));
                }
                string html = File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "Reports"), "report*.html").Single());
                Assert.Contains("Tower", html);
                Assert.Contains("Amp(2)", html);
                Assert.Contains(TPv3.deviceConst[DEV_TYPE].parameter[0].name + "</td>", html);
            }
            finally
            {
                FormMain.devEdit = false;
                Environment.CurrentDirectory = old;
                // The recursive delete also removes the Reports folder and the report in it.
                Directory.Delete(dir, true);
            }
        }
    }
}
