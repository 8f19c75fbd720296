using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DeviceManager
{
    public partial class About : Form
    {
        /// <summary>
        /// The name and version read as FormMain's title: its own title text and the assembly
        /// version.
        /// </summary>
        public About()
        {
            InitializeComponent();
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            labelName.Text = new ComponentResourceManager(typeof(FormMain)).GetString("$this.Text") + " v" + ver.Major + "." + ver.Minor + "." + ver.Build + "." + ver.Revision;
        }
    }
}
