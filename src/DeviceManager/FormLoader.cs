/*
 * Writes firmware images to a device over UDP broadcast, one message at a time, waiting for each
 * reply before sending the next. The constructor derives a six-byte key from the device's loader
 * data and hooks ParseMsg into the shared listener. Load then starts either the queued images or a
 * firmware file, and StartWrite prepares each image and sends its first message. Each matching
 * reply to ParseMsg moves sentData to the next step, while timer1 resends the current message when
 * no reply comes within a second. When the queue is empty a reset is sent, compl is set and the
 * form closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ZalveFen;
using System.Security.Cryptography;
using System.Collections.Concurrent;
using System.IO;
using System.Globalization;

namespace DeviceManager
{ 
    public partial class FormLoader : Form
    {
        /// <summary>
        /// One queued image or configuration block: its bytes, the name shown on the label, the
        /// message kind, and the offset in Data where StartWrite writes six bytes, with 0 meaning
        /// no write.
        /// </summary>
        public class AppToSend
        {
            public byte[] Data { get; private set; }
            public string Name { get; private set; }
            public LdrMsg Msg { get; private set; }
            public uint AddrOfMacAddr { get; private set; }

            public AppToSend(byte[] data, string name, LdrMsg msg, uint addrOfMacAddr)
            {
                this.Data = data;
                this.Name = name;
                this.Msg = msg;
                this.AddrOfMacAddr = addrOfMacAddr;
            }
        }

        /// <summary>
        /// Bytes of image per data message; images are padded up to a multiple of this.
        /// </summary>
        const int PAGE_SIZE = 256;
        /// <summary>
        /// A page plus its four-byte checksum word; also the length of key and keyEnc.
        /// </summary>
        const int DATA_SIZE = 260;
        /// <summary>
        /// Loader images are always sent as 0x4000 = 16384 bytes, zero-filled or cut to that size.
        /// </summary>
        const int LDR_LEN = 0x4000;
        /// <summary>
        /// timer1_Tick gives up once errorCount exceeds this, i.e. after 11 counted failures,
        /// timeouts and rejected replies alike.
        /// </summary>
        const byte ERROR_MAX = 10;

        public UdpClient[] UdpTransmArr;
        private IPEndPoint resEp = new IPEndPoint(IPAddress.Any, 0);
        /// <summary>
        /// sentData is one reused message: Mac stays fixed while MsgID, Index and Data change per
        /// step.
        /// </summary>
        private Loader sentData, rcvData;
        /// <summary>
        /// Bytes 0 to 5 are mixed in the constructor, then used by EncodingKey and written into
        /// loader images.
        /// </summary>
        private byte[] ldrKey;

        /// <summary>
        /// Regenerated for each image in StartWrite and sent unchanged as the data of index 1.
        /// </summary>
        private byte[] key = new byte[DATA_SIZE];
        /// <summary>
        /// Reset by StartWrite and by every accepted reply.
        /// </summary>
        private byte errorCount = 0;
        private Queue<AppToSend> appToSend;

        private byte[] dataToSend, keyEnc;
        /// <summary>
        /// Index of the END message of the current image; indexes run from 0 to maxIndex.
        /// </summary>
        private ushort maxIndex;
        /// <summary>
        /// Set just before the reset-and-close path so FormClosing leaves DialogResult alone.
        /// </summary>
        private bool compl = false;
        /// <summary>
        /// Static, so a name picked by double-click is kept for later instances of this form.
        /// </summary>
        private static string fname = "Firmware";

        public FormLoader(CultureInfo ci, FormDevices.LdrObj ldrData, Queue<AppToSend> ats)
        {
            this.UdpTransmArr = ldrData.ucl.ToArray();
            this.sentData = new Loader();
            this.sentData.Mac = ldrData.ldr.Mac;
            this.ldrKey = ldrData.ldr.Data.GetSubArray(0, 8);
            
            byte key1 = this.ldrKey[6];
            byte key2 = this.ldrKey[7];

            // ~ on a byte gives the int -(b+1), so subtracting ~key1 adds key1+1 and adding ~key1
            // subtracts key1+1; & 0xFF keeps Convert.ToByte in range. Example: 0x10 with key1 =
            // 0x05 becomes 0x16.
            this.ldrKey[0] = Convert.ToByte((this.ldrKey[0] - ~key1) & 0xFF);
            this.ldrKey[1] = Convert.ToByte((this.ldrKey[1] + ~key2) & 0xFF);
            this.ldrKey[2] = Convert.ToByte((this.ldrKey[2] - ~key2) & 0xFF);
            this.ldrKey[3] = Convert.ToByte((this.ldrKey[3] + ~key1) & 0xFF);
            this.ldrKey[4] = Convert.ToByte((this.ldrKey[4] + ~key1) & 0xFF);
            this.ldrKey[5] = Convert.ToByte((this.ldrKey[5] - ~key2) & 0xFF);

            this.appToSend = ats;
            InitializeComponent();

            // The shared listener must exist before ReceiveUdpMessages can attach ParseMsg to it.
            if (FormMain.UdpListener == null)
              FormMain.InitListener();
            ReceiveUdpMessages();
        }

        private void SendUdpMsg()
        {
            byte[] data = sentData.GetBytes();
            foreach (UdpClient udp in UdpTransmArr)
            {
                // A failed send on one client is ignored so the others still send; the timer then
                // retries.
                try
                {
                    udp.Send(data, data.Length, new IPEndPoint(IPAddress.Broadcast, FormMain.UDPport));
                }
                catch { }
            }
            // A reset starts no timer, so nothing resends it after the form closes.
            if (sentData.MsgID != LdrMsg.MSG_RST)
                timer1.Start();
        }

        private void ReceiveUdpMessages()
        {
            // Without the listener or its state no reply reaches ParseMsg; under the lock the
            // handler and info are replaced together.
            if ((FormMain.UdpListener != null) && (FormMain.connState != null))
                lock (FormMain.connState)
                {
                    FormMain.connState.Parse = new FormMain.ParseHandeler(ParseMsg);
                    FormMain.connState.info = "Loader";
                }
        }

        private void ParseMsg(byte[] data)
        {
            // The call is re-run synchronously on the UI thread, since it touches the timer, the
            // progress bar and sentData.
            if (this.InvokeRequired)
            {
                FormMain.ParseHandeler ph = new FormMain.ParseHandeler(ParseMsg);
                this.Invoke(ph, new object[] { data });
                return;
            }

            // Any reply cancels the pending retry; the SendUdpMsg at the end starts it again.
            timer1.Stop();

            try
            {
                rcvData = new Loader(data);
                // A reply counts only if it echoes this MAC, index and message kind with 0x01 as
                // first data byte; anything else counts a failure and the same message goes out
                // again.
                if (rcvData.Mac.Equals(sentData.Mac) && rcvData.Index == sentData.Index && rcvData.MsgID == sentData.MsgID && rcvData.Data[0] == 0x01)
                {
                    // A configuration block is one message, so its acknowledgement finishes it
                    // without stepping the index.
                    if (sentData.MsgID == LdrMsg.MSG_SAVE_CONF)
                    {
                        if (appToSend.Count > 0)
                            StartWrite();
                        else
                        {
                            sentData.MsgID = LdrMsg.MSG_RST;
                            sentData.Data = null;
                            SendUdpMsg();
                            compl = true;
                            Close();
                        }
                        return;
                    }
                    // For n pages: index 0 = page 0, 1 = key, 2..n = pages 1..n-1, n+1 = maxIndex
                    // = END. Example: 600 bytes give 3 pages and maxIndex 4; the acknowledged 4
                    // makes Index 5 and ends the image.
                    sentData.Index++;
                    progressBarLdr.PerformStep();
                    progressBarLdr.Update();
                    if (sentData.Index > maxIndex)
                    {
                        if (appToSend.Count > 0)
                            StartWrite();
                        else
                        {
                            sentData.MsgID = LdrMsg.MSG_RST;
                            sentData.Data = null;
                            SendUdpMsg();
                            compl = true;
                            Close();
                        }
                        return;
                    }
                    else if (sentData.Index == maxIndex)
                    {
                        // The last message switches to the END kind of the same image type and
                        // carries no data.
                        if (sentData.MsgID == LdrMsg.MSG_APP)
                            sentData.MsgID = LdrMsg.MSG_APP_END;
                        else if (sentData.MsgID == LdrMsg.MSG_LDR)
                            sentData.MsgID = LdrMsg.MSG_LDR_END;
                        sentData.Data = null;
                    }
                    else if (sentData.Index == 1)
                        sentData.Data = key;
                    else
                        sentData.Data = EncodingBuff(CalcSum(dataToSend.GetSubArray((sentData.Index - 1) * PAGE_SIZE, PAGE_SIZE)), sentData.Index);
                    errorCount = 0;
                }
                else
                    errorCount++;
            }
            catch (Exception ex)
            {
                // A reply that cannot be parsed or compared is shown and counted; the same message
                // is then resent.
                MessageBox.Show(ex.Message);
                errorCount++;
            }
            // The next message, or the same one again. The branches that start the next image or
            // send the reset have sent it already and return before this.
            SendUdpMsg();
        }

        /// <summary>
        /// Only when FormMain.loadFromFile is set, no image has been prepared in this form, and a
        /// file is chosen.
        /// </summary>
        private void labelApp_DoubleClick(object sender, EventArgs e)
        {
            if (!FormMain.loadFromFile || dataToSend != null || openFileDialog1.ShowDialog() != DialogResult.OK)
                return;
            // Watching is paused during the write and, if a watcher exists, aimed afterwards at
            // exactly the chosen file.
            if (FormMain.fsw != null)
                FormMain.fsw.EnableRaisingEvents = false;
            fname = Path.GetFileName(openFileDialog1.FileName);
            WriteFirmwareFile(openFileDialog1.FileName);
            if (FormMain.fsw == null)
                return;
            FormMain.fswPath = openFileDialog1.FileName;
            FileInfo fi = new FileInfo(FormMain.fswPath);
            FormMain.fsw.Path = fi.DirectoryName;
            FormMain.fsw.Filter = fi.Name;
            FormMain.fsw.EnableRaisingEvents = true;
        }

        /// <summary>
        /// A path containing "ArmLoader" makes a loader image, any other an application image;
        /// either way the queue is replaced by this one image with no write offset and sending
        /// starts at once.
        /// </summary>
        private void WriteFirmwareFile(string path)
        {
            LdrMsg msg;
            FileStream fs;
            if (path.IndexOf("ArmLoader") >= 0)
            {
                // The loader image is sent LDR_LEN bytes long; the file itself is only read.
                fs = File.OpenRead(path);
                msg = LdrMsg.MSG_LDR;
            }
            else
            {
                fs = File.OpenRead(path);
                msg = LdrMsg.MSG_APP;
            }

            // Example: a 10000-byte loader file fills the first 10000 bytes and the rest stays 0;
            // an application buffer is exactly the file length.
            byte[] data = new byte[msg == LdrMsg.MSG_LDR ? LDR_LEN : fs.Length];
            fs.Read(data, 0, (int)Math.Min(fs.Length, data.Length));
            fs.Close();
            appToSend = new Queue<AppToSend>();
            appToSend.Enqueue(new AppToSend(data, fname, msg, 0x00));
            StartWrite();
        }

        /// <summary>
        /// With a null or empty queue nothing is sent and no timer runs.
        /// </summary>
        private void StartWrite()
        {
            errorCount = 0;
            AppToSend ats = null;
            if (appToSend != null && appToSend.Count > 0)
            {
                ats = appToSend.Dequeue();
                labelApp.Text = ats.Name;
                if (ats.Msg != LdrMsg.MSG_SAVE_CONF)
                {
                    // appData is the queued array itself, so the six bytes below are written into
                    // the entry's Data.
                    byte[] appData = ats.Data;
                    if (ats.Msg == LdrMsg.MSG_APP)
                    {
                        if (ats.AddrOfMacAddr != 0)
                        {
                            byte[] bMac = this.sentData.Mac.GetAddressBytes();
                            for (int i = 0; i < 6; i++)
                                appData[ats.AddrOfMacAddr + i] = bMac[i];
                        }
                    }
                    else if (ats.Msg == LdrMsg.MSG_LDR)
                    {
                        if (ats.AddrOfMacAddr != 0)
                        {
                            for (int i = 0; i < 6; i++)
                                appData[ats.AddrOfMacAddr + i] = this.ldrKey[i];
                        }
                    }
                

                    // Page count rounded up; Convert.ToUInt16 throws OverflowException past 65535
                    // pages.
                    maxIndex = Convert.ToUInt16(appData.Length / PAGE_SIZE);
                    if ((appData.Length % PAGE_SIZE) > 0) maxIndex++;
                    int dtSize = maxIndex * PAGE_SIZE;
                    dataToSend = new byte[dtSize];
                    Array.Copy(appData, dataToSend, appData.Length);
                    // keyEnc must be rebuilt from the new key before any page reaches
                    // EncodingBuff.
                    Loader.rng.GetBytes(key);
                    keyEnc = EncodingKey(key);
                    // One extra index for the key message, so maxIndex = pages + 1.
                    maxIndex++;

                    // Padding is random bytes from 1 to 255.
                    Random rnd = new Random();
                    for (int i = appData.Length; i < dtSize; i++)
                        dataToSend[i] = (byte)rnd.Next(1, 0x100);

                    sentData.Data = EncodingBuff(CalcSum(dataToSend.GetSubArray(0, PAGE_SIZE)), 0);
                }
                else
                {
                    // Configuration data goes unchanged in one message at index 0; maxIndex 1 only
                    // sizes the progress bar.
                    sentData.Data = ats.Data;
                    maxIndex = 1;
                }

                sentData.Index = 0;
                sentData.MsgID = ats.Msg;
                // Each accepted reply steps the bar by one up to maxIndex.
                progressBarLdr.Minimum = 1;
                progressBarLdr.Maximum = maxIndex;
                progressBarLdr.Value = 1;
                progressBarLdr.Step = 1;
                progressBarLdr.Visible = true;
                SendUdpMsg();
            }
        }

        /// <summary>
        /// Appends a word whose high half is a random value r and low half is sum - r - 1 mod
        /// 65536, so sum = low + high + 1. Example: sum 0x1234, r 0x0010 give 0x00101223. A page of
        /// 256 bytes sums to at most 65280, so it never wraps.
        /// </summary>
        private byte[] CalcSum(byte[] data)
        {
            List<byte> res = new List<byte>();
            ushort sum = 0;
            foreach (byte b in data)
                sum += b;

            byte[] arrb = new byte[2];
            Loader.rng.GetBytes(arrb);
            ushort rnd = BitConverter.ToUInt16(arrb, 0);
            uint crcSum = (uint)(sum + (~rnd)) & 0xFFFF;
            crcSum |= ((uint)rnd << 16);


            res.AddRange(data);
            res.AddRange(BitConverter.GetBytes(crcSum));
            return res.ToArray();
        }

        /// <summary>
        /// Takes the word ldrKey[3]:ldrKey[2]:ldrKey[5]:ldrKey[4], high byte first; each of the 65
        /// input words gets it added if odd-numbered or subtracted if even, modulo 2^32, and is
        /// then inverted.
        /// </summary>
        private byte[] EncodingKey(byte[] data)
        {
            uint key = ((uint)ldrKey[3] << 24) | ((uint)ldrKey[2] << 16) |
                      ((uint)ldrKey[5] << 8) | ((uint)ldrKey[4]);
            List<byte> result = new List<byte>();
            uint buff;
            for (int i = 0; i < (DATA_SIZE / 4); i++)
            {
                buff = BitConverter.ToUInt32(data, i * 4);

                if ((i % 2) > 0)  //For odd values
                    buff = Convert.ToUInt32((buff + key) & 0xFFFFFFFF);
                else
                    buff = Convert.ToUInt32((buff - key) & 0xFFFFFFFF);
                buff = ~buff;
                result.AddRange(BitConverter.GetBytes(buff));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Each of the 64 page words from CalcSum is inverted and combined with a keyEnc word by
        /// one of four operations chosen by index % 4; the checksum word is only reduced by keyEnc
        /// word 64.
        /// </summary>
        private byte[] EncodingBuff(byte[] data, int index)
        { 
            List<byte> res = new List<byte>();
            uint buffKey, buffData;
            // Key words start at index*4 modulo 64 and wrap within words 0..63. Example: index 2
            // starts at word 8, so page words 56..63 use key words 0..7; index 17 starts at 68 &
            // 63 = 4.
            int indexE = Convert.ToByte((index * 4) & 0x3F); 
            for (int i = 0; i < PAGE_SIZE / 4; i++)
            {
                indexE = indexE & 0x3f;
                buffKey = BitConverter.ToUInt32(keyEnc, indexE * 4);
                buffData = BitConverter.ToUInt32(data, i * 4);

                buffData = ~buffData;
                // For uint, x - ~k equals x + k + 1 and x + ~k equals x - k - 1, modulo 2^32.
                switch (index % 4)
                {
                    case 0:
                        buffData = Convert.ToUInt32((buffData - (~buffKey)) & 0xFFFFFFFF);
                        break;
                    case 1:
                        buffData = Convert.ToUInt32((buffData + buffKey) & 0xFFFFFFFF);
                        break;
                    case 2:
                        buffData = Convert.ToUInt32((buffData + (~buffKey)) & 0xFFFFFFFF);                    
                        break;
                    case 3:
                        buffData = Convert.ToUInt32((buffData - buffKey) & 0xFFFFFFFF);
                        break;
                }
                res.AddRange(BitConverter.GetBytes(buffData));
                indexE++;
            }

            buffKey = BitConverter.ToUInt32(keyEnc, PAGE_SIZE);
            buffData = BitConverter.ToUInt32(data, PAGE_SIZE);
            buffData = Convert.ToUInt32((buffData - buffKey) & 0xFFFFFFFF);
            res.AddRange(BitConverter.GetBytes(buffData));
            return res.ToArray();

        }

        /// <summary>
        /// Runs when a second passes without a reply: past ERROR_MAX failures the form closes,
        /// otherwise a failure is counted and the current message resent.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (!timer1.Enabled)
                return;
            
            timer1.Stop();
            if (errorCount > ERROR_MAX)
            {
                Close("Write error !\r\n");
                return;
            }
            errorCount++;
            SendUdpMsg();
    }

        private void Close(string msg)
        {
            timer1.Stop();
            timer1.Enabled = false;
            Close();
        }

        /// <summary>
        /// Any close before the final reset, by the user or by timer1_Tick, reports Abort.
        /// </summary>
        private void FormLoader_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!compl)
                this.DialogResult = DialogResult.Abort;
            timer1.Stop();
        }

        /// <summary>
        /// Blocks the UI thread for half a second, then writes FormMain.fswPath if no queue was
        /// passed, updates are on and the file exists, otherwise starts the passed queue.
        /// </summary>
        private void FormLoader_Load(object sender, EventArgs e)
        {
            Thread.Sleep(500);
            if (appToSend == null && FormMain.updateFile && File.Exists(FormMain.fswPath))
            {
                WriteFirmwareFile(FormMain.fswPath);               
            }
            else
                StartWrite();
        }
    }
}
