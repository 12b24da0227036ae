/*
 * On construction, checks whether the current Windows user holds the built-in Administrator role.
 * If not, it requests this application's shutdown and starts its entry executable again through
 * the shell with the "runas" verb, which asks for elevation. Any exception along the way is
 * swallowed.
 */
using System.Windows;

namespace Ruast
{
    /// <summary>
    /// Interaction logic for CheckIfAdmin.xaml
    /// </summary>
    public partial class CheckIfAdmin : System.Windows.Window
    {
        public CheckIfAdmin()
        {
            this.InitializeComponent();

            RunningAsAdminCheck();
        }

        private void RunningAsAdminCheck()
        {
            try
            {
                if (IsRunningAsAdministrator() == false)
                {
                    // Restart as admin
                    System.Diagnostics.ProcessStartInfo proc = new System.Diagnostics.ProcessStartInfo(System.Reflection.Assembly.GetEntryAssembly().CodeBase);
                    // The "runas" verb is only honoured when the shell starts the process, so
                    // UseShellExecute must be true.
                    proc.UseShellExecute = true;
                    proc.Verb = "runas";

                    Application.Current.Shutdown();
                    try
                    {
                        System.Diagnostics.Process.Start(proc);
                    }
                    catch
                    {
                        // Process.Start throws when the user declines the elevation prompt, and
                        // control ends up here.
                        Application.Current.Shutdown();
                    }
                }
            }
            catch { }
        }

        public static bool IsRunningAsAdministrator()
        {
            // Get current Windows user
            System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);

            // Return TRUE if user is in role "Administrator"
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }
    }
}
