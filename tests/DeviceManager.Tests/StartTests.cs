/*
 * Startup checks for FormMain and for loading device descriptions: the version in the title, the
 * column header for each language setting, and a devices.json in the working folder overriding a
 * built-in entry. Tests that change static settings, the culture or the current directory put them
 * back in finally blocks.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DeviceManager;
using Xunit;
using ZalveFen;

// The forms share static state (the UDP listener, the settings, the device descriptions).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeviceManager.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Reads a private instance field by name and is shared with RawSortTests. A wrong name
        /// makes GetField return null and GetValue throw; a wrong T fails the cast.
        /// </summary>
        internal static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        [Fact]
        public void MainWindowStartsWithVersion()
        {
            // Lang 1 gives the English header "Parameter".
            DeviceManager.Properties.Settings.Default.Lang = 1;
            using (FormMain f = new FormMain())
            {
                Version v = typeof(FormMain).Assembly.GetName().Version;
                // The title ends with all four parts of the assembly version.
                Assert.EndsWith(" v" + v.Major + "." + v.Minor + "." + v.Build + "." + v.Revision, f.Text);
                Assert.Equal("Parameter", Field<DataGridViewTextBoxColumn>(f, "ColumnName").HeaderText);
                f.Show();
                Application.DoEvents();
            }
        }

        [Fact]
        public void RussianSettingGivesRussianWindow()
        {
            DeviceManager.Properties.Settings.Default.Lang = 2;
            try
            {
                using (FormMain f = new FormMain())
                {
                    Assert.Equal("Параметр", Field<DataGridViewTextBoxColumn>(f, "ColumnName").HeaderText);
                }
            }
            finally
            {
                // Lang and the thread's UI culture are restored so later tests on this thread
                // start in English.
                DeviceManager.Properties.Settings.Default.Lang = 1;
                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-EN");
            }
        }

        [Fact]
        public void DevicesJsonInWorkingFolderReplacesBuiltInEntry()
        {
            // A unique temporary folder, so runs never share a devices.json.
            string dir = Path.Combine(Path.GetTempPath(), "dm-json-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string old = Environment.CurrentDirectory;
            try
            {
                File.WriteAllText(Path.Combine(dir, "devices.json"),
                    "[{\"Type\":79,\"Description\":\"Redescribed\",\"Parameters\":[[\"Level\",\"dB\"]]}]");
                // ReadDevJson looks for devices.json in the current directory.
                Environment.CurrentDirectory = dir;
                var d = TPv3.DeviceJson.ReadDevJson();
                // Entry 79 is replaced with the file's single parameter, while built-in entry 110
                // is still present.
                Assert.Equal("Redescribed", d[79].type.name);
                Assert.Single(d[79].parameter);
                Assert.True(d.ContainsKey(110));
            }
            finally
            {
                // The directory is restored first, since Windows will not delete a process's
                // current directory.
                Environment.CurrentDirectory = old;
                Directory.Delete(dir, true);
            }
        }
    }
}
