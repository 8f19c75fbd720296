using System;

namespace DeviceManager
{
    /// <summary>
    /// Both values are set only in the constructor, so handlers cannot change them.
    /// </summary>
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
