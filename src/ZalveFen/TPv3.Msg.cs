/*
 * Builds outgoing protocol frames and checks incoming ones. An outgoing frame is version 0x81,
 * destination, source address 1, message id and payload. A CRC-16 over those bytes follows, and
 * the whole frame is byte-stuffed between 0xFE and 0xFF delimiters. DataToMsg expects a frame
 * without delimiters or escapes and splits it into header, payload and CRC. It records version,
 * address and CRC errors, which ToString reports in a fixed order. Data_ID encodes what device
 * data a Data or SetData request addresses: all data, one index, or a pair of indexes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace ZalveFen
{
    public partial class TPv3
    {
        // Message class
        public class Msg
        {
            private bool crcError;
            private bool addrToError;
            private bool verError;
            /// <summary>
            /// True until DataToMsg completes, and again if it throws; the constructor sets it, so
            /// a new Msg reports Error.
            /// </summary>
            private bool error;
            private byte ver;
            private byte addrTo;
            private byte addrFrom;
            private Message_ID id;
            private byte[] devData;
            private UInt16 crc;
            private UInt16 crcCalc;

            #region Properties
            public bool CrcError
            {
                get
                {
                    return crcError;
                }
            }

            public bool AddrError
            {
                get
                {
                    return addrToError;
                }
            }

            public bool VerError
            {
                get
                {
                    return verError;
                }
            }

            public byte Ver
            {
                get
                {
                    return ver;
                }
            }

            public byte AddrTo
            {
                get
                {
                    return addrTo;
                }
            }

            public byte AddrFrom
            {
                get
                {
                    return addrFrom;
                }
            }

            public Message_ID Id
            {
                get
                {
                    return id;
                }
            }

            public byte[] DevData
            {
                get
                {
                    return devData;
                }
            }

            public bool Error
            {
                get
                {
                    return crcError | addrToError | verError | error;
                }
            }

            #endregion

            #region Methods
            public Msg()
            {
                error = true;
            }

            public static void Stuff(List<byte> message)
            {
                // Frames the list in place: 0xFE goes first and 0xFF last. Each byte in between
                // that is 0xFD or higher becomes 0xFD followed by its value minus 0xFD, so 0xFD,
                // 0xFE and 0xFF become FD 00, FD 01 and FD 02. A null list is left alone.
                if (message != null)
                {
                    message.Insert(0, 0xFE);
                    message.Add(0xFF);
                    // The bound is re-read on each pass because inserts grow the list; the i++
                    // after the insert skips the escaped byte so it is not examined again.
                    for (int i = 1; i < message.Count - 1; i++)
                    {
                        if (message[i] >= 0xFD)
                        {
                            message[i] -= 0xFD;
                            message.Insert(i, 0xFD);
                            i++;
                        }
                    }
                }
            }

            #region Messages to Device

            // Host ClearLine message
            public static List<byte> ClearLine(out string str)
            {
                List<byte> message = new List<byte>(new byte[] { MSG_VER, 0, HOST_LAN, (byte)Message_ID.ClearLine });
                // The CRC is appended before stuffing, so CRC bytes that reach 0xFD are escaped
                // too.
                CRC(message);
                Stuff(message);
                str = String.Format("LAN: {0,2:D} --> {1,2:D}\t{2:G}", HOST_LAN, 0, Message_ID.ClearLine);
                return message;
            }

            // Scan message
            public static List<byte> Scan(byte addrTo, out string str)
            {
                List<byte> message = new List<byte>(new byte[] { MSG_VER, 0x00, HOST_LAN, (byte)Message_ID.Scan });
                // The destination sits at index 1, between the version and the source address.
                message[1] = addrTo;
                CRC(message);
                Stuff(message);
                str = String.Format("LAN: {0,2:D} --> {1,2:D}\t{2:G}", HOST_LAN, addrTo, Message_ID.Scan);
                return message;
            }

            // VarValues message
            public static List<byte> VarValues(byte addrTo, out string str)
            {
                List<byte> message = new List<byte>(new byte[] { MSG_VER, 0x00, HOST_LAN, (byte)Message_ID.VarValues });
                message[1] = addrTo;
                CRC(message);
                Stuff(message);
                str = String.Format("LAN: {0,2:D} --> {1,2:D}\t{2:G}", HOST_LAN, addrTo, Message_ID.VarValues);
                return message;
            }

            // SetLan message
            public static List<byte> SetLAN(byte addrTo, byte data, out string str)
            {
                List<byte> message = new List<byte>(new byte[] { MSG_VER, 0x00, HOST_LAN, (byte)Message_ID.SetLAN, 0x00 });
                message[1] = addrTo;
                // One payload byte follows the id.
                message[4] = data;
                CRC(message);
                Stuff(message);
                str = String.Format("LAN: {0,2:D} --> {1,2:D}\t{2:G} {3:D}", HOST_LAN, addrTo, Message_ID.SetLAN, data);
                return message;
            }

            // Command message
            public static List<byte> Command(byte addrTo, byte cmd, out string str)
            {
                List<byte> message = new List<byte>(new byte[] { MSG_VER, 0x00, HOST_LAN, (byte)Message_ID.Command, 0x00 });
                message[1] = addrTo;
                message[4] = cmd;
                CRC(message);
                Stuff(message);
                str = String.Format("LAN: {0,2:D} --> {1,2:D}\t{2:G} {3:D}", HOST_LAN, addrTo, Message_ID.Command, cmd);
                return message;
            }
            #endregion

            #region Messages to Host
            // Data message
            public static List<byte> Data(byte addrTo, Data_ID dataID, out string str)
            {
                List<byte> message = new List<byte>(new byte[] { MSG_VER, addrTo, HOST_LAN, (byte)Message_ID.Data });
                // A null dataID sends 0x00, the same byte an empty Data_ID holds, which IdStr
                // shows as all data.
                if (dataID != null)
                {
                    if (dataID.IDlen > 0)
                    {
                        message.AddRange(dataID.IDarray);
                    }
                }
                else
                {
                    message.Add(0x00);
                }
                CRC(message);
                Stuff(message);

                str = String.Format("LAN: {0,2:D} --> {1,2:D}\t{2:G}{3:G}", HOST_LAN, addrTo, Message_ID.Data, dataID != null ? dataID.IdStr : "(all data)");
                return message;
            }

            // SetData message
            public static List<byte> SetData(byte addrTo, Data_ID dataID, byte[] data, out string str)
            {
                List<byte> message = new List<byte>(new byte[] { MSG_VER, addrTo, HOST_LAN, (byte)Message_ID.SetData });
                // dataID and data must be non-null; the id bytes come first, then the data.
                if (dataID.IDlen > 0)
                {
                    message.AddRange(dataID.IDarray);
                }
                if (data.Length > 0)
                {
                    message.AddRange(data);
                }

                CRC(message);
                Stuff(message);

                str = String.Format("LAN: {0,2:D} --> {1,2:D}\t{2:G}{3:G}", HOST_LAN, addrTo, Message_ID.SetData, dataID.IdStr);
                return message;
            }
            #endregion

            #region Checksum
            // CRC calculation
            private static UInt16 crc_ccitt_update(UInt16 crc, byte data)
            {
                // Folds one byte into the 16-bit CRC with shifts and XORs, without a table.
                data ^= (byte)(crc);
                data ^= (byte)(data << 4);
                return (UInt16)((data << 8 | crc >> 8) ^ (byte)(data >> 4) ^ (data << 3));
            }

            // add CRC to list
            private static void CRC(List<byte> data)
            {
                // Starts at 0xFFFF, runs over every byte in the list and appends the result
                // through BitConverter, low byte first on little-endian hosts.
                UInt16 crcL = 0xFFFF;
                foreach (byte b in data)
                {
                    crcL = crc_ccitt_update(crcL, b);
                }
                data.AddRange(BitConverter.GetBytes(crcL));
            }

            // calculate CRC
            private static UInt16 CRC(byte[] data)
            {
                UInt16 crcL = 0xFFFF;
                // Covers all bytes except the last two, which hold the received CRC.
                for (int i = 0; i < data.Length - 2; i++)
                {
                    crcL = crc_ccitt_update(crcL, data[i]);
                }
                return crcL;
            }
            #endregion

            #region Parser

            // data separation and check
            public bool DataToMsg(byte[] data)
            {
                try
                {
                    // The header is version, destination, source and id, and the payload is bytes
                    // 4 up to the last two. A 6-byte frame gives an empty payload; a shorter one
                    // throws and ends in the catch.
                    ver = data[0];
                    addrTo = data[1];
                    addrFrom = data[2];
                    // Any byte is cast, so ids outside Message_ID pass through here.
                    id = (Message_ID)data[3];
                    crc = BitConverter.ToUInt16(data, data.Length - 2);
                    devData = GetSubArray(data, 4, data.Length - 6);

                    verError = ver != MSG_VER;
                    // Frames addressed to this host's address 1 or to address 0 are accepted.
                    addrToError = data[1] != HOST_LAN && data[1] != 0;
                    crcCalc = CRC(data);
                    crcError = crc != crcCalc;
                    // error only means the split worked; the other flags say which check failed,
                    // and Error combines them all.
                    error = false;
                    return !Error;
                }
                catch
                {
                    error = true;
                    return false;
                }
            }

            // message data parser
            public override string ToString()
            {
                string str;
                // Reports only the first problem, in the order parse, version, address, CRC; a
                // good frame shows source, destination and id.
                if (error)
                {
                    str = "message error";
                }
                else
                {
                    if (verError)
                    {
                        str = "version = 0x" + ver.ToString("X") + " error";
                    }
                    else
                    {
                        if (addrToError)
                        {
                            str = "address = " + addrTo.ToString() + " error";
                        }
                        else
                        {
                            if (crcError)
                            {
                                str = "crc 0x" + crc.ToString("X") + " != 0x" + crcCalc.ToString("X") + " error";
                            }
                            else
                            {
                                str = String.Format("LAN: {0,2:D} --> {1,2:D}\t{2:G}", addrFrom, addrTo, id);
                                switch (id)
                                {
                                    case Message_ID.Data:
                                        // Rebuilds the id for display from payload byte 0, its
                                        // kind, and the index bytes that kind holds; a payload too
                                        // short for them shows as all data.
                                        Data_ID dataID = DevData.Length > 2 && DevData[0] == 0x02 ? new Data_ID(DevData[1], DevData[2])
                                            : DevData.Length > 1 && DevData[0] == 0x01 ? new Data_ID(DevData[1]) : new Data_ID();
                                        str += dataID.IdStr;
                                        break;

                                    case Message_ID.Response:
                                        // Adds the device type name and code, for example
                                        // DVB_SO(110 - 0x6E).
                                        str += (" " + String.Format("{0}({1:D} - 0x{1:X2})", (DeviceType)DevData[0], DevData[0]));
                                        break;
                                }
                            }
                        }
                    }
                }
                return str;
            }
            #endregion

            // Data ID class
            public class Data_ID
            {
                #region Variables
                /// <summary>
                /// Byte 0 is the kind: 0x00 for all data, 0x01 for one index in byte 1, 0x02 for
                /// two indexes in bytes 1 and 2. The array is sent as it stands.
                /// </summary>
                private byte[] id;
                #endregion

                #region Properties

                public int IDlen
                {
                    get
                    {
                        return id.Length;
                    }
                }

                public byte[] IDarray
                {
                    get
                    {
                        return id;
                    }
                }

                public string IdStr
                {
                    get
                    {
                        string str;
                        // Example: kind 0x02 with indexes 1 and 2 shows [1,2]; an unknown kind
                        // shows as all data.
                        switch (id[0])
                        {
                            case 0x01:
                                str = String.Format("(data[{0:D}])", id[1]);
                                break;
                            case 0x02:
                                str = String.Format("[{0:D},{1:D}]", id[1], id[2]);
                                break;
                            default:
                                str = "(all data)";
                                break;
                        }
                        return str;
                    }
                }
                #endregion

                #region Methods
                public Data_ID()
                {
                    id = new byte[1];
                    id[0] = 0x00;
                }

                public Data_ID(byte id)
                {
                    this.id = new byte[2];
                    this.id[0] = 0x01;
                    this.id[1] = id;
                }

                public Data_ID(byte id1, byte id2)
                {
                    id = new byte[3];
                    id[0] = 0x02;
                    id[1] = id1;
                    id[2] = id2;
                }

                public void Clear()
                {
                    // Back to the single all-data byte.
                    id = new byte[1];
                    id[0] = 0x00;
                }

                public static Data_ID NameID()
                {
                    // Index pair 1,1: the device parser reads kind 1 as attributes and slot 1 as
                    // the name.
                    return new Data_ID(0x01, 0x01);
                }

                public static Data_ID SerialID()
                {
                    // Index pair 1,2: attribute slot 2, which the device reads as the serial
                    // number.
                    return new Data_ID(0x01, 0x02);
                }
                #endregion
            }
        }
        #endregion
    }
}
