/*
 * A WPF user control that sets up a photo conversion screen and keeps its settings between runs.
 * The constructor shows placeholder images, attaches the handlers of two background workers and
 * works out the profile folder and the default output folder. InitControl must run once the main
 * window exists: it switches to dual view at fit size, fills the scaling combo from PhotoLite.xml,
 * loads the output profiles and then restores the settings from the registry. CloseControl writes
 * those settings back under the main window's application key plus "\Photo". Selection handlers
 * load a profile when the output combo changes and show or hide the JPEG quality panel when the
 * format combo changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using Microsoft.Win32;
using System.Xml;
using System.Reflection;

namespace PhotoLite
{
    public partial class ctrlConvertPhoto : System.Windows.Controls.UserControl
    {

     

        /// <summary>
        /// Pack URIs of two bundled images. The grey one fills every "original" pane and the other
        /// fills every preview pane until a real photo is loaded.
        /// </summary>
        private const string _sPNGFile_Original = "pack://application:,,,/Images/Main/ausschnitt2_grau.png";
        private const string _sPNGFile_Optimized = "pack://application:,,,/Images/Main/ausschnitt2.png";




        /// <summary>
        /// P/Invoke into ole32. PreserveSig = false makes the marshaller turn a failing HRESULT
        /// into a .NET exception, and the class object is returned as a COM interface. Both GUIDs
        /// are passed by reference as LPStruct.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CoGetClassObject", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern Object CoGetClassObject([In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, CLSCTX dwClsContext, IntPtr pServerInfo, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        private ThumbContainer.ThumbView curThumb = null;






        /// <summary>
        /// File dialog filter in "display text|patterns" form: one pair, with the display text
        /// separated by commas and the patterns by semicolons. It offers bitmap, JPEG, TIFF and the
        /// listed camera raw extensions.
        /// </summary>
        public string stdFileFilter = "*.bmp, *.jpg, *.jpeg, *.tif, *.tiff, *.raw, *.crw, *.orf, *.3fr, *.nef, *.raf, *.mrw, *.nrw, *.dng, *.cr2, *.arw, *.x3f, *.rw2|*.bmp;*.jpg;*.jpeg;*.tif;*.tiff;*.raw;*.crw;*.orf;*.3fr;*.nef;*.raf;*.mrw;*.nrw;*.dng;*.cr2;*.arw;*.x3f;*.rw2";

        /// <summary>
        /// Both workers are created and wired in the constructor. Created on the UI thread, they
        /// raise RunWorkerCompleted back on that thread, so the completed handlers may touch
        /// controls.
        /// </summary>
        private BackgroundWorker bgPreview = null;
        private BackgroundWorker bgEnhance = null;

        private String sCurImagePath = null;
        private int iCurAngle = 0;           // 0, 90, 180, or 270
        private int iEnhanceOffset = 0;      // The enhance value acquired from PhotoEnhance
        // For single view                     
        private Boolean bEnhanceSingle = false;
        private Boolean bAutoColorSingle = false;
        private int iSliderValueSingle = 0;
        // For dual / split view
        private Boolean bEnhanceAll = false;
        private Boolean bAutoColorAll = false;
        private int iSliderValueAll = 0;
        private Boolean bAutoOptimize = false;

        //convert variables
        private Boolean bConverting = false;
        private Boolean bConvertCanceled = false;
        private String sCurConvertPath = null;
        private int m_nPseudoProgress = 0;
        private int iCurConvertIndex = 0;
        private int iListFileCount = 0;
        private int iSelectedAll = 0;
        private int iSelectedCur = 0;

        /// <summary>
        /// Set in the constructor to the Profiles\Photo folder under the user's roaming application
        /// data. If that folder does not exist, the path under common application data is used
        /// instead, and that path is not checked for existence.
        /// </summary>
        private String stdProfilePath = null;
        /// <summary>
        /// The user's Documents folder, always stored with a trailing backslash so that file names
        /// can be appended directly.
        /// </summary>
        public String stdUserFolder = null;

        /// <summary>
        /// Taken from Application.Current.MainWindow with an "as" cast, so it is null when the main
        /// window is not a Window1. InitControl, LoadSettings and SaveSettings all dereference it.
        /// </summary>
        private Window1 mainWindow = null;



        private System.Windows.Point refPoint = new System.Windows.Point();
        private double hInitOffset = 0;
        private double vInitOffset = 0;

        /// <summary>
        /// Starting view state. InitControl replaces it with dual view at fit size by calling the
        /// view button handlers.
        /// </summary>
        private ViewType eViewType = ViewType.Single;
        private ViewSize eViewSize = ViewSize.Fit;
        public int iNewWidth = 0;
        public int iNewHeight = 0;

        private bool bListKeyDown = false;
        private bool bUseForAll = false;
        private bool bAppInitialized = false;

        private String sLastFileDir = null;
        private String sLastFolderDir = null;

        private int iCurPreviewIndex = 0;
        private int iWorkersDone = 0;

        private String sErrorMsgPreview = null;
        private String sErrorMsgEnhance = null;

        // photo.load
        private bool m_bDefaultImageLoaded = true;

        /// <summary>
        /// Builds the control in three steps: placeholder images, worker wiring, then the profile
        /// and user paths. It does not read the registry or the XML file; InitControl does that.
        /// </summary>
        public ctrlConvertPhoto()
        {
            // Must come first, because the named XAML elements used below are null until the
            // markup has been loaded.
            InitializeComponent();

            // Set compare view default image for single view
            imgSinglePreview.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(_sPNGFile_Optimized));

            // Set compare view default image for dual view
            imgDualPreview.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(_sPNGFile_Optimized));
            imgDualOriginal_Copy.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(_sPNGFile_Original));
            m_bDefaultImageLoaded = true;

            // Set compare view default image for split view
            imgSplitPreview.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(_sPNGFile_Optimized));
            imgSingleOriginal.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(_sPNGFile_Original));
            imgDualOriginal.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(_sPNGFile_Original));
            imgSplitOriginal.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(_sPNGFile_Original));

            // Get the reference to the window object
            mainWindow = System.Windows.Application.Current.MainWindow as Window1;

            // Create background worker for image processing
            bgPreview = new BackgroundWorker();
            // Only handlers are attached here; nothing runs until RunWorkerAsync is called on a
            // worker.
            bgPreview.DoWork += new DoWorkEventHandler(bgPreview_DoWork);
            bgPreview.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgPreview_RunWorkerCompleted);

            bgEnhance = new BackgroundWorker();
            bgEnhance.DoWork += new DoWorkEventHandler(bgEnhance_DoWork);
            bgEnhance.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgEnhance_RunWorkerCompleted);

            // Define the default profile path
            this.stdProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            AssemblyTitleAttribute myProduct = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(myAssembly, typeof(AssemblyTitleAttribute));
            AssemblyCompanyAttribute myCompany = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(myAssembly, typeof(AssemblyCompanyAttribute));
            // For example, a company "Acme" and title "PhotoLite" give
            // "...\AppData\Roaming\Acme\PhotoLite\Profiles\Photo\". The company and title are read
            // from the assembly's attributes.
            this.stdProfilePath = this.stdProfilePath + "\\" + myCompany.Company + "\\" + myProduct.Title + "\\Profiles\\Photo\\";
            // if the profile folder doesn't exist, then use common application data path instead
            DirectoryInfo dir = new DirectoryInfo(stdProfilePath);
            // The fallback is taken only when the per-user folder is missing. An existing but
            // empty per-user folder is still used.
            if (!dir.Exists)
            {
                this.stdProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                this.stdProfilePath = this.stdProfilePath + "\\" + myCompany.Company + "\\" + myProduct.Title + "\\Profiles\\Photo\\";
            }
            // Define the user path
            this.stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Keeps only the last character of the path. "C:\Users\x\Documents" yields "s", so a
            // backslash is appended. A path already ending in "\" is taken as it is.
            string strTemp = this.stdUserFolder.Remove(0, this.stdUserFolder.Length - 1);
            if (strTemp == "\\")
            {
                this.stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                this.stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\";
            }

            // Set and display default output path
            TextboxConvertPath.Text = stdUserFolder;
            // The tooltip repeats the default output path. LoadSettings may later replace the
            // textbox text with the stored path.
            btnTargetPath.ToolTip = stdUserFolder;
        }

        #region Public Methods

        /// <summary>
        /// Finishes setup once the main window exists. The order matters: the view handlers run
        /// first, then the scaling list is filled, and profiles load before settings so that the
        /// stored output index has profiles to select.
        /// </summary>
        public void InitControl()
        {
            // Set init flag
            this.bAppInitialized = true;

            // Init dual view
            this.btnViewDual_Click(null, null);
            // The button handlers are called directly with null sender and args, so those handlers
            // must not rely on either argument.
            this.btnViewFitSize_Click(null, null);
            // Init list view
            this.btnShowListView_Click(null, null);

            // Clearing guards against duplicate items if InitControl runs more than once. Any
            // exception from Clear is swallowed.
            try
            {
                this.comboScaling.Items.Clear();
            }
            catch
            {
            }

            // PhotoLite.xml is read from the application's base directory. A missing or malformed
            // file throws out of InitControl, because the load is not wrapped in a try.
            string sPathXML = AppDomain.CurrentDomain.BaseDirectory;
            sPathXML = sPathXML + "PhotoLite.xml";
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(sPathXML);
            XmlElement root = doc.DocumentElement;
            // Each XPath selects an attribute of the Resize element. Its value becomes the visible
            // label and the matching resize enum goes into Tag. A missing attribute makes
            // SelectSingleNode return null, and the following .Value throws.
            XmlNode resizeXML = root.SelectSingleNode("/PhotoLite/Resize/@RESIZE_LINEAR");
            ComboBoxItem xcbItem = new ComboBoxItem();
            xcbItem.Content = resizeXML.Value;
            // The Tag carries the resize method, so the visible label text can change without
            // affecting which method is chosen.
            xcbItem.Tag = LibPPImageProcessor.EVPLResizeMethod.RESIZE_LINEAR;
            this.comboScaling.Items.Add(xcbItem);
            resizeXML = root.SelectSingleNode("/PhotoLite/Resize/@RESIZE_BICUBIC");
            xcbItem = new ComboBoxItem();
            xcbItem.Content = resizeXML.Value;
            xcbItem.Tag = LibPPImageProcessor.EVPLResizeMethod.RESIZE_BICUBIC;
            this.comboScaling.Items.Add(xcbItem);
            resizeXML = root.SelectSingleNode("/PhotoLite/Resize/@RESIZE_NEAREST");
            xcbItem = new ComboBoxItem();
            xcbItem.Content = resizeXML.Value;
            xcbItem.Tag = LibPPImageProcessor.EVPLResizeMethod.RESIZE_NEAREST;
            this.comboScaling.Items.Add(xcbItem);
            resizeXML = root.SelectSingleNode("/PhotoLite/Resize/@RESIZE_SPLINE16");
            xcbItem = new ComboBoxItem();
            xcbItem.Content = resizeXML.Value;
            xcbItem.Tag = LibPPImageProcessor.EVPLResizeMethod.RESIZE_SPLINE16;
            this.comboScaling.Items.Add(xcbItem);
            resizeXML = root.SelectSingleNode("/PhotoLite/Resize/@RESIZE_SPLINE32");
            xcbItem = new ComboBoxItem();
            xcbItem.Content = resizeXML.Value;
            xcbItem.Tag = LibPPImageProcessor.EVPLResizeMethod.RESIZE_SPLINE32;
            this.comboScaling.Items.Add(xcbItem);
            resizeXML = root.SelectSingleNode("/PhotoLite/Resize/@RESIZE_LANCZOS3");
            xcbItem = new ComboBoxItem();
            xcbItem.Content = resizeXML.Value;
            xcbItem.Tag = LibPPImageProcessor.EVPLResizeMethod.RESIZE_LANCZOS3;
            this.comboScaling.Items.Add(xcbItem);
            resizeXML = root.SelectSingleNode("/PhotoLite/Resize/@RESIZE_LANCZOS4");
            xcbItem = new ComboBoxItem();
            xcbItem.Content = resizeXML.Value;
            xcbItem.Tag = LibPPImageProcessor.EVPLResizeMethod.RESIZE_LANCZOS4;
            this.comboScaling.Items.Add(xcbItem);
            resizeXML = root.SelectSingleNode("/PhotoLite/Resize/@RESIZE_GAUSSIAN");
            xcbItem = new ComboBoxItem();
            xcbItem.Content = resizeXML.Value;
            xcbItem.Tag = LibPPImageProcessor.EVPLResizeMethod.RESIZE_GAUSSIAN;
            this.comboScaling.Items.Add(xcbItem);
            resizeXML = root.SelectSingleNode("/PhotoLite/Resize/@RESIZE_FAST_ODU");
            xcbItem = new ComboBoxItem();
            xcbItem.Content = resizeXML.Value;
            xcbItem.Tag = LibPPImageProcessor.EVPLResizeMethod.RESIZE_FAST_ODU;
            // The order of these nine adds fixes what each index means. LoadSettings and
            // SaveSettings store the scaling choice as an index under "Scale", so reordering them
            // would change what a saved value selects.
            this.comboScaling.Items.Add(xcbItem);

            // Default selection, used until LoadSettings applies a stored "Scale" value.
            this.comboScaling.SelectedIndex = 0;

            // hide the batch processing menu
            mainWindow.mainMenu_BatchProcessing.Visibility = Visibility.Collapsed;

            // load the output profiles
            this.LoadProfiles();

            // load previous settings
            this.LoadSettings();
        }

        /// <summary>
        /// Only persists settings. It assumes mainWindow is still reachable when called.
        /// </summary>
        public void CloseControl()
        {
            // save settings
            this.SaveSettings();
        }





        #endregion Public Methods



        /// <summary>
        /// Restores the control state from HKCU under the main window's key plus "\Photo". If the
        /// key is missing, OpenSubKey returns null, and a missing value makes GetValue return null,
        /// which fails the (int) cast. Either failure jumps to the catch block, which writes the
        /// current control state as defaults. Values applied before a failure stay in effect.
        /// </summary>
        private void LoadSettings()
        {
            string regtree = mainWindow.g_sAppRegKey + @"\" + "Photo";
            RegistryKey regkey;

            try
            {
                regkey = Registry.CurrentUser.OpenSubKey(regtree);
                // The stored output index selects a profile combo entry, and indices 0 to 5 also
                // run the matching profile button handler. Another index only changes the combo
                // selection in this method.
                this.comboOutput.SelectedIndex = (int)regkey.GetValue("Output");
                if (this.comboOutput.SelectedIndex == 0) this.btnProfile1_Click(null, null);
                if (this.comboOutput.SelectedIndex == 1) this.btnProfile2_Click(null, null);
                if (this.comboOutput.SelectedIndex == 2) this.btnProfile3_Click(null, null);
                if (this.comboOutput.SelectedIndex == 3) this.btnProfile4_Click(null, null);
                if (this.comboOutput.SelectedIndex == 4) this.btnProfile5_Click(null, null);
                if (this.comboOutput.SelectedIndex == 5) this.btnProfile6_Click(null, null);
                this.comboFormat.SelectedIndex = (int)regkey.GetValue("Format");
                // A DWord comes back as a boxed int, which is unboxed and widened into the
                // slider's double Value.
                this.mainWindow.ucSettings.jpegQualitySlider.Value = (int)regkey.GetValue("Jpeg");
                this.comboSize.SelectedIndex = (int)regkey.GetValue("Size");
                this.comboScaling.SelectedIndex = (int)regkey.GetValue("Scale");
                // Only the value 1 counts as checked. Any other stored number, such as 0 or 2,
                // clears the box.
                if ((int)regkey.GetValue("ChangeDisplaysize") == 1)
                {
                    this.checkChangeDisplaysize.IsChecked = true;
                }
                else
                {
                    this.checkChangeDisplaysize.IsChecked = false;
                }
                if ((int)regkey.GetValue("BlackBorder") == 1)
                {
                    this.radioBlackBorder.IsChecked = true;
                }
                else
                {
                    this.radioBlackBorder.IsChecked = false;
                }
                if ((int)regkey.GetValue("CutBorder") == 1)
                {
                    this.radioCutBorder.IsChecked = true;
                }
                else
                {
                    this.radioCutBorder.IsChecked = false;
                }
                if ((int)regkey.GetValue("StretchBorder") == 1)
                {
                    this.radioStretchBorder.IsChecked = true;
                }
                else
                {
                    this.radioStretchBorder.IsChecked = false;
                }
                // if photoenhance was checked back then set autooptimize at startup
                // as default
                if ((int)regkey.GetValue("Enhance") == 1)
                {
                    // autooptimize
                    this.checkEnhance.IsChecked = true;
                }
                else
                {
                    // manual mode
                    this.checkEnhance.IsChecked = false;
                }
                // set always autooptimize as default
                this.checkEnhance.IsChecked = true;
                // The stored Enhance value is read above but then overridden to checked. Only
                // AutoColor and the border radios keep their stored state.
                if ((int)regkey.GetValue("AutoColor") == 1)
                {
                    this.checkAutoColor.IsChecked = true;
                }
                else
                {
                    this.checkAutoColor.IsChecked = false;
                }
                // The user-chosen output folder replaces the Documents default that the
                // constructor set.
                TextboxConvertPath.Text = (String)regkey.GetValue("Path");       // userdefined save path
            }
            catch
            {
                // Set defaults
                regkey = Registry.CurrentUser.CreateSubKey(regtree);

                if (this.comboOutput.SelectedIndex == 0) this.btnProfile1_Click(null, null);
                if (this.comboOutput.SelectedIndex == 1) this.btnProfile2_Click(null, null);
                if (this.comboOutput.SelectedIndex == 2) this.btnProfile3_Click(null, null);
                if (this.comboOutput.SelectedIndex == 3) this.btnProfile4_Click(null, null);
                if (this.comboOutput.SelectedIndex == 4) this.btnProfile5_Click(null, null);
                if (this.comboOutput.SelectedIndex == 5) this.btnProfile6_Click(null, null);
                // Each value is written from the controls as they are now, including any profile
                // just loaded by the calls above.
                regkey.SetValue("Output", this.comboOutput.SelectedIndex, RegistryValueKind.DWord);
                regkey.SetValue("Format", this.comboFormat.SelectedIndex, RegistryValueKind.DWord);
                regkey.SetValue("Jpeg", this.mainWindow.ucSettings.jpegQualitySlider.Value, RegistryValueKind.DWord);
                regkey.SetValue("Size", this.comboSize.SelectedIndex, RegistryValueKind.DWord);
                regkey.SetValue("Scale", this.comboScaling.SelectedIndex, RegistryValueKind.DWord);
                if (this.checkChangeDisplaysize.IsChecked == true)
                {
                    regkey.SetValue("ChangeDisplaysize", 1, RegistryValueKind.DWord);
                }
                else
                {
                    regkey.SetValue("ChangeDisplaysize", 0, RegistryValueKind.DWord);
                }
                if (this.radioBlackBorder.IsChecked == true)
                {
                    regkey.SetValue("BlackBorder", 1, RegistryValueKind.DWord);
                }
                else
                {
                    regkey.SetValue("BlackBorder", 0, RegistryValueKind.DWord);
                }
                if (this.radioCutBorder.IsChecked == true)
                {
                    regkey.SetValue("CutBorder", 1, RegistryValueKind.DWord);
                }
                else
                {
                    regkey.SetValue("CutBorder", 0, RegistryValueKind.DWord);
                }
                if (this.radioStretchBorder.IsChecked == true)
                {
                    regkey.SetValue("StretchBorder", 1, RegistryValueKind.DWord);
                }
                else
                {
                    regkey.SetValue("StretchBorder", 0, RegistryValueKind.DWord);
                }
                if (this.checkEnhance.IsChecked == true)
                {
                    regkey.SetValue("Enhance", 1, RegistryValueKind.DWord);
                }
                else
                {
                    regkey.SetValue("Enhance", 0, RegistryValueKind.DWord);
                }
                // set always autooptimize as default
                this.checkEnhance.IsChecked = true;
                // This branch also clears auto-optimize, which the try path does not touch.
                this.checkAutoOptimize.IsChecked = false;
                if (this.checkAutoColor.IsChecked == true)
                {
                    regkey.SetValue("AutoColor", 1, RegistryValueKind.DWord);
                }
                else
                {
                    regkey.SetValue("AutoColor", 0, RegistryValueKind.DWord);
                }
                regkey.SetValue("Path", TextboxConvertPath.Text, RegistryValueKind.String);     // userdefined save path
            }
            // Both branches leave regkey pointing to an open key, so one Close covers either path.
            regkey.Close();

            // Try to read last file/folder path
            try
            {
                // The last file and last folder are read in separate try blocks, so a failure
                // reading one still lets the other load. A missing value leaves the field null,
                // and SaveSettings then skips it.
                regkey = Registry.CurrentUser.OpenSubKey(regtree);
                this.sLastFileDir = (String)regkey.GetValue("LastFilePath");
                regkey.Close();
            }
            catch
            {
                // do nothing
            }

            // Try to read last file/folder path
            try
            {
                regkey = Registry.CurrentUser.OpenSubKey(regtree);
                this.sLastFolderDir = (String)regkey.GetValue("LastFolderPath");
                regkey.Close();
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Writes the same values LoadSettings reads, plus AutoOptimize and the last file and
        /// folder paths. Each checkbox or radio is stored as 1 when checked and 0 otherwise,
        /// including when IsChecked is null.
        /// </summary>
        private void SaveSettings()
        {
            // As we don't know whether the key already exists we try to create a subkey.
            // Even if the key already exists it will be opened and returned.

            string regtree = mainWindow.g_sAppRegKey + @"\" + "Photo";
            RegistryKey regkey;

            // The key handle is closed after the last value.
            regkey = Registry.CurrentUser.CreateSubKey(regtree);

            regkey.SetValue("Output", this.comboOutput.SelectedIndex, RegistryValueKind.DWord);
            regkey.SetValue("Format", this.comboFormat.SelectedIndex, RegistryValueKind.DWord);
            // The slider value is a double but is stored with the DWord kind, and LoadSettings
            // reads it back as an int.
            regkey.SetValue("Jpeg", this.mainWindow.ucSettings.jpegQualitySlider.Value, RegistryValueKind.DWord);
            regkey.SetValue("Size", this.comboSize.SelectedIndex, RegistryValueKind.DWord);
            regkey.SetValue("Scale", this.comboScaling.SelectedIndex, RegistryValueKind.DWord);
            if (this.checkChangeDisplaysize.IsChecked == true)
            {
                regkey.SetValue("ChangeDisplaysize", 1, RegistryValueKind.DWord);
            }
            else
            {
                regkey.SetValue("ChangeDisplaysize", 0, RegistryValueKind.DWord);
            }
            if (this.radioBlackBorder.IsChecked == true)
            {
                regkey.SetValue("BlackBorder", 1, RegistryValueKind.DWord);
            }
            else
            {
                regkey.SetValue("BlackBorder", 0, RegistryValueKind.DWord);
            }
            if (this.radioCutBorder.IsChecked == true)
            {
                regkey.SetValue("CutBorder", 1, RegistryValueKind.DWord);
            }
            else
            {
                regkey.SetValue("CutBorder", 0, RegistryValueKind.DWord);
            }
            if (this.radioStretchBorder.IsChecked == true)
            {
                regkey.SetValue("StretchBorder", 1, RegistryValueKind.DWord);
            }
            else
            {
                regkey.SetValue("StretchBorder", 0, RegistryValueKind.DWord);
            }
            if (this.checkEnhance.IsChecked == true)
            {
                regkey.SetValue("Enhance", 1, RegistryValueKind.DWord);
            }
            else
            {
                regkey.SetValue("Enhance", 0, RegistryValueKind.DWord);
            }
            if (this.checkAutoOptimize.IsChecked == true)
            {
                regkey.SetValue("AutoOptimize", 1, RegistryValueKind.DWord);
            }
            else
            {
                regkey.SetValue("AutoOptimize", 0, RegistryValueKind.DWord);
            }
            if (this.checkAutoColor.IsChecked == true)
            {
                regkey.SetValue("AutoColor", 1, RegistryValueKind.DWord);
            }
            else
            {
                regkey.SetValue("AutoColor", 0, RegistryValueKind.DWord);
            }
            regkey.SetValue("Path", TextboxConvertPath.Text, RegistryValueKind.String);     // userdefined save path

            // A null path is not written, so an earlier stored path is kept and SetValue is never
            // passed null.
            if (sLastFileDir != null)
            {
                regkey.SetValue("LastFilePath", sLastFileDir, RegistryValueKind.String);
            }
            if (sLastFolderDir != null)
            {
                regkey.SetValue("LastFolderPath", sLastFolderDir, RegistryValueKind.String);
            }
            // The handle is closed only after the last value is written. An exception from an
            // earlier SetValue leaves it open.
            regkey.Close();
        }


        #region Button & Checkbox Events

        #region ConvertSettings

        /// <summary>
        /// Runs on every change of the output combo, including a selection made from code.
        /// </summary>
        private void comboOutput_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The chosen profile is loaded as LoadSettings does; -1 (a cleared combo) loads
            // nothing.
            if (this.comboOutput.SelectedIndex == 0) this.btnProfile1_Click(null, null);
            if (this.comboOutput.SelectedIndex == 1) this.btnProfile2_Click(null, null);
            if (this.comboOutput.SelectedIndex == 2) this.btnProfile3_Click(null, null);
            if (this.comboOutput.SelectedIndex == 3) this.btnProfile4_Click(null, null);
            if (this.comboOutput.SelectedIndex == 4) this.btnProfile5_Click(null, null);
            if (this.comboOutput.SelectedIndex == 5) this.btnProfile6_Click(null, null);
            // Profiles after the sixth have no button.
            if (this.comboOutput.SelectedIndex > 5)
            {
                // Profiles past the sixth are loaded through LoadPhotoProfile, and the tab caption
                // is set to the selected item's label. The cast assumes that the item is a
                // ComboBoxItem whose Content is a string.
                this.LoadPhotoProfile();
                txtTabOutput.Text = (string)((ComboBoxItem)comboOutput.SelectedItem).Content;
            }
        }

        /// <summary>
        /// Shows the JPEG quality panel only when the selected format's label contains "JPG" in any
        /// letter case.
        /// </summary>
        private void comboFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With nothing selected, SelectedIndex is -1 and the indexer throws. The catch
                // below then leaves the panel's visibility as it was.
                string strOutput = (string)((ComboBoxItem)this.comboFormat.Items[this.comboFormat.SelectedIndex]).Content;
                strOutput = strOutput.ToUpper();

                // For example, "jpg" upper-cases to "JPG" and shows the panel, and "PNG" hides it.
                // A label reading only "JPEG" does not contain "JPG", so it also hides the panel.
                if (strOutput.Contains(@"JPG") == false)
                {
                    //compression not possible --> hide it
                    stackJpegQuality.Visibility = Visibility.Collapsed;
                }
                else
                {
                    //compression possible --> show it
                    stackJpegQuality.Visibility = Visibility.Visible;
                }


            }
            catch
            {
                // do nothing
            }
        }

        #endregion ConvertSettings

        #endregion
    }
}
