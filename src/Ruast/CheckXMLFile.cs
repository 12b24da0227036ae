/*
 * Repairs the Style section of the settings file. When the file is absent, XmlSettings.AddButton
 * first writes a default file; the file is then loaded once and nine Style values are checked in
 * turn. XmlSettings.SetSettings writes a default for each value that is missing or malformed. Each
 * SetSettings call reloads and saves the file on disk, so the document loaded here is not updated
 * by those writes.
 */
using System;
using System.Xml;
using System.IO;

namespace Ruast
{
    public static class CheckXMLFile
    {
        // Add values to XML file if they are missing
        public static void CheckStyle(string path)
        {
            // AddButton ignores its button argument when the file does not exist. The new file
            // holds one button and six Style values, so TaskbarIcon, WindowPosition and
            // ScreenNumber are added by the checks below.
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Environment.ExpandEnvironmentVariables(@"%APPDATA%\RunAsTaskbar"));
                XmlSettings.AddButton(path, null);
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(path);

            // Every Style element found here is checked, but SetSettings writes only into the
            // first one that matches.
            XmlNodeList nodes = doc.DocumentElement.SelectNodes("/Settings/Style");

            string[] styles = { "WindowColor", "Border", "BorderColor", "WindowOrientation", "Opacity", "NotifyIcon", "TaskbarIcon", "WindowPosition", "ScreenNumber" };

            foreach (XmlNode node in nodes)
            {
                #region WindowColor
                // A missing element makes SelectSingleNode return null, so reading InnerText
                // throws; the catch then writes the default, which SetSettings creates as a new
                // element.
                try
                {
                    string tempWindowColor = node.SelectSingleNode(styles[0]).InnerText;
                    // Only the shape is checked: "#1c1c1c" passes, while "1c1c1c" (no "#") or
                    // "#1c1c1" (six characters) is replaced; the hex digits themselves are not
                    // validated.
                    if (!tempWindowColor.StartsWith("#", StringComparison.Ordinal) || tempWindowColor.Length != 7 )
                    {
                        XmlSettings.SetSettings(path, "WindowColor", "#1c1c1c");
                    }
                }
                catch
                {
                    XmlSettings.SetSettings(path, "WindowColor", "#1c1c1c");
                }
                #endregion

                #region Border
                try
                {
                    // Any text Double.Parse accepts in the current culture passes, including
                    // negative numbers; only unparsable or missing values get the default.
                    Double.Parse(node.SelectSingleNode(styles[1]).InnerText);
                }
                catch
                {
                    XmlSettings.SetSettings(path, "Border", "0");
                }
                #endregion

                #region BorderColor
                try
                {
                    string tempBorderColor = node.SelectSingleNode(styles[2]).InnerText;
                    if (!tempBorderColor.StartsWith("#", StringComparison.Ordinal) || tempBorderColor.Length != 7)
                    {
                        XmlSettings.SetSettings(path, "BorderColor", "#3f464e");
                    }
                }
                catch
                {
                    XmlSettings.SetSettings(path, "BorderColor", "#3f464e");
                }
                #endregion

                #region WindowOrientation
                try
                {
                    string tempWindowOrientation = node.SelectSingleNode(styles[3]).InnerText;
                    if (tempWindowOrientation != "H" && tempWindowOrientation != "V")
                    {
                        XmlSettings.SetSettings(path, "WindowOrientation", "V");
                    }

                }
                catch
                {
                    XmlSettings.SetSettings(path, "WindowOrientation", "V");
                }
                #endregion

                #region Opacity
                try
                {
                    Double.Parse(node.SelectSingleNode(styles[4]).InnerText);
                }
                catch
                {
                    // The default is written in the current culture, as Double.Parse reads it.
                    XmlSettings.SetSettings(path, "Opacity", 0.92.ToString());
                }
                #endregion

                #region NotifyIcon
                try
                {
                    // bool.Parse ignores case and surrounding whitespace, so the "true" written by
                    // AddButton is kept.
                    bool.Parse(node.SelectSingleNode(styles[5]).InnerText);
                }
                catch
                {
                    XmlSettings.SetSettings(path, "NotifyIcon", "True");
                }
                #endregion

                #region TaskbarIcon
                try
                {
                    bool.Parse(node.SelectSingleNode(styles[6]).InnerText);
                }
                catch
                {
                    XmlSettings.SetSettings(path, "TaskbarIcon", "True");
                }
                #endregion

                #region WindowPosition
                try
                {
                    string tempWindowPosition = node.SelectSingleNode(styles[7]).InnerText;
                    // Only these four exact, case-sensitive codes pass; anything else, such as
                    // "br" or an empty element, becomes "BR".
                    if (tempWindowPosition != "TL" && tempWindowPosition != "TR" && tempWindowPosition != "BL" && tempWindowPosition != "BR")
                    {
                        XmlSettings.SetSettings(path, "WindowPosition", "BR");
                    }

                }
                catch
                {
                    XmlSettings.SetSettings(path, "WindowPosition", "BR");
                }
                #endregion

                #region ScreenNumber
                try
                {
                    // Negative or large integers are kept; only text that fails to parse, or
                    // overflows Int32, is reset.
                    int.Parse(node.SelectSingleNode(styles[8]).InnerText);
                }
                catch
                {
                    XmlSettings.SetSettings(path, "ScreenNumber", "99");
                }
                #endregion
            }
        }
    }
}
