using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;

namespace BelnoLio
{
    /// <summary>
    /// Watches the Status value that "BelnoLio.exe /close" writes, and shuts this copy down on it.
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string sStatusKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\PELRAVEL\\PELRAVEL Toast Server";
        private readonly DispatcherTimer _timer = new DispatcherTimer();

        public MainWindow()
        {
            InitializeComponent();

            // A close request written while no copy was running is stale: it is cleared, not obeyed.
            TakeCloseRequest();

            _timer.Interval = TimeSpan.FromMilliseconds(300);
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Shutdown raises Application_Exit, which releases the toasts; the second copy's
            // WaitClose then sees only itself left.
            if (TakeCloseRequest())
            {
                _timer.Stop();
                Application.Current.Shutdown();
            }
        }

        // True when Status is "close"; the value is cleared so the request is taken once.
        private static bool TakeCloseRequest()
        {
            if ((Registry.GetValue(sStatusKey, "Status", null) as string) != "close")
                return false;

            Registry.SetValue(sStatusKey, "Status", "");
            return true;
        }
    }
}
