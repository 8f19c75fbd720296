/*
 * Represents one bus device as a tree node whose text and image follow the device's state. A
 * Response message picks the device description from the loaded configuration and builds
 * parameters, commands, attributes and event groups from it. Later Data, VarData and VarValues
 * messages fill in names, parameter records, event bits and measured values. A ClearLine received
 * after any data message then refreshes the node image and raises DataRenew. Event group 0 holds
 * alarm events driven by the status byte that several messages carry, and bit 7 of that byte also
 * sets Lost. Parse failures raise ParseError and reset the device unless lifeTime is non-zero.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZalveFen
{
    public partial class TPv3
    {
        public partial class Device : TreeNode
        {
            #region Variables
            /// <summary>
            /// Null until a Response matches a configured type; the Type property substitutes a
            /// placeholder while it is null.
            /// </summary>
            private DeviceJson.NameValue type;
            private DeviceJson.NameValue[] cmd;
            private Attribute attr;
            /// <summary>
            /// Order follows the configuration; Parameter.Index records each slot.
            /// </summary>
            private Parameter[] par;
            /// <summary>
            /// Index 0 is the alarm group fed by status bytes, and indexes 1 and up are the
            /// external groups fed by event data. An entry is null when its configured group is
            /// empty.
            /// </summary>
            private Event[][] evt;
            private byte lan;
            /// <summary>
            /// Set only by the three-argument constructor and kept across Reset.
            /// </summary>
            public byte index;
            /// <summary>
            /// Buffer reused by the Warnings property.
            /// </summary>
            private List<string> warn;
            /// <summary>
            /// While non-zero, ResetParam, and therefore parse failures, leave the device data in
            /// place.
            /// </summary>
            public byte lifeTime;
            #endregion

            #region Parameters
            /// <summary>
            /// Records which message ids have been parsed since the last Reset; ClearLine handling
            /// acts only once a data message has been recorded.
            /// </summary>
            public MsgCode msgCode;

            /// <summary>
            /// Mirrors bit 7 of the last status byte; Reset sets it.
            /// </summary>
            public bool Lost { get; set; }
            /// <summary>
            /// Set by any two-index Data message and cleared by Reset.
            /// </summary>
            public bool Renew { get; set; }
            public bool Responce { get; set; }
            public bool ReportEnabled { get; set; }
            /// <summary>
            /// True after a ClearLine pass in which at least one parameter went into alarm since
            /// the previous pass.
            /// </summary>
            public bool AlarmOccured { get; private set; }
            /// <summary>
            /// Each parameter's IsAlarm value as seen at the previous ClearLine pass, one bit per
            /// parameter.
            /// </summary>
            private BitArray ParAlArr { get; set; }
            #endregion

            #region Events

            // Event ParseError
            public delegate void ParseErrorEventHandler(object sender, ErrorEventArgs e);

            /// <summary>
            /// Raised at the end of each ClearLine pass, after the image and AlarmOccured have been
            /// updated.
            /// </summary>
            public event EventHandler DataRenew;

            public event ParseErrorEventHandler ParseError;
            #endregion

            #region Properties

            // Device Lan (TreeNode visual control)
            public byte Lan
            {
                get
                {
                    return lan;
                }

                // Setting the address relabels the node with the configured name while connected
                // and with the type name while lost, for example Tx1(5).
                set
                {
                    lan = value;
                    if (!Lost)
                    {
                        Text = String.Format("{0:G}({1:D})", Name, lan);
                    }
                    else
                    {
                        Text = String.Format("{0:G}({1:D})", Type.name, lan);
                    }
                }
            }
            
            // Device type
            public DeviceJson.NameValue Type
            {
                get
                {
                    // While no type is set, a new placeholder holding the resource's unknown-type
                    // text and value 0 is returned on each read. Type is therefore never null, but
                    // changes made to the placeholder are not kept.
                    if(type == null)
                        return new DeviceJson.NameValue(DeviceManager.ResourceStrings.DevTypeUnknown, 0);
                    else
                        return type;
                }
                set
                {
                    type = value;
                }
            }

            public string[] Attr
            {
                get
                {
                    return attr.name;
                }
            }

            public string[] Warnings
            {
                get
                {
                    // Lists the description of every event in every non-null group, in group
                    // order, whatever its type or state. The internal list is cleared and refilled
                    // on each read.
                    warn.Clear();
                    if (evt != null)
                    {
                        warn.AddRange(from eb in evt where eb != null from s in eb select s.Descr);
                    }
                    return warn.ToArray();
                }
            }

            public int ParCount
            {
                get
                {
                    int parCount = 0;
                    if (par != null)
                    {
                        parCount = par.Length;
                    }
                    return parCount;
                }
            }

            public int CmdCount
            {
                get
                {
                    int cmdCount = 0;
                    if (cmd != null)
                    {
                        cmdCount = cmd.Length;
                    }
                    return cmdCount;
                }
            }

            public Parameter[] Par
            {
                get
                {
                    // With the Sort setting on, returns a new array ordered by unit text,
                    // descending, so positions differ from configuration order and Parameter.Index
                    // gives the slot. Otherwise the internal array itself is returned, or null.
                    if (DeviceManager.Properties.Settings.Default.Sort && par != null)
                    {
                        return (from p in par orderby p.UnitStr descending select p).ToArray();
                    }
                    else
                    {
                        return par;
                    }
                }
            }

            public string[] Cmd
            {
                get
                {
                    // Command names in configuration order; empty when the device has no commands.
                    return(from d in cmd ?? new DeviceJson.NameValue[0] select d.name).ToArray();
                }
            }

            public byte[] CmdNr
            {
                get
                {
                    // Same order as Cmd, so CmdNr[i] is the code for Cmd[i].
                    return (from d in cmd ?? new DeviceJson.NameValue[0] select d.value).ToArray();
                }
            }

            public string Name
            {
                get
                {
                    // Attribute slot 1. An empty string comes back when attributes are absent or
                    // have fewer than two slots, and null when the slot has not been received yet.
                    try
                    {
                        return attr.name[1];
                    }
                    catch
                    {
                        return "";
                    }
                }
                set
                {
                    // Writes slot 1 and relabels the node; with no attributes the exception is
                    // swallowed and nothing changes.
                    try
                    {
                        attr.name[1] = value;
                        Text = String.Format("{0:G}({1:D})", Name, lan);
                    }
                    catch
                    {

                    }
                }
            }

            public string SerialNr
            {
                get
                {
                    // Attribute slot 2, handled like Name but without touching the node text.
                    try
                    {
                        return attr.name[2];
                    }
                    catch
                    {
                        return "";
                    }
                }
                set
                {
                    try
                    {
                        attr.name[2] = value;
                    }
                    catch
                    {

                    }
                }
            }

            public byte[] NameBytes
            {
                get
                {
                    // Builds a length-prefixed code page 1251 string whose prefix is the character
                    // count + 1; Get1251string subtracts the 1 when reading it back. Example: a
                    // 3-character name gives 04 followed by three bytes.
                    List<byte> nameByte = new List<byte>();
                    nameByte.Add(Convert.ToByte(Name.Length + 1));
                    nameByte.AddRange(Encoding.GetEncoding(1251).GetBytes(Name));
                    return nameByte.ToArray();
                }
            }

            public byte[] SerialBytes
            {
                get
                {
                    // Same layout as NameBytes, for the serial number.
                    List<byte> serialByte = new List<byte>();
                    serialByte.Add(Convert.ToByte(SerialNr.Length + 1));
                    serialByte.AddRange(Encoding.GetEncoding(1251).GetBytes(SerialNr));
                    return serialByte.ToArray();
                }
            }
            
            #endregion

            #region Methods

            public Device(byte lan)
            {
                // Creates an empty, lost device labelled with the unknown type, for a later
                // Response to fill in.
                warn = new List<string>();
                this.lan = lan;
                Reset();
            }

            public Device(byte index, byte lan, byte type)
            {
                warn = new List<string>();
                this.lan = lan;
                Reset();
                this.index = index;
                // The status byte 0x80 has bit 7 set, so a device built here starts Lost until a
                // status byte with bit 7 clear arrives.
                CreateDevice(type, 0x80);
            }

            // param copy for editor
            public Device CopyEditParam()
            {
                // Produces a detached copy for editing. The type and attribute names are copied,
                // and each parameter keeps its configuration entry and settings fields but not
                // Val, Alarm or AlCount. Commands, handlers and message state are not carried
                // over. type must be set, because type.name is read directly.
                Device dev = new Device(lan);
                dev.Type = new DeviceJson.NameValue(type.name, type.value);
                dev.attr = attr?.Clone();
                if (par != null)
                {
                    dev.par = new Parameter[par.Length];
                    for (int i = 0; i < par.Length; i++)
                    {
                        dev.par[i] = new Parameter(par[i].Pstr, i);
                        dev.par[i].Calc = par[i].Calc;
                        dev.par[i].Format = par[i].Format;
                        dev.par[i].Max = par[i].Max;
                        dev.par[i].Min = par[i].Min;
                        dev.par[i].Scale = par[i].Scale;
                        dev.par[i].Settings.settings = par[i].Settings.settings;
                    }
                }
                // Only the outer array is cloned; the groups and Event objects are shared, so
                // event values set through either device show in both.
                dev.evt = evt != null ? (Event[][])evt.Clone() : null;
                return dev;
            }

            public void ResetParam()
            {
                // Reset is skipped while lifeTime is non-zero, so the last known data stays on
                // show.
                if (lifeTime == 0)
                {
                    Reset();
                }
            }

            // invalidate device parameters
            private void Reset()
            {
                // Drops all configuration-derived data and state; index, lan and lifeTime are
                // kept.
                Lost = true;
                Renew = false;
                Responce = false;
                cmd = null;
                par = null;
                evt = null;
                attr = null;
                AlarmOccured = false;
                ParAlArr = null;
                type = null;
                // The existing MsgCode is cleared rather than replaced, so holders of the
                // reference see the reset; the first call, from a constructor, creates it.
                if (msgCode != null)
                {
                    msgCode.SetAll(false);
                }
                else
                {
                    msgCode = new MsgCode();
                }
                // type is null at this point, so the label uses the unknown-type placeholder.
                Text = String.Format("{0:G}({1:D})", Type.name, lan);
                SelectedImageKey = ImageKey = "Disconnected";
            }

            // call event DataRenew
            private void OnDataRenew()
            {
                if (DataRenew != null)
                {
                    DataRenew(this, EventArgs.Empty);
                }
            }

            // call event OnParseError
            private void OnParseError(string name, Exception e)
            {
                if (ParseError != null)
                {
                    // The exception message becomes ErrorEventArgs.Error, and name is the device
                    // label.
                    ParseError(this, new ErrorEventArgs(e.Message, name));
                }
            }

            // create device by type
            private void CreateDevice(byte type, byte alarm)
            {
                try
                {
                    // A type missing from deviceConst throws KeyNotFoundException, which ends in
                    // ResetParam below.
                    DeviceJson dc = deviceConst[type];
                    this.type = dc.type;

                    // parameters
                    if (dc.parameter != null && dc.parameter.Length > 0)
                    {
                        par = new Parameter[dc.parameter.Length];
                        for (int i = 0; i < dc.parameter.Length; i++)
                        {
                            par[i] = new Parameter(dc.parameter[i], i);
                        }
                    }

                    // events
                    if (dc.evt != null && dc.evt.Length > 0)
                    {
                        // Groups keep their configuration positions, so group 0 stays the alarm
                        // group; an empty group leaves a null entry.
                        evt = new Event[dc.evt.Length][];
                        for (int i = 0; i < dc.evt.Length; i++)
                        {
                            if (dc.evt[i] != null && dc.evt[i].Length > 0)
                            {
                                evt[i] = new Event[dc.evt[i].Length];
                                for (int j = 0; j < dc.evt[i].Length; j++)
                                {
                                    evt[i][j] = new Event(dc.evt[i][j]);
                                }
                            }
                        }
                    }

                    // commands
                    cmd = dc.command;

                    // attributes
                    if (dc.attr != null && dc.attr.Length > 0)
                    {
                        attr = new Attribute(dc.attr);
                    }

                    // Applied after the events exist so that the status byte's bits reach the
                    // alarm group; it also sets Lost from bit 7.
                    AlarmByteToAlarmArray(alarm);

                    // device name
                    Text = String.Format("{0:G}({1:D})", Type.name, lan);

                    if (!Lost)
                    {
                        // A device just reported present shows the warning image until the next
                        // ClearLine pass picks the right one.
                        ImageKey = SelectedImageKey = "Warning";
                    }

                    // alarm array
                    if (par != null && par.Length > 0)
                    {
                        // Starts with no parameter in alarm, so alarms already present count as
                        // new at the first ClearLine pass.
                        ParAlArr = new BitArray(par.Length, false);
                    }
                }
                catch
                {
                    // When lifeTime is non-zero, whatever was built before the failure stays in
                    // place.
                    ResetParam();
                }
            }

            // parameters value parser for VarValues msg
            private void SetParValues(byte[] data, int offset)
            {
                // Each parameter takes 4 bytes: Val (2 bytes), Alarm and AlCount. Three parameters
                // read 12 bytes from offset. A shorter buffer, or no parameters array, throws, and
                // ParseMsg81 reports it.
                for (int i = 0; i < par.Length; i++)
                {
                    par[i].Val = BitConverter.ToUInt16(data, offset);
                    offset += 2;
                    par[i].Alarm = data[offset++];
                    par[i].AlCount = data[offset++];
                }
            }
            #endregion

            #region Parsers
            public bool ParseMsg(byte msgVer, byte[] data, params object[] values)
            {
                // Accepts only protocol version 0x81 with exactly one extra argument of type
                // Message_ID; anything else returns false without touching the device.
                return (msgVer == MSG_VER && values.Length == 1 && values[0].GetType() == typeof(Message_ID) && ParseMsg81((Message_ID)values[0], data));
            }
            
            // Msg.id parsers
            private bool ParseMsg81(Message_ID id, byte[] data)
            {
                try
                {
                    // The id is recorded before the switch, so an id that then throws stays
                    // marked; an id value of 10 or more throws here.
                    msgCode[id] = true;
                    switch (id)
                    {
                        // ClearLine
                        case Message_ID.ClearLine:
                            // ClearLine does nothing until a Data, VarData or VarValues message
                            // has been recorded since the last Reset.
                            if (msgCode[Message_ID.VarData] || msgCode[Message_ID.VarValues] || msgCode[Message_ID.Data])
                            {
                                if (Lost)
                                {
                                    if (ImageKey != "Disconnected")
                                    {
                                        Text = String.Format("{0:G}({1:D})", Type.name, lan);
                                        // current image
                                        SelectedImageKey = ImageKey = "Disconnected";
                                    }
                                }
                                else
                                {
                                    // DVB_SO's state comes from alarm events 0 and 1 alone:
                                    // Warning when event 0 is set and event 1 is clear. evt[0]
                                    // must hold at least two entries.
                                    if (Type.value == (byte)DeviceType.DVB_SO)
                                    {
                                        if (!evt[0][1].Val && evt[0][0].Val)
                                        {
                                            if (ImageKey != "Warning")
                                            {
                                                Text = String.Format("{0:G}({1:D})", Name, lan);
                                                // current image
                                                SelectedImageKey = ImageKey = "Warning";
                                            }
                                        }
                                        else
                                        {
                                            if (ImageKey != "Connected")
                                            {
                                                Text = String.Format("{0:G}({1:D})", Name, lan);
                                                // current image
                                                SelectedImageKey = ImageKey = "Connected";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Other device types show the warning image when any
                                        // parameter is in alarm or any non-Info event is set.
                                        if (!WarningToTreeView())
                                        {
                                            if (ImageKey != "Connected")
                                            {
                                                Text = String.Format("{0:G}({1:D})", Name, lan);
                                                // current image
                                                SelectedImageKey = ImageKey = "Connected";
                                            }
                                        }
                                        else
                                        {
                                            if (ImageKey != "Warning")
                                            {
                                                Text = String.Format("{0:G}({1:D})", Name, lan);
                                                // current image
                                                SelectedImageKey = ImageKey = "Warning";
                                            }
                                        }
                                    }
                                }

                                // A rising edge is a parameter that is in alarm now but was not at
                                // the previous pass: Alarm going from 0 to 3 sets AlarmOccured,
                                // and staying at 3 clears it on the next pass.
                                bool alarmChange = false;
                                if (ParAlArr != null)
                                {
                                    for (int i = 0; i < ParAlArr.Count; i++)
                                    {
                                        alarmChange |= par[i].IsAlarm && !ParAlArr[i];
                                        ParAlArr[i] = par[i].IsAlarm;
                                    }
                                }

                                AlarmOccured = alarmChange;
                                OnDataRenew();
                            }
                            break;

                        // Data
                        case Message_ID.Data:
                            // Only the two-index Data form (kind 0x02 in Msg.Data_ID) is handled;
                            // other forms are only recorded in msgCode.
                            if (data[0] == 0x02)
                            { 
                                Renew = true;
                                switch (data[1])
                                {
                                    // attribute
                                    case 0x01:
                                        // Slot 1 goes through the Name setter so the node text
                                        // follows. Other slots are stored directly and throw when
                                        // the slot or the attributes are missing. The string's
                                        // length prefix is byte 3.
                                        if (data[2] == 0x01)
                                        {
                                            string name = Get1251string(data, 3);
                                            if (Name != name)
                                            {
                                                Name = name;
                                            }
                                        }
                                        else
                                        {
                                            attr.name[data[2]] = Get1251string(data, 3);
                                        }
                                        break;

                                    // parameter
                                    case 0x02:
                                        // data[2] picks the parameter, and its 12-byte record
                                        // starts at byte 3.
                                        par[data[2]].SetPar(data, 3);
                                        break;

                                    // external events
                                    case 0x03:
                                        // Only external-event index 0 exists: data[3] is the byte
                                        // count and the bytes start at 4.
                                        if (data[2] == 0x00)
                                        {
                                            ExEvtsToExEvtArray(GetSubArray(data, 4, data[3]));
                                        }
                                        else
                                        {
                                            throw new Exception(String.Format("Parameter[3,{0:D}] not found", data[2]));
                                        }
                                        break;
                                }
                            }
                            break;

                        // Error
                        case Message_ID.Error:
                            // A device Error message discards all state, whatever lifeTime holds.
                            Reset();
                            break;

                        // Responce
                        case Message_ID.Response:
                            // data[0] is the device type and data[1] the status byte. A type
                            // change rebuilds the device from configuration; this includes the
                            // first Response after Reset, when Type reads 0.
                            if (Type.value != data[0])
                            {
                                Reset();
                                CreateDevice(data[0], data[1]);
                                // Reset cleared every msgCode bit, so the Response bit is set
                                // again.
                                msgCode[Message_ID.Response] = true;
                            }
                            else
                            {
                                AlarmByteToAlarmArray(data[1]);
                            }
                            Responce = true;
                            break;

                        // VarData
                        case Message_ID.VarData:
                            // Payload layout: status byte at 0, external-event byte count at 1,
                            // event bytes from 2.
                            AlarmByteToAlarmArray(data[0]);
                            ExEvtsToExEvtArray(GetSubArray(data, 2, data[1]));
                            break;

                        // VarValues
                        case Message_ID.VarValues:
                            // Payload layout: status byte at 0, then 4 bytes per parameter from 1.
                            AlarmByteToAlarmArray(data[0]);
                            SetParValues(data, 1);
                            break;

                        default:
                            // Scan, SetData, Command, SetLAN and any other id count as parse
                            // errors here.
                            throw new Exception("Unknown mesage");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // The label uses NameValue.ToString, giving for example Tx [10](5); the device
                    // is then reset unless lifeTime is non-zero.
                    OnParseError(String.Format("{0:G}({1:D})", Type, lan), e);
                    ResetParam();
                    return false;
                }
            }
            #endregion

            #region EventsData
            private void AlarmByteToAlarmArray(byte alarm)
            {
                // Bit 7 of the status byte is Lost, and each alarm-group event takes the bit its
                // Mask selects. Example: 0x05 with masks 0x01 and 0x04 sets both events and clears
                // Lost.
                Lost = (alarm & 0x80) > 0;
                if (evt != null && evt[0] != null && evt[0].Length != 0)
                {
                    foreach (Event alarmEvt in evt[0])
                    {
                        alarmEvt.Val = (alarm & alarmEvt.Mask) > 0;
                    }
                }
            }

            /// <summary>
            /// data comes from GetSubArray. A frame shorter than the announced count arrives
            /// clipped and fails the length check below. When the count would start past the
            /// frame's end the value is null, which throws if external groups exist and becomes a
            /// parse error.
            /// </summary>
            private void ExEvtsToExEvtArray(byte[] data)
            {
                // Applied only when the byte count equals the number of external groups
                // (evt.Length - 1); a mismatch is ignored. Byte i drives group i + 1; an empty
                // (null) group is skipped.
                if (evt != null && evt.Length > 1 && evt.Length - 1 == data.Length)
                {
                    for (int i = 0; i < data.Length; i++)
                    {
                        if (evt[i + 1] == null)
                        {
                            continue;
                        }
                        foreach (Event exEvt in evt[i + 1])
                        {
                            exEvt.Val = (data[i] & exEvt.Mask) > 0;
                        }
                    }
                }
            }

            private bool WarningToTreeView()
            {
                // True on the first parameter with a non-zero Alarm, or on the first set event of
                // type Warning or Alarm in any group, the alarm group included.
                if (par != null)
                {
                    foreach (Parameter p in par)
                    {
                        if (p.IsAlarm)
                        {
                            return true;
                        }
                    }
                }
                if (evt != null)
                {
                    foreach (Event[] exEvts in evt)
                    {
                        if (exEvts == null)
                        {
                            continue;
                        }
                        foreach (Event exEvt in exEvts)
                        {
                            if ((exEvt.Type != Event.EvtType.Info) && (exEvt.Val))
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            #endregion
        }
    }
}
