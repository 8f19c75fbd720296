/*
 * Holds the per-device data types used by the device tree node: parse-error event arguments, a
 * scaled parameter record with its settings bit field, attribute name slots, bit-coded events and
 * the set of message ids received. Parameter keeps its limits and values as raw 16-bit integers
 * and shows them as decimal text by dividing by 10 to the power of Format. Its text setters accept
 * a value only if it keeps Min <= Max < Scale. SetPar reads the 12-byte parameter record from a
 * received frame, and ParBytes writes the settings part of the same layout back out. Event unpacks
 * one configuration byte into a live value bit, a type, an access mode and a mask. MsgCode records
 * which Message_ID values have arrived since it was last cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ZalveFen
{
    public partial class TPv3
    {
        public partial class Device : TreeNode
        {
            #region Constants

            /// <summary>
            /// Carries a parse failure to ParseError handlers: Error is the exception message and
            /// Name is the device label that the device's parser builds from its type and address.
            /// </summary>
            public class ErrorEventArgs : EventArgs
            {
                #region Properties
                public string Error
                {
                    get;
                    private set;
                }
                public string Name
                {
                    get;
                    private set;
                }
                #endregion

                public ErrorEventArgs(string error, string name)
                {
                    Name = name;
                    Error = error;
                }
            }

            // Parameter
            public class Parameter
            {
                #region Properties
                // Minimum value
                public UInt16 Min
                {
                    // Raw minimum in units of 10^-Format; MinStr only stores values at or below
                    // Max.
                    get;
                    set;
                }

                // Maximum value
                public UInt16 Max
                {
                    get;
                    set;
                }

                // Scale value
                public UInt16 Scale
                {
                    get;
                    set;
                }

                // Resultant calculation method
                public byte Calc
                {
                    get;
                    set;
                }

                // Resultant state
                public ParSettings Settings
                {
                    // One byte of alarm and RF-block flags, read and written whole by SetPar and
                    // ParBytes.
                    get;
                    set;
                }

                // Number of Digits After the Decimal Point
                public byte Format
                {
                    get;
                    set;
                }

                // Measured value
                public UInt16 Val
                {
                    // Measured value, filled by SetPar and by the device's VarValues parser; it is
                    // not part of ParBytes.
                    get;
                    set;
                }

                // Function state
                public byte Alarm
                {
                    // Any non-zero value counts as an alarm, see IsAlarm.
                    get;
                    set;
                }

                // Already alarmed
                public byte AlCount
                {
                    get;
                    set;
                }

                // /parameter description
                public DeviceJson.NameUnit Pstr
                {
                    // Name and unit from the device configuration; CopyEditParam hands the same
                    // object to the copy.
                    get;
                    private set;
                }
               
                /// <summary>
                /// Maps Calc to and from a TPv3.Calc member name. A byte with no matching member
                /// reads back as its decimal digits. Text that Enum.Parse rejects leaves Calc
                /// unchanged.
                /// </summary>
                public string CalcStr
                {
                    get
                    {
                        return ((TPv3.Calc)Calc).ToString();
                    }
                    set
                    {
                        try
                        {
                            Calc = (byte)Enum.Parse(typeof(TPv3.Calc), value);
                        }
                        catch { }
                    }
                }

                public string ValueStr
                {
                    get
                    {
                        // Example: Val 1234 with Format 2 gives 1234 / 100 = 12.34 and the text
                        // 12.34, formatted in the current culture; Format 0 divides by 1.
                        float temp = Val / (float)(Math.Pow(10, Format));
                        return temp.ToString("F" + Format.ToString());
                    }
                }

                public string MinStr
                {
                    get
                    {
                        float temp = Min / (float)(Math.Pow(10, Format));
                        return temp.ToString("F" + Format.ToString());
                    }
                    set
                    {
                        float ivalue;
                        // The text is parsed as a float in the current culture and scaled up by
                        // 10^Format, so 40.5 with Format 1 becomes 405. Convert.ToUInt16 rounds to
                        // the nearest integer and throws for results outside 0..65535, and the
                        // empty catch turns that into no change.
                        if (float.TryParse(value, out ivalue))
                        {
                            try
                            {
                                double dval = ivalue * Math.Pow(10, Format);
                                ushort cvalue = Convert.ToUInt16(dval);
                                // A minimum above Max is rejected, so this setter never lets Min
                                // pass Max.
                                if (cvalue <= Max)
                                {
                                    Min = cvalue;
                                }
                            }
                            catch { }
                        }
                    }
                }

                public string MaxStr
                {
                    get
                    {
                        float temp = Max / (float)(Math.Pow(10, Format));
                        return temp.ToString("F" + Format.ToString());
                    }
                    set
                    {
                        float ivalue;
                        if (float.TryParse(value, out ivalue))
                        {
                            try
                            {
                                double dval = ivalue * Math.Pow(10, Format);
                                ushort cvalue = Convert.ToUInt16(dval);
                                // Max must stay at or above Min and strictly below Scale; with Min
                                // 100 and Scale 1000, a scaled 999 is stored and 1000 is ignored.
                                if (cvalue < Scale && cvalue >= Min)
                                {
                                    Max = cvalue;
                                }
                            }
                            catch { }
                        }
                    }
                }

                public string ScaleStr
                {
                    get
                    {
                        float temp = Scale / (float)(Math.Pow(10, Format));
                        return temp.ToString("F" + Format.ToString());
                    }
                    set
                    {
                        float ivalue;
                        if (float.TryParse(value, out ivalue))
                        {
                            try
                            {
                                double dval = ivalue * Math.Pow(10, Format);
                                ushort cvalue = Convert.ToUInt16(dval);
                                // Scale is accepted only above Max, which keeps Min <= Max < Scale
                                // as long as all three are edited through these text setters.
                                if (cvalue > Max)
                                {
                                    Scale = cvalue;
                                }
                            }
                            catch { }
                        }
                    }
                }

                public string FormatStr
                {
                    get
                    {
                        return Format.ToString();
                    }
                    // Changing the number of decimals rescales the stored limits so their
                    // displayed values stay the same: going from Format 1 to 2 multiplies by 10,
                    // so Max 405 (40.5) becomes 4050 (40.50).
                    set
                    {
                        try
                        {
                            byte prev = Format;
                            // A non-numeric or out-of-range text throws here, before any field has
                            // been touched.
                            byte val = byte.Parse(value);
                            // The exponent is an int, so lowering Format gives a fraction: going
                            // from 2 to 1 multiplies by 0.1, and 4056 becomes 406 after rounding.
                            double mul = Math.Pow(10, val - prev);
                            Scale = Convert.ToUInt16(Scale * mul);
                            Max = Convert.ToUInt16(Max * mul);
                            Min = Convert.ToUInt16(Min * mul);
                            Format = val;
                        }
                        catch { }
                    }
                }

                public string NameStr
                {
                    get
                    {
                        return Pstr.name;
                    }
                }

                public string UnitStr
                {
                    get
                    {
                        return Pstr.unit;
                    }
                }

                public bool IsAlarm
                {
                    get
                    {
                        // The device compares this flag between ClearLine passes to detect
                        // parameters that have newly gone into alarm.
                        if(Alarm > 0)
                            return true;
                        return false;
                    }
                }

                /// <summary>
                /// Builds the 12-byte settings record in the order SetPar reads it: Min, Max and
                /// Scale as 16-bit values in the host's byte order, then Calc, the settings byte
                /// and Format.
                /// </summary>
                public byte[] ParBytes
                {
                    get
                    {
                        List<byte> parByte = new List<byte>();
                        parByte.AddRange(BitConverter.GetBytes(Min));
                        parByte.AddRange(BitConverter.GetBytes(Max));
                        parByte.AddRange(BitConverter.GetBytes(Scale));
                        parByte.Add(Calc);
                        parByte.Add(Settings.settings);
                        parByte.Add(Format);
                        // Four zero bytes take the place of Val, Alarm and AlCount, so the record
                        // keeps SetPar's length and measured values play no part in Compare.
                        parByte.AddRange(new byte[4]);
                        return parByte.ToArray();
                    }
                }
                // parameter index
                public byte Index
                {
                    // Position in the configured parameter list. The device's Par property may
                    // return parameters in sorted order, so this field keeps the original slot.
                    // Convert.ToByte in the constructor throws for an index above 255.
                    get;
                    private set;
                }

                #endregion

                #region Constructors
                public Parameter(DeviceJson.NameUnit pStr, int index)
                {
                    Index = Convert.ToByte(index);
                    this.Pstr = pStr;
                    // A new parameter starts with all setting bits clear.
                    Settings = new ParSettings();
                }
                #endregion

                /// <summary>
                /// Reads one 12-byte record from offset: Min, Max and Scale (2 bytes each), Calc,
                /// settings, Format, Val (2 bytes), Alarm and AlCount. Values are assigned
                /// directly, so the limit checks of the text setters do not apply. A buffer shorter
                /// than offset + 12 throws partway through.
                /// </summary>
                public void SetPar(byte[] data, int offset)
                {
                    Min = BitConverter.ToUInt16(data, offset);
                    offset += 2;
                    Max = BitConverter.ToUInt16(data, offset);
                    offset += 2;
                    Scale = BitConverter.ToUInt16(data, offset);
                    offset += 2;
                    Calc = data[offset++];
                    Settings.settings = data[offset++];
                    Format = data[offset++];
                    Val = BitConverter.ToUInt16(data, offset);
                    offset += 2;
                    Alarm = data[offset++];
                    AlCount = data[offset++];
                }

                /// <summary>
                /// Two parameters match when their ParBytes agree byte by byte, so only the limits,
                /// calculation method, settings and format count; par must be non-null.
                /// </summary>
                public bool Compare(Parameter par)
                {
                    for (int i = 0; i < ParBytes.Length; i++)
                    {
                        if (ParBytes[i] != par.ParBytes[i])
                            return false;
                    }
                    return true;
                }

                // ParSettings
                public class ParSettings
                {
                    #region Variables
                    /// <summary>
                    /// Bit 0 is the min alarm, bit 1 the max alarm, bit 2 the min RF block and bit
                    /// 3 the max RF block, as the properties below read them. Every setter leaves
                    /// the upper four bits untouched.
                    /// </summary>
                    public byte settings;
                    #endregion

                    #region Properties
                    public bool MinAlarmOn
                    {
                        get
                        {
                            return (settings & 0x01) > 0;
                        }
                        set
                        {
                            // Setting ORs in the bit, and clearing ANDs with the inverse mask
                            // (0xFE for bit 0), so the other bits survive.
                            if (value)
                                settings |= 0x01;
                            else
                                settings &= 0xFE;
                        }
                    }

                    public bool MaxAlarmOn
                    {
                        get
                        {
                            return (settings & 0x02) > 0;
                        }
                        set
                        {
                            if (value)
                                settings |= 0x02; 
                            else
                                settings &= 0xFD; 
                        }
                    }

                    public bool MinRfBlockOn
                    {
                        get
                        {
                            return (settings & 0x04) > 0;
                        }
                        set
                        {
                            if (value)
                                settings |= 0x04;
                            else
                                settings &= 0xFB;
                        }
                    }

                    public bool MaxRfBlockOn
                    {
                        get
                        {
                            return (settings & 0x08) > 0;
                        }
                        set
                        {
                            if (value)
                                settings |= 0x08;
                            else
                                settings &= 0xF7;
                        }
                    }
                    #endregion

                    #region Constructors
                    public ParSettings() { }
                    public ParSettings(byte settings)
                    { this.settings = settings; }
                    #endregion
                }
            }

            /// <summary>
            /// Holds one string slot per configured attribute. The slots start as null and are
            /// filled by received Data attribute messages; slot 1 is read as the device name and
            /// slot 2 as the serial number.
            /// </summary>
            public class Attribute
            {
                #region Variables
                public string[] name;
                private DeviceJson.NameValueValue[] cData;
                #endregion

                #region Constructors
                public Attribute(DeviceJson.NameValueValue[] cData)
                {
                    // The length follows the configuration's entry count, so writing an index the
                    // configuration lacks throws.
                    name = new string[cData.Length];
                    this.cData = cData;
                }
                #endregion

                #region Methods
                /// <summary>
                /// The name array is copied, so edits to the clone's names stay separate from this
                /// instance; the configuration array is shared.
                /// </summary>
                public Attribute Clone()
                {
                    return new Attribute(cData){
                            name = (string[])name.Clone(),
                            };
                }
                #endregion
            }

            /// <summary>
            /// Wraps one configured event. Its byte packs the live value and fixed descriptors: bit
            /// 0 is the current value, bits 1-2 the type, bits 3-4 the access mode and bits 5-7 the
            /// bit position tested in status bytes. Example: 0x45 gives value set, type 2 (Alarm),
            /// access 0 (ReadOnly) and Mask 1 &lt;&lt; 2 = 0x04.
            /// </summary>
            public class Event
            {
                #region Enums
                public enum EvtAccess : byte
                {
                    ReadOnly = 0,
                    WriteOnly = 1,
                    ReadWrite = 2,
                    ReadWriteMem = 3,
                };

                public enum EvtType : byte
                {
                    Info = 0,
                    Warning = 1,
                    Alarm = 2,
                };
                #endregion

                #region Variables
                private byte evtByte;
                private string name;
                private string tStr;
                private string fStr;
                #endregion

                #region Properties
                public bool Val
                {
                    get
                    {
                        return (evtByte & 0x01) > 0;
                    }

                    // Only bit 0 changes, so the type, access and mask taken from the
                    // configuration stay intact.
                    set
                    {
                        if (value)
                        {
                            evtByte |= 0x01;
                        }
                        else
                        {
                            evtByte &= 0xFE;
                        }
                    }
                }

                public string Descr
                {
                    get
                    {
                        // Joins the event name with the true-state text when bit 0 is set and with
                        // the false-state text otherwise.
                        return name + ", " + (((evtByte & 0x01) > 0) ? tStr : fStr);
                    }
                }

                public byte Mask
                {
                    get
                    {
                        // evtByte >> 5 leaves the top three bits, 0..7, so the mask is a single
                        // bit of a status byte, from 0x01 to 0x80.
                        return (byte)(1 << (evtByte >> 5));
                    }
                }

                public EvtType Type
                {
                    get
                    {
                        return (EvtType)((evtByte >> 1) & 0x03);
                    }
                }

                public EvtAccess Access
                {
                    get
                    {
                        return (EvtAccess)((evtByte >> 3) & 0x03);
                    }
                }

                #endregion
                #region Constructors
                public Event(DeviceJson.NameFlTrValue dc)
                {
                    // The configuration byte seeds evtByte, including its initial bit 0; trStr and
                    // flStr come from the configuration's third and second columns.
                    evtByte = dc.value;
                    name = dc.name;
                    tStr = dc.trStr;
                    fStr = dc.flStr;
                }
                #endregion
            }

            // MessageId received codes
            public class MsgCode
            {
                #region Properties

                public bool IsOk
                {
                    get
                    {
                        // True only when ClearLine has been recorded together with at least one
                        // other message id; ClearLine alone, or any set of ids without ClearLine,
                        // gives false.
                        if(this[Message_ID.ClearLine])
                        {
                            for(int i = 0; i < msgCode.Length; i++)
                            {
                                if (msgCode[i] == true && i != (int)Message_ID.ClearLine)
                                    return true;
                            }
                        }
                        return false;
                    }
                }

                public bool this[Message_ID id]
                {
                    get
                    {
                        // The id's byte value is the bit index; a value at or above
                        // MessageIDlength makes BitArray throw ArgumentOutOfRangeException.
                        return msgCode[(byte)id];
                    }
                    set
                    {
                        msgCode[(byte)id] = value;
                    }
                }
                #endregion

                #region Variables
                private BitArray msgCode;
                #endregion

                #region Methods

                public MsgCode()
                {
                    // One bit per Message_ID below MessageIDlength (ten bits), all clear.
                    msgCode = new BitArray((byte)Message_ID.MessageIDlength, false);
                }

                public void SetAll(bool value)
                {
                    // The device clears all bits on Reset and keeps the same MsgCode object.
                    msgCode.SetAll(value);
                }
                #endregion
            }
            #endregion
        }
    }
}
