/*
 * Drives device commands and device-parameter edits through FormMain, FormEditDev and Host, and
 * checks the exact datagrams each raises on Host.SendData. Each test builds a connected host from
 * a hand-made getData answer. It hooks a collector to SendData after setup, so only the datagrams
 * of the action under test are caught. Those are compared byte for byte with a Request header
 * followed by TPv3 frames or NodeData records. xUnit makes a new instance per test, so the
 * constructor's TPv3.Init runs before each one and undoes device constants changed by an earlier
 * test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
    /// Device commands and device settings, from FormMain and FormEditDev to the host's datagrams.
    /// </summary>
    public class DeviceEditTests
    {
        private static readonly byte[] MAC = { 0x00, 0x11, 0x22, 0x33, 0x44, 0x77 };

        public DeviceEditTests()
        {
            TPv3.Init();
        }

        // A host with raw mode and one node (type 79, LAN 2) whose parameter 0 has min 44.0, max 52.0, scale 60.0
        private static Host Connected()
        {
            byte[] ver = Rec(ParamID.Ver, (byte)'H', (byte)'C', 0, 1, 0, 0, 1, 0);
            byte[] name = Rec(ParamID.TxName, Encoding.GetEncoding(1251).GetBytes("Tower"));
            Host h = Listed(MAC, ver, name);
            // The Data record's values are little-endian 16-bit tenths: 0xB8,1 is 0x01B8 = 440
            // (44.0), 0x08,2 is 520 and 0x58,2 is 600, which are the limits named above.
            h.ParseData(Answer(MAC, HostMsgID.getData, Rec(ParamID.RawData, 0), Rec(ParamID.Nodes, 79, 2),
                Rec(ParamID.NodeData, 0, (byte)TPv3.Message_ID.Response, 79, 0),
                Rec(ParamID.NodeData, 0, (byte)TPv3.Message_ID.Data, 2, 2, 0, 0xB8, 1, 0x08, 2, 0x58, 2, 0, 3, 1, 0, 0, 0, 0),
                Rec(ParamID.NodeData, 0, (byte)TPv3.Message_ID.ClearLine)));
            return h;
        }

        private static List<byte[]> Sent(Host h)
        {
            List<byte[]> sent = new List<byte[]>();
            // The handler keeps each datagram's byte array; anything sent before this subscription
            // is not collected.
            h.SendData += (s, e) => sent.Add(e.Data);
            return sent;
        }

        [Fact]
        public void StopButtonInRawModeGoesOutAsCommandFrame()
        {
            Host h = Connected();
            DeviceManager.Properties.Settings.Default.Lang = 1;
            using (FormMain f = new FormMain())
            {
                // StartHost gets an empty UdpClient list, and the test reads what goes out from
                // SendData instead.
                Call(f, "StartHost", new FormDevices.SelObj { host = h, ucl = new List<UdpClient>() });
                Call(f, "rawModeToolStripMenuItem_Click", null, EventArgs.Empty);
                // Subscribing only after StartHost and the raw-mode switch keeps their datagrams
                // out of the count of two asserted below.
                List<byte[]> sent = Sent(h);
                // The buttons of a type 79 device, then those of a type whose Stop comes first
                TPv3.deviceConst[110].command = new[] { new TPv3.DeviceJson.NameValue("Stop", 2), new TPv3.DeviceJson.NameValue("Start", 1) };
                TPv3.Device dev = new TPv3.Device(1, 4, 110);
                Call(f, "Btns", new TPv3.Device(0, 2, 79), true);
                Call(f, "Btns", dev, true);
                // currDev is private, so reflection sets it to the type 110 device whose Stop
                // button is clicked.
                typeof(FormMain).GetField("currDev", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(f, dev);
                Button stop = StartTests.Field<List<Button>>(f, "btnItem")[0];
                // Re-initialising TPv3 here puts back type 110's command list, so the click below
                // has to take its value 2 from the button built earlier rather than from the
                // table.
                TPv3.Init();

                Call(f, "btn_Click", stop, EventArgs.Empty);

                string s;
                Assert.Equal("Stop", stop.Text);
                Assert.Equal(2, sent.Count);
                // In raw mode the command goes out as an rdr request carrying a TPv3 Command frame
                // for LAN 4 with value 2, then a second rdr datagram carrying a ClearLine frame;
                // the out strings are not checked.
                Assert.Equal(Request(MAC, HostMsgID.rdr).Concat(TPv3.Msg.Command(4, 2, out s)), sent[0]);
                Assert.Equal(Request(MAC, HostMsgID.rdr).Concat(TPv3.Msg.ClearLine(out s)), sent[1]);
            }
        }

        [Fact]
        public void EditedLimitsLeaveAsSetDataAndMinAboveMaxIsKept()
        {
            Host h = Connected();
            List<byte[]> sent = Sent(h);
            using (FormEditDev f = new FormEditDev(h.devCfg.nodes[0].CopyEditParam(), CultureInfo.CreateSpecificCulture("en-EN"), true))
            {
                DataGridView grid = (DataGridView)f.Controls.Find("dataGridViewEditPar", true)[0];
                // The three edits pass through the grid's CellParsing handler in order on row 0:
                // min 53 (above the max of 52.0), max 50, then min 45.
                foreach (string[] edit in new[] { new[] { "ColumnMinValue", "53" }, new[] { "ColumnMaxValue", "50" }, new[] { "ColumnMinValue", "45" } })
                {
                    DataGridViewCellParsingEventArgs e = new DataGridViewCellParsingEventArgs(0, grid.Columns[edit[0]].Index, edit[1], typeof(string), null);
                    Call(f, "dataGridViewEditParameter_CellParsing", grid, e);
                }
                // Limits are kept in tenths, so the final min 45 and max 50 come out as 450 and
                // 500.
                Assert.Equal(new ushort[] { 450, 500 }, new[] { f.dev.Par[0].Min, f.dev.Par[0].Max });

                h.SendMsg(f.dev, 0);
                // SetData repeats the Data record with the new limits little-endian, 0x01C2 = 450
                // and 0x01F4 = 500, and leaves the scale bytes 0x58,2 (600) as they were.
                Assert.Equal(Request(MAC, HostMsgID.setDev).Concat(Rec(ParamID.NodeData, 0, (byte)TPv3.Message_ID.SetData, 2, 2, 0,
                    0xC2, 1, 0xF4, 1, 0x58, 2, 0, 3, 1, 0, 0, 0, 0)), sent.Single());
            }
        }
    }
}
