/*
 * Keeps an in-memory log of byte messages as numbered text lines. Each Parse call bumps a running
 * counter, decodes the byte array as text and appends one line, while HisStr hands out a copy of
 * the lines in order. Clear empties the list and restarts numbering. Any exception inside Parse
 * also calls Clear, so a failure wipes the whole log rather than skipping one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeviceManager
{
    public class History
    {
        #region [=== PROPERTY'S ===]
        private const string HIS_DATE_MASK_STR = "yyyy,MM,dd - HH:mm:ss";
      
        //Пар. быстрой аварии
        private enum E_DEV_AL : byte
        {
            DEV_PAR_AL = 0x00,
            DEV_VIDEO_AL = 0x01,
            DEV_STBY_AL = 0x02,
            DEV_INTRNAL_AL = 0x03,
            DEV_DISC = 0x07,
            DEV_ALARM_PAR = 0x08,
            DEV_ALARM_ADD_PAR = 0x09,
        }
        //Доп. пар. быстрой аварии
        private enum E_SWO_ADD_PAR : byte
        {
            SWO_VIDEO_LOST = 0x00,
            SWO_PWR_LOST = 0x01,
            SWO_TX1_LOST = 0x02,
            SWO_TX2_LOST = 0x03,
        }
        private enum E_SWO_AL : byte
        {
            SWO_TX1_TX2_AL = 0x00,
            SWO_LOCAL_AUTO_AL = 0x01,
            SWO_DISC = 0x07,
            SWO_ALARM_PAR = 0x08,
            SWO_ALARM_ADD_PAR = 0x09,
        }

        private List<string> hisStr;

        private int hisCount;
        public string[] HisStr 
        { 
            // ToArray builds a fresh array on each read, so a caller's snapshot is unaffected by
            // later Parse or Clear calls.
            get { return this.hisStr.ToArray(); } 
        }
        #endregion

        #region [=== CONSTRUCTOR ===]
        public History()
        {
            //Иниц. строки журнала
            this.hisStr = new List<string>();
            this.hisCount = 0;
        }
        #endregion

        #region [=== PUBLIC METHODS ===]
        public void Parse(Host h, byte[] data)
        {
            try
            {
                this.hisCount++;
                // Each line is the number, a tab, then the text decoded as Windows Cyrillic (code
                // page 1251).
                this.hisStr.Add(String.Format("{0:D}\t{1:G}", hisCount,
                    System.Text.Encoding.GetEncoding(1251).GetString(data)));
            }
            catch { this.Clear(); }
        }
        public void Clear()
        {
            this.hisStr.Clear();
            this.hisCount = 0;
        }
        #endregion
    }
}
