using System;
using System.Net;
using ZalveFen;

namespace DeviceManager.PacketRes
{
    /// <summary>
    /// A text setting; Windows-1251 on the wire, the whole record value.
    /// </summary>
    public class TextData
    {
        public string Data = "";
    }

    /// <summary>
    /// The host's settings records, as getData gives them and setData sends them back.
    /// </summary>
    public class HostCfg
    {
        #region [=== FIELDS ===]
        public TextData name = new TextData();
        public IPAddress ip = IPAddress.Any;
        public IPAddress mask = IPAddress.Any;
        public IPAddress gateway = IPAddress.Any;
        public IPAddress dns = IPAddress.Any;
        public ushort udpPort;
        /// <summary>
        /// Index into the host modes (ResourceStrings.HostMode).
        /// </summary>
        public int mode;
        public TextData cmdPass = new TextData();
        public TextData gsmPhone = new TextData();
        /// <summary>
        /// SMS repeat time, minutes.
        /// </summary>
        public byte gsmRepTime;
        public Loader.BIN_LANG smsLang;
        public bool daylight;
        /// <summary>
        /// The host's clock as last reported; null until a valid DateTime record arrives.
        /// </summary>
        public DateTime? dateTime;
        public TextData Smtp = new TextData();
        public TextData Email = new TextData();
        public Host.RS232_Settings rs232 = new Host.RS232_Settings();
        public Host.RstTime Rst = new Host.RstTime();
        #endregion

        #region [=== PROPERTY'S ===]
        public string ConnTypeStr
        {
            get
            {
                string[] modes = ResourceStrings.HostMode.Split(';');
                return (mode >= 0 && mode < modes.Length) ? modes[mode] : mode.ToString();
            }
        }

        public string DnsString
        {
            get { return dns.ToString(); }
        }
        #endregion
    }

    /// <summary>
    /// The host's web server settings.
    /// </summary>
    public class HttpCfg
    {
        public ushort Port;
        public TextData login = new TextData();
        public TextData password = new TextData();
    }

    /// <summary>
    /// The bus devices of the host, in the order of its Nodes record (a node's index is its place).
    /// </summary>
    public class DevCfg
    {
        public TPv3.Device[] nodes = new TPv3.Device[0];
    }

    public class SnmpCfg
    {
        public bool EnableSnmp;
    }
}
