/*
 * Shows a message with a wait cursor; once visible, runs the delegate on the UI thread with h,
 * keeping its result in o, or waits five seconds, then closes with OK.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace DeviceManager
{
    public partial class FormMsg : Form
    {
        private GetObj go;
        public object o;
        private Host h;

        public FormMsg(string msg, GetObj go, Host h)
        {
            InitializeComponent();
            this.go = go;
            this.h = h;
            labelMsg.Text = msg;
            this.Cursor = Cursors.WaitCursor;
        }

        private void FormMsg_Shown(object sender, EventArgs e)
        {
            Cursor.Show();
            // Paints the text before the blocking call below.
            labelMsg.Refresh();
            if (go != null)
                o = go(h);
            else
                Thread.Sleep(5000);

            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
