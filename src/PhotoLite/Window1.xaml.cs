/*
 * Main window of a photo application, coordinating startup, window chrome, registration and update
 * checks around the embedded photo, settings and batch-processing controls. The constructor picks
 * up an optional command-line file, builds the registry path from the assembly title and company,
 * reads registry values and shows a blocking splash. Window_Loaded then initializes the child
 * controls, takes the registration state from RegSys and shows the registration panel unless
 * registered, and may start a background update check. Menu items mostly forward to ucConvertPhoto
 * handlers with null arguments. The update worker writes m_eUpdateState, m_sUpdateUrl and
 * m_bUpdateAvailable on a pool thread; the completion handler reads them on the UI thread, and
 * m_bManualUpdate decides whether the result is always shown.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Input;
using Microsoft.Win32;
using System.Xml;
using EMUpdateClass;
using System.Windows.Threading;
using System.Reflection;

namespace PhotoLite
{
    public partial class Window1 : Window
    {
        #region vars
        /// <summary>
        /// Address of the update description file, passed to CEMUpdate.Init in bgUpdater_DoWork.
        /// </summary>
        private string sUpdateINI = "http://www.updates.example/software/photomizer.ini";
        /// <summary>
        /// Assigned in the constructor and handed unchanged to CEMUpdate.Init.
        /// </summary>
        private string sUpdatePID = null;
        /// <summary>
        /// Created in Window_Loaded and null before it, so the registration handlers below rely on
        /// Window_Loaded having run.
        /// </summary>
        private RegSys oRegSys = null;
        /// <summary>
        /// Initial values only: the constructor replaces both with 1 and 3 before Window_Loaded
        /// passes them to ServiceManager and RegSys. If both were zero, Window_Loaded would hide
        /// the registration UI entirely.
        /// </summary>
        private int g_iMaxDemoDays = 7;
        private int g_iMaxTrialDays = 14;

        /// <summary>
        /// A new worker is created for each check; mainMenu_Update_Click checks IsBusy on the
        /// current one to avoid starting a second check.
        /// </summary>
        private BackgroundWorker bgUpdater = null;
        /// <summary>
        /// Written on the worker thread only when a new version is found, and passed to wndUpdate.
        /// </summary>
        private string m_sUpdateUrl = null;

        /// <summary>
        /// Outcome of the last update check; wndUpdate receives it only for manual checks.
        /// </summary>
        public enum UpdateState
        {
            NoVersionFound,
            NoNewVersionFound,
            NewVersionFound
        }
        /// <summary>
        /// Starts as NoVersionFound and carries over between checks; DoWork leaves it untouched
        /// when the check succeeds but neither flag branch matches.
        /// </summary>
        UpdateState m_eUpdateState = UpdateState.NoVersionFound;
        /// <summary>
        /// Not changed in this file, so both wndUpdate constructors receive -1.
        /// </summary>
        int m_iRemainingUpdateDays = -1;
        /// <summary>
        /// True from the update menu click until a completed check has shown its dialog; forces the
        /// dialog even when no update exists.
        /// </summary>
        bool m_bManualUpdate = false;
        /// <summary>
        /// Only ever set to true in this file; it gates the dialog for automatic checks.
        /// </summary>
        bool m_bUpdateAvailable = false;
        /// <summary>
        /// Read from the current-user hive in the constructor; stays null when the key or value is
        /// missing, and is passed to CEMUpdate.Init.
        /// </summary>
        public string sAPPINSTALL_VERSION = null;
        public string g_sAppTitle = null;
        public string g_sAppCompany = null;
        /// <summary>
        /// Built as "Software\" + company + "\" + title and opened under both LocalMachine and
        /// CurrentUser.
        /// </summary>
        public string g_sAppRegKey = null;

        /// <summary>
        /// Set only when the first argument names an existing file with an accepted extension;
        /// opened in Window_Loaded after the controls are initialized.
        /// </summary>
        string cmdInputFile = null;
        public string sCameraFile = null;
        #endregion

        /// <summary>
        /// btnClose_Click sets this only for the duration of Close(), so code run by the Closing
        /// event during that call sees true.
        /// </summary>
        public bool m_bClosing = false;    // indicates whether the app is closing or not

        #region Constructor
        public Window1()
        {
            InitializeComponent();

            // Index 0 is the program path, so a length above 1 means at least one user argument.
            if (System.Environment.GetCommandLineArgs().Length > 1)
            {
                try
                {
                    string sArg1 = System.Environment.GetCommandLineArgs()[1];
                    FileInfo oInfo = new FileInfo(sArg1);
                    if (oInfo.Exists)
                    {
                        // Extension keeps its leading dot and is lowered, so "photo.JPG" is
                        // checked as ".jpg" against stdFileFilter; files without an extension are
                        // rejected. Any exception from an invalid path is swallowed, leaving
                        // cmdInputFile null.
                        if (oInfo.Extension.Length > 0 && ucConvertPhoto.stdFileFilter.Contains(oInfo.Extension.ToLower()))
                        {
                            cmdInputFile = sArg1;
                        }
                    }
                }
                catch { }
            }

            // get app title and company
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(thisAssembly, typeof(AssemblyTitleAttribute));
            g_sAppTitle = titleAttribute.Title;
            AssemblyCompanyAttribute companyAttribute = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(thisAssembly, typeof(AssemblyCompanyAttribute));
            g_sAppCompany = companyAttribute.Company;
            // For company "A" and title "B" this gives "Software\A\B", the key later read for
            // URLs, install version and help.
            g_sAppRegKey = "Software\\" + g_sAppCompany + "\\" + g_sAppTitle;
            Title = g_sAppTitle;
            txtAppTitle.Text = g_sAppTitle;
            sUpdatePID = "SimplyGoodPictures_1";

            // The pack URI loads the header logo from the application's embedded resources.
            headerLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Logos/header_SimplyGoodPictures.png"));

            // demo/trial settings
            g_iMaxDemoDays = 1;
            // These values are the ones Window_Loaded hands to ServiceManager and RegSys.
            g_iMaxTrialDays = 3;
            // The TrialURL and BuyURL values only decide button visibility here: if the key or
            // value is missing, the read throws and the matching button is hidden.
            RegistryKey oRegKey = Registry.LocalMachine.OpenSubKey(g_sAppRegKey);
            string sURL = null;
            try { sURL = oRegKey.GetValue("TrialURL").ToString(); }
            catch { btnTrialKey.Visibility = Visibility.Hidden; }
            try { sURL = oRegKey.GetValue("BuyURL").ToString(); }
            catch { btnBuyNow.Visibility = Visibility.Hidden; }

            // get install version
            try
            {
                // Any failure, such as a missing key or value, lands in the catch and leaves the
                // version null.
                RegistryKey oInstalledRegKey = Registry.CurrentUser.OpenSubKey(g_sAppRegKey);
                sAPPINSTALL_VERSION = oInstalledRegKey.GetValue("InstallVersion").ToString();
            }
            catch
            {
                sAPPINSTALL_VERSION = null;
            }

            // Image-related menu items start disabled.
            EnableMenuItems(false);
            // The splash runs inside the constructor, so the main window is delayed by the full
            // splash wait before it appears.
            ShowSplash();
        }
        #endregion

        #region Open Splash
        /// <summary>
        /// Shows a splash window for a fixed time on the UI thread; no input is processed during
        /// the wait.
        /// </summary>
        private void ShowSplash()
        {
            splashScreen oSplash = new splashScreen();
            oSplash.Show();
            // The splash is drawn before the wait blocks this thread.
            oSplash.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
            // Blocks the UI thread for two seconds; the splash is closed right afterwards.
            System.Threading.Thread.Sleep(2000);
            oSplash.Close();
        }
        #endregion Open Splash


        #region Control Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Child controls are initialized before any of their state, such as the settings
            // checkboxes, is read further down.
            InitializeControls();

            // init ServiceManager and check for Upgraderights
            Ralbevel.Common.ServiceManager.Instance.Init(g_iMaxDemoDays, g_iMaxTrialDays);
            // ServiceManager is initialized with the day limits before the upgrade check is run.
            Ralbevel.Common.ServiceManager.Instance.CheckForUpgrade();

            // RegSys receives the same day limits; its RegState is read once and reused for both
            // the registration panel and the auto-update decision.
            oRegSys = new RegSys(g_iMaxDemoDays, g_iMaxTrialDays);
            RegSys.RegStates regState;
            regState = oRegSys.RegState;

            // With both limits zero there is no demo or trial period, so the registration panel
            // and its menu entry are hidden regardless of state.
            if ((g_iMaxDemoDays == 0) && (g_iMaxTrialDays == 0))
            {
                Register_Border.Visibility = Visibility.Hidden;
                mainMenu_Register.Visibility = Visibility.Collapsed;
            }
            else
            {
                //------ if Registered mode: hide registration border
                if (regState == RegSys.RegStates.REGISTERED)
                {
                    Register_Border.Visibility = Visibility.Hidden;
                    mainMenu_Register.Visibility = Visibility.Collapsed;
                 }
                else    // refresh registration dialog end show
                {
                    // The dialog texts and progress are filled in before the panel becomes
                    // visible.
                    refreshRegistrationDialog(regState);
                    Register_Border.Visibility = Visibility.Visible;
                }
            }


            //------ app update
            if (ucSettings.checkBoxAutoUpdate.IsChecked == true)
            {
                // Automatic checks run only for registered copies; the update menu item starts a
                // check without this condition.
                if (regState == RegSys.RegStates.REGISTERED)
                {
                    // started background updater
                    bgUpdater = new BackgroundWorker();
                    bgUpdater.DoWork += new DoWorkEventHandler(bgUpdater_DoWork);
                    bgUpdater.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgUpdater_RunWorkerCompleted);
                    // DoWork runs on a pool thread; because the worker is started from the UI
                    // thread, RunWorkerCompleted is raised back on the UI thread and can show
                    // dialogs.
                    bgUpdater.RunWorkerAsync();
                }

            }


            //------ maximize app if maximized at exit
            if (ucSettings.checkBoxStartMaximized.IsChecked == true)
            {
                WindowState = System.Windows.WindowState.Maximized;
            }

            // norm.png (restore icon) is shown while maximized and max.png otherwise; the
            // title-bar double-click and btnMax_Click keep the same pairing.
            if (WindowState == System.Windows.WindowState.Maximized)
            {
                btnMax_Img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/norm.png"));
            }
            else
            {
                btnMax_Img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/max.png"));
            }

            if (cmdInputFile != null)
            {
                // Opened only after InitializeControls, so the photo control is ready to receive
                // the file.
                ucConvertPhoto.OpenCmdFile(cmdInputFile);
            }

        }


        /// <summary>
        /// Runs on every close path, including the Close issued after an update installer starts;
        /// e.Cancel is never set, so closing always proceeds.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            CloseControls();
        }


        /// <summary>
        /// F1 opens help exactly as the Help menu item does.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                mainMenu_Help_Click(null, null);
        }

        /// <summary>
        /// A double-click toggles between maximized and normal and swaps the button icon; a single
        /// press starts a window drag, which DragMove allows because the left button is down in
        /// this event.
        /// </summary>
        private void Border_Top_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (WindowState == WindowState.Maximized)
                {
                    this.WindowState= System.Windows.WindowState.Normal;
                    btnMax_Img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/max.png"));
                }
                else
                {
                    this.WindowState = System.Windows.WindowState.Maximized;
                    btnMax_Img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/norm.png"));
                }
            }
            else
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Same toggle as the title-bar double-click, keeping the icon in step with the new state.
        /// </summary>
        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
                btnMax_Img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/max.png"));
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Maximized;
                btnMax_Img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Main/norm.png"));
            }
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The flag is true only while Close runs and is reset afterwards.
            m_bClosing = true;
            this.Close();
            m_bClosing = false;
        }

        /// <summary>
        /// Initializes only the photo and settings controls; CloseControls additionally closes
        /// ucBatchProcessing.
        /// </summary>
        public void InitializeControls()
        {
            ucConvertPhoto.InitControl();
            ucSettings.InitControl();
        }
        public void CloseControls()
        {
            ucConvertPhoto.CloseControl();
            ucSettings.CloseControl();
            ucBatchProcessing.CloseControl();
        }

        /// <summary>
        /// Switches the same ten image-related menu items on or off; a new item must be added to
        /// both branches to stay in step.
        /// </summary>
        public void EnableMenuItems(bool bEnable)
        {
            if (bEnable)
            {
                mainMenu_ImageInformation.IsEnabled = true;
                mainMenu_RotateLeft.IsEnabled = true;
                mainMenu_RotateRight.IsEnabled = true;
                mainMenu_RemoveFile.IsEnabled = true;
                mainMenu_SingleView.IsEnabled = true;
                mainMenu_DualView.IsEnabled = true;
                mainMenu_SplitView.IsEnabled = true;
                mainMenu_FullSize.IsEnabled = true;
                mainMenu_FitSize.IsEnabled = true;
                mainMenu_FillSize.IsEnabled = true;
            }
            else
            {
                mainMenu_ImageInformation.IsEnabled = false;
                mainMenu_RotateLeft.IsEnabled = false;
                mainMenu_RotateRight.IsEnabled = false;
                mainMenu_RemoveFile.IsEnabled = false;
                mainMenu_SingleView.IsEnabled = false;
                mainMenu_DualView.IsEnabled = false;
                mainMenu_SplitView.IsEnabled = false;
                mainMenu_FullSize.IsEnabled = false;
                mainMenu_FitSize.IsEnabled = false;
                mainMenu_FillSize.IsEnabled = false;
            }
        }
        #endregion Control Events


        #region Menu Events
        /// <summary>
        /// Menu handlers from here forward to the corresponding ucConvertPhoto handler with null
        /// sender and args; exceptions are swallowed, so a failing action does nothing visible.
        /// </summary>
        private void mainMenu_OpenFile_Click(object sender, RoutedEventArgs e)
        {
            try { ucConvertPhoto.btnOpenPhoto_Click(null, null); }
            catch { }
        }

        private void mainMenu_SaveFile_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other forwarding handlers, saving reports its exception message in a
            // wndMessage dialog.
            try { ucConvertPhoto.btnStartCurrentPhotoConvert_Click(null, null); }
            catch (Exception ex) { new wndMessage(ex.Message).ShowDialog(); }
        }

        private void mainMenu_OpenCamera_Click(object sender, RoutedEventArgs e)
        {
            try { ucConvertPhoto.OpenWebCamera(); }
            catch { }
        }

        private void mainMenu_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void mainMenu_ImageInformation_Click(object sender, RoutedEventArgs e)
        {
            try { ucConvertPhoto.menuPhotoInformation_Click(null, null); }
            catch { }
        }

        private void mainMenu_RotateLeft_Click(object sender, RoutedEventArgs e)
        {
            try { ucConvertPhoto.btnEditRotateLeft_Click(null, null); }
            catch { }
        }

        private void mainMenu_RotateRight_Click(object sender, RoutedEventArgs e)
        {
            try { ucConvertPhoto.btnEditRotateRight_Click(null, null); }
            catch { }
        }

        private void mainMenu_RemoveFile_Click(object sender, RoutedEventArgs e)
        {
            try { ucConvertPhoto.menuDeleteItem_Click(null, null); }
            catch { }
        }

        private void mainMenu_SingleView_Click(object sender, RoutedEventArgs e)
        {
            // The single-view menu item is wired to btnViewCompare_Click.
            try { ucConvertPhoto.btnViewCompare_Click(null, null); }
            catch { }
        }

        private void mainMenu_DualView_Click(object sender, RoutedEventArgs e)
        {
            try { ucConvertPhoto.btnViewDual_Click(null, null); }
            catch { }
        }

        private void mainMenu_SplitView_Click(object sender, RoutedEventArgs e)
        {
            try { ucConvertPhoto.btnViewSplit_Click(null, null); }
            catch { }
        }

        private void mainMenu_FullSize_Click(object sender, RoutedEventArgs e)
        {
            try { ucConvertPhoto.btnViewFullSize_Click(null, null); }
            catch { }
        }

        private void mainMenu_FitSize_Click(object sender, RoutedEventArgs e)
        {
            try { ucConvertPhoto.btnViewFitSize_Click(null, null); }
            catch { }
        }

        private void mainMenu_FillSize_Click(object sender, RoutedEventArgs e)
        {
            try { ucConvertPhoto.btnViewFillSize_Click(null, null); }
            catch { }
        }

        private void mainMenu_Register_Click(object sender, RoutedEventArgs e)
        {
            // Only reveals the panel; its texts come from the last refreshRegistrationDialog call.
            Register_Border.Visibility = Visibility.Visible;
        }
        
        private void mainMenu_Update_Click(object sender, RoutedEventArgs e)
        {
            // The flag is cleared by bgUpdater_RunWorkerCompleted after its dialog has been shown.
            m_bManualUpdate = true;
            // A check that is still running shows its result as this manual one.
            if (bgUpdater != null && bgUpdater.IsBusy) return;

            // started background updater
            bgUpdater = new BackgroundWorker();
            bgUpdater.DoWork += new DoWorkEventHandler(bgUpdater_DoWork);
            bgUpdater.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgUpdater_RunWorkerCompleted);
            bgUpdater.RunWorkerAsync();
        }

        private void mainMenu_Settings_Click(object sender, RoutedEventArgs e)
        {
            btnShowSettings_Click(null, null);
        }

        private void mainMenu_Help_Click(object sender, RoutedEventArgs e)
        {
            // A HelpURL value in the current-user key takes precedence; otherwise a .chm file in
            // the application folder is opened.
            RegistryKey oInstalledRegKey = Registry.CurrentUser.OpenSubKey(g_sAppRegKey);
            string sHelpURL = null;
            try { sHelpURL = oInstalledRegKey.GetValue("HelpURL").ToString(); }
            catch { sHelpURL = null; }

            string sPath = System.AppDomain.CurrentDomain.BaseDirectory;
            Process oProcess = new Process();
            DirectoryInfo oDirInfo = new DirectoryInfo(sPath);
            // Whichever .chm file GetFiles returns first is used; with none, indexing throws,
            // sFileName stays null and the path becomes the bare folder.
            FileInfo[] oDirInfoAry = oDirInfo.GetFiles("*.chm");
            string sFileName = null;
            try { sFileName = oDirInfoAry[0].Name; }
            catch { }
            if (sHelpURL == null)
                sHelpURL = sPath + sFileName;

            // The target is started as a process; any failure to start is ignored.
            oProcess.StartInfo.FileName = sHelpURL;
            try { oProcess.Start(); }
            catch { }
        }

        private void mainMenu_About_Click(object sender, RoutedEventArgs e)
        {
            wndAbout oAboutDialog = new wndAbout();
            oAboutDialog.ShowDialog();
        }



        #endregion Menu Events


        #region Private Functions
        /// <summary>
        /// Opens a URL through Process.Start; with a null URL, such as when no registry value was
        /// found, Start throws and the exception is swallowed, so nothing happens.
        /// </summary>
        private void GoToWebPage(string WebUrl)
        {
            Process oPageInWEbBrowser = new Process();
            oPageInWEbBrowser.StartInfo.FileName = WebUrl;
            try { oPageInWEbBrowser.Start(); }
            catch { }
        }
        #endregion Private Functions


        #region Page Ctrl
        /// <summary>
        /// Hides all three page controls, then shows only the one passed in.
        /// </summary>
        public void MakeVisible(UserControl uControl)
        {
            ucConvertPhoto.Visibility = Visibility.Hidden;
            ucSettings.Visibility = Visibility.Hidden;
            ucBatchProcessing.Visibility = Visibility.Hidden;

            uControl.Visibility = Visibility.Visible;
        }

        public void btnShowConvertPhoto_Click(object sender, RoutedEventArgs e)
        {
            MakeVisible(ucConvertPhoto);
        }

        public void btnShowSettings_Click(object sender, RoutedEventArgs e)
        {
            MakeVisible(ucSettings);
        }
        #endregion Page Ctrl


        #region Trial / Registration
        /// <summary>
        /// Reloads PhotoLite.xml from the application folder on each call; the status texts are
        /// attributes of /PhotoLite/Registration used as String.Format templates. States without a
        /// case, such as REGISTERED, update only the progress bar and day count.
        /// </summary>
        private void refreshRegistrationDialog(RegSys.RegStates regState)
        {
            //  load trial message
            string sPath = System.AppDomain.CurrentDomain.BaseDirectory;
            sPath += "PhotoLite.xml";

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(sPath);
            XmlElement root = xmldoc.DocumentElement;


            // progress bar and txtblock [x remaining days]
            progDemoDays.Minimum = 0;
            // The bar runs from 0 to OverallDemoDays with the remaining days as value; for 3
            // overall and 1 remaining it is one-third full.
            progDemoDays.Maximum = oRegSys.OverallDemoDays;
            progDemoDays.Value = oRegSys.RemainingDemoDays;
            txt_iRemainingDays.Text = oRegSys.RemainingDemoDays.ToString();

            switch (regState)
            {
                case RegSys.RegStates.FREEDEMO:
                    txt_DemoMode.Visibility = Visibility.Visible;
                    txt_DemoExpired.Visibility = Visibility.Hidden;
                    txt_TrialMode.Visibility = Visibility.Hidden;
                    txt_TrialExpired.Visibility = Visibility.Hidden;

                    XmlNode oNodeDemoMode = root.SelectSingleNode("/PhotoLite/Registration/@TXT_INFO_DEMOMODE");
                    // Template argument {0} is the remaining demo days and {1} the maximum trial
                    // days.
                    txt_DemoMode.Text = String.Format(oNodeDemoMode.Value, oRegSys.RemainingDemoDays, oRegSys.MaxTrialDays);
                    break;


                case RegSys.RegStates.REGISTEREDDEMO:
                    txt_DemoMode.Visibility = Visibility.Hidden;
                    txt_DemoExpired.Visibility = Visibility.Hidden;
                    txt_TrialMode.Visibility = Visibility.Visible;
                    txt_TrialExpired.Visibility = Visibility.Hidden;
                    // Registered-demo states hide the trial-key button, since a trial key has
                    // already been entered.
                    btnTrialKey.Visibility = Visibility.Collapsed;

                    XmlNode oNodeTrialMode = root.SelectSingleNode("/PhotoLite/Registration/@TXT_INFO_TRIALMODE");
                    txt_TrialMode.Text = String.Format(oNodeTrialMode.Value, oRegSys.RemainingDemoDays);
                    break;


                case RegSys.RegStates.FREEDEMO_EXPIRED:
                    txt_DemoMode.Visibility = Visibility.Hidden;
                    txt_DemoExpired.Visibility = Visibility.Visible;
                    txt_TrialMode.Visibility = Visibility.Hidden;
                    txt_TrialExpired.Visibility = Visibility.Hidden;

                    XmlNode oNodeDemoExpired = root.SelectSingleNode("/PhotoLite/Registration/@TXT_INFO_DEMOEXPIRED");
                    // Only this template is formatted inside a try, so a failure here leaves the
                    // previous text in place.
                    try { txt_DemoExpired.Text = String.Format(oNodeDemoExpired.Value, oRegSys.MaxTrialDays); }
                    catch { }
                    // Expired states disable continuing the demo, leaving key entry or purchase.
                    btnContinueDemo.IsEnabled = false;
                    break;


                case RegSys.RegStates.REGISTEREDDEMO_EXPIRED:
                    txt_DemoMode.Visibility = Visibility.Hidden;
                    txt_DemoExpired.Visibility = Visibility.Hidden;
                    txt_TrialMode.Visibility = Visibility.Hidden;
                    txt_TrialExpired.Visibility = Visibility.Visible;
                    btnTrialKey.Visibility = Visibility.Collapsed;

                    XmlNode oNodeTrialExpired = root.SelectSingleNode("/PhotoLite/Registration/@TXT_INFO_TRIALEXPIRED");
                    txt_TrialExpired.Text = String.Format(oNodeTrialExpired.Value, oRegSys.OverallDemoDays);
                    btnContinueDemo.IsEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Strips semicolons, colons and spaces before validation, so "AB;CD EF" becomes "ABCDEF";
        /// dashes are kept. Each outcome shows its message from PhotoLite.xml, then the panel is
        /// refreshed with the new state.
        /// </summary>
        private void btnCheckKey_Click(object sender, RoutedEventArgs e)
        {
            string key = TextBox_Key.Text;
            try { key = key.Replace(";", ""); } catch { }
            try { key = key.Replace(":", ""); } catch { }
            try { key = key.Replace(" ", ""); } catch { }
          
            //  load trial message
            string sPath = System.AppDomain.CurrentDomain.BaseDirectory;
            sPath += "PhotoLite.xml";

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(sPath);
            XmlElement root = xmldoc.DocumentElement;

            // open message window
            XmlNode oXmlNode = null;
            wndMessage oMessageDialog = null;

            switch (oRegSys.registerSerial(key))
            {
                // A demo key hides the panel but keeps the Register menu item; a full key also
                // collapses that menu item.
                case RegSys.KeyType.DEMOKEY:
                    oXmlNode = root.SelectSingleNode("/PhotoLite/Registration/@MSG_DEMOKEY");
                      
                    oMessageDialog = new wndMessage(oXmlNode.Value);
                    oMessageDialog.ShowDialog();
                    Register_Border.Visibility = Visibility.Hidden;
                    break;

                case RegSys.KeyType.ALREADYDEMO:
                    oXmlNode = root.SelectSingleNode("/PhotoLite/Registration/@MSG_ALREADY_DEMO");

                    oMessageDialog = new wndMessage(oXmlNode.Value);
                    oMessageDialog.ShowDialog();
                    break;

                case RegSys.KeyType.FULLKEY:
                    oXmlNode = root.SelectSingleNode("/PhotoLite/Registration/@MSG_FULLKEY");

                    oMessageDialog = new wndMessage(oXmlNode.Value);
                    oMessageDialog.ShowDialog();
                    Register_Border.Visibility = Visibility.Hidden;
                    mainMenu_Register.Visibility = Visibility.Collapsed;
                    break;

                case RegSys.KeyType.INVALID:
                    oXmlNode = root.SelectSingleNode("/PhotoLite/Registration/@MSG_INVALIDKEY");

                    oMessageDialog = new wndMessage(oXmlNode.Value);
                    oMessageDialog.ShowDialog();
                    break;
            }

            // Runs after every outcome, including invalid keys, so the panel reflects the current
            // RegSys state.
            refreshRegistrationDialog(oRegSys.RegState);
        }

        private void btnTrialKey_Click(object sender, RoutedEventArgs e)
        {
            string sTrialUrl = null;
            // The LocalMachine value is tried first, then CurrentUser; if both fail, GoToWebPage
            // receives null and does nothing.
            try { sTrialUrl = Registry.LocalMachine.OpenSubKey(g_sAppRegKey).GetValue("TrialURL").ToString(); }
            catch
            {
                try { sTrialUrl = Registry.CurrentUser.OpenSubKey(g_sAppRegKey).GetValue("TrialURL").ToString(); }
                catch { }
            }
            GoToWebPage(sTrialUrl);
        }

        private void btnBuyNow_Click(object sender, RoutedEventArgs e)
        {
            string sBuyUrl = null;
            RegistryKey oInstalledRegKey1 = Registry.LocalMachine.OpenSubKey(g_sAppRegKey);
            // A fixed sub-key path plus the app title and "\0" is tried under both hives before
            // the application key.
            string CurrentUserSubKey = "Software\\Digital River\\SoftwarePassport\\Ralbevel Media GmbH\\" + g_sAppTitle + "\\0";
            RegistryKey oInstalledRegKey2 = Registry.LocalMachine.OpenSubKey(CurrentUserSubKey);
            RegistryKey oInstalledRegKey3 = Registry.CurrentUser.OpenSubKey(CurrentUserSubKey);
            try 
            {
                // Order of lookup: sub-key under LocalMachine, then under CurrentUser, then the
                // application key under LocalMachine, then CurrentUser; the first value found
                // wins.
                sBuyUrl = oInstalledRegKey2.GetValue("BuyURL").ToString();
            }
            catch
            {
                try { sBuyUrl = oInstalledRegKey3.GetValue("BuyURL").ToString(); }
                catch { sBuyUrl = null; }
            }

            if (sBuyUrl == null)
            {
                try { sBuyUrl = Registry.LocalMachine.OpenSubKey(g_sAppRegKey).GetValue("BuyURL").ToString(); }
                catch
                {
                    try { sBuyUrl = Registry.CurrentUser.OpenSubKey(g_sAppRegKey).GetValue("BuyURL").ToString(); }
                    catch { }
                }
            }
            GoToWebPage(sBuyUrl);
        }

        private void btnContinueDemo_Click(object sender, RoutedEventArgs e)
        {
             Register_Border.Visibility = Visibility.Hidden;
        }

        private void btnCopyClipboard_Click(object sender, RoutedEventArgs e)
        {
            // Returns without change when the clipboard holds no text.
            if (!Clipboard.GetDataObject().GetDataPresent(DataFormats.Text)) return;

            string sClpData = Clipboard.GetDataObject().GetData(DataFormats.Text).ToString();

            // Looks for five dash-separated groups of six letters or digits anywhere in the text;
            // IgnoreCase lets lowercase input match and ToUpper normalizes it, so "ab12cd-…" is
            // entered uppercased. Without a match Value is empty and the textbox is left alone.
            string keyResult = Regex.Match(sClpData, @"[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}", RegexOptions.IgnoreCase).Value.ToUpper();
            if (String.IsNullOrEmpty(keyResult))
            {
                return;
            }
            TextBox_Key.Text = keyResult;
        }
        #endregion Trial / Registration


        #region AppUpdate
        /// <summary>
        /// Runs on the worker thread and touches no UI; it only sets fields that the completion
        /// handler reads afterwards.
        /// </summary>
        private void bgUpdater_DoWork(object sender, DoWorkEventArgs e)
        {
            CEMUpdate oUpdWinApps = new CEMUpdate();
            oUpdWinApps.Init(g_sAppCompany, g_sAppTitle, sUpdateINI, sUpdatePID, sAPPINSTALL_VERSION);
            // A failed check is treated the same as finding no version at all.
            if (oUpdWinApps.UpdateCheck())     // if check was successful
            {
                if (oUpdWinApps.bNewVersionFound)
                {
                    m_bUpdateAvailable = true;
                    // new version found
                    m_eUpdateState = UpdateState.NewVersionFound;
                    m_sUpdateUrl = oUpdWinApps.sUpdateUrl;
                }
                else
                {
                    // With no flag set the state is NoVersionFound; an old or current version
                    // without a new one gives NoNewVersionFound.
                    if (!oUpdWinApps.bOldVersionFound && !oUpdWinApps.bCurVersionFound && !oUpdWinApps.bNewVersionFound)
                    {
                        // no version found at all
                        m_eUpdateState = UpdateState.NoVersionFound;
                    }
                    else if ((oUpdWinApps.bOldVersionFound || oUpdWinApps.bCurVersionFound) && !oUpdWinApps.bNewVersionFound)
                    {
                        // no new version found
                        m_eUpdateState = UpdateState.NoNewVersionFound;
                    }
                }
            }
            else
            {
                // no version found at all
                m_eUpdateState = UpdateState.NoVersionFound;
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork. Automatic checks show wndUpdate only when an update
        /// is available; manual checks always show it with the state. A dialog result of true
        /// supplies the downloaded installer path, which is then launched.
        /// </summary>
        private void bgUpdater_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            wndUpdate updateDialog;
            string sTempInstallFile;

            if (!m_bManualUpdate)  // silent
            {
                if (m_bUpdateAvailable)
                {
                    updateDialog = new wndUpdate(m_sUpdateUrl, m_iRemainingUpdateDays);

                    if (updateDialog.ShowDialog() == true)
                    {
                        sTempInstallFile = updateDialog.m_sTempUpdatePath;
                        runUpdateAndClose(sTempInstallFile);
                    }
                }
            }
            else        // manual update -> always show dialog
            {
                updateDialog = new wndUpdate(m_sUpdateUrl, m_iRemainingUpdateDays, m_eUpdateState);

                if (updateDialog.ShowDialog() == true)
                {
                    sTempInstallFile = updateDialog.m_sTempUpdatePath;
                    runUpdateAndClose(sTempInstallFile);
                }
                // Reset only in the manual branch, so the next automatic result is again shown
                // only when an update exists.
                m_bManualUpdate = false;
            }
        }

        /// <summary>
        /// Starts the downloaded installer and then closes the window, which runs Window_Closing;
        /// if starting fails, the error is shown and the application stays open.
        /// </summary>
        private void runUpdateAndClose(string sUpdateFilePath)
        {
            Process oStartUpdate = new Process();
            oStartUpdate.StartInfo.FileName = sUpdateFilePath;
            try { oStartUpdate.Start(); }
            catch (Exception ex)
            {
                new wndMessage(ex.Message).ShowDialog();
                return;
            }

            this.Close();
        }
        #endregion AppUpdate

  

        private void mainMenu_BatchProcessing_Click(object sender, RoutedEventArgs e)
        {
            // Switches the visible page to batch processing through MakeVisible.
            MakeVisible(ucBatchProcessing);
        }

    }
}
