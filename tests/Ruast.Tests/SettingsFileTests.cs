using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ruast;
using Xunit;

namespace Ruast.Tests
{
    /// <summary>
    /// The settings jobs, each on its own file in a fresh temp folder. The tests that point
    /// APPDATA at a temp folder live in this one class, so they never run at the same time.
    /// </summary>
    public class SettingsFileTests : IDisposable
    {
        /// <summary>
        /// Format N gives 32 hex digits without dashes, so each test instance gets its own folder
        /// name.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "RuastTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before any test changes it, so Dispose can put back the culture that the
        /// opacity parsing depends on.
        /// </summary>
        private readonly CultureInfo culture = CultureInfo.CurrentCulture;

        public SettingsFileTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = culture;
            // The recursive delete also removes the RunAsTaskbar subfolder made under the
            // redirected APPDATA.
            Directory.Delete(folder, true);
        }

        private string SettingsPathUnderAppData()
        {
            // This changes only this process's environment, and no file or folder is created here.
            Environment.SetEnvironmentVariable("APPDATA", folder);
            return Path.Combine(folder, "RunAsTaskbar", "RunAsTaskbar_settings.xml");
        }

        private string WriteSettings(string buttons, string style)
        {
            string path = Path.Combine(folder, "settings.xml");
            // The fragments are pasted in unescaped, so callers must pass well-formed XML.
            File.WriteAllText(path, "<Settings><Buttons>" + buttons + "</Buttons><Style>" + style + "</Style></Settings>");
            return path;
        }

        private static string Button(string id, string name)
        {
            // Every button gets the same Action, so tests tell buttons apart only by ID and Name.
            return "<Button ID=\"" + id + "\"><Name>" + name + "</Name><Action>a.exe</Action><Parameter /><Icon /></Button>";
        }

        private static XElement Style(string path)
        {
            return XDocument.Load(path).Root.Element("Style");
        }

        [Fact]
        public void CheckStyle_WithoutFile_CreatesExplorerButtonAndAllNineStyleValues()
        {
            // en-US fixes the decimal separator to a dot, so the stored opacity parses back to
            // 0.92 on any machine.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            string path = SettingsPathUnderAppData();

            CheckXMLFile.CheckStyle(path);

            XElement button = XDocument.Load(path).Root.Element("Buttons").Elements("Button").Single();
            Assert.Equal("1", button.Attribute("ID").Value);
            Assert.Equal("Explorer", button.Element("Name").Value);
            XElement style = Style(path);
            // With no file present, all nine style elements must be created, not just the ones
            // checked below.
            Assert.Equal(9, style.Elements().Count());
            Assert.Equal("BR", style.Element("WindowPosition").Value);
            Assert.Equal("True", style.Element("TaskbarIcon").Value);
            Assert.Equal("99", style.Element("ScreenNumber").Value);
            Assert.Equal(0.92, Double.Parse(style.Element("Opacity").Value, CultureInfo.CurrentCulture));
        }

        [Fact]
        public void CheckStyle_ResetsInvalidValuesAndKeepsValidOnes()
        {
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            // #123456 is the only value expected to survive. Red, abc, X, middle and the
            // non-numeric opacity must come back as defaults.
            string path = WriteSettings(Button("1", "One"),
                "<WindowColor>red</WindowColor><Border>abc</Border><BorderColor>#123456</BorderColor>" +
                "<WindowOrientation>X</WindowOrientation><Opacity>abc</Opacity><NotifyIcon>true</NotifyIcon>" +
                "<TaskbarIcon>true</TaskbarIcon><WindowPosition>middle</WindowPosition><ScreenNumber>0</ScreenNumber>");

            CheckXMLFile.CheckStyle(path);

            XElement style = Style(path);
            Assert.Equal("#1c1c1c", style.Element("WindowColor").Value);
            Assert.Equal("V", style.Element("WindowOrientation").Value);
            Assert.Equal("0", style.Element("Border").Value);
            Assert.Equal("BR", style.Element("WindowPosition").Value);
            Assert.Equal("#123456", style.Element("BorderColor").Value);
            Assert.Equal(0.92, Double.Parse(style.Element("Opacity").Value, CultureInfo.CurrentCulture));
        }

        [Fact]
        public void ButtonList_AddInsertRemoveModify_AreReadBackInOrder()
        {
            string path = WriteSettings(Button("1", "One"), "");

            XmlSettings.AddButton(path, new MakeButton { id = "2", name = "Two", action = "b.exe", parameter = "", icon = "" });
            // Inserting after ID 1 gives [1,3,2]. Adding 4 gives [1,3,2,4], and removing 2 leaves
            // [1,3,4]. Inserting before 1 would instead end as [3,1,4], so the order assertion
            // pins the position.
            XmlSettings.InsertButton(path, "1", new MakeButton { id = "3", name = "Three", action = "c.exe", parameter = "-x", icon = "" });
            XmlSettings.AddButton(path, new MakeButton { id = "4", name = "Four", action = "d.exe", parameter = "", icon = "" });
            XmlSettings.RemoveButton(path, "2");
            XmlSettings.ModifyButton(path, "Name", "Edited", "3");

            var buttons = XDocument.Load(path).Root.Element("Buttons").Elements("Button").ToList();
            Assert.Equal(new[] { "1", "3", "4" }, buttons.Select(b => b.Attribute("ID").Value));
            Assert.Equal(new[] { "One", "Edited", "Four" }, buttons.Select(b => b.Element("Name").Value));
            Assert.Equal("-x", buttons[1].Element("Parameter").Value);

            // An ID that no button has must throw rather than append silently.
            Assert.Throws<InvalidOperationException>(() =>
                XmlSettings.InsertButton(path, "77", new MakeButton { id = "5", name = "Five", action = "e.exe", parameter = "", icon = "" }));
        }

        [Fact]
        public void MakeID_ReturnsTheOnlyIdFromOneTo98ThatNoButtonUses()
        {
            string path = SettingsPathUnderAppData();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Every ID from 1 to 98 except 42 is taken, so 42 is the single free value in that
            // range whatever order MakeID searches in.
            string buttons = string.Concat(Enumerable.Range(1, 98).Where(i => i != 42).Select(i => Button(i.ToString(), "B" + i)));
            File.WriteAllText(path, "<Settings><Buttons>" + buttons + "</Buttons><Style /></Settings>");

            Assert.Equal("42", MakeIDClass.MakeID());
        }

        [Fact]
        public void SetSettings_ChangesExistingValueAndAddsMissingOne()
        {
            string path = WriteSettings(Button("1", "One"), "<WindowColor>#1c1c1c</WindowColor>");

            // This call replaces an existing element, and the next one adds a missing one. The
            // count of 2 shows that no duplicate was appended.
            XmlSettings.SetSettings(path, "WindowColor", "#ffffff");
            XmlSettings.SetSettings(path, "ScreenNumber", "2");

            XElement style = Style(path);
            Assert.Equal("#ffffff", style.Element("WindowColor").Value);
            Assert.Equal("2", style.Element("ScreenNumber").Value);
            Assert.Equal(2, style.Elements().Count());
        }
    }
}
