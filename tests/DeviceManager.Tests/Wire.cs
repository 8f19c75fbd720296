using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using ZalveFen;

namespace DeviceManager.Tests
{
    /// <summary>
    /// Host and loader datagrams as Host.cs and Loader.cs read and write them, and the forms' own
    /// private handlers.
    /// </summary>
    internal static class Wire
    {
        // [ParamID][length][value]
        public static byte[] Rec(ParamID id, params byte[] value)
        {
            return new byte[] { (byte)id, (byte)value.Length }.Concat(value).ToArray();
        }

        // [54][Host][MAC][HostMsgID][records]
        public static byte[] Answer(byte[] mac, HostMsgID id, params byte[][] records)
        {
            return new byte[] { 0x54, (byte)TPv3.DeviceType.Host }.Concat(mac).Concat(new byte[] { (byte)id })
                .Concat(records.SelectMany(r => r)).ToArray();
        }

        // The program's header: [54][Server][MAC][HostMsgID]
        public static byte[] Request(byte[] mac, HostMsgID id)
        {
            return new byte[] { 0x54, 0x01 }.Concat(mac).Concat(new byte[] { (byte)id }).ToArray();
        }

        // A host as FormDevices lists it: ParseInfo of its getInfo answer from byte 8 on
        public static Host Listed(byte[] mac, params byte[][] records)
        {
            return Host.ParseInfo(Answer(mac, HostMsgID.getInfo, records).Skip(8).ToArray(), 0x54, TPv3.DeviceType.Host, new PhysicalAddress(mac));
        }

        // A loader's MSG_VER answer: [54 FF][MAC][MSG_VER][index][AppInfo LD2020][key: MAC FF FF]
        public static byte[] LoaderVer(byte[] mac)
        {
            return new byte[] { 0x54, 0xFF }.Concat(mac).Concat(new byte[] { (byte)LdrMsg.MSG_VER, 0, 0, (byte)'L', (byte)'D', 2, 2, 0, 0, 0x3C, 0x30 })
                .Concat(mac).Concat(new byte[] { 0xFF, 0xFF }).ToArray();
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }
    }
}
