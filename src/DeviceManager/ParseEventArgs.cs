/*
 * Event data holding an AllData flag and a message, both set once in the constructor.
 */
using System;

namespace DeviceManager
{
    public class ParseEventArgs : EventArgs
    {
        public bool AllData { get; private set; }
        public string Msg { get; private set; }

        public ParseEventArgs(bool allData, string msg)
        {
            AllData = allData;
            Msg = msg;
        }
    }
}
