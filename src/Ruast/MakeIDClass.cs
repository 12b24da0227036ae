/*
 * Returns a random button ID not yet used in the settings file, drawing again recursively while
 * CheckForID reports a clash.
 */
using System;

namespace Ruast
{
    // Makes a random ID for the button
    public static class MakeIDClass
    {
        private static readonly Random random = new Random();

        public static string MakeID()
        {
            string path = Environment.ExpandEnvironmentVariables(@"%APPDATA%\RunAsTaskbar\RunAsTaskbar_settings.xml");
            // The upper bound is exclusive, so IDs range from 1 to 98.
            string ID = random.Next(1, 99).ToString();

            if (XmlSettings.CheckForID(path, ID))
            {
                return ID;
            }
            else
                return MakeID();
        }
    }
}
