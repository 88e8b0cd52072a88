/*
 * Enforces a single running instance through a named mutex and handles a "/close" argument by
 * writing a close status to the registry and then waiting for other BelnoLio processes to end.
 * Startup continues only for the first instance on a 10.0 OS version, and it creates the shared
 * toast notifier that Application_Exit releases.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using pelravel.Toast.Notification;
using Microsoft.Win32;

namespace BelnoLio
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        public readonly static string sAppStartupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public readonly static string sAppVersion = Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "."
                                                  + Assembly.GetEntryAssembly().GetName().Version.Minor.ToString() + "."
                                                  + Assembly.GetEntryAssembly().GetName().Version.Build.ToString() + "."
                                                  + Assembly.GetEntryAssembly().GetName().Version.Revision.ToString().PadLeft(2, '0');

        /// <summary>
        /// Takes the first AssemblyTitleAttribute. The title also serves as the mutex name for the
        /// single-instance check.
        /// </summary>
        public readonly static string sAppTitleName = ((AssemblyTitleAttribute)Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), true)[0]).Title;

        public static pelravelToastNotification Toast = null;
        private Mutex _mutex;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Success means a mutex with this name already exists, so another instance is
                // running. The handle is only a probe and is disposed at once, and this process
                // exits whether or not "/close" was given.
                Mutex.OpenExisting(sAppTitleName).Dispose();
                for (int i = 0; i != e.Args.Length; i++)
                {
                    if (e.Args[i] == "/close")
                    {
                        Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\PELRAVEL\\PELRAVEL Toast Server", "Status", "close");
                        WaitClose();
                        break;
                    }
                }
                Environment.Exit(0);
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException)
            {
                // With no running instance, "/close" still writes the status and waits, then exits
                // without starting the app.
                for (int i = 0; i != e.Args.Length; i++)
                {
                    if (e.Args[i] == "/close")
                    {
                        Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\PELRAVEL\\PELRAVEL Toast Server", "Status", "close");
                        WaitClose();
                        Environment.Exit(0);
                    }
                }
                // Created as initially owned and kept in a field so the name stays held for the
                // app's lifetime.
                _mutex = new Mutex(true, sAppTitleName);
            }

            if (!GetOperatingSystem())
            {
                Environment.Exit(0);
                return;
            }

            Toast = new pelravelToastNotification();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Toast stays null when startup exited before creating it.
            if (Toast != null) Toast.Release();
        }

        private bool GetOperatingSystem()
        {
            int nMajorVersion = System.Environment.OSVersion.Version.Major;
            int nMinorVersion = System.Environment.OSVersion.Version.Minor;

            if (nMajorVersion == 10 && nMinorVersion == 0)
                return true;

            return false;
        }

        private void WaitClose()
        {
            // Polls up to 100 times at 100 ms (about 10 s) for this process to be the only one
            // with the name.
            for (int i = 0; i < 100; i++)
            {
                if (Process.GetProcessesByName("BelnoLio").Count() == 1)
                    return;
                Thread.Sleep(100);
            }
            Process[] processes = Process.GetProcessesByName("BelnoLio");
            int currentId = Process.GetCurrentProcess().Id;
            foreach (Process process in processes)
            {
                // Kills only the first other process found, then stops.
                if (process.Id != currentId)
                {
                    process.Kill();
                    break;
                }
            }
        }
    }
}
