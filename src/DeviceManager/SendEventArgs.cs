/*
 * Event data holding a byte array and a message; the array is kept by reference, not copied.
 */
using System;

namespace DeviceManager
{
    public class SendEventArgs : EventArgs
    {
        public byte[] Data { get; private set; }
        public string Msg { get; private set; }

        public SendEventArgs(byte[] bytes, string msg)
        {
            Data = bytes;
            Msg = msg;
        }
    }
}
