/*
 * Builds and parses packets for a device bootloader and unpacks firmware files sent through it. A
 * Loader is either created empty with the fixed protocol id and filled in before GetBytes
 * serializes it, or parsed from a message byte array, where an MSG_VER message also carries an
 * 8-byte AppInfo. BtpHeader takes a firmware file whose first 128 bytes are a key, unscrambles the
 * length-prefixed header to get AppInfo and optional configuration address and length, and
 * GetBinData later unscrambles the image that follows. GetLoaderKey and BE_TO_LE are static
 * helpers for key blocks and byte-order swaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZalveFen;
using System.Net.NetworkInformation;
using System.IO;
using DeviceManager.Properties;
using System.Security.Cryptography;

namespace DeviceManager
{
    public class Loader
    {
        /// <summary>
        /// Sent as the first two bytes of packets built by the parameterless constructor; BE_TO_LE
        /// swaps it so that on a little-endian machine it goes out high byte first.
        /// </summary>
        public const ushort TP_LOADER_ID = 0x54FF;

        public enum CPU_TYPE : byte
        {
            ATMega16 = 0,
            ATMega128,
            AT91SAM7X
        }

        public enum BIN_LANG : byte
        {
            Default = 0,
            English,
            Russian
        }

        public class AppInfo
        {
            /// <summary>
            /// Maps a TypeVersion byte to a display name for "CP" images, filled once from the
            /// cpuNames resource with one "number,name" pair per line.
            /// </summary>
            private static Dictionary<byte, string> cpuNames;

            public string HostType { get; private set; }
            public CPU_TYPE Cpu { get; private set; }
            public byte Version { get; private set; }
            public byte TypeVersion { get; private set; }
            public BIN_LANG Language { get; private set; }
            public ushort DayOfYear { get; private set; }
            public byte Year { get; private set; }

            static AppInfo()
            {
                // A bad number, a missing comma or a duplicate key is swallowed, leaving only the
                // entries read before it.
                try
                {
                    cpuNames = new Dictionary<byte, string>();

                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(Resources.cpuNames));
                    StreamReader sr = new StreamReader(ms);
                    string buf = "";
                    int i = 0;
                    while (!sr.EndOfStream)
                    {
                        buf = sr.ReadLine();
                        // Lines of two characters or fewer, such as blank ones, are skipped.
                        if (buf.Length > 2)
                        {
                            i = buf.IndexOf(',');
                            cpuNames.Add(Byte.Parse(buf.Substring(0, i)), buf.Substring(i+1));
                        }

                    }
                }
                catch { }
            }

            /// <summary>
            /// Needs at least 8 bytes: two ASCII host-type characters, four single-byte fields,
            /// then a 16-bit date word in machine byte order whose low 9 bits are the day and upper
            /// 7 bits the year; for example 0x3064 gives day 100 and year 24.
            /// </summary>
            public AppInfo(byte[] bytes)
            {
                int i = 0;
                HostType = Encoding.ASCII.GetString(bytes, i, 2);
                i += 2;
                Cpu = (CPU_TYPE)(bytes[i++]);
                Version = bytes[i++];
                TypeVersion = bytes[i++];
                Language = (BIN_LANG)(bytes[i++]);
                ushort ver = BitConverter.ToUInt16(bytes, i);
                i += 2;
                DayOfYear = Convert.ToUInt16(ver & 0x1ff);
                Year = Convert.ToByte(ver >> 9);
            }

            /// <summary>
            /// Compares every field except the build date, so two builds of the same variant made
            /// on different days still match.
            /// </summary>
            public bool CompareHeader(AppInfo av)
            {
                if (av == null)
                    return false;

                if (Cpu != av.Cpu 
                    || Version != av.Version
                    || HostType != av.HostType
                    || TypeVersion != av.TypeVersion 
                    || Language != av.Language)
                {
                    return false;
                }

                return true;
            }

            public override string ToString()
            {
                string _descr = "";

                switch (HostType)
                {
                    case "HC":
                        _descr += "Host Controller ";
                        break;
                    case "LD":
                        _descr += "Loader ";
                        break;
                    case "MD":
                        _descr += "DVB Modulator ";
                        break;
                    case "CP":
                        // An unknown TypeVersion falls back to the entry under key 0, which must
                        // be in the resource or the lookup throws.
                        if (!cpuNames.ContainsKey(TypeVersion))
                            _descr += cpuNames[0x00];
                        else
                            _descr += cpuNames[TypeVersion];
                        _descr += " (" + Language + ") ";
                        break;
                }

                // Enums formatted with D print as numbers, unlike the name added above; for
                // example HC, AT91SAM7X, version 3, type 1, English, day 100, year 24 gives "Host
                // Controller ver. HC2031(1)-100/24".
                _descr += String.Format("ver. {0:G}{1:D}{2:D2}{3:D}({4:D})-{5:D}/{6:D}",
                            HostType, Cpu, Version, TypeVersion, Language, DayOfYear, Year);

                return _descr;
            }
        }

        public class BtpHeader
        {
            private const int KEY_LEN = 128;

            private int len;
            private int binOffset;
            private Byte[] data;

            public AppInfo Info { get; private set; }

            public UInt32 ConfAddr { get; private set; }
            public UInt32 ConfLen { get; private set; }

            public string Comment { get; private set; }

            public BtpHeader(Byte[] data, string comment)
            {
                // Exceptions are swallowed, so a short or malformed file gives an object whose
                // Info or configuration fields stay at their defaults.
                try
                {
                    Comment = comment;
                    this.data = data;

                    // File layout is a 128-byte key, a 4-byte header length len, len header bytes,
                    // then the image. The length word is unscrambled alone first to learn len,
                    // then the length word plus header are taken again and unscrambled from the
                    // same key offset 0.
                    int i = 4;
                    Byte[] key = data.GetSubArray(0, KEY_LEN);
                    Byte[] hd = data.GetSubArray(KEY_LEN, i);
                    Decode(hd, key, 0);

                    len = BitConverter.ToInt32(hd, 0);
                    binOffset = len + 4 + KEY_LEN;

                    hd = data.GetSubArray(KEY_LEN, i + len);
                    Decode(hd, key, 0);

                    Info = new AppInfo(hd.GetSubArray(i, 8));
                    i += 8;

                    // l counts header bytes after AppInfo, so len 8 leaves ConfAddr and ConfLen at
                    // 0, len 12 sets only ConfAddr, and len 16 sets both.
                    int l = len + 4 - i;
                    if (l >= 4)
                    {
                        ConfAddr = BitConverter.ToUInt32(hd, i);
                        i += 4;
                        l -= 4;
                    }
                    if (l >= 4)
                    {
                        ConfLen = BitConverter.ToUInt32(hd, i);
                        i += 4;
                        l -= 4;
                    }
                }
                catch { }
            }

            /// <summary>
            /// Loader images ("LD") start the key walk from key byte 2, all others from key byte 1,
            /// so the same key yields different streams.
            /// </summary>
            public Byte[] GetBinData()
            {
                Byte[] key = data.GetSubArray(0, KEY_LEN);
                Byte[] bin = data.GetSubArray(binOffset);

                if (Info.HostType != "LD")
                    Decode(bin, key, 1);
                else
                    Decode(bin, key, 2);
                    
                return bin;
            }

            /// <summary>
            /// Works in place. The start index is key[keyOffset] masked by key.Length-1, which
            /// relies on a power-of-two key length; with 128 a key byte of 200 gives ik 72, so key
            /// bytes are used from 73 on, wrapping to 0.
            /// </summary>
            private static void Decode(Byte[] data, Byte[] key, int keyOffset)
            {
                int ik = (key[keyOffset] & (key.Length-1));
                int i = 0;
                int j = ik + 1;

                while (i < data.Length)
                {
                    if (j >= key.Length)
                        j = 0;

                    // Positions cycle through add, subtract the complement, add the complement,
                    // subtract; + and - bind tighter than &, so the whole result is taken mod 256,
                    // as in 250 + 10 giving 4.
                    switch (i % 4)
                    {
                        case 0:
                            data[i] = Convert.ToByte(data[i] + key[j] & 0xff);
                            break;
                        case 1:
                            data[i] = Convert.ToByte(data[i] - ~key[j] & 0xff);
                            break;
                        case 2:
                            data[i] = Convert.ToByte(data[i] + ~key[j] & 0xff);
                            break;
                        case 3:
                            data[i] = Convert.ToByte(data[i] - key[j] & 0xff);
                            break;
                    }

                    // Each time j reaches ik, that key byte is used once more, then ik moves on
                    // and j skips ahead.
                    if (ik == j)
                    {
                        ik++;
                        if (ik >= key.Length)
                            ik = 0;
                        j++;
                    }

                    i++;
                    j++;
                }
            }
        }

        public ushort TpID { get; private set; }
        public PhysicalAddress Mac { get; set; }
        public LdrMsg MsgID { get; set; }
        public ushort Index { get; set; }
        public Byte[] Data { get; set; }
        public AppInfo Info { get; private set; }

        /// <summary>
        /// PhysicalAddress.ToString gives 12 hex digits such as 001122334455; inserting colons from
        /// the right leftward keeps earlier indices valid, giving 00:11:22:33:44:55.
        /// </summary>
        public string MacString
        {
            get
            {
                string _str = Mac.ToString();
                for (int i = _str.Length - 2; i > 0; i -= 2)
                    _str = _str.Insert(i, ":");
                return _str;
            }
        }

        public Loader()
        {
            TpID = TP_LOADER_ID;
        }

        /// <summary>
        /// Needs at least 11 bytes. TpID is read high byte first, but Index is read in machine
        /// order without a swap; any bytes left after the header, and after AppInfo for MSG_VER,
        /// become Data, which stays null when none remain.
        /// </summary>
        public Loader(Byte[] msg)
        {
            int i = 0;
            TpID = (ushort)BE_TO_LE(BitConverter.ToUInt16(msg, i));
            i += 2;
            Mac = new PhysicalAddress(msg.GetSubArray(i, 6));
            i += 6;
            MsgID = (LdrMsg)msg[i++];
            Index = BitConverter.ToUInt16(msg, i);
            i += 2;

            if (MsgID == LdrMsg.MSG_VER)
            {
                Info = new AppInfo(msg.GetSubArray(i, 8));
                i += 8;
            }

            if (msg.Length > i)
            {
                Data = msg.GetSubArray(i);
            }
        }


        /// <summary>
        /// Mirrors the parsing constructor but never writes an AppInfo; Mac must be set, and empty
        /// or null Data adds nothing.
        /// </summary>
        public Byte[] GetBytes()
        {
            List<Byte> _msg = new List<byte>();

            _msg.AddRange(BitConverter.GetBytes((ushort)BE_TO_LE(TpID)));
            _msg.AddRange(Mac.GetAddressBytes());

            _msg.Add((byte)MsgID);
            _msg.AddRange(BitConverter.GetBytes(Index));
            if (Data != null && Data.Length > 0)
            {
                _msg.AddRange(Data);
            }

            return _msg.ToArray();
        }

        public static RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

        /// <summary>
        /// key2 is changed in place and may hold at most 16 bytes, since key1 and key3 are indexed
        /// in step with it. Each byte becomes (k3 - k2 + k1) mod 256, because ~a equals -a-1; for
        /// example k2 5, k3 20, k1 1 gives 16. A 16-byte key2 yields 48 bytes: key1, mixed key2,
        /// key3.
        /// </summary>
        public static Byte[] GetLoaderKey(Byte[] key2)
        {
            Byte[] key1 = new Byte[16];
            Byte[] key3 = new Byte[16];
            rng.GetBytes(key1);
            rng.GetBytes(key3);

            for (int i = 0; i < key2.Length; i++)
            {
                key2[i] = Convert.ToByte((~key2[i] - ~key3[i] + key1[i]) & 0xff);
            }

            List<byte> _key = new List<byte>();
            _key.AddRange(key1);
            _key.AddRange(key2);
            _key.AddRange(key3);

            return _key.ToArray();
        }


        /// <summary>
        /// Only boxed ushort and uint are swapped, for example 0x54FF to 0xFF54 and 0x11223344 to
        /// 0x44332211; any other type, including int, returns null.
        /// </summary>
        public static object BE_TO_LE(object val)
        {
            object ret_val = null;

            if (val.GetType() == typeof(UInt16))
            {
                ushort _val = (ushort)val;
                ret_val = Convert.ToUInt16(((_val << 8) & 0xff00) | ((_val >> 8) & 0x00ff));
            }
            else if (val.GetType() == typeof(UInt32))
            {
                uint _val = (uint)val;
                ret_val = ((_val & 0x000000ff) << 24) |
                            ((_val & 0x0000ff00) << 8) |
                            ((_val >> 8) & 0x0000ff00) |
                            ((_val >> 24) & 0x000000ff);
            }

            return ret_val;
        }


    }
}
