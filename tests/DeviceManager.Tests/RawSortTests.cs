/*
 * Drives FormMain through reflection against a Host built from hand-made datagrams, checking raw
 * mode switching, the logging of raw bus frames and the grid's sort by unit. Each test gets its
 * host from Start, which also feeds it the getData answer. Further answers go straight into
 * Host.ParseData, and the form's private controls are read back afterwards. Outgoing datagrams are
 * caught from the host's SendData event.
 */
using System;
using System.Collections.Generic;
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
    /// FormMain connected to a host as FormDevices hands it over, the host's answers in the
    /// formats Host.cs reads: raw mode from the root node's menu, and the grid sorted by unit.
    /// </summary>
    public class RawSortTests
    {
        /// <summary>
        /// The one MAC used both for listing the host and in every answer it is fed, so all of them
        /// carry the same address.
        /// </summary>
        private static readonly byte[] MAC = { 0x02, 0x00, 0x4D, 0x00, 0x00, 0x09 };
        /// <summary>
        /// Flags needed to reach Control's protected OnMouseDoubleClick.
        /// </summary>
        private const BindingFlags ANY = BindingFlags.NonPublic | BindingFlags.Instance;

        private static byte[] Answer(HostMsgID id, params byte[][] records)
        {
            return Wire.Answer(MAC, id, records);
        }

        // Listed, then connected through StartHost; the getData answer adds the records given
        private static Host Start(FormMain f, List<byte[]> sent, params byte[][] records)
        {
            // The getInfo records: a version record and the name "Tower", which the root node
            // shows as its text.
            Host h = Listed(MAC, Rec(ParamID.Ver, Encoding.ASCII.GetBytes("HC").Concat(new byte[] { 0, 1, 0, 1, 1, 0 }).ToArray()),
                Rec(ParamID.TxName, Encoding.ASCII.GetBytes("Tower")));
            // Hooked before StartHost runs, so any datagram sent while connecting is captured too.
            h.SendData += (s, e) => sent.Add(e.Data);
            // StartHost is private and takes the SelObj that FormDevices would pass; the UdpClient
            // list is empty.
            Call(f, "StartHost", new FormDevices.SelObj { host = h, ucl = new List<UdpClient>() });
            // The DateTime record comes first, followed by the caller's records, all in one
            // getData answer.
            h.ParseData(Answer(HostMsgID.getData, new[] { Rec(ParamID.DateTime, 24, 5, 17, 12, 30, 0) }.Concat(records).ToArray()));
            return h;
        }

        // A device's frame on the bus, to the program (LAN 1), as TPv3.Msg reads it
        private static byte[] Frame(byte from, TPv3.Message_ID id, params byte[] payload)
        {
            // The CRC below covers these four header bytes and the payload.
            List<byte> body = new List<byte> { 0x81, 0x01, from, (byte)id };
            body.AddRange(payload);
            // A byte-at-a-time CRC-16 CCITT update starting from 0xFFFF.
            ushort crc = 0xFFFF;
            foreach (byte x in body)
            {
                byte b = (byte)(x ^ (crc & 0xFF));
                b ^= (byte)(b << 4);
                crc = (ushort)(((b << 8) | (crc >> 8)) ^ (b >> 4) ^ (b << 3));
            }
            // Appended in BitConverter's byte order, which is low byte first on little-endian
            // machines.
            body.AddRange(BitConverter.GetBytes(crc));
            // 0xFE opens the frame and 0xFF closes it. Any byte of 0xFD or above, including the
            // CRC bytes, becomes 0xFD followed by its offset, so 0xFE becomes FD 01 and 0xFD
            // becomes FD 00, and no marker appears inside the frame.
            return new byte[] { 0xFE }.Concat(body.SelectMany(b => b >= 0xFD ? new byte[] { 0xFD, (byte)(b - 0xFD) } : new[] { b }))
                .Concat(new byte[] { 0xFF }).ToArray();
        }

        [Fact]
        public void RawModePollsTheBusThroughRdrAndOffPollsTheHostAgain()
        {
            using (FormMain f = new FormMain())
            {
                List<byte[]> sent = new List<byte[]>();
                // The getData answer carries a RawData record of value 0; only the menu click
                // below turns raw mode on.
                Host h = Start(f, sent, Rec(ParamID.RawData, 0));
                TreeView tree = StartTests.Field<TreeView>(f, "treeView1");

                Call(f, "rawModeToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.True(h.RawData.Enabled);
                Assert.Equal("Tower - Raw", tree.Nodes[0].Text);
                // One polling round (timer1's reqCall) goes out as rdr datagrams of bus frames
                sent.Clear();
                // The private reqCall delegate is run directly instead of waiting for timer1 to
                // fire.
                StartTests.Field<Delegate>(f, "reqCall").DynamicInvoke();
                Assert.NotEmpty(sent);
                // Byte 8 is the HostMsgID that follows [54][Server] and the six-byte MAC.
                Assert.All(sent, d => Assert.Equal((byte)HostMsgID.rdr, d[8]));
                // The host hands back the bus devices' frames: a node appears for LAN 2
                h.ParseData(Answer(HostMsgID.rdr).Concat(Frame(2, TPv3.Message_ID.Response, 79, 0))
                    .Concat(Frame(2, TPv3.Message_ID.ClearLine)).ToArray());
                // Exactly one child node results, for the device at address 2 whose Response
                // carried 79.
                Assert.Equal(2, ((TPv3.Device)tree.Nodes[0].Nodes.Cast<TreeNode>().Single()).Lan);

                // A second click switches raw mode off again.
                Call(f, "rawModeToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.False(h.RawData.Enabled);
                Assert.Equal("Tower", tree.Nodes[0].Text);
                // The last datagram sent is a getData, showing that polling has gone back to the
                // host.
                Assert.Equal((byte)HostMsgID.getData, sent.Last()[8]);
            }
        }

        [Fact]
        public void RawDataFramesAreLoggedWithTheIdTheirKindHolds()
        {
            using (FormMain f = new FormMain())
            {
                Host h = Start(f, new List<byte[]>(), Rec(ParamID.RawData, 0));
                Call(f, "rawModeToolStripMenuItem_Click", null, EventArgs.Empty);
                // Two Data frames from device 2: one whose payload starts with 0, and one starting
                // 1, 5. The log shows the first as all data and the second as data[5].
                h.ParseData(Answer(HostMsgID.rdr).Concat(Frame(2, TPv3.Message_ID.Data, 0)).Concat(Frame(2, TPv3.Message_ID.Data, 1, 5, 0x10)).ToArray());
                string log = StartTests.Field<TextBox>(f, "textBoxMsgInfo").Text;
                Assert.Contains("Data(all data)", log);
                Assert.Contains("Data(data[5])", log);
            }
        }

        [Fact]
        public void HeaderDoubleClickSortsByUnitAndValuesKeepTheirRows()
        {
            // PA500 UHF (79): three attributes; Supply voltage V, Current A, Temperature °C, four powers W
            List<byte[]> nodeData = new List<byte[]> { Rec(ParamID.NodeData, 0, (byte)TPv3.Message_ID.Response, 79, 0) };
            // Three records of one kind, one for each i from 0 to 2, give the three attributes.
            for (byte i = 0; i < 3; i++)
                nodeData.Add(Rec(ParamID.NodeData, 0, (byte)TPv3.Message_ID.Data, 2, 1, i, 2, 0x41));
            // Seven records, one for each i from 0 to 6, give the seven parameters.
            for (byte i = 0; i < 7; i++)
                nodeData.Add(Rec(ParamID.NodeData, 0, (byte)TPv3.Message_ID.Data, 2, 2, i, 0, 0, 0xFF, 0, 0xFF, 0, 0, 0, 0, i, 0, 0, 0));
            nodeData.Add(Rec(ParamID.NodeData, 0, (byte)TPv3.Message_ID.ClearLine));
            // Sort starts off so the grid begins in device order; the finally block resets it
            // because settings are shared static state.
            DeviceManager.Properties.Settings.Default.Sort = false;
            try
            {
                using (FormMain f = new FormMain())
                {
                    // Shown so the controls get handles; the DoEvents call after selecting lets
                    // the selection fill the grid.
                    f.Show();
                    Host h = Start(f, new List<byte[]>(), new[] { Rec(ParamID.Nodes, 79, 2) }.Concat(nodeData).ToArray());
                    TreeView tree = StartTests.Field<TreeView>(f, "treeView1");
                    DataGridView grid = StartTests.Field<DataGridView>(f, "dataGridView1");
                    // Selecting the device node fills the grid with its parameters.
                    tree.SelectedNode = tree.Nodes[0].Nodes[0];
                    Application.DoEvents();
                    Func<string[]> names = () => grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToArray();
                    string[] order = names();
                    Assert.Equal("Supply voltage", order[0]);
                    // Column 4 holds the units; its header text is kept to compare after each
                    // double click.
                    string unit = grid.Columns[4].HeaderText;
                    // A double click on the header, as the grid gets it
                    Action dbl = () => typeof(Control).GetMethod("OnMouseDoubleClick", ANY).Invoke(grid,
                        new object[] { new MouseEventArgs(MouseButtons.Left, 2, 20, grid.ColumnHeadersHeight / 2, 0) });

                    dbl();
                    // After the first double click the four W rows lead and V, A and °C follow in
                    // their old order, and the header gains a "*".
                    Assert.Equal(new[] { "W", "W", "W", "W", "V", "A", "°C" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[4].Value));
                    Assert.Equal("*" + unit, grid.Columns[4].HeaderText);
                    // getDev: parameter i reads 10 + i; each row shows its own parameter's value
                    List<byte> vv = new List<byte> { 0, (byte)TPv3.Message_ID.VarValues, 0 };
                    for (byte i = 0; i < 7; i++)
                        vv.AddRange(new byte[] { (byte)(10 + i), 0, 0, 0 });
                    h.ParseData(Answer(HostMsgID.getDev, Rec(ParamID.DateTime, 24, 5, 17, 12, 31, 0),
                        Rec(ParamID.NodeData, vv.ToArray()), Rec(ParamID.NodeData, 0, (byte)TPv3.Message_ID.ClearLine)));
                    // Each row is matched by its name's index in the original order, which shows
                    // that values follow their parameter and not the row position.
                    foreach (DataGridViewRow r in grid.Rows)
                        Assert.Equal((10 + Array.IndexOf(order, r.Cells[0].Value)).ToString(), r.Cells[1].Value);

                    // A second double click restores both the device order and the plain header.
                    dbl();
                    Assert.Equal(order, names());
                    Assert.Equal(unit, grid.Columns[4].HeaderText);
                }
            }
            finally
            {
                DeviceManager.Properties.Settings.Default.Sort = false;
            }
        }
    }
}
