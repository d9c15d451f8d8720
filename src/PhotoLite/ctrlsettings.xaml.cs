/*
 * Loads the photo tool's settings from a Settings subkey under the main window's registry key into
 * this control's check boxes, radio buttons, format combo, quality slider and custom text box, and
 * writes them back when Save is clicked. InitControl must run before the control is used, because
 * the constructor only fetches the main window. Reading is split into a general group and a
 * convert group. In each group, a value that is missing or of the wrong type makes that group's
 * catch write registry defaults instead. Save and Cancel both return to the main window's convert
 * page, and the reset button restores profile XML files from templates stored beside the
 * executable.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.Xml;

namespace PhotoLite
{
    public partial class ctrlSettings : UserControl
    {
        Window1 mainWindow = null;
        bool bAppInitialized = false;

        public ctrlSettings()
        {
			this.InitializeComponent();
            // Application.Current.MainWindow is cast with as, so mainWindow stays null if the main
            // window is not a Window1, and every later member that reaches through it would then
            // throw.
            mainWindow = System.Windows.Application.Current.MainWindow as Window1;
        }

        public void InitControl()
        {
            bAppInitialized = true;
            // CreateSubKey opens the key or creates it if it is absent. On a first run the reads
            // below therefore return null rather than fail, and unboxing that null to int throws
            // and sends control to the catch.
            string sKey = mainWindow.g_sAppRegKey + "\\Settings";
            RegistryKey rkey = Registry.CurrentUser.CreateSubKey(sKey);
            //
            // Settings
            //
            try
            {
                int nMaximize = (int)rkey.GetValue("AutoMaximize");
                checkBoxStartMaximized.IsChecked = IntToBool(nMaximize);

                int nAutoUpdate = (int)rkey.GetValue("AutoUpdate");
                checkBoxAutoUpdate.IsChecked = IntToBool(nAutoUpdate);

            }
            catch
            {
                // The defaults go to the registry only, and the check boxes keep their XAML state
                // until the next InitControl. If AutoMaximize was read as 1 but AutoUpdate was
                // missing, the catch still resets AutoMaximize to 0, even though the box already
                // shows it checked.
                rkey.SetValue("AutoMaximize", 0, RegistryValueKind.DWord);
                rkey.SetValue("AutoUpdate", 1, RegistryValueKind.DWord);
            }
            //
            // Convert
            //
            try
            {
                // This runs before any value is read, so the batch grid stays hidden even when a
                // later read fails.
                gridConvertSettings_BatchProcessing.Visibility = Visibility.Hidden;

                // Setting SelectedIndex raises comboFormat_SelectionChanged, which shows or
                // collapses the JPEG quality panel for the loaded format.
                comboFormat.SelectedIndex = (int)rkey.GetValue("Format");
                jpegQualitySlider.Value = (int)rkey.GetValue("Jpeg");

                int nAudioSignal = (int)rkey.GetValue("AudioSignal");
                checkBoxAudioSignal.IsChecked = IntToBool(nAudioSignal);
                int nKeepDate = (int)rkey.GetValue("KeepDate");
                checkBoxKeepDate.IsChecked = IntToBool(nKeepDate);

                int nAddNumber = (int)rkey.GetValue("AddNumber");
                // The three naming options are stored as separate flags, and each radio button is
                // set from its own value.
                radioAddNumber.IsChecked = IntToBool(nAddNumber);
                int nAddCustom = (int)rkey.GetValue("AddCustom");
                radioAddCustom.IsChecked = IntToBool(nAddCustom);
                int nkeepName = (int)rkey.GetValue("KeepName");
                radioKeepName.IsChecked = IntToBool(nkeepName);
                try
                {
                    // If CustomString is not a string, the cast throws. The empty catch keeps the
                    // current text and lets the remaining reads continue.
                    txtCustomString.Text = (string)rkey.GetValue("CustomString");
                }
                catch { }

                int nUseBlackBorder = (int)rkey.GetValue("UseBlackBorder");
                radioUseBlackBorder.IsChecked = IntToBool(nUseBlackBorder);

                int nUseWhiteBorder = (int)rkey.GetValue("UseWhiteBorder");
                radioUseWhiteBorder.IsChecked = IntToBool(nUseWhiteBorder);


                try
                {
                    // The second argument makes a missing Path return the box's current text. A
                    // value that is not a string throws and falls back to the user's Pictures
                    // folder.
                    mainWindow.ucConvertPhoto.TextboxConvertPath.Text = (string)rkey.GetValue("Path", mainWindow.ucConvertPhoto.TextboxConvertPath.Text);
                }
                catch
                {
                    mainWindow.ucConvertPhoto.TextboxConvertPath.Text
                        = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                }
                // An empty stored path also falls back to the Pictures folder, so a blank value
                // does not reach the convert page.
                if (mainWindow.ucConvertPhoto.TextboxConvertPath.Text.Equals(string.Empty))
                {
                    mainWindow.ucConvertPhoto.TextboxConvertPath.Text
                        = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                }
            }
            catch
            {
                // A single missing or mistyped value resets every value of the convert group in
                // the registry, including values that were already read successfully. Format and
                // Jpeg take the controls' current values rather than fixed numbers.
                rkey.SetValue("Format", comboFormat.SelectedIndex, RegistryValueKind.DWord);
                rkey.SetValue("Jpeg", jpegQualitySlider.Value, RegistryValueKind.DWord);
                rkey.SetValue("AudioSignal", 0, RegistryValueKind.DWord);
                rkey.SetValue("KeepDate", 0, RegistryValueKind.DWord);
                rkey.SetValue("AddNumber", 1, RegistryValueKind.DWord);
                rkey.SetValue("AddCustom", 0, RegistryValueKind.DWord);
                rkey.SetValue("KeepName", 0, RegistryValueKind.DWord);
                rkey.SetValue("CustomString", txtCustomString.Text);
                rkey.SetValue("UseBlackBorder", 1, RegistryValueKind.DWord);
                rkey.SetValue("UseWhiteBorder", 0, RegistryValueKind.DWord);
            }
            rkey.Close();
        }

        public void CloseControl()
        {

        }

        /// <summary>
        /// This runs on every selection change, including the one InitControl causes. Content such
        /// as "jpg" upper-cases to contain "JPG" and shows the quality panel, and any other format
        /// collapses it. If SelectedIndex is -1, or the item or its content is not the expected
        /// type, the index or cast throws and the catch leaves the visibility unchanged.
        /// </summary>
        private void comboFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string sFormat = (string)((ComboBoxItem)(comboFormat.Items[comboFormat.SelectedIndex])).Content;
                sFormat = sFormat.ToUpper();
                if (sFormat.Contains("JPG")) stackJpegQuality.Visibility = Visibility.Visible;
                else stackJpegQuality.Visibility = Visibility.Collapsed;
            }
            catch { }
        }

        /// <summary>
        /// Any nonzero stored value counts as checked; for example, both 1 and 5 give true.
        /// </summary>
        private bool IntToBool(int i)
        {
            if (i == 0) return false;
            else return true;
        }

        /// <summary>
        /// Maps false to 0 and true to 1 for the DWORD registry values.
        /// </summary>
        private int BoolToInt(bool b)
        {
            if (b == false) return 0;
            else return 1;
        }

        /// <summary>
        /// Leaves without saving. The controls keep their edited state, because nothing here
        /// reloads them from the registry.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.btnShowConvertPhoto_Click(null, null);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            saveSettings();
            mainWindow.btnShowConvertPhoto_Click(null, null);
        }

        /// <summary>
        /// Writes every value that InitControl reads except Path, under the same subkey. Check
        /// boxes must be two-state, because casting a null IsChecked to bool throws. Radio buttons
        /// are compared with true, so an unset one is stored as 0.
        /// </summary>
        private void saveSettings()
        {
            string sKey = mainWindow.g_sAppRegKey + "\\Settings";
            RegistryKey rkey = Registry.CurrentUser.CreateSubKey(sKey);

            rkey.SetValue("AutoMaximize", BoolToInt((bool)checkBoxStartMaximized.IsChecked), RegistryValueKind.DWord);
            rkey.SetValue("AutoUpdate", BoolToInt((bool)checkBoxAutoUpdate.IsChecked), RegistryValueKind.DWord);

            rkey.SetValue("Format", comboFormat.SelectedIndex, RegistryValueKind.DWord);
            rkey.SetValue("Jpeg", jpegQualitySlider.Value, RegistryValueKind.DWord);
            rkey.SetValue("AudioSignal", BoolToInt((bool)checkBoxAudioSignal.IsChecked), RegistryValueKind.DWord);
            rkey.SetValue("KeepDate", BoolToInt((bool)checkBoxKeepDate.IsChecked), RegistryValueKind.DWord);
            if (radioAddNumber.IsChecked == true) rkey.SetValue("AddNumber", 1, RegistryValueKind.DWord);
            else rkey.SetValue("AddNumber", 0, RegistryValueKind.DWord);
            if (radioAddCustom.IsChecked == true) rkey.SetValue("AddCustom", 1, RegistryValueKind.DWord);
            else rkey.SetValue("AddCustom", 0, RegistryValueKind.DWord);
            if (radioKeepName.IsChecked == true) rkey.SetValue("KeepName", 1, RegistryValueKind.DWord);
            else rkey.SetValue("KeepName", 0, RegistryValueKind.DWord);
            rkey.SetValue("CustomString", txtCustomString.Text);
            if (radioUseBlackBorder.IsChecked == true) rkey.SetValue("UseBlackBorder", 1, RegistryValueKind.DWord);
            else rkey.SetValue("UseBlackBorder", 0, RegistryValueKind.DWord);
            if (radioUseWhiteBorder.IsChecked == true) rkey.SetValue("UseWhiteBorder", 1, RegistryValueKind.DWord);
            else rkey.SetValue("UseWhiteBorder", 0, RegistryValueKind.DWord);
            rkey.Close();
        }

        /// <summary>
        /// Every *.xml file in Profiles\Photo beside the executable is copied into
        /// AppData\&lt;company&gt;\&lt;title&gt;\Profiles\Photo. Files with the same name are
        /// overwritten, and other files in that folder are left as they are. If the template folder
        /// does not exist, the method returns before copying anything and shows no message.
        /// </summary>
        private void btnResetProfiles_Click(object sender, RoutedEventArgs e)
        {
            string strExePath = AppDomain.CurrentDomain.BaseDirectory;
            strExePath += "Profiles\\Photo\\";

            DirectoryInfo profileTemplateDir = new DirectoryInfo(strExePath);
            if (!profileTemplateDir.Exists) return;

            string profilePath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            System.Reflection.AssemblyTitleAttribute asmTitle = (System.Reflection.AssemblyTitleAttribute)
                Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));

            System.Reflection.AssemblyCompanyAttribute asmCompany = (System.Reflection.AssemblyCompanyAttribute)
                Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyCompanyAttribute));

            // Company and title come from assembly attributes. If either attribute is absent,
            // GetCustomAttribute returns null and this line throws.
            profilePath += "\\" + asmCompany.Company + "\\" + asmTitle.Title + "\\Profiles\\Photo\\";
            DirectoryInfo profileDir = new DirectoryInfo(profilePath);
            // DirectoryInfo.Create also creates any missing parent folders along the path.
            if (!profileDir.Exists) profileDir.Create();

            // copy the template files to the profile folder
            foreach (FileInfo profileTemplateFile in profileTemplateDir.GetFiles("*.xml"))
            {
                string sourceFile = strExePath + profileTemplateFile.Name;
                string destFile = profilePath + profileTemplateFile.Name;
                File.Copy(sourceFile, destFile, true);
            }
            // the convert page loads its profiles again
            mainWindow.ucConvertPhoto.LoadProfiles();

            // display messagebox.

            string strXmlFile = AppDomain.CurrentDomain.BaseDirectory;
            strXmlFile += "PhotoLite.xml";

            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources such as a DTD that PhotoLite.xml refers to are
            // not fetched while loading.
            doc.XmlResolver = null;
            doc.Load(strXmlFile);

            XmlElement root = doc.DocumentElement;
            // If the TXT_PROFILE_RESET attribute is absent, Node is null and the next line throws,
            // after the files have already been copied and reloaded.
            XmlNode Node = root.SelectSingleNode("/PhotoLite/Messages/@TXT_PROFILE_RESET");

            wndMessage winMessage = new wndMessage(Node.Value);
            winMessage.ShowDialog();
        }
    }
}
