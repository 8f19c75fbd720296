using System.Linq;
using System.Reflection;
using ZalveFen;

namespace DeviceManager.Tests
{
    /// <summary>
    /// Host datagrams as ../shared/PROTOCOL.md gives them, and the forms' own private handlers.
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

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }
    }
}
