/*
 * Drives a batch-conversion tab that mirrors its options with the main window's settings and
 * convert-photo controls, and leaves the conversion itself to the convert-photo control. When the
 * tab becomes visible, it empties the convert-photo list and remembers the first file's path, then
 * pulls the shared options in through syncFromSettings. When it is hidden, it empties the list
 * again, reinitializes the settings control and re-adds the remembered file. Starting a batch
 * pushes the options back through syncToSettings before calling the convert-photo start handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace PhotoLite
{
	public partial class ctrlBatchProcessing : UserControl
	{
		/// <summary>
		/// Set in the constructor from Application.Current.MainWindow with an "as" cast, so it is
		/// null when the main window is not a Window1; every handler dereferences it.
		/// </summary>
		private Window1 mainWindow = null;
		private bool bAppInitialized = false;

		/// <summary>
		/// FileLink of the first convert-photo entry, captured when the tab is shown, used to
		/// restore that entry when the tab is hidden, then reset to null.
		/// </summary>
		private string m_sPreviousInputPath;

		public ctrlBatchProcessing()
		{
			this.InitializeComponent();

			this.mainWindow = System.Windows.Application.Current.MainWindow as Window1;
		}

		public void InitControl()
		{
			;
		}

		public void CloseControl()
		{
			;
		}

		private void comboFormat_SelectionChanged ( object sender, System.Windows.Controls.SelectionChangedEventArgs e )
		{
			try
			{
				// A SelectedIndex of -1 or an item that is not a ComboBoxItem throws here, and the
				// empty catch leaves the quality panel as it was.
				string sCurrentFormat = (string)((ComboBoxItem)this.comboFormat.Items[this.comboFormat.SelectedIndex]).Content;
				sCurrentFormat = sCurrentFormat.ToUpper();
				// The check ignores case, since the text was upper-cased first: "jpg" and "JPG"
				// both show the JPEG quality panel.
				if ( !sCurrentFormat.Contains ( "JPG" ) )
				{
					stackJpegQuality.Visibility = Visibility.Collapsed;
				}
				else
				{
					stackJpegQuality.Visibility = Visibility.Visible;
				}
			}
			catch
			{ ; }
		}

		/// <summary>
		/// Any nonzero value maps to true, so a stored 2 reads as checked.
		/// </summary>
		private bool IntToBool ( int i )
		{
			if ( i == 0 )
			{ return false; }
			else
			{return true; }
		}

		private int BoolToInt ( bool b )
		{
			if ( !b )
			{ return 0; }
			else
			{ return 1; }
		}

		private void btnCancel_Click ( object sender, RoutedEventArgs e )
		{
			this.mainWindow.btnShowConvertPhoto_Click ( null, null );
		}

		public void btnTargetPath_Click ( object sender, RoutedEventArgs e )
		{
			System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
			// The dialog starts in the user's standard folder, unless the current target text
			// names a directory that exists.
			dlg.SelectedPath = this.mainWindow.ucConvertPhoto.stdUserFolder;
			if ( !string.IsNullOrEmpty ( TextboxConvertPath.Text ) )
			{
				DirectoryInfo di = new DirectoryInfo ( TextboxConvertPath.Text );
				if ( di.Exists )
					dlg.SelectedPath = TextboxConvertPath.Text;
			}
			if ( System.Windows.Forms.DialogResult.OK != dlg.ShowDialog() )
				return;

			string sPath = dlg.SelectedPath;
			// Remove(0, Length - 1) keeps only the last character. "C:\Photos" ends in "s" and
			// becomes "C:\Photos\", while "C:\" is kept as it is.
			string sLastChar = sPath.Remove ( 0, sPath.Length - 1 );
			if ( sLastChar != "\\" )
			{
				sPath += "\\";
			}

			this.mainWindow.ucBatchProcessing.TextboxConvertPath.Text = sPath;
			this.mainWindow.ucBatchProcessing.TextboxConvertPath.ToolTip = sPath;
		}

		private void uc_BatchProc_IsVisibleChanged ( object sender, DependencyPropertyChangedEventArgs e )
		{
			// Ignored while the main window is closing, so the convert-photo list is not rebuilt
			// during shutdown.
			if ( this.mainWindow.m_bClosing == true )
				return;
			// Sichtbar
			if ( (bool)e.NewValue == true )
			{
				if ( this.mainWindow.ucConvertPhoto.listViewPhoto.Items.Count > 0 )
				{
					// Pfad des ersten Eintrags merken
					this.m_sPreviousInputPath = ( this.mainWindow.ucConvertPhoto.listViewPhoto.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PhotoFileListData.PhotoFileListItem> )[ 0 ].FileLink;
					this.mainWindow.ucConvertPhoto.menuDeleteAll_Click ( null, null );
				}

				// holt alles vom ConvertPhoto-Tab
				syncFromSettings();
			}
			else
			{
				// On hide, the batch files are cleared and the settings control is reinitialized
				// before the remembered entry is re-added.
				this.mainWindow.ucConvertPhoto.menuDeleteAll_Click ( null, null );
				this.mainWindow.ucSettings.InitControl();

				// stellt den Anzeigezustand auf die Konvertierungsseite wieder her
				if ( this.m_sPreviousInputPath != null )
				{
					// Eintrag neu erstellen
					var item = this.mainWindow.ucConvertPhoto.GetPhotoItem ( this.m_sPreviousInputPath );
					// Recreates the remembered entry and selects it, so the convert-photo view
					// again shows the file it showed before the batch tab opened.
					this.mainWindow.ucConvertPhoto.AddItemToListViews ( item );
					this.mainWindow.ucConvertPhoto.listViewPhoto.SelectedItem = item;
				}

				this.m_sPreviousInputPath = null;
			}
		}

		private void button_AddFiles_Click ( object sender, RoutedEventArgs e )
		{
			this.mainWindow.ucConvertPhoto.btnAddPhotos_Click ( null, null );
		}

		private void button_AddFolder_Click ( object sender, RoutedEventArgs e )
		{
			this.mainWindow.ucConvertPhoto.btnOpenFolder_Click ( null, null );
		}

		private void button_ClearBatch_Click ( object sender, RoutedEventArgs e )
		{
			this.mainWindow.ucConvertPhoto.menuDeleteAll_Click ( null, null );
		}

		private void checkBox_RecurseSubdirectories_Checked ( object sender, RoutedEventArgs e )
		{
			try
			{
				// The Checked and Unchecked handlers both copy the current state, which keeps the
				// convert-photo subfolder option in step; any exception is ignored.
				this.mainWindow.ucConvertPhoto.checkSubFolder.IsChecked = checkBox_RecurseSubdirectories.IsChecked;
			}
			catch
			{ ; }
		}

		private void checkBox_RecurseSubdirectories_Unchecked ( object sender, RoutedEventArgs e )
		{
			try
			{
				this.mainWindow.ucConvertPhoto.checkSubFolder.IsChecked = checkBox_RecurseSubdirectories.IsChecked;
			}
			catch
			{ ; }
		}

		private void btn_StartBatchProcessing_Click ( object sender, RoutedEventArgs e )
		{
			// Daten übergeben zum Grid mit der Konvertierung
			syncToSettings();
			// Options are synced first, so the conversion started on the next line runs with this
			// tab's values.
			this.mainWindow.ucConvertPhoto.Visibility = System.Windows.Visibility.Visible;
			this.mainWindow.ucConvertPhoto.btnStartPhotoConvert_Click ( null, null );
		}

		private void syncToSettings()
		{
			// Nur die Batch-spezifische Einstellung speichern.
			// Alles andere wird in das normale Einstellungsgrid übertragen
			string sAppKey = this.mainWindow.g_sAppRegKey + "\\Settings";
			// CreateSubKey opens the per-user key or creates it; the flag is stored as a DWord of
			// 0 or 1.
			RegistryKey subkOptions = Registry.CurrentUser.CreateSubKey ( sAppKey );
			subkOptions.SetValue ( "UseSourceDirs", BoolToInt ( this.checkBox_UseSourceFolder.IsChecked.Value ), RegistryValueKind.DWord );
			subkOptions.Close ( );

			// Verweise auf alle gemeinsmam verwendete Steuerelementen
			this.mainWindow.ucSettings.comboFormat.SelectedIndex = this.comboFormat.SelectedIndex;
			this.mainWindow.ucSettings.jpegQualitySlider.Value = this.jpegQualitySlider.Value;
			this.mainWindow.ucSettings.checkBoxAudioSignal.IsChecked = this.checkBoxAudioSignal.IsChecked;
			this.mainWindow.ucSettings.checkBoxKeepDate.IsChecked = this.checkBoxKeepDate.IsChecked;
			this.mainWindow.ucSettings.radioAddNumber.IsChecked = this.radioAddNumber.IsChecked;
			this.mainWindow.ucSettings.radioAddCustom.IsChecked = this.radioAddCustom.IsChecked;
			this.mainWindow.ucSettings.radioKeepName.IsChecked = this.radioKeepName.IsChecked;
			this.mainWindow.ucSettings.txtCustomString.Text = this.txtCustomString.Text;
			this.mainWindow.ucConvertPhoto.TextboxConvertPath.Text = this.TextboxConvertPath.Text;
			this.mainWindow.ucConvertPhoto.qualitySlider.Value = this.qualitySlider.Value;
			this.mainWindow.ucConvertPhoto.checkAutoColor.IsChecked = this.checkAutoColor.IsChecked;
		}

		private void syncFromSettings()
		{
			this.comboFormat.SelectedIndex = this.mainWindow.ucSettings.comboFormat.SelectedIndex;
			this.jpegQualitySlider.Value = this.mainWindow.ucSettings.jpegQualitySlider.Value;
			this.checkBoxAudioSignal.IsChecked = this.mainWindow.ucSettings.checkBoxAudioSignal.IsChecked;
			this.checkBoxKeepDate.IsChecked = this.mainWindow.ucSettings.checkBoxKeepDate.IsChecked;
			this.radioAddNumber.IsChecked = this.mainWindow.ucSettings.radioAddNumber.IsChecked;
			this.radioAddCustom.IsChecked = this.mainWindow.ucSettings.radioAddCustom.IsChecked;
			this.radioKeepName.IsChecked = this.mainWindow.ucSettings.radioKeepName.IsChecked;
			this.txtCustomString.Text = this.mainWindow.ucSettings.txtCustomString.Text;
			this.TextboxConvertPath.Text = this.mainWindow.ucConvertPhoto.TextboxConvertPath.Text;
			this.qualitySlider.Value = this.mainWindow.ucConvertPhoto.qualitySlider.Value;
			this.checkAutoColor.IsChecked = this.mainWindow.ucConvertPhoto.checkAutoColor.IsChecked;

			// Batch-spezifische Einstellungen aus der Registry lesen
			try
			{
				string sAppKey = this.mainWindow.g_sAppRegKey + "\\Settings";
				RegistryKey subk = Registry.CurrentUser.OpenSubKey ( sAppKey );
				// A missing key leaves subk null and a missing value makes the cast fail; both
				// land in the catch, which unchecks the box.
				int iUseSourceDir = (int)subk.GetValue ( "UseSourceDirs" );
				this.checkBox_UseSourceFolder.IsChecked = IntToBool ( iUseSourceDir );
				subk.Close ( );
			}
			catch
			{
				this.checkBox_UseSourceFolder.IsChecked = false;
			}
		}

		private void checkBox_UseSourceFolder_Checked ( object sender, RoutedEventArgs e )
		{
			// Hidden, rather than Collapsed, keeps the target-path panel's layout space while it
			// is invisible.
			this.stack_TargetPath.Visibility = Visibility.Hidden;
		}

		private void checkBox_UseSourceFolder_Unchecked ( object sender, RoutedEventArgs e )
		{
			this.stack_TargetPath.Visibility = Visibility.Visible;
		}
	}
}
