using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace ZalveFen
{
    // TPv3 --> Transport Protocol ver.3 helper class
    public static partial class TPv3
    {
        #region Constants

        // Current TP version
        private const byte MSG_VER = 0x81;

        // Const address lan
        private const byte HOST_LAN = 0x01;
        #endregion

        #region Variables
        // Map of JSON device description files
        public static Dictionary<byte, DeviceJson> deviceConst;

        #endregion

        #region Methods
        /// <summary>
        /// Must run before any Device is built or any parameter lookup is made; until then
        /// deviceConst is null.
        /// </summary>
        public static void Init()
        {
            // read device descriptions
            deviceConst = DeviceJson.ReadDevJson();
        }

        /// <summary>
        /// A range that runs past the end is clipped to the bytes that remain, and null is returned
        /// when offset is at or past the end.
        /// </summary>
        public static byte[] GetSubArray(this byte[] data, int offset, int len)
        {
            if (offset + len > data.Length)
            {
                if (offset >= data.Length)
                {
                    return null;
                }

                len = data.Length - offset;
            }

            byte[] subArray = new byte[len];
            Array.Copy(data, offset, subArray, 0, len);
            return subArray;
        }

        public static byte[] GetSubArray(this byte[] data, int offset)
        {
            if (offset >= data.Length)
            {
                return null;
            }
            int len = data.Length - offset;
            byte[] subArray = new byte[len];
            Array.Copy(data, offset, subArray, 0, len);
            return subArray;
        }

        public static string Get1251string(byte[] data, int offset)
        {
            // The leading count is one more than the number of text bytes, matching NameBytes, so
            // 03 'P' 'A' decodes to "PA". A count of 0 gives an empty string.
            int len = data[offset++];
            if (len > 0)
            {
                len--;
            }
            return Encoding.GetEncoding(1251).GetString(data, offset, len);
        }

        /// <summary>
        /// Each byte becomes two hex digits and a space, so {0x01, 0xFE} gives "01 FE " with a
        /// trailing space.
        /// </summary>
        public static string BytesToStr(byte[] data)
        {
            string str = "";
            foreach (byte b in data)
            {
                str += (b.ToString("X2") + " ");
            }
            return str;
        }

        public static DeviceJson.NameUnit[] GetDevParConstStr(byte type)
        {
            // An unknown type, or a map that is not yet loaded, yields null instead of an
            // exception.
            try
            {
                return deviceConst[type].parameter;
            }
            catch
            {
            }
            return null;
        }
        #endregion
    }
}
