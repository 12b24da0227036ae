using System;
using System.Windows;
using System.Threading;
using System.Windows.Controls;

namespace RunAs {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {

        /// <summary>
        /// Held in a static field for the process lifetime so the named mutex stays owned and is
        /// not collected while the app runs.
        /// </summary>
        private static Mutex mutex;

        protected override void OnStartup(StartupEventArgs e) {
            // Without elevation, CheckIfAdmin asks for it, starts the elevated copy and shuts this
            // one down. That happens before the mutex is taken, so the elevated copy is not turned
            // away as already running.
            if (!Ruast.CheckIfAdmin.IsRunningAsAdministrator())
            {
                new Ruast.CheckIfAdmin();
                return;
            }
            // Mutex-Exe mit unseren Namen
            Boolean createdNew;
            // The name "Ruast" is machine-wide for this session; any second copy sees createdNew
            // false.
            mutex = new Mutex(true, "Ruast", out createdNew);
            // Überprüfen, ob Exe bereits ausgeführt wird
            if (!createdNew)
            {
                // Warnung und Anwendung schließen
                MessageBox.Show("App is already running! Exiting the application!!!", "Ruast");
                // Shutdown is queued, so this returns before base.OnStartup, as the elevation
                // path above does.
                Application.Current.Shutdown();
                return;
            }
               // Everything's okay and we can startup the application
                base.OnStartup(e);
        }
    }
}
