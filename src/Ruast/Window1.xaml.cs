/*
 * Runs a small launcher window whose look and buttons are read from an XML settings file in the
 * roaming app-data folder. LoadStyle applies each style and, through HorizontalPos or VerticalPos,
 * builds one button per file entry, with MakeIcon supplying its image. Window_Loaded and reloadApp
 * then move the window into the configured corner of a screen. Edits from the button menu,
 * clipboard paste and drag-and-drop are written to the file through XmlSettings, and reloadApp
 * then clears the panel and rebuilds it from the file. ID_OfButtonBefore holds the button that new
 * entries are placed relative to, and an optional tray icon offers open, reload, settings and
 * exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Diagnostics;
using System.Xml;
using System.Reflection;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Globalization;

namespace Ruast
{
    public partial class Window1 : Window
    {
        /// <summary>
        /// Tray icon. It stays null until LoadStyle finds NotifyIcon enabled, and is set back to
        /// null when that option is turned off.
        /// </summary>
        private System.Windows.Forms.NotifyIcon nIcon;
        /// <summary>
        /// Id of the button last right-clicked, pasted onto or dropped onto. AddNewButtonToPnl
        /// places new buttons relative to it, and while it is null they are appended instead.
        /// </summary>
        public string ID_OfButtonBefore;
        public string myBtnName;
        /// <summary>
        /// Name of the last right-clicked button, read from its tooltip.
        /// </summary>
        public string myBtnToolTipToString;
        /// <summary>
        /// Guard that keeps PreviewMouseMoveButton from starting a second drag while its DoDragDrop
        /// call is still running.
        /// </summary>
        private bool m_inMouseMove;
        /// <summary>
        /// Where the left button went down, relative to the pressed button. Later mouse positions
        /// are compared with it to decide when a drag starts.
        /// </summary>
        private System.Windows.Point thelastMouseDown;
        /// <summary>
        /// Settings file that every read and write in this window goes through. The environment
        /// variable is expanded once, when the window is created.
        /// </summary>
        private string path = Environment.ExpandEnvironmentVariables(@"%APPDATA%\RunAsTaskbar\RunAsTaskbar_settings.xml");
        /// <summary>
        /// Scratch holder for MakeIcon's result. The layout methods copy its ImageSource into each
        /// new Image right after the call, before the next button overwrites it.
        /// </summary>
        private ImageBrush iconBrush = new ImageBrush();
        /// <summary>
        /// True while a tray icon exists, so repeated LoadStyle calls create at most one.
        /// </summary>
        private bool check_nIcon = false;

        public Window1()
        {
            InitializeComponent();
            // The settings file is checked before LoadStyle reads it. LoadStyle needs the named
            // elements and the btnStyle resource that InitializeComponent creates, so it must come
            // after that call.
            CheckXMLFile.CheckStyle(path);
            LoadStyle();
            // Corner placement waits for Loaded, after LoadStyle has fixed the window's Width for
            // the chosen layout.
            Loaded += Window_Loaded;
        }

        /// <summary>
        /// Builds the tray icon from the embedded resources, with a menu of Open, Reload, Settings
        /// and Exit; each "-" entry becomes a separator. Open reuses the double-click handler,
        /// while Exit and Reload use the EventHandler-shaped overloads Close and bReload_Click.
        /// </summary>
        private void nIcon_Load()
        {
            nIcon = new System.Windows.Forms.NotifyIcon();
            System.Windows.Forms.MenuItem nIcon_openMenuItem = new System.Windows.Forms.MenuItem();
            System.Windows.Forms.MenuItem nIcon_exitMenuItem = new System.Windows.Forms.MenuItem();
            System.Windows.Forms.MenuItem nIcon_reloadMenuItem = new System.Windows.Forms.MenuItem();
            System.Windows.Forms.MenuItem nIcon_settingsMenuItem = new System.Windows.Forms.MenuItem();
            System.Windows.Forms.ContextMenu nIcon_contextMenu = new System.Windows.Forms.ContextMenu();

            nIcon.Text = "Ruast";

            System.Resources.ResourceManager resources = new System.Resources.ResourceManager("Ruast.Resources", Assembly.GetExecutingAssembly());
            nIcon.Icon = (System.Drawing.Icon)resources.GetObject("logoUAC_NewStyle1");

            nIcon.Visible = true;
            // A single click hides or minimizes the window, and a double click brings it back.
            nIcon.Click += new EventHandler(ShowFromNotification_oneClick);
            nIcon.DoubleClick += new EventHandler(ShowFromNotification_doubleClick);

            nIcon_openMenuItem.Text = "Open";
            nIcon_exitMenuItem.Text = "Exit";
            nIcon_reloadMenuItem.Text = "Reload";
            nIcon_settingsMenuItem.Text = "Settings";
            nIcon_openMenuItem.Click += new EventHandler(ShowFromNotification_doubleClick);
            nIcon_exitMenuItem.Click += new EventHandler(Close);
            nIcon_reloadMenuItem.Click += new EventHandler(bReload_Click);
            nIcon_settingsMenuItem.Click += (s, r) => OpenTabs_Window2(1);

            nIcon.ContextMenu = nIcon_contextMenu;
            nIcon.ContextMenu.MenuItems.Add(nIcon_openMenuItem);
            nIcon.ContextMenu.MenuItems.Add("-");
            nIcon.ContextMenu.MenuItems.Add(nIcon_reloadMenuItem);
            nIcon.ContextMenu.MenuItems.Add(nIcon_settingsMenuItem);
            nIcon.ContextMenu.MenuItems.Add("-");
            nIcon.ContextMenu.MenuItems.Add(nIcon_exitMenuItem);
        }

        #region Positions...
        /// <summary>
        /// Applies the corner set in each Style node; with several nodes, the last one wins. If
        /// GetProgrammStyle fails, the list is empty and the window is not moved.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<AppStyle> appStyleList = GetProgrammStyle();

            foreach (var appStyle in appStyleList)
            {
               if (appStyle.windowPosition == "BL")
               {
                    Position_BottomLeft(appStyle.screenNumber);
               }

                if (appStyle.windowPosition == "BR")
                {
                    Position_BottomRight(appStyle.screenNumber);
                }

                if (appStyle.windowPosition == "TL")
                {
                    Position_TopLeft(appStyle.screenNumber);
                }

                if (appStyle.windowPosition == "TR")
                {
                    Position_TopRight(appStyle.screenNumber);
                }
            }
        }

        /// <summary>
        /// Maps the configured screen number to an index into Screen.AllScreens. 99 selects the
        /// primary screen and any other in-range index is kept. With a single screen, or with a
        /// negative or out-of-range number, the result is 0. Example with three screens and the
        /// primary at index 2: 99 gives 2, 1 gives 1 and 5 gives 0.
        /// </summary>
        private int checkScreenNumber(int screenNumber)
        {
            var allScreens = System.Windows.Forms.Screen.AllScreens;

            if (allScreens.Length > 1 && (screenNumber == 99 || (screenNumber >= 0 && screenNumber < allScreens.Length)))
            {
                if (screenNumber == 99)
                {
                    for (int i = 0; i < allScreens.Length; i++)
                    {
                        if (allScreens[i].Primary) { screenNumber = i; }
                    }
                }
            }  
            else { return 0; }

            return screenNumber; 
        }

        /// <summary>
        /// Returns the screen's working area converted from device pixels to WPF units by scaling
        /// every field by 96/dpi. The dpi comes from a Graphics made on the desktop handle, so one
        /// factor is used for every screen. Integer division truncates: a 1920 x 1040 area at 144
        /// dpi becomes 1280 x 693.
        /// </summary>
        private System.Drawing.Rectangle checkWorkingAreaWithDPI(int screenNumber)
        {
            int dpi;
            System.Drawing.Rectangle workingRectangle = System.Windows.Forms.Screen.AllScreens[screenNumber].WorkingArea;

            //checking if screen is scaled
            using (var g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero)) { dpi = (int)g.DpiX; }

            var widthWithDPI = (workingRectangle.Width * 96) / dpi; //96 ordinary DPI
            var heightWithDPI = (workingRectangle.Height * 96) / dpi; //96 ordinary DPI

            // The origin is rescaled the same way, so Left, Top, Right and Bottom are all in
            // WPF units, also on a scaled secondary screen.
            workingRectangle.X = (workingRectangle.X * 96) / dpi;
            workingRectangle.Y = (workingRectangle.Y * 96) / dpi;
            workingRectangle.Width = widthWithDPI;
            workingRectangle.Height = heightWithDPI;

            return workingRectangle;
        }

        /// <summary>
        /// Height is the window's WPF height, so Top + Height lands exactly on the bottom of the
        /// working area.
        /// </summary>
        private void Position_BottomLeft(int screenNumber) 
        {
            var rect = checkWorkingAreaWithDPI(checkScreenNumber(screenNumber));

            Left = rect.Left;
            Top = rect.Bottom - Height;
        }

         /// <summary>
         /// Example: a working-area right edge of 1280 and a Width of 510 give Left 770.
         /// </summary>
         private void Position_BottomRight(int screenNumber)
         {
            var rect = checkWorkingAreaWithDPI(checkScreenNumber(screenNumber));

            Left = rect.Right - Width;
            Top = rect.Bottom - Height; 
         }

         private void Position_TopLeft(int screenNumber)
         {
            var rect = checkWorkingAreaWithDPI(checkScreenNumber(screenNumber));

            Left = rect.Left;
            Top = rect.Top;
         }

         private void Position_TopRight(int screenNumber)
         {
            var rect = checkWorkingAreaWithDPI(checkScreenNumber(screenNumber));

            Left = rect.Right - Width;
            Top = rect.Top;
         }
    #endregion

        #region Style...
        /// <summary>
        /// Applies every Style node in order, so later nodes override earlier ones. Each pass sets
        /// the background colour and opacity, the border, and the tray and taskbar icons, then
        /// fills the button panel through HorizontalPos or VerticalPos. Those methods only add to
        /// pnl, so reloadApp clears it first. A bad colour or brush string throws, which ends the
        /// loop with a message and keeps whatever was already set.
        /// </summary>
        public void LoadStyle()
        {            
        try
            {
                List<AppStyle> appStyleList = GetProgrammStyle();

                Color color;
                SolidColorBrush brush;

                BrushConverter convertBrush;

            foreach (var appStyle in appStyleList)
                {
                    // ConvertFromString accepts a name such as Black or a hex value such as
                    // #FF202020. An unknown string throws into the catch below.
                    color = (Color)ColorConverter.ConvertFromString(appStyle.appColor);
                    brush = new SolidColorBrush(color);
                    // Opacity is set on the background brush only, so the buttons drawn over it
                    // stay fully opaque.
                    brush.Opacity = appStyle.appOpacity;
                    Background = brush;

                    BorderThickness = new Thickness(appStyle.border);

                    convertBrush = new BrushConverter();
                    BorderBrush = (Brush)convertBrush.ConvertFrom(appStyle.borderColor);

                    // check_nIcon stops a second tray icon from being created on a reload. Turning
                    // the option off hides and disposes the icon, so turning it back on creates a
                    // new one.
                    if (appStyle.notifyIcon && !check_nIcon) 
                    {
                        nIcon_Load();
                        nIcon.Visible = true;
                        check_nIcon = true;
                    }
                    if (!appStyle.notifyIcon && nIcon != null)                
                    { 
                        nIcon.Visible = false;
                        nIcon.Dispose();
                        nIcon = null;
                        check_nIcon = false;
                    }

                    // Any value other than H gives the vertical layout.
                    if (appStyle.windowOrientation == "H") { HorizontalPos(); }
                    else { VerticalPos(); }

                    // Without a taskbar entry, a single click on the tray icon hides the window
                    // instead of minimizing it.
                    if (appStyle.taskbarIcon) { ShowInTaskbar = true; }
                    else { ShowInTaskbar = false; }
                   
                }
            }
            catch 
            {
                MessageBox.Show("Something is wrong in the settings file. Your settings are restored to default!", "RUAST Message!");
            }
        }
        #endregion

        #region XmlReader Functions...
        /// <summary>
        /// Reads the file from disk on every call and turns each /Settings/Style node into an
        /// AppStyle. All nine child elements are required. A missing element makes SelectSingleNode
        /// return null so InnerText throws, and a bad number or boolean makes Parse throw. On any
        /// failure a message is shown and the styles parsed so far are returned, so callers may get
        /// an empty list.
        /// </summary>
        private List<AppStyle> GetProgrammStyle()
        {
            List<AppStyle> appStyleList = new List<AppStyle>();
        try
            {
                var XmlDoc = new XmlDocument();
                // With a null resolver, the document loads without fetching any external DTD or
                // entity it refers to.
                XmlDoc.XmlResolver = null;
                XmlDoc.Load(path);

                var nodeList = XmlDoc.DocumentElement.SelectNodes("/Settings/Style");

                string[] stringsList = new string[] {"WindowColor", "Border", "BorderColor", "WindowOrientation", "Opacity", "NotifyIcon", "TaskbarIcon", "WindowPosition", "ScreenNumber" };

                foreach (XmlNode node in nodeList)
                {
                    AppStyle currentStyle = new AppStyle();
                    currentStyle.appColor = node.SelectSingleNode(stringsList[0]).InnerText;
                    // Parsed with the current culture, so the decimal separator must match the
                    // user's regional settings: 0,8 rather than 0.8 where the comma is the
                    // separator.
                    currentStyle.border = double.Parse(node.SelectSingleNode(stringsList[1]).InnerText, CultureInfo.CurrentCulture);
                    currentStyle.borderColor = node.SelectSingleNode(stringsList[2]).InnerText;
                    currentStyle.windowOrientation = node.SelectSingleNode(stringsList[3]).InnerText;
                    currentStyle.appOpacity = double.Parse(node.SelectSingleNode(stringsList[4]).InnerText, CultureInfo.CurrentCulture);
                    // Boolean.Parse accepts True or False in any letter case, with surrounding
                    // spaces; anything else throws.
                    currentStyle.notifyIcon = Boolean.Parse(node.SelectSingleNode(stringsList[5]).InnerText);
                    currentStyle.taskbarIcon = Boolean.Parse(node.SelectSingleNode(stringsList[6]).InnerText);
                    currentStyle.windowPosition = node.SelectSingleNode(stringsList[7]).InnerText;
                    currentStyle.screenNumber = int.Parse(node.SelectSingleNode(stringsList[8]).InnerText, CultureInfo.CurrentCulture);
                    appStyleList.Add(currentStyle);
                }
            }
            catch
            {
                MessageBox.Show("Something is wrong in the settings file. Your settings are restored to default!", "RUAST!");
            }
            return appStyleList;
        }


        /// <summary>
        /// Builds a MakeButton for each /Settings/Buttons/Button node in file order, which is the
        /// order the buttons appear in the panel. The id is taken from the element's first
        /// attribute, whatever its name. Name and Action are required, while a missing Parameter or
        /// Icon becomes an empty string.
        /// </summary>
        private List<MakeButton> GetProgrammButtons()
        {
            List<MakeButton> buttonList = new List<MakeButton>();
            try
            {
                var XmlDoc = new XmlDocument();
                XmlDoc.XmlResolver = null;
                XmlDoc.Load(path);

                var nodeList = XmlDoc.DocumentElement.SelectNodes("/Settings/Buttons/Button");

                foreach (XmlNode node in nodeList)
                {
                    var currentButton = new MakeButton();
                    currentButton.id = node.Attributes.Item(0).Value;
                    currentButton.name = node.SelectSingleNode("Name").InnerText;
                    currentButton.action = node.SelectSingleNode("Action").InnerText;
                    if (node.SelectSingleNode("Parameter") == null) { currentButton.parameter = ""; }
                    else { currentButton.parameter = node.SelectSingleNode("Parameter").InnerText; }
                    if (node.SelectSingleNode("Icon") == null) { currentButton.icon = ""; }
                    else { currentButton.icon = node.SelectSingleNode("Icon").InnerText; }              
                    buttonList.Add(currentButton);
                }
            }
            catch (Exception)
            {
                // A broken button list closes the window after saying so. The list built so far is
                // still returned to the caller.
                MessageBox.Show("Something is wrong in the buttons of the settings file!", "RUAST Message!");
                Close();
            }
            return buttonList;
        }
        #endregion

        #region Main Window Events   
        //form close 
        private void bExit_Click(object sender, RoutedEventArgs e)
        {
            // The tray icon is hidden first so it leaves the notification area together with the
            // window.
            if (nIcon != null) { nIcon.Visible = false; }
            this.Close();
        }
        /// <summary>
        /// EventHandler-shaped overload, so the tray menu's Exit item can close the window.
        /// </summary>
        private void Close(object sender, EventArgs e)
        {
            if (nIcon != null) { nIcon.Visible = false; }
            this.Close();
        }

        //Context for MainWindow
        private void Right_Click(object sender, RoutedEventArgs e)
        {
            // A fresh menu is built on each right click and set as the window's ContextMenu. The
            // number passed to OpenTabs_Window2 picks the tab: 1 for Settings and 2 for Info.
            ContextMenu windowMenu = new ContextMenu();

            MenuItem settingsItem = new MenuItem();
            settingsItem.Header = "Settings";
            settingsItem.Click += (s, r) => OpenTabs_Window2(1); //1 == Settings Tab
            MenuItem infoItem = new MenuItem();
            infoItem.Header = "Info";
            infoItem.Click += (s, r) => OpenTabs_Window2(2);

            windowMenu.Items.Add(settingsItem);
            windowMenu.Items.Add(infoItem);

            this.ContextMenu = windowMenu; 
        }
        
        //Context Settings Run
        private void RunWindow2(object sender, EventArgs e)
        {
            // Opens an empty Window2 owned by this window, then restores this window if it was
            // minimized.
            Window2 newWindow = new Window2();
            newWindow.Owner = this;
            newWindow.Show();
            newWindow.Activate();
            WindowState = WindowState.Normal;
        }

        private void RunWindow2ToModify(MakeButton btn)
        {
            // Same steps as RunWindow2, but the chosen button is handed to Window2 after it is
            // shown.
            Window2 newWindow = new Window2();
            newWindow.Owner = this;
            newWindow.Show();
            newWindow.Activate();
            WindowState = WindowState.Normal;
            newWindow.ModifyButton(btn);
        }
        #endregion

        //open Tab of Window2
        private void OpenTabs_Window2(int tabNumber)
        {
            // OpenRightTab is called before Show, whereas RunWindow2ToModify calls ModifyButton
            // only after Show.
            Window2 newWindow = new Window2();
            newWindow.OpenRightTab(tabNumber);
            newWindow.Owner = this;
            newWindow.Show();
            newWindow.Activate();
            WindowState = WindowState.Normal;
        }

        #region

        /// <summary>
        /// With a taskbar entry, the window is minimized only from Normal, so a maximized window is
        /// left as it is. Without a taskbar entry, it is hidden instead, since a minimized window
        /// would have no taskbar entry to restore it from.
        /// </summary>
        private void ShowFromNotification_oneClick(object sender, EventArgs e)
        {
            if (ShowInTaskbar) { if (WindowState == WindowState.Normal) { WindowState = System.Windows.WindowState.Minimized; } }
            if (!ShowInTaskbar) { Visibility = System.Windows.Visibility.Hidden; }
        }

        private void ShowFromNotification_doubleClick(object sender, EventArgs e)
        {
           // Turning Topmost on and straight back off brings the window in front of others without
           // leaving it always on top.
           if (ShowInTaskbar) { Show(); WindowState = WindowState.Normal; Topmost = true; Topmost = false; }
           // In tray-only mode, the hidden window is made visible again before it is raised.
           if (!ShowInTaskbar) { Visibility = System.Windows.Visibility.Visible; Show(); WindowState = WindowState.Normal; Topmost = true; Topmost = false; }
        } 
        #endregion

        #region Reload
       
        /// <summary>
        /// Rebuilds the window from the settings file after an edit. It shows and restores the
        /// window, removes every button, reapplies the style and buttons through LoadStyle, then
        /// repositions the window the same way Window_Loaded does.
        /// </summary>
        public void reloadApp()
        {
            Activate();
            Show();
            WindowState = WindowState.Normal;

            // Cleared first because HorizontalPos and VerticalPos only add to pnl.
            pnl.Children.RemoveRange(0, pnl.Children.Count);

            LoadStyle();
            // Pumps the dispatcher for about 10 ms (10 x 10,000 = 100,000 ticks), so pending
            // layout of the rebuilt panel runs before the position is computed.
            waitingFor(10 * TimeSpan.TicksPerMillisecond); 

            // The file is read again here, and the positioning uses the Width that LoadStyle just
            // set.
            List<AppStyle> appStyleList = GetProgrammStyle();

            foreach (var appStyle in appStyleList)
            {
                if (appStyle.windowPosition == "BL")
                {
                    Position_BottomLeft(appStyle.screenNumber);
                }

                if (appStyle.windowPosition == "BR")
                {
                    Position_BottomRight(appStyle.screenNumber);
                }

                if (appStyle.windowPosition == "TL")
                {
                    Position_TopLeft(appStyle.screenNumber);
                }

                if (appStyle.windowPosition == "TR")
                {
                    Position_TopRight(appStyle.screenNumber);
                }
            }
        }

        /// <summary>
        /// Shows the popup for about one second. Because waitingFor keeps the UI running meanwhile,
        /// the popup is drawn and then closed within this call.
        /// </summary>
        private void PopupWindow()
        {
            PopupText.IsOpen = true;
            waitingFor(TimeSpan.TicksPerSecond);
            PopupText.IsOpen = false;
        }

        /// <summary>
        /// Spins until the given number of ticks has passed on the wall clock. Each pass invokes an
        /// empty callback at Background priority, which returns only after queued work of higher
        /// priority, such as input, layout and rendering, has run, so the window keeps responding.
        /// Example: TimeSpan.TicksPerSecond is 10,000,000 ticks, which is one second.
        /// </summary>
        private void waitingFor(long ticks)
        {
            long endTime = DateTime.Now.AddTicks(ticks).Ticks;

            while (endTime > DateTime.Now.Ticks)
            {
                this.Dispatcher.Invoke(
                    DispatcherPriority.Background,
                    new DispatcherOperationCallback(delegate { return null; }),
                    null);
            }
        }

        /// <summary>
        /// EventHandler-shaped so the tray menu's Reload item can use it too.
        /// </summary>
        private void bReload_Click(object sender, EventArgs e)
        {
            reloadApp();
            PopupWindow();
        }
        #endregion

        #region On Main Window Key Click

        /// <summary>
        /// Handles keys on release: F5 reloads, S opens the settings file in Notepad for hand
        /// editing, and R starts whatever files are on the clipboard.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                reloadApp();
                PopupWindow();
            }
            if (e.Key == Key.S)
            {
                // Changes made in Notepad take effect on the next reload, because this window only
                // reads the file when it loads or reloads.
                Process.Start(Environment.ExpandEnvironmentVariables(@"%windir%\system32\notepad.exe"), path);
            }
            if (e.Key == Key.R)
            {
                PasteButton_ForRunOnly(sender, e);
            }
        }
        #endregion

        #region Button Click Event...

        /// <summary>
        /// Starts the button's action with its parameter string as arguments; an empty parameter
        /// passes no arguments. A failure to start, such as a missing file, is shown in a message
        /// and does not end the program.
        /// </summary>
        private void bClick(object sender, System.Windows.RoutedEventArgs e, string runApp, string parameter)
        {
            try
            {
                Process.Start(runApp, parameter);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Ruast Message!");
            }
        }
        #endregion

        /// <summary>
        /// GDI call that frees the HBITMAP made by Bitmap.GetHbitmap.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        private static ImageSource imageSourceForImageControl(System.Drawing.Bitmap icon)
        {
           
            // GetHbitmap creates a GDI bitmap. The BitmapSource holds its own copy, so the GDI
            // bitmap is deleted and the Bitmap disposed once it is made.
            IntPtr hBitmap = icon.GetHbitmap();
            // Int32Rect.Empty converts the whole bitmap.
            try { return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap( hBitmap,IntPtr.Zero,Int32Rect.Empty,BitmapSizeOptions.FromEmptyOptions()); }
            finally { DeleteObject(hBitmap); icon.Dispose(); }
        }

        #region ContextButton

        /// <summary>
        /// Runs on right-button up. It builds the menu the button will show and records this
        /// button's id, so Add and Paste insert relative to it.
        /// </summary>
        private void button_MouseRightButtonUp(object sender, System.Windows.RoutedEventArgs e, object o)
        {
            // sender is the clicked button and o its MakeButton, bound when HorizontalPos or
            // VerticalPos built the button.
            Button clickedButton = sender as Button;
            ContextMenu buttonMenu = new ContextMenu();
            MakeButton btn = o as MakeButton;
            myBtnToolTipToString = clickedButton.ToolTip.ToString();
            ID_OfButtonBefore = btn.id;

            MenuItem deleteItem = new MenuItem();
            deleteItem.Header = "Delete";
            // The two handlers run in the order they were added: the button is removed from the
            // file, then the panel is rebuilt from the file.
            deleteItem.Click += (s, r) => XmlSettings.RemoveButton(path, btn.id);
            deleteItem.Click += (s, r) => reloadApp();

            MenuItem addItem = new MenuItem();
            addItem.Header = "Add";
            addItem.Click += RunWindow2;

            MenuItem modifyItem = new MenuItem();
            modifyItem.Header = "Modify";
            modifyItem.Click += (s, r) => RunWindow2ToModify(btn);
            
            MenuItem pasteItem = new MenuItem();
            pasteItem.Header = "Paste";
            // Paste turns the files on the clipboard into buttons placed relative to this one.
            pasteItem.Click += (s, r) => WrapPanel_PasteButton(sender, e, btn);

            MenuItem pasteForRunItem = new MenuItem();
            pasteForRunItem.Header = "Paste for Run";
            // Paste for Run starts the clipboard files without saving a button.
            pasteForRunItem.Click += PasteButton_ForRunOnly;

            buttonMenu.Items.Add(addItem);
            buttonMenu.Items.Add(modifyItem);
            buttonMenu.Items.Add(new System.Windows.Controls.Separator());
            buttonMenu.Items.Add(pasteItem);
            buttonMenu.Items.Add(pasteForRunItem);
            buttonMenu.Items.Add(new System.Windows.Controls.Separator());
            buttonMenu.Items.Add(deleteItem); 


            clickedButton.ContextMenu = buttonMenu; //kontext bindinam su mygtuku
        }


        #endregion

        #region Make Icons for Button
        /// <summary>
        /// Picks the image for a button and leaves it in iconBrush.ImageSource. A default comes
        /// first: the action file's own icon when that file exists and no icon is set, one shell32
        /// icon for a folder, and another shell32 icon for anything else. A non-empty Icon then
        /// overrides the default with a .png or .ico file, or with an .exe or .dll plus an optional
        /// ,index. Example: C:\Tools\app.dll,3 splits into the path and 3, so icon 3 of that file
        /// is used.
        /// </summary>
        private void MakeIcon(MakeButton btn)
        {
            // Split before lowercasing, so the path in iconArray keeps its original case. btn.icon
            // is lowercased only so the extension checks also match .PNG or .Dll.
            string[] iconArray = btn.icon.Split(',');
            btn.icon = btn.icon.ToLower();
            // An existing file that has a custom icon falls through to the last branch below, and
            // the custom icon then replaces that default.
            if (File.Exists(btn.action) && string.IsNullOrEmpty(btn.icon))
            {
              System.Drawing.Bitmap image1 = IconExtractor.GetIconOldSchool(btn.action).ToBitmap();
              iconBrush.ImageSource = imageSourceForImageControl(image1);
            }
            else if (Directory.Exists(btn.action))
            {
               System.Drawing.Icon icon1 = IconExtractor.Extract(Environment.ExpandEnvironmentVariables(@"%systemroot%\system32\shell32.dll"), 126);
               System.Drawing.Bitmap image2 = icon1.ToBitmap();
               iconBrush.ImageSource = imageSourceForImageControl(image2);
            }
            else
            {
                System.Drawing.Icon icon1 = IconExtractor.Extract(Environment.ExpandEnvironmentVariables(@"%windir%\System32\shell32.dll"), 0);
                System.Drawing.Bitmap image1 = icon1.ToBitmap();
                iconBrush.ImageSource = imageSourceForImageControl(image1);
             }

            if (!string.IsNullOrEmpty(btn.icon))
            {
                
                if (btn.icon.Contains(".png"))
                {
                    // A .png is loaded as a bitmap and replaces the default icon chosen above.
                    System.Drawing.Bitmap newBitmap = new System.Drawing.Bitmap(btn.icon);
                    iconBrush.ImageSource = imageSourceForImageControl(newBitmap);
                }
                if (btn.icon.Contains(".ico"))
                {
                    
                    System.Drawing.Icon icon1 = new System.Drawing.Icon(btn.icon, 0, 0);
                    System.Drawing.Bitmap image2 = icon1.ToBitmap();
                    iconBrush.ImageSource = imageSourceForImageControl(image2);
                }
                if (btn.icon.Contains(".exe") || btn.icon.Contains(".dll"))
                {              
                    // Without a comma, the file's first icon, index 0, is used.
                    if (!btn.icon.Contains(","))
                    {
                        System.Drawing.Icon icon1 = IconExtractor.Extract(btn.icon, 0);
                        System.Drawing.Bitmap image2 = icon1.ToBitmap();
                        iconBrush.ImageSource = imageSourceForImageControl(image2);
                    }
                    else
                    {
                        // The index must be an integer. Anything else makes int.Parse throw, which
                        // the calling layout method's catch reports, and the remaining buttons are
                        // not built.
                        System.Drawing.Icon icon1 = IconExtractor.Extract(iconArray[0], int.Parse(iconArray[1]));
                        System.Drawing.Bitmap image2 = icon1.ToBitmap();
                        iconBrush.ImageSource = imageSourceForImageControl(image2);
                    }
                }
            }
        }

        #endregion

        #region Adding Buttons to Panel
        /// <summary>
        /// Only writes the button to the settings file; callers reload afterwards to show it. With
        /// an empty panel or no recorded target the button is appended, otherwise it is placed
        /// relative to ID_OfButtonBefore. Errors from XmlSettings are shown in a message.
        /// </summary>
        public void AddNewButtonToPnl(MakeButton btn)
        {
            try
            {
                if (pnl.Children.Count == 0 || ID_OfButtonBefore == null) { XmlSettings.AddButton(path, btn); }
                else { XmlSettings.InsertButton(path, ID_OfButtonBefore, btn); }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Ruast Message!");
            }
        }
        #endregion

        #region Paste from Widnows-Explorer
        /// <summary>
        /// Makes a button for each file or folder on the clipboard, placed relative to the
        /// right-clicked button o. It then rebuilds the panel, also when the clipboard held no
        /// files.
        /// </summary>
        private void WrapPanel_PasteButton(object sender, System.Windows.RoutedEventArgs e, object o)
        {
            MakeButton btn = new MakeButton();

            IDataObject iData = System.Windows.Clipboard.GetDataObject();
            if (iData.GetDataPresent(DataFormats.FileDrop)) //jeigu nukopijuotas failas/katalogas
            {
                string[] path_Drag_Drop = (String[])iData.GetData(DataFormats.FileDrop);
                foreach (string dataToDOWrite in path_Drag_Drop)
                {
                    FileInfo fileInfo = new FileInfo(dataToDOWrite);
                    String fileName_writable = fileInfo.FullName;
                    String name_of_button = fileInfo.Name;
                    // A drive root such as C:\ has an empty Name, so the full path becomes the
                    // label.
                    if (String.IsNullOrEmpty(name_of_button)) {name_of_button = fileName_writable;}
                    // A new id is made on each pass, because the same btn object is reused for
                    // every path.
                    btn.id = MakeIDClass.MakeID();
                    btn.name = name_of_button;
                    btn.action = fileName_writable;
                    MakeButton targetButton = o as MakeButton;
                    ID_OfButtonBefore = targetButton.id;
                    AddNewButtonToPnl(btn);
                }
            }
            reloadApp();
        }

        /// <summary>
        /// Starts each file or folder on the clipboard through the shell, as a double click in
        /// Explorer would. Each failure gets its own message and the remaining files still start.
        /// </summary>
        private void PasteButton_ForRunOnly(object sender, System.Windows.RoutedEventArgs e)
        {
            MakeButton btn = new MakeButton();
            IDataObject iData = System.Windows.Clipboard.GetDataObject();
            if (iData.GetDataPresent(DataFormats.FileDrop)) //jeigu nukopijuotas failas/katalogas
            {
                string[] path_Drag_Drop = (String[])iData.GetData(DataFormats.FileDrop);
                //vis tiek ciklas, nes galima nukopijuot kelis failus
                foreach (string dataToDOWrite in path_Drag_Drop)
                {
                    FileInfo fileInfo = new FileInfo(dataToDOWrite);
                    String fileName_writable = fileInfo.FullName;
                    try { Process.Start(fileName_writable); }
                    catch (Exception exc)
                    { MessageBox.Show(exc.Message, "Ruast Message!"); 
                    }
                }
            }
        }
        #endregion

        #region Drag and Drop Functions
        /// <summary>
        /// Drop handler on each button, where o is the target's MakeButton. A MakeButton payload
        /// comes from PreviewMouseMoveButton and moves that button next to the target. A FileDrop
        /// payload from Explorer adds one button per file. In both cases the panel is rebuilt
        /// afterwards.
        /// </summary>
        private void WrapPanel_Drop(object sender, System.Windows.DragEventArgs e, object o)
        {
            //kai is main mesta perkeli mygtuka uzduot ant kito
            MakeButton newButton = new MakeButton();
            MakeButton btn = o as MakeButton;
            // Read before the presence check; it is null for a file drop and used only inside the
            // branch below.
            var draggedButton = (MakeButton)e.Data.GetData(typeof(MakeButton));
            if (e.Data.GetDataPresent(typeof(MakeButton)))
            {
                // A move is made by inserting a copy with a new id next to the target and then
                // deleting the original by its old id. The original is deleted only when the copy
                // is in the file (CheckForID is false once the id is taken), so a failed insert
                // never loses the button.
                newButton.id = MakeIDClass.MakeID();
                newButton.name = draggedButton.name;
                newButton.action = draggedButton.action;
                newButton.parameter = draggedButton.parameter;
                newButton.icon = draggedButton.icon;
                ID_OfButtonBefore = btn.id;
                AddNewButtonToPnl(newButton);
                if (!XmlSettings.CheckForID(path, newButton.id)) { XmlSettings.RemoveButton(path, draggedButton.id); }
            }
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // With autoConvert set to true, data held in a compatible format can also be
                // returned as a file list.
                var fileDrops = (string[])e.Data.GetData(DataFormats.FileDrop, true);
                fileDrops.ToList().ForEach(i =>
                {
                    FileInfo fileInfo = new FileInfo(i);
                    String fileName_writable = fileInfo.FullName;
                    String name_of_button = fileInfo.Name;
                    if (String.IsNullOrEmpty(name_of_button)) { name_of_button = fileName_writable; }
                    // newButton is shared by all the dropped files, so each file gives it a new
                    // id, name and action before it is written.
                    newButton.id = MakeIDClass.MakeID();
                    newButton.name = name_of_button;
                    newButton.action = fileName_writable;
                    ID_OfButtonBefore = btn.id;
                    AddNewButtonToPnl(newButton);
                });
            }
            reloadApp();
        }

        /// <summary>
        /// Records where the left button was pressed, relative to the button; this is the start
        /// point for the drag threshold.
        /// </summary>
        private void MouseDownCheck(object sender, MouseButtonEventArgs e, object o)
        {
            var myBtn = o as Button;
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                thelastMouseDown = e.GetPosition(myBtn); //return position from ORIGIN
        }

        /// <summary>
        /// Starts a drag once the mouse has moved more than 10 units on either axis with the left
        /// button held. The payload is the button's MakeButton, which WrapPanel_Drop reads back by
        /// type. Example: pressed at (5,5), a move to (16,5) differs by 11 on X, so the drag
        /// begins.
        /// </summary>
        private void PreviewMouseMoveButton(object sender, MouseEventArgs e, object o, object a) //mygtuko DragAndDrop 
        {
            Button myBtn = o as Button;
            MakeButton btn = a as MakeButton;

            // The flag stays set for the whole call, including the blocking DoDragDrop, so any
            // move handled during it returns at once.
            if (!m_inMouseMove)
            {
                m_inMouseMove = true;
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    var currentPosition = e.GetPosition(myBtn);
                    if (Math.Abs(currentPosition.X - thelastMouseDown.X) > 10.0 || Math.Abs(currentPosition.Y - thelastMouseDown.Y) > 10.0)
                    {
                        System.Windows.DragDrop.DoDragDrop(myBtn, btn, System.Windows.DragDropEffects.Move);
                        e.Handled = true;
                    }
                }

                m_inMouseMove = false;
            }
        }
        #endregion

        /// <summary>
        /// Builds the horizontal layout: a 510-wide window with a row of 30 x 30 icon-only buttons,
        /// with brd taken out of stack. The window and panel settings are applied inside the loop,
        /// so with no buttons they are left as they were.
        /// </summary>
        private void HorizontalPos()
        {
            try
            {
                List<MakeButton> buttonsList = GetProgrammButtons();
                foreach (var currentButton in buttonsList)
                {
                    Button myBtn = new Button();
                    myBtn.AllowDrop = true;
                    myBtn.Style = FindResource("btnStyle") as Style;
                    myBtn.ToolTip = currentButton.name;
                    MinWidth = 510;
                    Width = 510;
                    MaxWidth = 510;
                    myBtn.BorderBrush = Brushes.Transparent;

                    // Environment variables are expanded before MakeIcon, so File.Exists and the
                    // launched action see real paths rather than %windir%-style text.
                    currentButton.action = Environment.ExpandEnvironmentVariables(currentButton.action);
                    currentButton.icon = Environment.ExpandEnvironmentVariables(currentButton.icon);

                    MakeIcon(currentButton); //ikonos padejimas i principa
                    pnl.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    pnl.Margin = new Thickness(0, 20, 0, 5); //paneles nuo virsaus atitraukimui
                    stack.Margin = new Thickness(0, 2, 0, 0);
                    stack.Children.Remove(brd);

                    // The Image keeps this ImageSource object, so later MakeIcon calls that
                    // replace iconBrush.ImageSource do not change it.
                    System.Windows.Controls.Image buttonImage = new System.Windows.Controls.Image
                    {
                        MaxHeight = 30,
                        MaxWidth = 30,
                        Source = iconBrush.ImageSource,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left
                    };

                    myBtn.Content = buttonImage; 

                    myBtn.Background = Brushes.Transparent;
                    myBtn.Foreground = Brushes.Transparent;
                    myBtn.Width = 30;
                    myBtn.Height = 30;

                    // Count is the number of buttons already added. The first eleven buttons get
                    // no vertical margin; from the twelfth on (Count 11 and up), each gets 10
                    // above and 5 below.
                    if (pnl.Children.Count > 10) { myBtn.Margin = new Thickness(10, 10, 5, 5); }
                    else { myBtn.Margin = new Thickness(10, 0, 5, 0); }

                    // The lambdas capture this iteration's currentButton, so each button launches
                    // and moves its own entry.
                    myBtn.Click += (sender, e) => bClick(sender, e, currentButton.action, currentButton.parameter);
                    myBtn.MouseRightButtonUp += (sender, e) => button_MouseRightButtonUp(sender, e, currentButton);
                    myBtn.Drop += (sender, e) => WrapPanel_Drop(sender, e, currentButton);
                    myBtn.PreviewMouseMove += (sender, e) => PreviewMouseMoveButton(sender, e, myBtn, currentButton);
                    myBtn.PreviewMouseDown += (sender, e) => MouseDownCheck(sender, e, myBtn);
                    pnl.Width = 510;
                    pnl.Children.Add(myBtn);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Ruast Message!");
            }
        }
        /// <summary>
        /// Builds the vertical layout: a 240-wide window listing each button as a small icon beside
        /// its name in white, with brd put back into stack if HorizontalPos removed it. As in
        /// HorizontalPos, the window and panel settings are set per button, and any exception stops
        /// the remaining buttons and shows a message.
        /// </summary>
        private void VerticalPos()
        {
            try
            {
                List<MakeButton> buttonsList = GetProgrammButtons();
                foreach (var currentButton in buttonsList)
                {
                    Button myBtn = new Button();
                    myBtn.AllowDrop = true;
                    myBtn.Style = FindResource("btnStyle") as Style;
                    myBtn.ToolTip = currentButton.name;
                    myBtn.BorderBrush = Brushes.Transparent;

                    MinWidth = 240;
                    Width = 240;
                    MaxWidth = 240;

                    currentButton.action = Environment.ExpandEnvironmentVariables(currentButton.action);
                    currentButton.icon = Environment.ExpandEnvironmentVariables(currentButton.icon);
                    
                    MakeIcon(currentButton); //ikonos padejimas i principa

                   
                    Grid thisGrid = new Grid();

                    ColumnDefinition columnIcon = new ColumnDefinition();
                    ColumnDefinition columnName = new ColumnDefinition();

                    thisGrid.ColumnDefinitions.Add(columnIcon);
                    thisGrid.ColumnDefinitions.Add(columnName);

                    RowDefinition row = new RowDefinition();
                    row.Height = new GridLength(32);
                    thisGrid.RowDefinitions.Add(row);

                    TextBlock btnName = new TextBlock();
                    // The label reuses the tooltip, which holds the button's name.
                    btnName.Text = (string)myBtn.ToolTip;
                    btnName.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
                    btnName.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                    System.Windows.Controls.Image buttonImage = new System.Windows.Controls.Image
                    {
                        MaxHeight = 17.5,
                        MaxWidth = 17.5,
                        Margin = new Thickness(0, 0, 4, 0),
                        Source = iconBrush.ImageSource,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left
                    };

                    // The Image keeps the default row and column 0, so the icon sits to the left
                    // of the name in the single 32-high row.
                    Grid.SetRow(btnName, 0);
                    Grid.SetColumn(btnName, 1);
                    thisGrid.Children.Add(buttonImage);
                    thisGrid.Children.Add(btnName);

                    myBtn.Content = thisGrid;
                    this.ResizeMode = ResizeMode.CanMinimize;
                    pnl.Margin = new Thickness(0, 35, 0, 5); //paneles nuo virsaus atitraukimui
                    pnl.Orientation = System.Windows.Controls.Orientation.Vertical;

                    myBtn.Background = Brushes.Transparent;
                    myBtn.Foreground = Brushes.White;
                    myBtn.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    myBtn.Margin = new Thickness(15, 0, 0, 0);
                   
                    stack.Margin = new Thickness(6, 6, 0, 0);
                    if (!stack.Children.Contains(brd))
                    { stack.Children.Add(brd);}

                    myBtn.Click += (sender, e) => bClick(sender, e, currentButton.action, currentButton.parameter);
                    myBtn.MouseRightButtonUp += (sender, e) => button_MouseRightButtonUp(sender, e, currentButton);
                    myBtn.Drop += (sender, e) => WrapPanel_Drop(sender, e, currentButton);
                    myBtn.PreviewMouseMove += (sender, e) => PreviewMouseMoveButton(sender, e, myBtn, currentButton);
                    myBtn.PreviewMouseDown += (sender, e) => MouseDownCheck(sender, e, myBtn);
                    pnl.Width = 400;
                    pnl.Children.Add(myBtn);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Ruast Message!");
            }
        }
    }
}
