/*
 * Checks for a newer release by downloading a version string over HTTP and comparing it with the
 * running assembly's product version, then reports the result in message boxes. CheckForUpdates
 * uses getHTML for the download, and ShowVersionInAbout reads the same local version for display.
 */
using System;
using System.Net;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Reflection;

namespace Ruast {
    public static class AppUpdate {

        private const string url = "http://www.updates.example";

        public static void CheckForUpdates() {

            try {
                string lastVersion = getHTML(url + "/lastversion.txt");
                // A response body that does not parse as a version throws here and lands in the
                // catch below, which reports it as a connection failure.
                Version serverVersion = new Version(lastVersion);

                //Zweite Versionsnummer
                Assembly assembly = Assembly.GetExecutingAssembly();
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
                Version localVersion = new Version(fileVersionInfo.ProductVersion);

                // If the local version is newer than the server's, neither branch runs and no
                // message appears.
                if (serverVersion == localVersion) {
                    MessageBox.Show(String.Format("You have the latest version {0} of RunAs Taskbar!", localVersion));
                }

                if (serverVersion > localVersion) {
                    if (MessageBox.Show(String.Format("You've got version {0} of RunAs Taskbar. Would you like to update to the latest version {1}?", localVersion, serverVersion), "Update RunAs Taskbar?", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                        Process.Start(url);
                    }
                }
            }
            catch (Exception) {
                MessageBox.Show("No connection to server, please check your internet connection and try again", "RunAs Taskbar!");
            }
        }

        /// <summary>
        /// Returns the whole response body as text; a non-success status makes GetResponse throw a
        /// WebException.
        /// </summary>
        public static string getHTML(String url) {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            StreamReader sr = new StreamReader(response.GetResponseStream());
            string html = sr.ReadToEnd();
            sr.Close();
            response.Close();

            return html;
        }


        public static string ShowVersionInAbout() {
            //Zweite Versionsnummer
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            return new Version(fileVersionInfo.ProductVersion).ToString();

        }
    }
}
