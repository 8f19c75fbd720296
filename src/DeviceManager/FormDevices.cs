/*
 * Lists devices that answer a UDP broadcast, plus the local serial ports, in a grid so the user
 * can pick one; the chosen entry is left in currObj. CreateConnList drives each scan: it locks the
 * buttons, clears the grid and objList, opens one UdpClient per usable IPv4 interface, points the
 * shared FormMain.connState parser at ParseMsg, broadcasts a discovery request, and starts a
 * thread that adds serial ports and then unlocks the buttons. ParseMsg runs on the UI thread for
 * each reply and appends a SelObj or LdrObj, while serial ports are appended as plain strings. The
 * loader flag set in the constructor picks the request format and limits the form to loader
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ZalveFen;

namespace DeviceManager
{
    public partial class FormDevices : Form
    {
        /// <summary>
        /// Entry for a device that answered with host info: the Host parsed from its reply and the
        /// UdpClient list that was current when it was found.
        /// </summary>
        public class SelObj
        {
            public List<UdpClient> ucl;
            public Host host;
        }
        /// <summary>
        /// Entry for a device answering with a Loader message, holding that message and the
        /// UdpClient list that was current when it was found.
        /// </summary>
        public class LdrObj
        {
            public List<UdpClient> ucl;
            public Loader ldr;
        }
        /// <summary>
        /// Holds SelObj, LdrObj or port-name string entries in the same order as the grid rows, so
        /// a row index can be used as an objList index.
        /// </summary>
        List<Object> objList = new List<Object>();
        IPEndPoint resEp = new IPEndPoint(IPAddress.Any, 0);
        /// <summary>
        /// When true, the scan broadcasts a Loader version request, ParseMsg accepts only Loader
        /// replies and no serial ports are listed.
        /// </summary>
        bool loader;

        public FormDevices(CultureInfo ci, bool loader)
        {
            this.loader = loader;
            // The UI culture is set before InitializeComponent because the ApplyResources calls
            // there look up resources for the current UI culture.
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            InitializeComponent();
            // Replies reach ParseMsg only through the shared listener and FormMain.connState, so
            // the listener is created here if it does not exist yet.
            if (FormMain.UdpListener == null) FormMain.InitListener();
            CreateConnList();
        }

        private void FormDevices_FormClosing(object sender, FormClosingEventArgs e)
        {
            Dispose(true);
        }

        /// <summary>
        /// Binds one broadcast-enabled UdpClient to the first IPv4 unicast address of each
        /// interface that is up, not loopback and supports IPv4; port 0 lets the system choose a
        /// free port. A failed bind is shown in a message box and the next address of that
        /// interface is tried.
        /// </summary>
        private List<UdpClient> CreateUdpList()
        {
            List<UdpClient> ucl = new List<UdpClient>();
            NetworkInterface[] allIfs = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface netIf in allIfs)
            {
                if ((netIf.OperationalStatus == OperationalStatus.Up) &&
                    (netIf.NetworkInterfaceType != NetworkInterfaceType.Loopback) &&
                    (netIf.Supports(NetworkInterfaceComponent.IPv4)))
                {
                    UnicastIPAddressInformationCollection uniCast = netIf.GetIPProperties().UnicastAddresses;
                    foreach (UnicastIPAddressInformation uni in uniCast)
                    {
                        try
                        {
                            if (uni.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                UdpClient uc = new UdpClient(new IPEndPoint(uni.Address, 0));
                                uc.MulticastLoopback = false;
                                uc.DontFragment = true;
                                uc.EnableBroadcast = true;
                                ucl.Add(uc);
                                // On an OS whose major version is below 6 the list ends after the
                                // first bound client, so only one interface is used there.
                                if (Environment.OSVersion.Version.Major < 6) return ucl;
                                // Only one address per interface is bound.
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
            }
            return ucl;

        }

        /// <summary>
        /// Also runs from the Refresh button: the previous clients are closed before new ones are
        /// bound, and the grid and objList are cleared together so they stay aligned.
        /// </summary>
        public void CreateConnList()
        {
            // Shows the progress bar and disables all three buttons until AddSerialConnnection
            // calls PrStop(true).
            PrStop(false);
            dataGridViewDev.Rows.Clear();
            objList.Clear();
            if (udpConnList != null)
            {
                foreach (UdpClient u in udpConnList)
                {
                    u.Close();
                }
            }
            udpConnList = CreateUdpList();
            ReceiveUdpMessages();
            // ParseMsg is registered before the request goes out, so replies arriving right after
            // the send are not missed.
            SendUdpMsg();
            {
                // Serial ports are added on a separate thread so its one-second wait does not
                // block the UI thread.
                ThreadStart ts = new ThreadStart(AddSerialConnnection);
                Thread t = new Thread(ts);
                t.Start();
            }
        }

        /// <summary>
        /// Broadcasts a discovery request from each bound client to FormMain.UDPport; a send
        /// failure on one client is ignored so the others still send.
        /// </summary>
        private void SendUdpMsg()
        {
            foreach (UdpClient u in udpConnList)
            {
                try
                {
                    if (loader)
                    {
                        Loader ldr = new Loader();
                        // The request carries index 0, the broadcast MAC ff:ff:ff:ff:ff:ff and the
                        // MSG_VER message ID.
                        ldr.Index = 0;
                        ldr.Mac = new PhysicalAddress(new byte[] { 255, 255, 255, 255, 255, 255 });
                        ldr.MsgID = LdrMsg.MSG_VER;
                        byte[] bb = ldr.GetBytes();
                        u.Send(bb, bb.Length, new IPEndPoint(IPAddress.Broadcast, FormMain.UDPport));
                    }
                    else
                    {
                        // Host request: byte 0 is the protocol version, byte 1 is 0x01, then seven
                        // 0xFF bytes; one packet is sent per value in Host.TP_VER, so two versions
                        // give two packets per client.
                        byte[] bb = { 0, 0x01, 255, 255, 255, 255, 255, 255, 255 };
                        foreach (byte b in Host.TP_VER)
                        {
                            bb[0] = b;
                            u.Send(bb, bb.Length, new IPEndPoint(IPAddress.Broadcast, FormMain.UDPport));
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Receives nothing itself: it points the shared listener state's Parse callback at
        /// ParseMsg, under a lock on connState, and labels it "Devices".
        /// </summary>
        private void ReceiveUdpMessages()
        {
            if (FormMain.UdpListener != null)
            {
                if (FormMain.connState != null)
                {
                    lock (FormMain.connState)
                    {
                        FormMain.connState.Parse = ParseMsg;
                        FormMain.connState.info = "Devices";
                    }
                }
            }
        }
        private delegate void ProgBarCall(bool stop);

        /// <summary>
        /// Called by the shared listener, possibly off the UI thread; it re-invokes itself on the
        /// UI thread so objList and the grid change only there and stay aligned. A reply whose MAC
        /// is already listed is dropped.
        /// </summary>
        private void ParseMsg(byte[] data)
        {
            if (this.InvokeRequired)
            {
                FormMain.ParseHandeler hd = new FormMain.ParseHandeler(ParseMsg);
                this.Invoke(hd, new object[] { data });
                return;
            }
            if (data != null)
            {
                if (loader)
                {
                    try
                    {
                        Loader ldr = new Loader(data);
                        if (ldr.MsgID == LdrMsg.MSG_VER)
                        {
                            foreach (LdrObj lo in objList)
                            {
                                if (lo.ldr.Mac.Equals(ldr.Mac)) return;
                            }
                            LdrObj obj = new LdrObj();
                            obj.ucl = udpConnList;
                            obj.ldr = ldr;
                            objList.Add(obj);
                            dataGridViewDev.Rows.Add(new object[] { ldr.MacString, ldr.Info != null ? ldr.Info.ToString() : "" });
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("FormDevices: Loader error" + "\r\n" + ex.Message);
                    }
                    return;
                }
                // Packets whose first byte is not a known protocol version are ignored. Layout
                // used below: byte 1 is a device type or 255, bytes 2 to 7 the MAC, host info from
                // byte 8.
                if (!Host.TP_VER.Contains(data[0])) return;
                PhysicalAddress mac = new PhysicalAddress(TPv3.GetSubArray(data, 2, 6));
                // hostname anfrage
                if (data[1] != 255)
                {
                    // Byte 1 holds the device type; Host.ParseInfo gets the bytes from offset 8,
                    // and a null result drops the reply.
                    TPv3.DeviceType hwType = (TPv3.DeviceType)data[1];
                    for (int i = 0; i < objList.Count; i++)
                    {
                        if (objList[i].GetType() == typeof(SelObj) && ((SelObj)objList[i]).host.Mac.Equals(mac)) return;
                    }
                    Host host = Host.ParseInfo(TPv3.GetSubArray(data, 8), data[0], hwType, mac);
                    if (host != null)
                    {
                        SelObj obj = new SelObj();
                        // The name column shows the host name and HostMsgVer as two hex digits, so
                        // version 10 appears as "name (0A)".
                        AddRow(host.MacString, host.hostCfg.name.Data + " (" + host.HostMsgVer.ToString("X2") + ")");
                        obj.ucl = udpConnList;
                        obj.host = host;
                        lock (objList)
                        {
                            objList.Add(obj);
                        }
                    }
                }
                // loader erkennung
                else
                {
                    try
                    {
                        // In host mode a byte 1 of 255 marks a loader reply; its duplicate check
                        // uses the MAC taken from bytes 2 to 7.
                        Loader ldr = new Loader(data);
                        if (ldr.MsgID == LdrMsg.MSG_VER)
                        {
                            for (int i = 0; i < objList.Count; i++)
                            {
                                if (objList[i].GetType() == typeof(LdrObj) && ((LdrObj)objList[i]).ldr.Mac.Equals(mac)) return;
                            }
                            List<byte> ldrData = new List<byte>();
                            ldrData.AddRange(ldr.Mac.GetAddressBytes());
                            // Data becomes the MAC followed by two 0xFF bytes.
                            ldrData.AddRange(new byte[] { 255, 255 });
                            ldr.Data = ldrData.ToArray();
                            LdrObj obj = new LdrObj();
                            obj.ucl = udpConnList;
                            obj.ldr = ldr;
                            lock (objList)
                            {
                                objList.Add(obj);
                            }
                            dataGridViewDev.Rows.Add(new object[] { ldr.MacString, ldr.Info != null ? ldr.Info.ToString() : "" });
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("FormDevices: Loader error" + "\r\n" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread started by CreateConnList. It waits one second, so network
        /// replies in that time get rows first, then appends each serial port name in sorted order
        /// with the unknown-host label. PrStop(true) runs in both modes and ends the scan.
        /// </summary>
        private void AddSerialConnnection()
        {
            try
            {
                if (!loader)
                {
                    Thread.Sleep(1000);
                    List<string> comList = new List<string>(SerialPort.GetPortNames());
                    comList.Sort();
                    foreach (string s in comList)
                    {
                        // The row and its objList entry are added in one call on the UI thread, so
                        // a network reply handled there cannot come between them.
                        MethodInvoker add = delegate
                        {
                            AddRow(s, ResourceStrings.UnknownHostStr);
                            lock (objList)
                            {
                                objList.Add(s);
                            }
                        };
                        if (InvokeRequired) Invoke(add); else add();
                    }
                }
                PrStop(true);
            }
            catch (InvalidOperationException)
            {
                // The form was closed or disposed during the scan (ObjectDisposedException is an
                // InvalidOperationException): there is nothing left to fill.
            }
        }

        /// <summary>
        /// While a scan runs (stop false) the marquee bar shows and all buttons are disabled; with
        /// ControlBox off the form cannot be closed until PrStop(true). Calls from other threads
        /// are marshalled through Invoke.
        /// </summary>
        private void PrStop(bool stop)
        {
            if (progressBar1.InvokeRequired)
            {
                ProgBarCall pgc = new ProgBarCall(PrStop);
                progressBar1.Invoke(pgc, new object[] { stop });
            }
            else
            {
                if (stop) progressBar1.Hide();
                else progressBar1.Show();
                buttonSelect.Enabled = buttonRefresh.Enabled = buttonCancel.Enabled = stop;
            }
        }
        private delegate void AddRowCall(string connect, string name);
        /// <summary>
        /// Adds a grid row, marshalling to the grid's thread when needed; an exception from
        /// Rows.Add is ignored.
        /// </summary>
        private void AddRow(string connect, string name)
        {
            if (dataGridViewDev == null) return;
            if (dataGridViewDev.InvokeRequired)
            {
                AddRowCall arc = new AddRowCall(AddRow);
                dataGridViewDev.Invoke(arc, new object[] { connect, name });
            }
            else
            {
                try
                {
                    dataGridViewDev.Rows.Add(new object[] { connect, name });
                }
                catch { }
            }
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            CreateConnList();
        }

        /// <summary>
        /// Set by buttonSelect_Click to the chosen SelObj, LdrObj or port-name string, or null when
        /// no row was selected.
        /// </summary>
        public object currObj = null;

        private void buttonSelect_Click(object sender, EventArgs e)
        {
            try
            {
                // With no selected row SelectedRows[0] throws, which leads to DialogResult.Abort
                // and a null currObj.
                int selIndex = dataGridViewDev.SelectedRows[0].Index;
                // objList must stay index-aligned with the grid rows, because the selected row
                // index is used directly as the objList index.
                currObj = objList[selIndex];
                this.DialogResult = DialogResult.OK;
            }
            catch
            {
                this.DialogResult = DialogResult.Abort;
                currObj = null;
            }
            this.Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void dataGridViewDev_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double-click acts as the Select button, including the Abort path when no row is
            // selected.
            buttonSelect_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the first LdrObj or SelObj whose MAC equals mac; port-name strings have no MAC
        /// and are skipped, and null means no match.
        /// </summary>
        public object GetObjectFromList(PhysicalAddress mac)
        {
            foreach (Object obj in objList)
            {
                PhysicalAddress pa = null;
                if (obj.GetType() == typeof(FormDevices.LdrObj))
                {
                    pa = ((FormDevices.LdrObj)obj).ldr.Mac;
                }
                else if (obj.GetType() == typeof(FormDevices.SelObj))
                {
                    pa = ((FormDevices.SelObj)obj).host.Mac;
                }
                try
                {
                    if ((pa != null) && (pa.Equals(mac)))
                    {
                        return obj;
                    }
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Returns the first LdrObj in grid order, or null if none was found.
        /// </summary>
        public object GetLoader()
        {
            foreach (Object obj in objList)
            {
                if (obj.GetType() == typeof(FormDevices.LdrObj))
                {
                    return obj;
                }
            }
            return null;
        }
    }
}
