using System;

namespace Ruast {
    public static class AppLicense {

        /// <summary>
        /// Text of the read-only licence box in the About tab.
        /// </summary>
        public static string GetAppLicense() {
            return "Ruast - Run as Taskbar" + Environment.NewLine + Environment.NewLine +
                "All rights reserved by the authors of Ruast.";
        }
    }
}
