/*
 * Feeds a Host hand-built listing, getData, getDev and rdr answers and checks the parsed state,
 * the events it raises and the setDev datagrams it writes. Listed builds a host from a getInfo
 * answer whose type and version match the built-in HC image. Connected then gives it one node
 * through a getData answer. Outgoing bytes are caught through SendData and compared with a Request
 * header followed by NodeData records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using DeviceManager;
using Xunit;
using ZalveFen;
using static DeviceManager.Tests.Wire;

namespace DeviceManager.Tests
{
    /// <summary>
    /// Host datagrams built by hand in the formats Host.cs reads and writes.
    /// </summary>
    public class HostTests
    {
        private static readonly byte[] MAC = { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 };
        private const byte DEV_TYPE = 79;

        public HostTests()
        {
            TPv3.Init();
        }

        private static byte[] Text(ParamID id, string s)
        {
            return Rec(id, Encoding.GetEncoding(1251).GetBytes(s));
        }

        // A host's answer: [54][Host][MAC][HostMsgID][records]
        private static byte[] Answer(HostMsgID id, params byte[][] records)
        {
            return Wire.Answer(MAC, id, records);
        }

        // Loader.AppInfo: type, CPU, version, type version, language, (year << 9 | day)
        private static byte[] AppInfo(Loader.AppInfo h, int year, int day)
        {
            // HostType's ASCII bytes come first, then one byte each for CPU, version, type version
            // and language, then the date ushort; on a little-endian machine year 0 and day 1 give
            // 0 << 9 | 1 = 1, which is the bytes 01 00.
            return Encoding.ASCII.GetBytes(h.HostType).Concat(new byte[] { (byte)h.Cpu, h.Version, h.TypeVersion, (byte)h.Language })
                .Concat(BitConverter.GetBytes((ushort)(year << 9 | day))).ToArray();
        }

        private static Loader.BtpHeader HcImage
        {
            // First takes the first HC image in appArray and throws if there is none.
            get { return FormMain.appArray.First(b => b.Info.HostType == "HC"); }
        }

        private static Host Listed()
        {
            // The host reports the HC image's own type and version, with a date value of 1.
            return Wire.Listed(MAC, Rec(ParamID.Ver, AppInfo(HcImage.Info, 0, 1)), Text(ParamID.TxName, "Tower"));
        }

        private static List<byte[]> Sent(Host h)
        {
            List<byte[]> sent = new List<byte[]>();
            h.SendData += (s, e) => sent.Add(e.Data);
            return sent;
        }

        // getData answer: a few settings, one node (type 79, LAN 2) and its Response and ClearLine
        private static Host Connected()
        {
            Host h = Listed();
            h.ParseData(Answer(HostMsgID.getData,
                Text(ParamID.TxName, "Tower"), Rec(ParamID.IPaddress, 10, 0, 0, 7), Rec(ParamID.Mode, 0),
                Rec(ParamID.DateTime, 24, 5, 17, 12, 30, 0),
                Rec(ParamID.Nodes, DEV_TYPE, 2),
                Rec(ParamID.NodeData, 0, (byte)TPv3.Message_ID.Response, DEV_TYPE, 0),
                Rec(ParamID.NodeData, 0, (byte)TPv3.Message_ID.ClearLine)));
            return h;
        }

        [Fact]
        public void ListingGivesNameVersionAndUpdateOffer()
        {
            Host h = Listed();
            Assert.Equal("Tower", h.hostCfg.name.Data);
            Assert.Contains("HC", h.ver);
            // For that listing, the built-in HC image object itself is the one offered as the
            // update.
            Assert.True(h.UpdateAvailable);
            Assert.Same(HcImage, h.UpdateApp);
        }

        [Fact]
        public void MalformedListingAnswerGivesNull()
        {
            PhysicalAddress mac = new PhysicalAddress(MAC);
            // TxName says 9 bytes, 2 follow
            byte[] cut = { 0xFF, (byte)ParamID.TxName, 9, 0x41, 0x42 };
            // A record length that runs past the datagram's end makes ParseInfo return null rather
            // than a host.
            Assert.Null(Host.ParseInfo(cut, 0x54, TPv3.DeviceType.Host, mac));
            byte[] notInfo = { (byte)HostMsgID.getData, (byte)ParamID.TxName, 1, 0x41 };
            // A datagram that starts with getData instead of an info answer also gives null.
            Assert.Null(Host.ParseInfo(notInfo, 0x54, TPv3.DeviceType.Host, mac));
        }

        [Fact]
        public void GetDataAnswerBuildsNodesAndHostBox()
        {
            Host h = Listed();
            int created = 0;
            h.NodeCreated += (s, e) => created++;
            h.msgType = HostMsgID.getData;
            h.ParseData(Answer(HostMsgID.getData, Text(ParamID.TxName, "Tower 2"), Rec(ParamID.IPaddress, 10, 0, 0, 7),
                Rec(ParamID.Nodes, DEV_TYPE, 2, DEV_TYPE, 3)));
            // Although the Nodes record lists two nodes of one type, only one NodeCreated is
            // expected.
            Assert.Equal(1, created);
            Assert.Equal(new byte[] { 2, 3 }, h.devCfg.nodes.Select(n => n.Lan).ToArray());
            Assert.True(h.devCfg.nodes.All(n => n.ReportEnabled));
            // Once the getData answer is parsed, msgType has moved on to getDev.
            Assert.Equal(HostMsgID.getDev, h.msgType);
            Assert.Contains(h.HostInfo, l => l.EndsWith("Tower 2"));
            Assert.Contains(h.HostInfo, l => l.EndsWith("10.0.0.7"));
        }

        [Fact]
        public void GetDevAnswerMovesValuesAndRaisesNodeRenew()
        {
            Host h = Connected();
            TPv3.Device node = h.devCfg.nodes[0];
            object renewed = null;
            h.NodeRenew += (s, e) => renewed = s;
            // VarValues: alarm byte, then per parameter value (2), alarm, alarm count
            List<byte> vv = new List<byte> { 0, (byte)TPv3.Message_ID.VarValues, 0 };
            // Each parameter gets 0xD2,0x04 = 1234, no alarm and a zero count, which is why
            // Par[0].Val is 1234 below.
            for (int i = 0; i < node.ParCount; i++)
                vv.AddRange(new byte[] { 0xD2, 0x04, 0, 0 });
            h.ParseData(Answer(HostMsgID.getDev, Rec(ParamID.DateTime, 24, 5, 17, 12, 31, 0),
                Rec(ParamID.NodeData, vv.ToArray()), Rec(ParamID.NodeData, 0, (byte)TPv3.Message_ID.ClearLine)));
            // NodeRenew's sender is the node object itself, not a copy.
            Assert.Same(node, renewed);
            Assert.Equal(1234, node.Par[0].Val);
        }

        [Fact]
        public void CommandAndEditedDeviceLeaveAsSetDev()
        {
            Host h = Connected();
            List<byte[]> sent = Sent(h);
            byte[] head = Request(MAC, HostMsgID.setDev);

            h.SendMsg(0, 3);
            // A command goes out as one NodeData record: node index 0, Command, then the value 3.
            Assert.Equal(head.Concat(Rec(ParamID.NodeData, 0, (byte)TPv3.Message_ID.Command, 3)), sent[0]);

            TPv3.Device dev = h.devCfg.nodes[0].CopyEditParam();
            dev.Lan = 5;
            dev.Name = "AB";
            h.SendMsg(dev, 0);
            // A changed LAN and name give SetLAN first, then SetData in the same datagram with
            // group 1, attribute 1 and length 3 (two name bytes plus one), followed by "AB".
            Assert.Equal(head.Concat(Rec(ParamID.NodeData, 0, (byte)TPv3.Message_ID.SetLAN, 5))
                .Concat(Rec(ParamID.NodeData, 0, (byte)TPv3.Message_ID.SetData, 2, 1, 1, 3, 0x41, 0x42)), sent[1]);
        }

        [Fact]
        public void RdrAnswerReachesReceiveRawData()
        {
            Host h = Connected();
            byte[] got = null;
            h.ReceiveRawData += (s, e) => got = e.Data;
            byte[] frames = { 0xFE, 0x81, 0x01, 0x02, 0x00, 0x12, 0x34, 0xFF };
            // The bytes after the 9-byte rdr header reach ReceiveRawData unchanged.
            h.ParseData(Answer(HostMsgID.rdr).Concat(frames).ToArray());
            Assert.Equal(frames, got);
        }
    }
}
