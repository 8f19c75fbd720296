/*
 * Displays an HTML report in a browser control and saves it under a timestamped name, through a
 * save dialog or directly into a folder.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.IO;

namespace DeviceManager
{
    public partial class FormReport : Form
    {
        /// <summary>
        /// Day, month, two-digit year, hours, minutes and seconds separated by underscores.
        /// </summary>
        public const string DATE_MASK_STR = "dd_MM_yy_HH_mm_ss";
        private string htmlStr;
        private DateTime dt;

        public FormReport(string htmlText, DateTime dt, CultureInfo ci)
        {
            // Set before InitializeComponent so the form's resources load in this culture.
            Thread.CurrentThread.CurrentUICulture = ci;
            InitializeComponent();
            this.htmlStr = htmlText;
            this.dt = dt;
            webBrowser1.DocumentText = htmlText;
        }

        private void toolStripButtonSave_Click(object sender, EventArgs e)
        {
            string fname = "report" + dt.ToString(DATE_MASK_STR) + ".html";
            saveFileDialog1.Title = ResourceStrings.EditDevSaveFileHeaderStr;
            saveFileDialog1.FileName = fname;
            // Saves the browser's current document, while SaveReport writes the original text and
            // creates the folder if missing.
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                System.IO.File.WriteAllText(saveFileDialog1.FileName, webBrowser1.DocumentText);
        }

        public void SaveReport(string path)
        {
            string fname = "\\report" + dt.ToString(DATE_MASK_STR) + ".html";
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            File.WriteAllText(path + fname, htmlStr);
        }
    }
}
