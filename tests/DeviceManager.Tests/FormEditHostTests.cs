/*
 * Tests FormEditHost.SaveData against a host whose settings came from a getData answer. It checks
 * the setData datagram a good edit sends, and that a malformed IP address sends nothing. SaveData
 * returns null when it has saved and otherwise the message to show, so the outcome can be checked
 * without clicking OK. Sent datagrams are split into a dictionary of records keyed by ParamID.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DeviceManager;
using Xunit;
using ZalveFen;
using static DeviceManager.Tests.Wire;

namespace DeviceManager.Tests
{
    public class FormEditHostTests
    {
        private static readonly byte[] MAC = { 0x00, 0x11, 0x22, 0x33, 0x44, 0x66 };

        // A host that answered getInfo and then getData with its settings (Host.cs)
        private static Host Connected()
        {
            byte[] ver = Rec(ParamID.Ver, (byte)'H', (byte)'C', 0, 1, 0, 0, 1, 0);
            byte[] name = Rec(ParamID.TxName, Encoding.GetEncoding(1251).GetBytes("Tower"));
            Host h = Listed(MAC, ver, name);
            // UDP_Port is little-endian, so 0xFE,0xFF is 65534, and the AddPar record names
            // DnsAddr ahead of the DnsAddr record itself.
            h.ParseData(Answer(MAC, HostMsgID.getData, ver, name, Rec(ParamID.IPaddress, 10, 0, 0, 7), Rec(ParamID.UDP_Port, 0xFE, 0xFF),
                Rec(ParamID.DateTime, 24, 5, 17, 12, 30, 0), Rec(ParamID.AddPar, (byte)ParamID.DnsAddr), Rec(ParamID.DnsAddr, 10, 0, 0, 1)));
            return h;
        }

        private static void Set(Form f, string control, string text)
        {
            // Find also searches nested controls, and indexing [0] throws when no control has that
            // name.
            f.Controls.Find(control, true)[0].Text = text;
        }

        // The records of a datagram, after its 9-byte header
        private static Dictionary<ParamID, byte[]> Records(byte[] d)
        {
            Dictionary<ParamID, byte[]> r = new Dictionary<ParamID, byte[]>();
            // Each record is an id byte, a length byte and that many data bytes, so each step is 2
            // + length; TxName "Mast", for example, takes 6 bytes. When an id repeats, its last
            // data wins.
            for (int i = 9; i < d.Length; i += 2 + d[i + 1])
                r[(ParamID)d[i]] = d.Skip(i + 2).Take(d[i + 1]).ToArray();
            return r;
        }

        [Fact]
        public void ChangedSettingsLeaveAsSetData()
        {
            Host h = Connected();
            List<byte[]> sent = new List<byte[]>();
            h.SendData += (s, e) => sent.Add(e.Data);
            using (FormEditHost f = new FormEditHost(h, CultureInfo.CreateSpecificCulture("en-EN")))
            {
                Set(f, "textBoxName", "Mast");
                Set(f, "textBoxUdpPort", "1234");
                Assert.Null(f.SaveData());
            }
            byte[] d = Assert.Single(sent);
            Assert.Equal(Request(MAC, HostMsgID.setData), d.Take(9));
            Dictionary<ParamID, byte[]> r = Records(d);
            Assert.Equal("Mast", Encoding.GetEncoding(1251).GetString(r[ParamID.TxName]));
            // 1234 is 0x04D2, sent low byte first.
            Assert.Equal(new byte[] { 0xD2, 0x04 }, r[ParamID.UDP_Port]);
            // Settings that were not touched, such as the IP, clock and DNS, go out again in the
            // same setData datagram.
            Assert.Equal(new byte[] { 10, 0, 0, 7 }, r[ParamID.IPaddress]);
            Assert.Equal(new byte[] { 24, 5, 17, 12, 30, 0 }, r[ParamID.DateTime]);
            Assert.Equal(new byte[] { 10, 0, 0, 1 }, r[ParamID.DnsAddr]);
        }

        [Fact]
        public void MalformedIpKeepsFormOpenAndSendsNothing()
        {
            Host h = Connected();
            List<byte[]> sent = new List<byte[]>();
            h.SendData += (s, e) => sent.Add(e.Data);
            using (FormEditHost f = new FormEditHost(h, CultureInfo.CreateSpecificCulture("en-EN")))
            {
                Set(f, "textBoxName", "Mast");
                // 300 is out of range for an IPv4 octet.
                Set(f, "textBoxIp", "10.0.0.300");
                // buttonOk_Click shows this and leaves the form open
                Assert.Equal(ResourceStrings.IpAddrStr + " 10.0.0.300", f.SaveData());
            }
            Assert.Empty(sent);
            // The name typed into the form does not reach hostCfg when saving fails.
            Assert.Equal("Tower", h.hostCfg.name.Data);
        }
    }
}
