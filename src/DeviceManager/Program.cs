/*
 * Starts the main form unless another process already created the named mutex.
 */
using System;
using System.Windows.Forms;
using ZalveFen;
using System.Threading;

namespace DeviceManager
{
    static class Program
    {
        /// <summary>
        /// The static field keeps the mutex referenced while the application runs.
        /// </summary>
        static Mutex mutex;

        /// <summary>
        /// Главная точка входа для приложения
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (InstanceExists()) return;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain());
        }

        static bool InstanceExists()
        {
            bool createdNew;
            // createdNew is false when the named mutex already exists.
            mutex = new Mutex(false, "DmStart", out createdNew);
            return !createdNew;
        }

    }
}
