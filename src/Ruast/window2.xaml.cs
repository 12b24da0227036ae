/*
 * Edits one launcher button and the application's style settings in a WPF window, with both stored
 * in an XML file under the roaming application data folder. On construction it copies the Style
 * node of that file into the form controls, fills in the version and license text, and shows
 * whether the process runs elevated. The owner, used as a Window1, either calls ModifyButton to
 * preload an existing button or leaves the fields empty for a new one. Click_ok then updates that
 * button through XmlSettings or hands a new MakeButton to the owner. Saving or restoring the style
 * writes each value separately, then asks the owner to reload.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Interop;

namespace Ruast
{
    public partial class Window2 : Window
    {
        /// <summary>
        /// Settings file shared by every read and write in this window; the environment variable is
        /// expanded once, when the window is created.
        /// </summary>
        string path = Environment.ExpandEnvironmentVariables(@"%APPDATA%\RunAsTaskbar\RunAsTaskbar_settings.xml");
        Microsoft.Win32.OpenFileDialog programDialog = new Microsoft.Win32.OpenFileDialog();
        Microsoft.Win32.OpenFileDialog iconDialog = new Microsoft.Win32.OpenFileDialog();
        /// <summary>
        /// Id of the button being edited, set only by ModifyButton; null means the window creates a
        /// new button, and Click_ok chooses its branch on this.
        /// </summary>
        public string myBtnName_ID;

        public Window2()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it writes into the named controls;
            // XmlDocument.Load throws if the settings file is missing or not valid XML.
            Settings_Loaded();
            ShowVersionAndLicense();
            IsAdministrator();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl ThisTabControl = sender as TabControl;
            TabItem SelectedTab = ThisTabControl.SelectedItem as TabItem;

            // The window title follows the header of the selected tab.
            this.Title = SelectedTab.Header.ToString();
        }

        public void OpenRightTab(int tabnumber)
        {
            // Zero-based index into AllTabs, so 0 opens the first tab.
            AllTabs.SelectedIndex = tabnumber;
        }

        #region Button-Aktionen
        private void Click1(object sender, EventArgs e) // Dialog für den Pfad des Programms einer Schaltfläche.
        {
            bool? boolResult = programDialog.ShowDialog();

            if (boolResult == true)
            {
                // The Name box gets the last path segment with its extension, e.g.
                // C:\Tools\app.exe gives app.exe.
                string[] splitFilePath = programDialog.FileName.Split('\\');

                ProgrammPath.Text = programDialog.FileName;
                FileName.Text = splitFilePath[splitFilePath.Length - 1];                
            }
        }

        private void Click2(object sender, EventArgs e) // Dialog für den Pfad des Icons einer Schaltfläche.
        {
            bool? boolResult = iconDialog.ShowDialog();
            
            if (boolResult == true)
            {
                IconPath.Text = iconDialog.FileName;
            }
        }
        #endregion

        #region Schliessen von Fenstern
        private void Click_ok(object sender, EventArgs e) // Speichert die unter Name, Pfad, Parameter und Pfad zum Icon eingetragenen Werte und schliesst das Einstellungen-Fenster.
        {                      
            Window1 owner = this.Owner as Window1;

            #region Änderung an vorhandener oder neuer Schaltfläche speichern
            
            // An existing button is updated field by field, one XmlSettings call per element, each
            // located by the remembered id.
            if (myBtnName_ID != null)
            {
                XmlSettings.ModifyButton(path, "Name", FileName.Text, myBtnName_ID);
                XmlSettings.ModifyButton(path, "Action", ProgrammPath.Text, myBtnName_ID);
                XmlSettings.ModifyButton(path, "Parameter", Parameter.Text, myBtnName_ID);
                XmlSettings.ModifyButton(path, "Icon", IconPath.Text, myBtnName_ID);
            }
            else
            {
                // A new MakeButton with a fresh id is built from the form and handed to the owner,
                // which adds it.
                owner.AddNewButtonToPnl(AddNewButton());
            }
            #endregion

            // Reload runs after either branch so the owner shows the change before this window
            // closes.
            owner.reloadApp();
            Close();
        }

        /// <summary>
        /// Copies the button into the form and remembers its id, so the next Click_ok updates this
        /// button instead of adding one.
        /// </summary>
        public void ModifyButton(MakeButton btn)
        {
            FileName.Text = btn.name;
            ProgrammPath.Text = btn.action;
            Parameter.Text = btn.parameter;
            IconPath.Text = btn.icon;
            myBtnName_ID = btn.id;
                      
            
        }

        public MakeButton AddNewButton()
        {
            // Only the id is generated; name, action, parameter and icon are taken unchanged from
            // the four text boxes.
            return new MakeButton { id = MakeIDClass.MakeID(), name = this.FileName.Text, action = this.ProgrammPath.Text, parameter = this.Parameter.Text, icon = this.IconPath.Text };
        }
        #endregion
        #region Einstellungen auslesen des Fensters 2


        public void Settings_Loaded()
        {
            // Reads every /Settings/Style node; with several the last one wins, and with none the
            // controls get the values of a new AppStyle.
            XmlDocument xml_doc = new XmlDocument();
            xml_doc.Load(path);

            XmlNodeList SettingsList = xml_doc.DocumentElement.SelectNodes("/Settings/Style");
            AppStyle style = new AppStyle();
            foreach (XmlNode Settings in SettingsList)
            {
                // Each child element must exist, or SelectSingleNode returns null and reading
                // InnerText throws.
                style.appColor = Settings.SelectSingleNode("WindowColor").InnerText;
                // Numbers are parsed with the current culture, so the file must use that culture's
                // decimal separator, as the defaults and Save write it.
                style.border = Double.Parse(Settings.SelectSingleNode("Border").InnerText, System.Globalization.CultureInfo.CurrentCulture);
                style.borderColor = Settings.SelectSingleNode("BorderColor").InnerText;
                style.windowOrientation = Settings.SelectSingleNode("WindowOrientation").InnerText;
                style.windowPosition = Settings.SelectSingleNode("WindowPosition").InnerText;
                // The stored opacity from 0 to 1 is shown as a transparency percentage: 0.92 gives
                // 100 - 92, about 8.
                double opac = 100 - (Double.Parse(Settings.SelectSingleNode("Opacity").InnerText, System.Globalization.CultureInfo.CurrentCulture) * 100);
                style.appOpacity = opac;
                style.notifyIcon = bool.Parse(Settings.SelectSingleNode("NotifyIcon").InnerText);
                style.taskbarIcon = bool.Parse(Settings.SelectSingleNode("TaskbarIcon").InnerText);
                // ScreenNumber 99 marks the primary screen; any other value is a zero-based screen
                // index.
                style.screenNumber = Int32.Parse(Settings.SelectSingleNode("ScreenNumber").InnerText, System.Globalization.CultureInfo.CurrentCulture);
            }

            WindowColorTextBox.Text = style.appColor;
            BorderColorTextBox.Text = style.borderColor;
            // The thickness doubles as the item index, which works because the list holds "0" to
            // "9" in order: border 3 selects "3".
            BorderThicknessComBox.SelectedIndex = (int)style.border;


            if (style.screenNumber == 99)
            {
                ScreenComBox.SelectedIndex = 0;
            }
            else
            {
                // Shifted by one because item 0 is "Primary": stored 0 selects "Screen 1".
                ScreenComBox.SelectedIndex = style.screenNumber + 1;


            }
            WindowOpacityTextBox.Text = style.appOpacity.ToString();

            if (style.notifyIcon == true)
            {
                checkBox.IsChecked = true;
            }
            else
            {
                checkBox.IsChecked = false;
            }

            if (style.taskbarIcon == true)
            {
                checkBoxShow_in_Taskbar.IsChecked = true;
            }
            else
            {
                checkBoxShow_in_Taskbar.IsChecked = false;
            }

            // Any code other than "V" is shown as Taskbar, item 1.
            if (style.windowOrientation == "V")
            {
                OrientationComBox.SelectedIndex = 0;
            }
            else
            {
                OrientationComBox.SelectedIndex = 1;
            }

            // A position code outside TL, TR, BL and BR leaves the current selection unchanged.
            if (style.windowPosition == "TL")
            {
                PositionComBox.SelectedIndex = 0;
            }

            if (style.windowPosition == "TR")
            {
                PositionComBox.SelectedIndex = 1;
            }

            if (style.windowPosition == "BL")
            {
                PositionComBox.SelectedIndex = 2;
            }

            if (style.windowPosition == "BR")
            {
                PositionComBox.SelectedIndex = 3;
            }

        }


        // Provides the validation of CheckBox

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            IsChecked(sender as CheckBox);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            IsChecked(sender as CheckBox);
        }



        private bool IsChecked(CheckBox check)
        {
            // Lets the save logic read both check boxes as plain booleans.
            return (bool)check.IsChecked;
        }


        // Fills the ComboBoxes with their items

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            List<string> listOrient = new List<string>();

            // Order matters: item 0 pairs with orientation "V" and item 1 with "H" in
            // Settings_Loaded and AddNewStyle.
            listOrient.Add("Window");
            listOrient.Add("Taskbar");

            OrientationComBox.ItemsSource = listOrient;
        }

        private void PositionComBox_Loaded(object sender, RoutedEventArgs e)
        {
            List<string> listPos = new List<string>();

            // Order matches the codes TL, TR, BL and BR that Settings_Loaded maps to indices 0 to
            // 3.
            listPos.Add("Top-Left");
            listPos.Add("Top-Right");
            listPos.Add("Bottom-Left");
            listPos.Add("Bottom-Right");

            PositionComBox.ItemsSource = listPos;
        }

        private void BorderThicknessComBox_Loaded(object sender, RoutedEventArgs e)
        {
            List<string> listBorder = new List<string>();

            // Each item's index equals its thickness, which Settings_Loaded relies on when
            // selecting by index.
            listBorder.Add("0");
            listBorder.Add("1");
            listBorder.Add("2");
            listBorder.Add("3");
            listBorder.Add("4");
            listBorder.Add("5");
            listBorder.Add("6");
            listBorder.Add("7");
            listBorder.Add("8");
            listBorder.Add("9");

            BorderThicknessComBox.ItemsSource = listBorder;
        }

        private void ScreenComBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The monitor count comes from Windows Forms, since WPF has no screen list of its own.
            int screenCount = System.Windows.Forms.Screen.AllScreens.Length;
            // One extra slot holds "Primary" at index 0; two monitors give "Primary", "Screen 1",
            // "Screen 2".
            string[] screens = new string[screenCount + 1];

            screens[0] = "Primary";

            for (int s = 1; s <= screenCount; s++)
            {
                screens[s] = "Screen " + s;
            }


            ScreenComBox.ItemsSource = screens;

        }




        // Add new style to the .xml file


        private AppStyle AddNewStyle()
        {
            // Builds a style from the current controls only, without reading the file;
            // Click_ok_SaveSettings calls it once per value, and each call reads the controls
            // again.
            AppStyle style = new AppStyle();
            // Reverses the load conversion: a transparency of 8 gives 1 - 8/100 = 0.92. An empty
            // box counts as 0 and a transparency above 100 as 100, so the opacity stays 0 to 1.
            double transparency;
            Double.TryParse(WindowOpacityTextBox.Text, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.CurrentCulture, out transparency);
            double opacity = 1 - Math.Min(transparency, 100) / 100;

            style.appColor = WindowColorTextBox.Text;
            style.borderColor = BorderColorTextBox.Text;
            String border = BorderThicknessComBox.SelectedItem as string;
            // The border comes from the selected item's text, one of "0" to "9".
            style.border = Double.Parse(border, System.Globalization.CultureInfo.CurrentCulture);
            style.appOpacity = opacity;

            // The screen text is mapped back to the stored number: "Primary" to 99, "Screen N" to
            // N - 1. No selection, when the stored screen is no longer there, is saved as 99.
            String screenNumber = ScreenComBox.SelectedItem as string;

            if (screenNumber == "Primary" || screenNumber == null)
            {
                style.screenNumber = 99;
            }
            else
            {
                // "Screen 2" splits into "Screen" and "2", so 2 - 1 = 1 is stored.
                string[] scrNo = screenNumber.Split(' ');
                style.screenNumber = Int32.Parse(scrNo[1], System.Globalization.CultureInfo.CurrentCulture) - 1;
            }

            if (IsChecked(checkBox))
            {
                style.notifyIcon = true;
            }
            else
            {
                style.notifyIcon = false;
            }

            if (IsChecked(checkBoxShow_in_Taskbar))
            {
                style.taskbarIcon = true;
            }
            else
            {
                style.taskbarIcon = false;
            }




            String orientation = OrientationComBox.SelectedItem as string;

            // A selection matching neither text leaves windowOrientation at the value of a new
            // AppStyle; the same holds for the position below.
            if (orientation == "Window")
            {
                style.windowOrientation = "V";
            }

            if (orientation == "Taskbar")
            {
                style.windowOrientation = "H";
            }

            String position = PositionComBox.SelectedItem as string;

            if (position == "Top-Left")
            {
                style.windowPosition = "TL";
            }

            if (position == "Top-Right")
            {
                style.windowPosition = "TR";
            }

            if (position == "Bottom-Left")
            {
                style.windowPosition = "BL";
            }

            if (position == "Bottom-Right")
            {
                style.windowPosition = "BR";
            }

            return style;
        }

        private void Click_ok_SaveSettings(object sender, EventArgs e) // Speichert die Darstellungseinstellungen von Ruast.
        {
            // At least one of the two icons must stay enabled; otherwise nothing is written and
            // the window stays open for a change.
            if (!IsChecked(checkBox) && !IsChecked(checkBoxShow_in_Taskbar))
            {
                MessageBox.Show("Notification Icon or Taskbar Icon must be checked! \n\nPlease change and save again!", "RUAST Message!");
                
            }
            else
            {
                Window1 owner = this.Owner as Window1;

                #region Änderung der Ruast-Einstellungen speichern

                // Each element is written by its own SetSettings call; Border and Opacity use
                // ToString in the current culture, which Settings_Loaded parses back with the same
                // culture.
                XmlSettings.SetSettings(path, "WindowColor", AddNewStyle().appColor);
                XmlSettings.SetSettings(path, "BorderColor", AddNewStyle().borderColor);
                XmlSettings.SetSettings(path, "Border", AddNewStyle().border.ToString());
                XmlSettings.SetSettings(path, "Opacity", AddNewStyle().appOpacity.ToString());
                XmlSettings.SetSettings(path, "NotifyIcon", AddNewStyle().notifyIcon.ToString());
                XmlSettings.SetSettings(path, "TaskbarIcon", AddNewStyle().taskbarIcon.ToString());
                XmlSettings.SetSettings(path, "WindowOrientation", AddNewStyle().windowOrientation);
                XmlSettings.SetSettings(path, "WindowPosition", AddNewStyle().windowPosition);
                XmlSettings.SetSettings(path, "ScreenNumber", AddNewStyle().screenNumber.ToString());

                #endregion

                // Unlike Click_ok and the restore handler, saving keeps this window open after the
                // owner reloads.
                owner.reloadApp();


            }
        }

        #endregion

        private void Click_RestoreSettings(object sender, EventArgs e) // Stellt die ursprünglichen Voreinstellungen von Ruast wieder her.
        {
            // Only an explicit Yes writes the defaults; No leaves the file and the window
            // unchanged.
            if (MessageBox.Show("Are you sure to restore the default settings of Ruast?", 
                    "Restore default settings?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Window1 owner = this.Owner as Window1;

                #region Änderung der Ruast-Einstellungen speichern

                // The defaults use the same codes Settings_Loaded reads: "V" for the window
                // orientation, "BR" for bottom-right and 99 for the primary screen.
                XmlSettings.SetSettings(path, "WindowColor", "#1c1c1c");
                XmlSettings.SetSettings(path, "BorderColor", "#3f464e");
                XmlSettings.SetSettings(path, "Border", "0");
                // Written in the current culture, as Save writes it.
                XmlSettings.SetSettings(path, "Opacity", 0.92.ToString());
                XmlSettings.SetSettings(path, "NotifyIcon", "true");
                XmlSettings.SetSettings(path, "TaskbarIcon", "true");
                XmlSettings.SetSettings(path, "WindowOrientation", "V");
                XmlSettings.SetSettings(path, "WindowPosition", "BR");
                XmlSettings.SetSettings(path, "ScreenNumber", "99");
                #endregion

                owner.reloadApp();

                Close();
            }
        }

        private void Click_CheckForUpdates(object sender, EventArgs e) // Sucht nach Updates von Ruast.
        {            
            // The update check is left entirely to AppUpdate.
            AppUpdate.CheckForUpdates();
        }

        private void ShowVersionAndLicense()
        {
            // The version and license texts come from AppUpdate and AppLicense and are set once,
            // when the window is built.
            VersionText.Text = "Version " + AppUpdate.ShowVersionInAbout();
            LicenseText.Text = AppLicense.GetAppLicense();
        }       
        #region Button-Aktionen

        private void Link_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.softwarehouse.example");
        }
        
        private void btnNewColor_Click(object sender, EventArgs e)
        {
            // A Windows Forms dialog, so the result is a System.Drawing color rather than a WPF
            // one.
            var colorDialog = new System.Windows.Forms.ColorDialog();
            var result = colorDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // ToArgb printed as hex gives AARRGGBB; Substring(2, 6) drops the alpha, so opaque
                // red FFFF0000 becomes "#FF0000".
                WindowColorTextBox.Text = "#" + colorDialog.Color.ToArgb().ToString("X").Substring(2,6);
            }
        }

        private void btnNewBorderColor_Click(object sender, EventArgs e)
        {
            var colorDialog = new System.Windows.Forms.ColorDialog();
            var result = colorDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                BorderColorTextBox.Text = "#" + colorDialog.Color.ToArgb().ToString("X").Substring(2, 6);
            }
        }
        #endregion


        /// <summary>
        /// Prüft ob Admin oder nicht.
        /// </summary>
        public void IsAdministrator()
        {
            string sUserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            bool isElevated;

            // The same Administrators-role check that App runs at start.
            isElevated = CheckIfAdmin.IsRunningAsAdministrator();
            if (isElevated)
            {
                // The label text tells an elevated process from a normal one.
                AdminOrNotLabel.Text = "Ruast - " + sUserName + " (Administrator)";
            }
            else
            {
                AdminOrNotLabel.Text = "Ruast - " + sUserName + " (NO Administrator)";
            }
        }

        #region Validations

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Input is rejected when the typed text holds any non-digit, so "8" passes while "8.5"
            // and "-" do not.
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        #endregion
    }
}
