/*
 * Keeps a local copy of one UDP host controller's settings, version, history and bus nodes, and
 * builds and reads its datagrams. Each outgoing datagram is a 9-byte header (version, sender type
 * Server, the host's MAC, HostMsgID) followed by records of [ParamID][length][value], handed to
 * whoever handles SendData. ParseData drops datagrams from other senders, raises ReceiveRawData
 * for redirected bus frames and otherwise applies each record to the fields, then raises events.
 * Polling goes through CreateAndSendRequest, which sends the request held in msgType; a parsed
 * getData answer moves msgType on to getDev. Instances come only from ParseInfo, which needs a
 * getInfo answer that has a Ver record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using ZalveFen;
using DeviceManager.PacketRes;

namespace DeviceManager
{
    /// <summary>
    /// A host controller on UDP. It owns no socket: each datagram leaves through SendData and every
    /// received datagram comes in through ParseData.
    /// </summary>
    public class Host
    {
        #region [=== CONSTANTS ===]
        /// <summary>
        /// Accepted values of the first byte of an incoming datagram; ParseData drops any other.
        /// </summary>
        public static readonly byte[] TP_VER = { 0x54 };

        // Version byte of the bus frames (TPv3.Msg)
        private const byte BUS_VER = 0x81;
        // Version, sender type, MAC (6) and HostMsgID
        private const int HEADER_LEN = 9;

        // The records of setData, before those that AddPar lists
        private static readonly ParamID[] SETTINGS =
        {
            ParamID.Ver, ParamID.MACaddress, ParamID.IPaddress, ParamID.Mask, ParamID.Gateway, ParamID.Mode,
            ParamID.TxName, ParamID.HTML_Port, ParamID.UDP_Port, ParamID.HTMLlogin, ParamID.HTMLpass,
            ParamID.CmdPass, ParamID.GSM_PhoneNr, ParamID.GSM_RepeatTime, ParamID.GSM_SMS_Lang,
            ParamID.Daylight, ParamID.DateTime, ParamID.AddPar
        };
        #endregion

        #region [=== NESTED TYPES ===]
        public delegate void EndParseDataHandler(object sender, ParseEventArgs e);
        public delegate void SendDataHandler(object sender, SendEventArgs e);

        /// <summary>
        /// Present on a host that can redirect its bus (RawData record); Enabled is the raw mode.
        /// </summary>
        public class Redirect
        {
            public bool Enabled { get; set; }
        }

        public class RS232_Settings
        {
            /// <summary>
            /// Each index field below selects the entry at the same place in the matching array; an
            /// index past the end makes HostInfo throw.
            /// </summary>
            public static readonly string[] BaudStr = { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" };
            public static readonly string[] CharLenStr = { "5", "6", "7", "8" };
            public static readonly string[] ParityStr = { "None", "Odd", "Even" };
            public static readonly string[] StopBitStr = { "1", "2" };

            /// <summary>
            /// Set byte for byte from the RS232 record, and written back the same way by
            /// RecordValue, so each stays within 0 to 255.
            /// </summary>
            public int BaudIndex;
            public int CharLenIndex;
            public int ParityIndex;
            public int StopBitIndex;
        }

        public class RstTime
        {
            /// <summary>
            /// Split on ';'. ModeIndex picks an entry here and the entry of TimeFormat at the same
            /// place, so HostInfo needs a ModeIndex below 3.
            /// </summary>
            public static readonly string[] Mode = ResourceStrings.RstMode.Split(';');
            // One a mode of ResourceStrings.RstMode: off (no time), daily (hour and minute), hourly (minute)
            public static readonly string[] TimeFormat = { "''", "HH:mm", "mm" };

            public int ModeIndex;
            /// <summary>
            /// Only the hour and minute are used; ApplyRecord fixes the date and sets seconds to 0.
            /// </summary>
            public DateTime Time;
        }
        #endregion

        #region [=== EVENTS ===]
        public event EndParseDataHandler EndParseData;
        public event SendDataHandler SendData;
        /// <summary>
        /// Raised for rdr datagrams with the bytes after the header, logged with an "in  " prefix.
        /// </summary>
        public event SendDataHandler ReceiveRawData;
        /// <summary>
        /// Raised after a Nodes record has replaced devCfg.nodes.
        /// </summary>
        public event EventHandler NodeCreated;
        /// <summary>
        /// Forwards DataRenew of any node made by the Nodes record, with the node as sender.
        /// </summary>
        public event EventHandler NodeRenew;
        /// <summary>
        /// Raised after a getHis answer has been parsed without error.
        /// </summary>
        public event EventHandler GetHis;
        /// <summary>
        /// Raised instead of EndParseData when a record cannot be applied; records before it in the
        /// same datagram stay applied.
        /// </summary>
        public event TPv3.Device.ParseErrorEventHandler ParseError;
        #endregion

        #region [=== PROPERTY'S ===]
        /// <summary>
        /// ParseData keeps only datagrams whose bytes 2 to 7 equal this, and Header writes it into
        /// every request.
        /// </summary>
        public PhysicalAddress Mac { get; private set; }
        public TPv3.DeviceType type;
        /// <summary>
        /// Written as the first byte of every outgoing header.
        /// </summary>
        public byte HostMsgVer { get; private set; }
        /// <summary>
        /// The request in hand: getData, then getDev once getData is answered; nullMsg restarts with getData.
        /// </summary>
        public HostMsgID msgType;
        /// <summary>
        /// Text of the application version from the Ver record; empty until one arrives.
        /// </summary>
        public string ver = "";
        /// <summary>
        /// Set only when the Ver record has at least 16 bytes, from its bytes 8 to 15; null
        /// otherwise.
        /// </summary>
        public Loader.AppInfo LdrInfo { get; private set; }
        public readonly HostCfg hostCfg = new HostCfg();
        public readonly HttpCfg httpCfg = new HttpCfg();
        public readonly DevCfg devCfg = new DevCfg();
        public readonly SnmpCfg Snmp = new SnmpCfg();
        public readonly History his = new History();
        /// <summary>
        /// The IDs of the AddPar record; setData sends them after SETTINGS, and HostInfo shows a
        /// line for some of them.
        /// </summary>
        public ParamID[] AddFields { get; private set; }
        /// <summary>
        /// Null until the host sends a RawData record; created once and kept on later ones, so
        /// Enabled is not reset.
        /// </summary>
        public Redirect RawData { get; private set; }
        /// <summary>
        /// Recomputed by FindUpdate on each Ver record.
        /// </summary>
        public Loader.BtpHeader UpdateApp { get; private set; }
        public Loader.BtpHeader UpdateLdr { get; private set; }

        // The Ver record as received, sent back with setData
        private byte[] verBytes;
        /// <summary>
        /// Set only by a Ver record, so ParseInfo uses it to tell whether the answer carried one.
        /// </summary>
        private Loader.AppInfo appInfo;

        public bool UpdateAvailable
        {
            get { return UpdateApp != null || UpdateLdr != null; }
        }

        public string MacString
        {
            // Written as a loader writes its MAC
            get { return new Loader { Mac = Mac }.MacString; }
        }

        public string IpString
        {
            get { return hostCfg.ip.ToString(); }
        }

        public string MaskString
        {
            get { return hostCfg.mask.ToString(); }
        }

        public string GatewayString
        {
            get { return hostCfg.gateway.ToString(); }
        }

        public string SmsLangStr
        {
            get { return hostCfg.smsLang.ToString(); }
        }

        /// <summary>
        /// The lines of FormMain's host box, each a label and its value.
        /// </summary>
        public string[] HostInfo
        {
            get
            {
                List<string> lines = new List<string>();
                lines.Add(ResourceStrings.HostNameStr + "\t" + hostCfg.name.Data);
                lines.Add(ResourceStrings.MacStr + "\t" + MacString);
                if (LdrInfo != null)
                    lines.Add(ResourceStrings.LdrVerStr + "\t" + LdrInfo.ToString());
                lines.Add(ResourceStrings.HostVerStr + "\t" + ver);
                lines.Add(ResourceStrings.IpAddrStr + "\t" + IpString);
                lines.Add(ResourceStrings.MaskStr + "\t" + MaskString);
                lines.Add(ResourceStrings.GatewayStr + "\t" + GatewayString);
                lines.Add(ResourceStrings.HtmlPortStr + "\t" + httpCfg.Port);
                lines.Add(ResourceStrings.UdpPortStr + "\t" + hostCfg.udpPort);
                lines.Add(ResourceStrings.ModeStr + "\t" + hostCfg.ConnTypeStr);
                lines.Add(ResourceStrings.PhoneStr + "\t" + hostCfg.gsmPhone.Data);
                lines.Add(ResourceStrings.RepSmsStr + "\t" + hostCfg.gsmRepTime);
                // Host types TV_CPU5000_U and Host get the plain SMS-language label; any other
                // type gets the label that also names history.
                lines.Add(((type == TPv3.DeviceType.TV_CPU5000_U || type == TPv3.DeviceType.Host) ? ResourceStrings.SmsLangStr : ResourceStrings.HisAndSmsLangStr) + "\t" + SmsLangStr);
                // Date and time lines are left out when the last DateTime record did not form a
                // valid date.
                if (hostCfg.dateTime.HasValue)
                {
                    lines.Add(ResourceStrings.DateStr + "\t" + hostCfg.dateTime.Value.ToString("dd.MM.yyyy"));
                    lines.Add(ResourceStrings.TimeStr + "\t" + hostCfg.dateTime.Value.ToString("HH:mm:ss"));
                }
                // Lines follow AddFields order; an ID without a case here adds no line.
                foreach (ParamID p in AddFields ?? new ParamID[0])
                {
                    switch (p)
                    {
                        case ParamID.DnsAddr:
                            lines.Add(ResourceStrings.DnsIpStr + "\t" + hostCfg.DnsString);
                            break;
                        case ParamID.SmtpServer:
                            lines.Add(ResourceStrings.SmtpServerStr + "\t" + hostCfg.Smtp.Data);
                            break;
                        case ParamID.Email:
                            lines.Add(ResourceStrings.EmailStr + "\t" + hostCfg.Email.Data);
                            break;
                        case ParamID.RS232:
                            RS232_Settings rs = hostCfg.rs232;
                            lines.Add("RS-232:\t" + RS232_Settings.BaudStr[rs.BaudIndex] + ", " + RS232_Settings.CharLenStr[rs.CharLenIndex] + ", "
                                + RS232_Settings.ParityStr[rs.ParityIndex] + ", " + RS232_Settings.StopBitStr[rs.StopBitIndex]);
                            break;
                        case ParamID.RstTime:
                            // ModeIndex 1 with Time 06:30 gives the second mode name, ", " and
                            // "06:30"; mode 0 formats with a quoted empty literal, so no time
                            // follows.
                            lines.Add(ResourceStrings.RstStr + "\t" + RstTime.Mode[hostCfg.Rst.ModeIndex] + ", "
                                + hostCfg.Rst.Time.ToString(RstTime.TimeFormat[hostCfg.Rst.ModeIndex]));
                            break;
                        case ParamID.SnmpData:
                            lines.Add(ResourceStrings.SnmpStr + ":\t" + (Snmp.EnableSnmp ? ResourceStrings.EnabledStr : ResourceStrings.DisabledStr));
                            break;
                    }
                }
                return lines.ToArray();
            }
        }
        #endregion

        #region [=== CONSTRUCTOR ===]
        /// <summary>
        /// Private: every instance comes from ParseInfo.
        /// </summary>
        private Host(PhysicalAddress mac, TPv3.DeviceType type, byte ver)
        {
            Mac = mac;
            this.type = type;
            HostMsgVer = ver;
        }
        #endregion

        #region [=== PUBLIC METHODS ===]
        /// <summary>
        /// info is the answer from its HostMsgID on; null unless it is a well-formed getInfo answer.
        /// </summary>
        public static Host ParseInfo(byte[] info, byte ver, TPv3.DeviceType type, PhysicalAddress mac)
        {
            try
            {
                // info[0] is the HostMsgID; an empty array throws and the catch below turns that
                // into null.
                if (info == null || info[0] != (byte)HostMsgID.getInfo)
                    return null;
                Host h = new Host(mac, type, ver);
                // Records start right after the HostMsgID byte; an exception in any record is
                // caught below, so a malformed answer gives null rather than a half-filled host.
                h.ParseRecords(info, 1);
                // An answer carries at least the application's version
                return (h.appInfo != null) ? h : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Takes every datagram FormMain receives and keeps those of this host.
        /// </summary>
        public void ParseData(byte[] data)
        {
            // A loader (byte 1 = FF) or a program (Server) with this MAC is not this host
            if (data == null || data.Length < HEADER_LEN || !TP_VER.Contains(data[0])
                || data[1] == 0xFF || data[1] == (byte)TPv3.DeviceType.Server
                || !Mac.Equals(new PhysicalAddress(TPv3.GetSubArray(data, 2, 6))))
            {
                return;
            }

            // The HostMsgID is the last of the 9 header bytes.
            HostMsgID id = (HostMsgID)data[8];
            // A 40-byte getData answer is logged as "getData (40 bytes)".
            string msg = String.Format("{0:G} ({1:D} bytes)", id, data.Length);
            if (id == HostMsgID.rdr)
            {
                if (ReceiveRawData != null)
                    ReceiveRawData(this, new SendEventArgs(TPv3.GetSubArray(data, HEADER_LEN) ?? new byte[0], "in  " + msg));
                return;
            }

            try
            {
                // Records start after the 9-byte header.
                ParseRecords(data, HEADER_LEN);
            }
            catch (Exception ex)
            {
                if (ParseError != null)
                    ParseError(this, new TPv3.Device.ErrorEventArgs(ex.Message, hostCfg.name.Data + " " + msg));
                // A datagram that fails leaves msgType as it was and raises neither GetHis nor
                // EndParseData.
                return;
            }

            // The first good getData answer switches polling to getDev; later ones leave it there
            // until SendMsg(nullMsg).
            if (id == HostMsgID.getData)
                msgType = HostMsgID.getDev;
            if (id == HostMsgID.getHis && GetHis != null)
                GetHis(this, EventArgs.Empty);
            // The flag tells listeners whether this was a getData answer.
            if (EndParseData != null)
                EndParseData(this, new ParseEventArgs(id == HostMsgID.getData, msg));
        }

        /// <summary>
        /// A byte[] argument goes as it is; a PhysicalAddress is the MACaddress record of setData,
        /// which carries the host's settings.
        /// </summary>
        public void SendMsg(HostMsgID id, params object[] args)
        {
            // Next request is getData again
            if (id == HostMsgID.nullMsg)
                msgType = id;

            List<byte> msg = Header(id);
            PhysicalAddress mac = Mac;
            // Other argument types are ignored; byte arrays are appended in order, and the last
            // PhysicalAddress wins.
            foreach (object o in args)
            {
                if (o is byte[])
                    msg.AddRange((byte[])o);
                else if (o is PhysicalAddress)
                    mac = (PhysicalAddress)o;
            }
            // Records follow in SETTINGS order, AddPar among them, and then the IDs AddPar lists,
            // after any byte arrays given as arguments.
            if (id == HostMsgID.setData)
            {
                foreach (ParamID p in SETTINGS.Concat(AddFields ?? new ParamID[0]))
                {
                    // Only the MACaddress record comes from the arguments, so a new MAC can be
                    // sent while Header still addresses the current one; a null from RecordValue
                    // leaves the record out.
                    byte[] value = (p == ParamID.MACaddress) ? mac.GetAddressBytes() : RecordValue(p);
                    if (value != null)
                        AddRecord(msg, p, value);
                }
            }
            Send(msg, id.ToString());
        }

        /// <summary>
        /// A Command to the node of that index.
        /// </summary>
        public void SendMsg(byte index, byte cmd)
        {
            List<byte> msg = Header(HostMsgID.setDev);
            // Index 3 with cmd 5 is logged as "setDev 3: Command 5".
            AddNodeData(msg, index, TPv3.Message_ID.Command, new byte[] { cmd });
            Send(msg, String.Format("{0:G} {1:D}: {2:G} {3:D}", HostMsgID.setDev, index, TPv3.Message_ID.Command, cmd));
        }

        /// <summary>
        /// The edits of a FormEditDev copy, compared with the node of that index as
        /// FormMain.SetDataToDev compares them. Nothing is sent when nothing changed.
        /// </summary>
        public void SendMsg(TPv3.Device dev, byte index)
        {
            // An index past the end of devCfg.nodes throws before anything is sent.
            TPv3.Device node = devCfg.nodes[index];
            List<byte> msg = Header(HostMsgID.setDev);
            if (dev.Lan != node.Lan)
            {
                AddNodeData(msg, index, TPv3.Message_ID.SetLAN, new byte[] { dev.Lan });
                // Of the compared fields, only the LAN is copied into the stored node here.
                node.Lan = dev.Lan;
            }
            if (dev.Name != node.Name)
                AddNodeData(msg, index, TPv3.Message_ID.SetData, TPv3.Msg.Data_ID.NameID().IDarray, dev.NameBytes);
            if (dev.SerialNr != node.SerialNr)
                AddNodeData(msg, index, TPv3.Message_ID.SetData, TPv3.Msg.Data_ID.SerialID().IDarray, dev.SerialBytes);
            // Each changed parameter becomes its own NodeData record, keyed by the Data message ID
            // and the parameter's Index.
            if (dev.Par != null && node.Par != null)
            {
                for (int i = 0; i < dev.Par.Length; i++)
                {
                    if (!dev.Par[i].Compare(node.Par[i]))
                        AddNodeData(msg, index, TPv3.Message_ID.SetData,
                            new TPv3.Msg.Data_ID((byte)TPv3.Message_ID.Data, dev.Par[i].Index).IDarray, dev.Par[i].ParBytes);
                }
            }
            // Only the header is present when no record was added, so nothing goes out.
            if (msg.Count > HEADER_LEN)
                Send(msg, String.Format("{0:G} {1:D}: {2:G}", HostMsgID.setDev, index, dev.Name));
        }

        /// <summary>
        /// Each queued bus frame in an rdr datagram, pauseMs apart; the queue is emptied.
        /// </summary>
        public void SendRawMsg(Queue<FormMain.RawMsgToSend> queue, int pauseMs)
        {
            if (queue == null)
                return;
            while (queue.Count > 0)
            {
                FormMain.RawMsgToSend r = queue.Dequeue();
                List<byte> msg = Header(HostMsgID.rdr);
                msg.AddRange(r.rawData);
                Send(msg, r.textMsg);
                // No pause follows the last frame: three frames with pauseMs 100 block the calling
                // thread for about 200 ms.
                if (pauseMs > 0 && queue.Count > 0)
                    Thread.Sleep(pauseMs);
            }
        }

        /// <summary>
        /// One polling step. repeat is FormMain's counter: 0 means the last request got no answer.
        /// </summary>
        public bool CreateAndSendRequest(int repeat)
        {
            // A counter of 0 or less sends nothing and returns false.
            if (repeat <= 0)
                return false;
            // After SendMsg(nullMsg), polling starts again with getData.
            if (msgType == HostMsgID.nullMsg)
                msgType = HostMsgID.getData;
            SendMsg(msgType);
            return true;
        }

        /// <summary>
        /// The host's MAC followed by its last date and time; throws when it sent no valid one.
        /// </summary>
        public byte[] Key2()
        {
            List<byte> key = new List<byte>(Mac.GetAddressBytes());
            // Six bytes of MAC and six of time, laid out as TimeBytes writes them, give a 12-byte
            // key; Value throws InvalidOperationException when dateTime holds no value.
            key.AddRange(TimeBytes(hostCfg.dateTime.Value));
            return key.ToArray();
        }
        #endregion

        #region [=== PRIVATE METHODS ===]
        /// <summary>
        /// The sender type is always Server, the value ParseData uses to drop datagrams from
        /// programs; the result is HEADER_LEN bytes long.
        /// </summary>
        private List<byte> Header(HostMsgID id)
        {
            List<byte> msg = new List<byte>();
            msg.Add(HostMsgVer);
            msg.Add((byte)TPv3.DeviceType.Server);
            msg.AddRange(Mac.GetAddressBytes());
            msg.Add((byte)id);
            return msg;
        }

        /// <summary>
        /// With no SendData handler the message goes nowhere, since Host holds no connection of its
        /// own.
        /// </summary>
        private void Send(List<byte> msg, string log)
        {
            if (SendData != null)
                SendData(this, new SendEventArgs(msg.ToArray(), "out - " + log));
        }

        private static void AddRecord(List<byte> msg, ParamID id, byte[] value)
        {
            msg.Add((byte)id);
            // Convert.ToByte throws OverflowException for a value over 255 bytes, so no length
            // byte wraps around.
            msg.Add(Convert.ToByte(value.Length));
            msg.AddRange(value);
        }

        // NodeData: [node index][Message_ID][device payload]
        private static void AddNodeData(List<byte> msg, byte index, TPv3.Message_ID id, params byte[][] payload)
        {
            List<byte> value = new List<byte> { index, (byte)id };
            // Payload pieces are joined in order, such as a data ID array followed by the new
            // value.
            foreach (byte[] b in payload)
                value.AddRange(b);
            AddRecord(msg, ParamID.NodeData, value.ToArray());
        }

        /// <summary>
        /// Applies the records [ParamID][length][value] from offset on; throws when one runs past the end.
        /// </summary>
        private void ParseRecords(byte[] data, int offset)
        {
            while (offset < data.Length)
            {
                // Both the length byte and the value must fit: at offset 9 in a 12-byte datagram,
                // a length of 2 needs 13 bytes and throws.
                if (offset + 2 > data.Length || offset + 2 + data[offset + 1] > data.Length)
                    throw new Exception(String.Format("Record {0:G} runs past the end", (ParamID)data[offset]));
                ApplyRecord((ParamID)data[offset], TPv3.GetSubArray(data, offset + 2, data[offset + 1]) ?? new byte[0]);
                // A zero-length record still moves on by 2, so the loop always ends.
                offset += 2 + data[offset + 1];
            }
        }

        private void ApplyRecord(ParamID id, byte[] v)
        {
            switch (id)
            {
                case ParamID.Ver:
                    verBytes = v;
                    appInfo = new Loader.AppInfo(v);
                    ver = appInfo.ToString();
                    // A short Ver record clears LdrInfo, and FindUpdate(null) then clears
                    // UpdateLdr.
                    LdrInfo = (v.Length >= 16) ? new Loader.AppInfo(TPv3.GetSubArray(v, 8, 8)) : null;
                    UpdateApp = FindUpdate(appInfo);
                    UpdateLdr = FindUpdate(LdrInfo);
                    break;
                case ParamID.IPaddress:
                    hostCfg.ip = new IPAddress(v);
                    break;
                case ParamID.Mask:
                    hostCfg.mask = new IPAddress(v);
                    break;
                case ParamID.Gateway:
                    hostCfg.gateway = new IPAddress(v);
                    break;
                case ParamID.DnsAddr:
                    hostCfg.dns = new IPAddress(v);
                    break;
                // Fixed-size records read their bytes without a length check; a value too short
                // throws, which ParseData reports through ParseError and ParseInfo turns into
                // null.
                case ParamID.Mode:
                    hostCfg.mode = v[0];
                    break;
                case ParamID.TxName:
                    hostCfg.name.Data = GetText(v);
                    break;
                case ParamID.HTML_Port:
                    // BitConverter uses the machine's byte order, and RecordValue writes the ports
                    // back the same way.
                    httpCfg.Port = BitConverter.ToUInt16(v, 0);
                    break;
                case ParamID.UDP_Port:
                    hostCfg.udpPort = BitConverter.ToUInt16(v, 0);
                    break;
                case ParamID.HTMLlogin:
                    httpCfg.login.Data = GetText(v);
                    break;
                case ParamID.HTMLpass:
                    httpCfg.password.Data = GetText(v);
                    break;
                case ParamID.CmdPass:
                    hostCfg.cmdPass.Data = GetText(v);
                    break;
                case ParamID.GSM_PhoneNr:
                    hostCfg.gsmPhone.Data = GetText(v);
                    break;
                case ParamID.GSM_RepeatTime:
                    hostCfg.gsmRepTime = v[0];
                    break;
                case ParamID.GSM_SMS_Lang:
                    hostCfg.smsLang = (Loader.BIN_LANG)v[0];
                    break;
                case ParamID.Daylight:
                    hostCfg.daylight = v[0] != 0;
                    break;
                case ParamID.DateTime:
                    // A clock that was never set gives no valid date; Key2 then refuses
                    try
                    {
                        // The year byte is an offset from 2000: bytes 10,1,2,3,4,5 give 2 Jan 2010
                        // 03:04:05; a month of 0 throws and leaves null.
                        hostCfg.dateTime = new DateTime(2000 + v[0], v[1], v[2], v[3], v[4], v[5]);
                    }
                    catch
                    {
                        hostCfg.dateTime = null;
                    }
                    break;
                case ParamID.SmtpServer:
                    hostCfg.Smtp.Data = GetText(v);
                    break;
                case ParamID.Email:
                    hostCfg.Email.Data = GetText(v);
                    break;
                case ParamID.RS232:
                    hostCfg.rs232.BaudIndex = v[0];
                    hostCfg.rs232.CharLenIndex = v[1];
                    hostCfg.rs232.ParityIndex = v[2];
                    hostCfg.rs232.StopBitIndex = v[3];
                    break;
                case ParamID.RstTime:
                    hostCfg.Rst.ModeIndex = v[0];
                    // An hour over 23 or a minute over 59 throws here and fails the whole
                    // datagram, unlike a bad DateTime record.
                    hostCfg.Rst.Time = new DateTime(2000, 1, 1, v[1], v[2], 0);
                    break;
                case ParamID.SnmpData:
                    // Only the value 1 enables SNMP; any other byte disables it.
                    Snmp.EnableSnmp = v[0] == 1;
                    break;
                case ParamID.RawData:
                    // The record's value is ignored; only its presence counts.
                    if (RawData == null)
                        RawData = new Redirect();
                    break;
                case ParamID.AddPar:
                    // Each byte is one ParamID; the list replaces any earlier one.
                    AddFields = new ParamID[v.Length];
                    for (int i = 0; i < v.Length; i++)
                        AddFields[i] = (ParamID)v[i];
                    break;
                case ParamID.HisData:
                    his.Parse(this, v);
                    break;
                case ParamID.Nodes:
                    // [DeviceType][LAN] a node; a node's index is its place in the list
                    TPv3.Device[] nodes = new TPv3.Device[v.Length / 2];
                    for (int i = 0; i < nodes.Length; i++)
                    {
                        nodes[i] = new TPv3.Device((byte)i, v[2 * i + 1], v[2 * i]);
                        nodes[i].ReportEnabled = true;
                        nodes[i].DataRenew += new EventHandler(node_DataRenew);
                    }
                    // NodeData records refer to nodes by their place in this array.
                    devCfg.nodes = nodes;
                    if (NodeCreated != null)
                        NodeCreated(this, EventArgs.Empty);
                    break;
                case ParamID.NodeData:
                    // [node index][Message_ID][device payload]
                    devCfg.nodes[v[0]].ParseMsg(BUS_VER, TPv3.GetSubArray(v, 2), (TPv3.Message_ID)v[1]);
                    break;
            }
        }

        /// <summary>
        /// The value of a settings record as setData sends it; null for a record it has none of.
        /// </summary>
        private byte[] RecordValue(ParamID id)
        {
            switch (id)
            {
                case ParamID.Ver:
                    // Null until a Ver record arrives, and a null value makes SendMsg leave the
                    // record out.
                    return verBytes;
                case ParamID.IPaddress:
                    return hostCfg.ip.GetAddressBytes();
                case ParamID.Mask:
                    return hostCfg.mask.GetAddressBytes();
                case ParamID.Gateway:
                    return hostCfg.gateway.GetAddressBytes();
                case ParamID.DnsAddr:
                    return hostCfg.dns.GetAddressBytes();
                case ParamID.Mode:
                    return new byte[] { (byte)hostCfg.mode };
                case ParamID.TxName:
                    return GetBytes(hostCfg.name.Data);
                case ParamID.HTML_Port:
                    return BitConverter.GetBytes(httpCfg.Port);
                case ParamID.UDP_Port:
                    return BitConverter.GetBytes(hostCfg.udpPort);
                case ParamID.HTMLlogin:
                    return GetBytes(httpCfg.login.Data);
                case ParamID.HTMLpass:
                    return GetBytes(httpCfg.password.Data);
                case ParamID.CmdPass:
                    return GetBytes(hostCfg.cmdPass.Data);
                case ParamID.GSM_PhoneNr:
                    return GetBytes(hostCfg.gsmPhone.Data);
                case ParamID.GSM_RepeatTime:
                    return new byte[] { hostCfg.gsmRepTime };
                case ParamID.GSM_SMS_Lang:
                    return new byte[] { (byte)hostCfg.smsLang };
                case ParamID.Daylight:
                    return new byte[] { (byte)(hostCfg.daylight ? 1 : 0) };
                case ParamID.DateTime:
                    // Six zero bytes are sent when no valid date was received.
                    return hostCfg.dateTime.HasValue ? TimeBytes(hostCfg.dateTime.Value) : new byte[6];
                case ParamID.SmtpServer:
                    return GetBytes(hostCfg.Smtp.Data);
                case ParamID.Email:
                    return GetBytes(hostCfg.Email.Data);
                case ParamID.RS232:
                    RS232_Settings rs = hostCfg.rs232;
                    return new byte[] { (byte)rs.BaudIndex, (byte)rs.CharLenIndex, (byte)rs.ParityIndex, (byte)rs.StopBitIndex };
                case ParamID.RstTime:
                    return new byte[] { (byte)hostCfg.Rst.ModeIndex, (byte)hostCfg.Rst.Time.Hour, (byte)hostCfg.Rst.Time.Minute };
                case ParamID.SnmpData:
                    return new byte[] { (byte)(Snmp.EnableSnmp ? 1 : 0) };
                case ParamID.AddPar:
                    // With AddFields null an empty AddPar record is still sent, since an empty
                    // array is not null.
                    byte[] add = new byte[AddFields == null ? 0 : AddFields.Length];
                    for (int i = 0; i < add.Length; i++)
                        add[i] = (byte)AddFields[i];
                    return add;
                default:
                    return null;
            }
        }

        private static string GetText(byte[] v)
        {
            // Text records use code page 1251 both when read here and when written back by
            // GetBytes.
            return Encoding.GetEncoding(1251).GetString(v);
        }

        private static byte[] GetBytes(string s)
        {
            // A null string becomes an empty value.
            return Encoding.GetEncoding(1251).GetBytes(s ?? "");
        }

        // DateTime record: year - 2000, month, day, hour, minute, second
        private static byte[] TimeBytes(DateTime t)
        {
            // The year is cast after subtracting 2000, so only years 2000 to 2255 fit in the byte.
            return new byte[] { (byte)(t.Year - 2000), (byte)t.Month, (byte)t.Day, (byte)t.Hour, (byte)t.Minute, (byte)t.Second };
        }

        /// <summary>
        /// The newest FormMain.appArray image with the same header as info and a later build date.
        /// </summary>
        private static Loader.BtpHeader FindUpdate(Loader.AppInfo info)
        {
            Loader.BtpHeader update = null;
            if (info != null)
            {
                foreach (Loader.BtpHeader b in FormMain.appArray)
                {
                    // A candidate must beat the best found so far, or the running version at
                    // first, so only a strictly later build wins: running 2400 with images 2401
                    // and 2405 gives 2405.
                    if (info.CompareHeader(b.Info) && BuildDate(b.Info) > BuildDate(update != null ? update.Info : info))
                        update = b;
                }
            }
            return update;
        }

        private static int BuildDate(Loader.AppInfo info)
        {
            // Orders by year, then day: year 5 day 10 gives 2570, above year 4 day 366 at 2414.
            return info.Year * 512 + info.DayOfYear;
        }

        private void node_DataRenew(object sender, EventArgs e)
        {
            // The node itself is the sender, so listeners can tell which node changed.
            if (NodeRenew != null)
                NodeRenew(sender, e);
        }
        #endregion
    }
}
