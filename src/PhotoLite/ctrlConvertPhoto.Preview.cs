/*
 * Drives the photo list's preview panes and the single-photo save command in the conversion
 * control. Option checkboxes and the quality slider start two BackgroundWorkers. bgPreview loads
 * the image at sCurImagePath, rotates it by iCurAngle and shows it in the "original" image
 * controls. bgEnhance does the same, applies the natural enhancer when enhancement is on, and uses
 * settings copied from the controls on the UI thread first. Each completed handler ends in
 * FinalizePreview, which counts finished workers, hides the working overlay after two, and re-runs
 * selection handling if the selected row changed meanwhile. The save handler builds a suggested
 * file name, shows a save dialog and passes the chosen path to ConvertCurrentFile.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;

namespace PhotoLite {
	/// <summary>
	/// Interaction logic for ctrlConvertPhoto.xaml
	/// </summary>

	public partial class ctrlConvertPhoto : UserControl {

		#region Private Functions

		/// <summary>
		/// Clears the bound photo collection and the display list, refreshes the counters, puts the
		/// placeholder PNGs back into every preview pane and disables the main window's menu items.
		/// </summary>
		public void menuDeleteAll_Click(object sender, RoutedEventArgs e) {

			int _iItems = listViewPhoto.Items.Count;
			// With an empty list the method stops here, so images, labels and menu state stay as
			// they are.
			if(_iItems == 0) return;

			// delete all items from collection
				(listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>).Clear();

			// delete all images at display image list
			try { imgViewPhoto.Items.Clear(); } catch {}

			// update num labels
			CountItems();

			// default original image ("start preview")
				imgSinglePreview.Source				= new BitmapImage(new Uri(_sPNGFile_Original));
				imgDualPreview.Source				= new BitmapImage(new Uri(_sPNGFile_Original));
				imgDualOriginal_Copy.Source			= new BitmapImage(new Uri(_sPNGFile_Original));
				// Marks the panes as showing placeholders. bgEnhance_RunWorkerCompleted clears
				// this flag once a real preview image arrives.
				m_bDefaultImageLoaded = true;

				// As written, the preview panes get _sPNGFile_Original and the original panes
				// below get _sPNGFile_Optimized.
				imgSplitPreview.Source				= new BitmapImage(new Uri(_sPNGFile_Original));

				imgSingleOriginal.Source			= new BitmapImage(new Uri(_sPNGFile_Optimized));
				imgDualOriginal.Source				= new BitmapImage(new Uri(_sPNGFile_Optimized));
				imgSplitOriginal.Source				= new BitmapImage(new Uri(_sPNGFile_Optimized));

			mainWindow.EnableMenuItems(false);
		}

		// **************************************************
		// ******* Menu: Single Selection   *****************
		// **************************************************

		private void checkChangeDisplaysize_Checked(object sender, RoutedEventArgs e) {
			// Checking the box enables the size combo, shows the size panels and copies the
			// selected combo entry into the tab summary. The inner try keeps the panels visible
			// even when SelectedIndex is -1 and the indexer throws.
			try {
				comboSize.IsEnabled = true;
				stackDisplaySize.Visibility = System.Windows.Visibility.Visible;
				stackScaling.Visibility = System.Windows.Visibility.Visible;
				stackFitImage.Visibility = System.Windows.Visibility.Visible;

				try {
					txtTabOutputSize.Text = (string)((ComboBoxItem)comboSize.Items[comboSize.SelectedIndex]).Content;
				} catch {
				}
			} catch {
			}
		}

		private void checkChangeDisplaysize_Unchecked(object sender, RoutedEventArgs e) {
			try {
				comboSize.IsEnabled = false;
				stackDisplaySize.Visibility = System.Windows.Visibility.Hidden;
				stackScaling.Visibility = System.Windows.Visibility.Hidden;
				stackFitImage.Visibility = System.Windows.Visibility.Hidden;

				// "-" is the summary text used for "no size change"; the same placeholder is used
				// for the optimize summary.
				txtTabOutputSize.Text = "-";
			} catch {
			}
		}

		private void comboSize_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			try {
				// If no entry is selected, Items[-1] throws, the exception is swallowed and the
				// previous summary text stays.
				txtTabOutputSize.Text = (string)((ComboBoxItem)comboSize.Items[comboSize.SelectedIndex]).Content;
			} catch {
			}
		}

		private void comboSize_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
		}

		private void comboSize_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
		}

		private void btnAddResolution_Click(object sender, RoutedEventArgs e) {
			wndAddResolution _winAddRes = new wndAddResolution();
			bool? _bResult = _winAddRes.ShowDialog();

			// ShowDialog returns true only when the dialog was accepted, so closing or cancelling
			// leaves the size profile untouched.
			if((_bResult == true)&&(_bResult.HasValue)) {
				AddSizeToProfile();
			}
		}

		private void btnDelResolution_Click(object sender, RoutedEventArgs e) {
			wndDelResolution _winDelRes = new wndDelResolution();
			bool? _bResult = _winDelRes.ShowDialog();

			// As with adding, the profile changes only when the dialog returns true.
			if((_bResult == true)&&(_bResult.HasValue)) {
				DelSizeFromProfile();
			}
		}

		private void comboScaling_SelectionChanged(object sender, SelectionChangedEventArgs e) {
		}

		private void checkEnhance_Checked(object sender, RoutedEventArgs e) {
			// While bUseForAll is set, all option handlers in this region return at once: they
			// change no flag and start no preview.
			if(bUseForAll) return;

			try { stackEnhance.Visibility = System.Windows.Visibility.Visible; } catch {}
			// EnhancePreview re-reads this flag from checkEnhance. This assignment therefore only
			// lasts when the busy check below returns early, and bgEnhance_RunWorkerCompleted
			// reads it for the summary text.
			bEnhanceAll = true;

			// check if other thread is running
			try { if(bgPreview.IsBusy || bgEnhance.IsBusy) return; } catch { return; }

			// If either worker is busy, neither preview restarts. A change made during a running
			// preview is only shown after a later event, because FinalizePreview restarts only on
			// a selection change.
			EnhancePreview();
			OriginalPreview();
		}

		private void checkEnhance_Unchecked(object sender, RoutedEventArgs e) {
			if(bUseForAll) return;

			try { stackEnhance.Visibility = System.Windows.Visibility.Hidden; } catch {}
			bEnhanceAll = false;

			// check if other thread is running
			try { if(bgPreview.IsBusy || bgEnhance.IsBusy) return; } catch { return; }

			EnhancePreview();
			OriginalPreview();
		}

		private void UpdateQuality() {
			if(bUseForAll) return;
			// The (int) cast truncates toward zero, so a slider value of 50.7 plus an offset of 10
			// gives 60. The checked context makes an out-of-range sum throw instead of wrapping.
			iSliderValueAll = checked((int)(qualitySlider.Value + iEnhanceOffset));

			// check if other thread is running
			try { if(bgPreview.IsBusy || bgEnhance.IsBusy) return; } catch { return; }

			EnhancePreview();
			OriginalPreview();
		}

		/// <summary>
		/// Key releases cover keyboard changes to the slider. Mouse changes go through the
		/// PreviewMouseLeftButtonUp handler below, which repeats the same steps.
		/// </summary>
		private void qualitySlider_KeyUp(object sender, KeyEventArgs e) {
			UpdateQuality();
		}

		private void qualitySlider_ValueChanged(object sender, System.Windows.RoutedEventArgs e) {
		}

		private void qualitySlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			if(bUseForAll) return;
			// Same steps as UpdateQuality, so a mouse release on the slider refreshes both
			// previews with the new strength.
			iSliderValueAll = checked((int)(qualitySlider.Value + iEnhanceOffset));

			// check if other thread is running
			try { if(bgPreview.IsBusy || bgEnhance.IsBusy) return; } catch { return; }

			EnhancePreview();
			OriginalPreview();
		}

		private void checkAutoColor_Unchecked(object sender, RoutedEventArgs e) {
			if(bUseForAll) return;
			// Stored for the worker. EnhancePreview re-reads it from checkAutoColor before
			// starting.
			bAutoColorAll = false;

			// check if other thread is running
			try { if(bgPreview.IsBusy || bgEnhance.IsBusy) return; } catch { return; }

			EnhancePreview();
			OriginalPreview();
		}

		private void checkAutoColor_Checked(object sender, RoutedEventArgs e) {
			if(bUseForAll) return;
			// Same handling as the unchecked case, with the flag set to true.
			bAutoColorAll = true;

			// check if other thread is running
			try { if(bgPreview.IsBusy || bgEnhance.IsBusy) return; } catch { return; }

			EnhancePreview();
			OriginalPreview();
		}

		private void checkAutoOptimize_Checked(object sender, RoutedEventArgs e) {
			if (bUseForAll) return;
			// When auto-optimize is on, bgEnhance ignores the slider and the colour checkbox in
			// the "all" path and uses fixed parameters.
			bAutoOptimize = true;

			// hide manual tune down control
			stackManualEnhance.Visibility = System.Windows.Visibility.Hidden;

			// check if other thread is running
			try { if(bgPreview.IsBusy || bgEnhance.IsBusy) return; } catch { return; }

			// Manual controls are hidden before the busy check, so the panel changes even when no
			// preview starts.
			EnhancePreview();
			OriginalPreview();
		}

		private void checkAutoOptimize_Unchecked(object sender, RoutedEventArgs e) {
			if (bUseForAll) return;
			// Re-enabling manual mode brings back the slider-controlled enhancement on the next
			// preview.
			bAutoOptimize = false;

			// display manual tune down control
			stackManualEnhance.Visibility = System.Windows.Visibility.Visible;


			// check if other thread is running
			try { if(bgPreview.IsBusy || bgEnhance.IsBusy) return; } catch { return; }

			EnhancePreview();
			OriginalPreview();
		}

		// ******* Preview
		// ******* Orig

		private void OriginalPreview() {

			// Starts bgPreview for the selected row unless nothing is selected, the list is empty
			// or the worker is already running. The worker reads sCurImagePath and iCurAngle, not
			// the index.
			int _iIndex = -1;

			try { _iIndex = listViewPhoto.SelectedIndex; } catch { return; }
			if(_iIndex < 0) return;
			if(listViewPhoto.Items.Count <= 0) return;

			// thread already working
			if(bgPreview.IsBusy) return;

			// The overlay is hidden only by FinalizePreview after two worker completions.
			gridWorking.Visibility = System.Windows.Visibility.Visible;

			// Kept so FinalizePreview can compare it with the selection when both workers are
			// done.
			iCurPreviewIndex = _iIndex;
			// Reset before each run so the completed handler reports only this run's error.
			sErrorMsgPreview = null;

			// RunWorkerAsync throws if the worker is already running; the IsBusy check above
			// avoids that.
			bgPreview.RunWorkerAsync(); 
		}

		// DoWork - this method is executed by the worker thread
		private void bgPreview_DoWork_Old(object sender, DoWorkEventArgs e) {
		}

		// DoWork - this method is executed by the worker thread
		private void bgPreview_DoWork(object sender, DoWorkEventArgs e) {

			// LibPPImageProcessor objects LoadImage
			HDX4ImageProcessorLoader    _pLoader= null;
			// All library objects come from one loader. Two image objects are created so rotation
			// writes into a separate destination image.
			LibPPImageProcessor.CPPImageProcessor		_pCImageProc= null;
			LibPPImageProcessor.IPPImageRotation		_pRotation	= null;
			LibPPImageProcessor.IPPImage				_pImage		= null;
			LibPPImageProcessor.IPPImage				_pImage2	= null;
			LibPPImageProcessor.IPPResizerFilter        _pResize    = null;

			try {

				// If any object cannot be created, the worker ends with no result and no error
				// message. The completed handler still runs FinalizePreview, and the panes keep
				// their old image.
				_pLoader	= new HDX4ImageProcessorLoader(true);
				_pCImageProc= _pLoader.GetHDX4ImageProcessorObject();
				_pResize    = _pLoader.GetResizer();
				_pRotation	= _pLoader.GetImageRotator();

				_pImage		= _pLoader.GetImage2(_pCImageProc);

				_pImage2	= _pLoader.GetImage2(_pCImageProc);
			} catch {
				return;
			}


			try {
				LibPPImageProcessor.EVPLImageFileFormat _EFormat;

				try {
					// An unreadable file also ends the worker silently, with no message.
					_pImage.LoadFromFile(sCurImagePath, out _EFormat);
				} catch {
					return;
				}

				// Only 0, 90, 180 and 270 rotate; any other angle leaves the image as loaded.
				// After rotating, _pImage refers to the rotated copy, and all later calls read
				// from it.
				switch(iCurAngle) {
				case 0: // do nothing
					break;
				case 90:
					_pRotation.SetWorkMode(LibPPImageProcessor.EVPImageRotationMode._e_irm_ClockWise90);
					_pRotation.Process(_pImage, _pImage2);
					_pImage=_pImage2;
					break;
				case 180:
					_pRotation.SetWorkMode(LibPPImageProcessor.EVPImageRotationMode._e_irm_ClockWise180);
					_pRotation.Process(_pImage, _pImage2);
					_pImage=_pImage2;
					break;
				case 270:
					_pRotation.SetWorkMode(LibPPImageProcessor.EVPImageRotationMode._e_irm_ClockWise270);
					_pRotation.Process(_pImage, _pImage2);
					_pImage=_pImage2;
					break;
				}

				LibPPImageProcessor.EVPLImagePixelFormat f;
				_pImage.GetPixelFormat(out f);

				int w = -1;
				int h = -1;
				_pImage.GetSize(out w, out h);


				int bpp = 0;
				// Only these two pixel formats are mapped; any other leaves bpp at 0.
				if (f == LibPPImageProcessor.EVPLImagePixelFormat._e_ifPF_RGB24Bit) bpp = 24;
				if (f == LibPPImageProcessor.EVPLImagePixelFormat._e_ifPF_RGB32Bit)  bpp = 32;
				
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				// One row buffer is reused for every row. A width of 1000 at 24 bit gives 1000 * 3
				// = 3000 bytes, and checked makes an overflowing size throw into the outer catch.
				byte[] imageData = new byte[checked(w*(bpp/8))];


				int _i_ImageDataLinePitchInBytesInOutputFormat;
				int _i_ImageDataLineDataSizeInBytesInOutputFormat;
				_pImage.GetDataLineProperties(out _i_ImageDataLinePitchInBytesInOutputFormat, out _i_ImageDataLineDataSizeInBytesInOutputFormat);

				// The buffer is pinned so the library can write through a raw pointer without the
				// garbage collector moving the array; the handle is freed after the loop.
				System.Runtime.InteropServices.GCHandle byteHandle = System.Runtime.InteropServices.GCHandle.Alloc(imageData, System.Runtime.InteropServices.GCHandleType.Pinned);
				IntPtr pointer = byteHandle.AddrOfPinnedObject();

				// Each row is copied into the buffer and then appended, so the stream holds h
				// tightly packed rows from top to bottom. For example, 1000 x 800 at 24 bit gives
				// 2,400,000 bytes.
				for (int i=0; i<h; ++i) {
					checked {
						_pImage.GetDataLine(i, pointer, w*(bpp/8), w*(bpp/8), 0);
					}
					ms.Write(imageData, 0, checked(w*(bpp/8)));
				}
				byteHandle.Free();


				byte[] rawImage = ms.ToArray();


				// Rows are handed to WPF as BGR data: Bgr24 for 24 bit, otherwise Bgr32.
				System.Windows.Media.PixelFormat pf = bpp == 24 ? System.Windows.Media.PixelFormats.Bgr24 : System.Windows.Media.PixelFormats.Bgr32;

				// Bgr32 has 32 bits per pixel, so width 1000 gives (32000 + 7) / 8 = 4000. Create
				// expects rawImage rows of this length, which matches the rows written above; a
				// 24 bit source takes Bgr24 and rows of 3000.
				int rawStride = checked((w*pf.BitsPerPixel + 7)/8);
				// Uses 96 DPI and no palette, since neither pixel format is indexed.
				BitmapSource bitmapSource = BitmapSource.Create(w, h, 96, 96, pf, null, rawImage, rawStride);

				// A frozen bitmap can be read from other threads, which is needed because it is
				// built on the worker thread but shown by the UI thread.
				bitmapSource.Freeze();
				e.Result = bitmapSource;

			} catch(Exception exp) {
				// The message goes into a field that the completed handler reads on the UI thread;
				// e.Result stays null, so no pane changes.
				sErrorMsgPreview = exp.Message;
				return;
			}
		}

		/// <summary>
		/// Runs on the UI thread. A successful result replaces all four "original" panes, including
		/// the copy in the dual view.
		/// </summary>
		private void bgPreview_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

			if(e.Result != null) {
				var bitmapSource = e.Result as BitmapSource;
				imgSingleOriginal.Source = bitmapSource;
				imgDualOriginal.Source  = bitmapSource;
				imgDualOriginal_Copy.Source = bitmapSource;
				imgSplitOriginal.Source = bitmapSource;
			}

			// error message
			if (sErrorMsgPreview != null) {
				// The message window is shown non-modally, so the counter update below is not
				// delayed.
				wndMessage w = new wndMessage(sErrorMsgPreview);
				w.Show();
			}

			// Called on success and failure alike, so every run advances the shared completion
			// counter.
			FinalizePreview();
		}

		// ******* Enhance
		//

		private void EnhancePreview() {

			// Copies all checkbox and slider state into fields before starting bgEnhance, because
			// the worker thread cannot read WPF controls.
			int _iIndex = -1;
			try { _iIndex = listViewPhoto.SelectedIndex; } catch { return; }
			if(_iIndex < 0) return;
			if(listViewPhoto.Items.Count <= 0) return;

			// thread already working
			if(bgEnhance.IsBusy) return;


			gridWorking.Visibility = System.Windows.Visibility.Visible;

			// Flags are reset and then set only when IsChecked is true, so an indeterminate (null)
			// checkbox counts as unchecked.
			bEnhanceSingle = false;
			bAutoColorSingle = false;
			iSliderValueSingle = 0;

			if(checkEnhanceSingle.IsChecked == true) bEnhanceSingle = true;
			if(checkAutoColorSingle.IsChecked == true) bAutoColorSingle = true;
			iSliderValueSingle = checked((int)(qualitySliderSingle.Value + iEnhanceOffset));


			bEnhanceAll = false;
			bAutoColorAll = false;
			iSliderValueAll = 0;
			
			if(checkEnhance.IsChecked == true) bEnhanceAll = true;
			if(checkAutoColor.IsChecked == true) bAutoColorAll = true;
			iSliderValueAll = checked((int)(qualitySlider.Value + iEnhanceOffset));
			
			bAutoOptimize = false;
			if(checkAutoOptimize.IsChecked == true) bAutoOptimize = true;


			// Shared with OriginalPreview; FinalizePreview compares it with the selection when
			// both workers are done.
			iCurPreviewIndex = _iIndex;
			sErrorMsgEnhance = null;

			bgEnhance.RunWorkerAsync();
		}

		// DoWork - this method is executed by the worker thread
		private void bgEnhance_DoWork_Old(object sender, DoWorkEventArgs e) {
		}

		// DoWork - this method is executed by the worker thread
		private void bgEnhance_DoWork(object sender, DoWorkEventArgs e) {

			// LibPPImageProcessor objects LoadImage
			HDX4ImageProcessorLoader       _pLoader		= null;
			// The enhancer is needed only in the enhancement branch. Both branches set up the same
			// objects and repeat the load, rotate and copy steps of bgPreview_DoWork.
			LibPPImageProcessor.CPPImageProcessor		 _pCImageProc	= null;
			LibPPImageProcessor.IPPImageNaturalEnhancer    _pEnhancer	= null;
			LibPPImageProcessor.IPPImageRotation		 _pRotation		= null;
			LibPPImageProcessor.IPPResizerFilter		 _pResize		= null;
			LibPPImageProcessor.IPPImage2				_pImage			= null;
			LibPPImageProcessor.IPPImage2				_pImage2		= null;

			// The "single" settings take precedence: the "all" settings are used only when
			// bEnhanceSingle is false.
			if(bEnhanceSingle || bEnhanceAll) {

				try {
					_pLoader		= new HDX4ImageProcessorLoader(true);
					// use this only for enhance
					_pEnhancer		= _pLoader.GetImageEnhancer();

				    _pCImageProc    = _pLoader.GetHDX4ImageProcessorObject();
					_pResize        = _pLoader.GetResizer();
					_pRotation		= _pLoader.GetImageRotator();

					_pImage			= _pLoader.GetImage2(_pCImageProc);
					_pImage2		= _pLoader.GetImage2(_pCImageProc);

				} catch {
					return;
				}


				// Start
				try {
					LibPPImageProcessor.EVPLImageFileFormat _EFormat;
					try {
						_pImage.LoadFromFile(sCurImagePath, out _EFormat);
					} catch {
						return;
					}


					switch(iCurAngle) {
					case 0: // do nothing
						break;
					case 90:
						_pRotation.SetWorkMode(LibPPImageProcessor.EVPImageRotationMode._e_irm_ClockWise90);
						_pRotation.Process(_pImage, _pImage2);
						_pImage=_pImage2;
						break;
					case 180:
						_pRotation.SetWorkMode(LibPPImageProcessor.EVPImageRotationMode._e_irm_ClockWise180);
						_pRotation.Process(_pImage, _pImage2);
						_pImage=_pImage2;
						break;
					case 270:
						_pRotation.SetWorkMode(LibPPImageProcessor.EVPImageRotationMode._e_irm_ClockWise270);
						_pRotation.Process(_pImage, _pImage2);
						_pImage=_pImage2;
						break;
					}



					uint _uiEnhanceColor;	uint p1;
					uint _uiEnhanceTune;	uint _uiEnhanceTuneAmount=0;

					// These two flag values are combined with OR into the enhancer's second
					// parameter, and all three tune amounts stay 0.
					_uiEnhanceColor  = 32;
					_uiEnhanceTune   = 16;

					// Enhance Single
					if(bEnhanceSingle) {
						
						// Without auto colour, only 16 is passed; with it, 32 | 16 = 48.
						if(!bAutoColorSingle) _uiEnhanceColor = 0;
						
						// Values above 200 are cut to 200, so 250 becomes 200. A negative snapshot
						// makes the checked uint conversion throw, and the outer catch reports
						// that message.
						p1 = checked((uint)iSliderValueSingle);
						if(p1 < 0) p1 = 0;
						if(p1 > 200) p1 = 200;
						_pEnhancer.SetParams(p1, (_uiEnhanceColor | _uiEnhanceTune), _uiEnhanceTuneAmount, _uiEnhanceTuneAmount, _uiEnhanceTuneAmount, 0);


					// Enhance All
					} else if(bEnhanceAll) {
						// Auto-optimize overrides the slider and the colour checkbox: fixed
						// strength 100 with both flags set (48).
						if(bAutoOptimize) {
							_uiEnhanceColor = 32;
							p1 = 100;
							_pEnhancer.SetParams(p1, (_uiEnhanceColor | _uiEnhanceTune), _uiEnhanceTuneAmount, _uiEnhanceTuneAmount, _uiEnhanceTuneAmount, 0);
						} else {
						
							if(!bAutoColorAll) _uiEnhanceColor = 0;
							

							// Same clamping as the single path, applied to the "all" slider
							// snapshot.
							p1 = checked((uint)iSliderValueAll);
							if(p1 < 0) p1 = 0;
							if(p1 > 200) p1 = 200;
							_pEnhancer.SetParams(p1, (_uiEnhanceColor | _uiEnhanceTune), _uiEnhanceTuneAmount, _uiEnhanceTuneAmount, _uiEnhanceTuneAmount, 0);
						}
					}

					try {
						// Process gets one image, and that same image is read below as the result.
						// A failure here ends the worker with no message.
						_pEnhancer.Process(_pImage);
					} catch {
						return;
					}



					LibPPImageProcessor.EVPLImagePixelFormat f;
					_pImage.GetPixelFormat(out f);

					int w = -1;
					int h = -1;
					_pImage.GetSize(out w, out h);


					int bpp = 0;
	                if (f == LibPPImageProcessor.EVPLImagePixelFormat._e_ifPF_RGB24Bit) bpp = 24;
	                if (f == LibPPImageProcessor.EVPLImagePixelFormat._e_ifPF_RGB32Bit) bpp = 32;

					System.IO.MemoryStream ms = new System.IO.MemoryStream();
					byte[] imageData;
					try {
						// A failed allocation returns silently; in the plain branch the same
						// failure reaches the catch and is reported.
						imageData = new byte[checked(w*(bpp/8))];
					} catch {
						return;
					}


					int _i_ImageDataLinePitchInBytesInOutputFormat;
					int _i_ImageDataLineDataSizeInBytesInOutputFormat;
					_pImage.GetDataLineProperties(out _i_ImageDataLinePitchInBytesInOutputFormat, out _i_ImageDataLineDataSizeInBytesInOutputFormat);

					System.Runtime.InteropServices.GCHandle byteHandle = System.Runtime.InteropServices.GCHandle.Alloc(imageData, System.Runtime.InteropServices.GCHandleType.Pinned);
					IntPtr pointer = byteHandle.AddrOfPinnedObject();

					for (int i=0; i<h; ++i) {
						checked {
							_pImage.GetDataLine(i, pointer, w*(bpp/8), w*(bpp/8), 0);
						}
						ms.Write(imageData, 0, checked(w*(bpp/8)));
					}
					byteHandle.Free();



					byte[] rawImage;
					try {
						// Like the allocation above, a failure here returns without setting an
						// error message.
						rawImage = ms.ToArray();
					} catch {
						return;
					}


					System.Windows.Media.PixelFormat pf = bpp == 24 ? System.Windows.Media.PixelFormats.Bgr24 : System.Windows.Media.PixelFormats.Bgr32;

					int rawStride = checked((w*pf.BitsPerPixel + 7)/8);
					BitmapSource bitmapSource;
					try {
						bitmapSource = BitmapSource.Create(w, h, 96, 96, pf, null, rawImage, rawStride);
					} catch {
						return;
					}

					bitmapSource.Freeze();
					// Frozen for the same cross-thread reason as in bgPreview_DoWork.
					e.Result = bitmapSource;

				} catch(Exception exp) {
					// Only exceptions not caught by the inner try blocks reach here and show a
					// message.
					sErrorMsgEnhance = exp.Message;
				}



			// no enhancement
			} else {

				// Without enhancement, the preview panes show the loaded and rotated image
				// unchanged.
				try {
					_pLoader		= new HDX4ImageProcessorLoader(true);
					// use this only for enhance
					_pEnhancer		= _pLoader.GetImageEnhancer();

                    _pCImageProc = _pLoader.GetHDX4ImageProcessorObject();
                    _pResize = _pLoader.GetResizer();
					_pRotation		= _pLoader.GetImageRotator();

					_pImage			= _pLoader.GetImage2(_pCImageProc);
					_pImage2		= _pLoader.GetImage2(_pCImageProc);
				} catch {
					return;
				}


				// Start
				try {
					LibPPImageProcessor.EVPLImageFileFormat _EFormat;
					try {
						_pImage.LoadFromFile(sCurImagePath, out _EFormat);
					} catch {
						return;
					}


					switch(iCurAngle) {
					case 0: // do nothing
						break;
					case 90:
						_pRotation.SetWorkMode(LibPPImageProcessor.EVPImageRotationMode._e_irm_ClockWise90);
						_pRotation.Process(_pImage, _pImage2);
						_pImage=_pImage2;
						break;
					case 180:
						_pRotation.SetWorkMode(LibPPImageProcessor.EVPImageRotationMode._e_irm_ClockWise180);
						_pRotation.Process(_pImage, _pImage2);
						_pImage=_pImage2;
						break;
					case 270:
						_pRotation.SetWorkMode(LibPPImageProcessor.EVPImageRotationMode._e_irm_ClockWise270);
						_pRotation.Process(_pImage, _pImage2);
						_pImage=_pImage2;
						break;
					}

					
					LibPPImageProcessor.EVPLImagePixelFormat f;
					_pImage.GetPixelFormat(out f);

					int w = -1;
					int h = -1;
					_pImage.GetSize(out w, out h);


					int bpp = 0;
		            if (f == LibPPImageProcessor.EVPLImagePixelFormat._e_ifPF_RGB24Bit) bpp = 24;
		            if (f == LibPPImageProcessor.EVPLImagePixelFormat._e_ifPF_RGB32Bit) bpp = 32;
					
					System.IO.MemoryStream ms = new System.IO.MemoryStream();
					byte[] imageData = new byte[checked(w*(bpp/8))];


					int _i_ImageDataLinePitchInBytesInOutputFormat;
					int _i_ImageDataLineDataSizeInBytesInOutputFormat;
					_pImage.GetDataLineProperties(out _i_ImageDataLinePitchInBytesInOutputFormat, out _i_ImageDataLineDataSizeInBytesInOutputFormat);

					System.Runtime.InteropServices.GCHandle byteHandle = System.Runtime.InteropServices.GCHandle.Alloc(imageData, System.Runtime.InteropServices.GCHandleType.Pinned);
					IntPtr pointer = byteHandle.AddrOfPinnedObject();

					for (int i=0; i<h; ++i) {
						checked {
							_pImage.GetDataLine(i, pointer, w*(bpp/8), w*(bpp/8), 0);
						}
						ms.Write(imageData, 0, checked(w*(bpp/8)));
					}
					byteHandle.Free();

					byte[] rawImage = ms.ToArray();


					System.Windows.Media.PixelFormat pf = bpp == 24 ? System.Windows.Media.PixelFormats.Bgr24 : System.Windows.Media.PixelFormats.Bgr32;

					int rawStride = checked((w*pf.BitsPerPixel + 7)/8);
					BitmapSource bitmapSource = BitmapSource.Create(w, h, 96, 96, pf, null, rawImage, rawStride);

					bitmapSource.Freeze();
					e.Result = bitmapSource;

				} catch(Exception exp) {
					sErrorMsgEnhance = exp.Message;
				}
			}
		}

		/// <summary>
		/// Runs on the UI thread. A successful result replaces the three preview panes and marks
		/// the placeholder as gone.
		/// </summary>
		private void bgEnhance_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

			if(e.Result != null) {
				var bitmapSource = e.Result as BitmapSource;
				imgSinglePreview.Source = bitmapSource;
				imgDualPreview.Source = bitmapSource;
				imgSplitPreview.Source = bitmapSource;
				m_bDefaultImageLoaded = false;
			}


			// setting string display mode
			if(bEnhanceAll) {

				// PhotoLite.xml in the application base directory is loaded again on each
				// completion while bEnhanceAll is set, to fetch the label texts.
				string _sEnhance = System.AppDomain.CurrentDomain.BaseDirectory;
				_sEnhance += "PhotoLite.xml";

				XmlDocument _xDoc = new XmlDocument();
				_xDoc.Load(_sEnhance);
				XmlElement _xRoot = _xDoc.DocumentElement;
				XmlNode _xNodeText = _xRoot.SelectSingleNode("/PhotoLite/Convert/Photo/@TXT_ENHANCE_AUTOCOLOR");

				string _sColor = _xNodeText.Value;

				if(!bAutoColorAll) {
					_sColor = "-";
				}

				
				// Uses the raw slider value without iEnhanceOffset. A value of 75 with auto colour
				// off gives "75 % -".
				string _sString = ((int)qualitySlider.Value) + " % " + _sColor;
				
				txtTabOptimize.Text = _sString;


				// In auto-optimize mode, the whole summary is replaced by the configured
				// auto-optimize text.
				if(bAutoOptimize) {
					XmlNode _xNode = _xRoot.SelectSingleNode("/PhotoLite/Convert/Photo/@TXT_ENHANCE_AUTO_OPTIMIZE");
					txtTabOptimize.Text = _xNode.Value;
				}
			} else {
				txtTabOptimize.Text = "-";
			}

			// error message
			if (sErrorMsgEnhance != null) {
				// Reported after the panes and summary are updated, then the completion is
				// counted.
				wndMessage w = new wndMessage(sErrorMsgEnhance);
				w.Show();
			}



			FinalizePreview();
		}

		/// <summary>
		/// Both workers share iWorkersDone, and the overlay is hidden on the second completion. If
		/// the user picked another row while they ran, for example starting at row 3 and clicking
		/// row 5, the selection handler is called again with null arguments to rebuild the
		/// previews.
		/// </summary>
		private void FinalizePreview() {

			++iWorkersDone;

			if(iWorkersDone >= 2) {
				iWorkersDone = 0;
				gridWorking.Visibility = System.Windows.Visibility.Hidden;

				// because Original and Enhance have different Threads, restart
				try {
					// Exceptions raised by the re-run selection handler are swallowed.
					if (iCurPreviewIndex != listViewPhoto.SelectedIndex)
						listViewPhoto_SelectionChanged(null, null);
				} catch { }
			}
		}

		#endregion



		// *************************************************
		// ****************** Saves ************************
		// *************************************************


		public void btnStartCurrentPhotoConvert_Click(object sender, RoutedEventArgs e) {

			// Does nothing while a conversion is running or when no row is selected.
			if(bConverting) return;

			if(listViewPhoto.SelectedIndex < 0) return;

			int _iItems = listViewPhoto.Items.Count;

			// Message texts come from PhotoLite.xml in the application base directory, loaded on
			// each click.
			string _sMsgFile = System.AppDomain.CurrentDomain.BaseDirectory;
			_sMsgFile += "PhotoLite.xml";

			XmlDocument _xDoc = new XmlDocument();
			_xDoc.Load(_sMsgFile);
			XmlElement _xRoot = _xDoc.DocumentElement;

			// An empty list shows the configured "no entries" message as a modal dialog.
			if(_iItems <= 0) {
				XmlNode _xNode = _xRoot.SelectSingleNode("/PhotoLite/Messages/@TXT_NO_ENTRYS");
				wndMessage _winMessage = new wndMessage(_xNode.Value);
				_winMessage.ShowDialog();

			} else {

				// check if path is valid
				if(!Directory.Exists(TextboxConvertPath.Text)) {
					
					// A missing target directory shows the configured invalid-path message and
					// stops the save.
					XmlNode _xNode = _xRoot.SelectSingleNode("/PhotoLite/Messages/@TXT_INVALID_PATH");
					wndMessage _winMessage = new wndMessage(_xNode.Value);
					_winMessage.ShowDialog();


				} else {
					// show filename dialog
					System.Windows.Forms.SaveFileDialog _sDialog = new System.Windows.Forms.SaveFileDialog();


					// The local format combo follows the settings page. Its item text is the
					// extension: "jpg" gives DefaultExt "jpg" and the filter "(*.jpg)|*.jpg".
					comboFormat.SelectedIndex = mainWindow.ucSettings.comboFormat.SelectedIndex;
					string _sFormat = (string)((ComboBoxItem)comboFormat.Items[comboFormat.SelectedIndex]).Content;
					string _sType = "." + _sFormat;

					_sDialog.DefaultExt = _sFormat;
					_sDialog.Filter = "(*" + _sType + ")|*" + _sType;


					// Get the selected photo from collection
					int _iIndex = listViewPhoto.SelectedIndex;
					// The selected row's item is taken from the bound collection at the same index
					// as the list selection.
					PhotoFileListData.PhotoFileListItem _item = (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[_iIndex];


					// check if there is a backslash at the end -> NO -> add "\"
					if(!TextboxConvertPath.Text.EndsWith(@"\")) {
						// A trailing backslash is added so the file name can be appended directly;
						// the textbox keeps the changed text.
						TextboxConvertPath.Text += @"\";
					}
					_sDialog.InitialDirectory = TextboxConvertPath.Text;

					// set file name
					string _sSelectedString = TextboxConvertPath.Text + _item.FileName;


					string _sDisplayString = "";
					if(mainWindow.ucSettings.radioAddCustom.IsChecked.Value) {
						_sSelectedString += mainWindow.ucSettings.txtCustomString.Text;

					} else if(mainWindow.ucSettings.radioAddNumber.IsChecked.Value) {

						// number will only be added if there is already a file

						for(int _iNumber = 0; File.Exists(_sSelectedString + _sDisplayString + "." + _sFormat); ++_iNumber) {
							// The existence test runs before each suffix is set. If "name.jpg" and
							// "name_0000.jpg" both exist, the loop checks "", sets "_0000", checks
							// that, sets "_0001", finds it free and stops there.
							_sDisplayString = string.Format("_{0:0000}", _iNumber);
						}

					}

					// Custom or numbered suffix goes before the extension; with neither option
					// chosen, only the extension is added.
					_sSelectedString = _sSelectedString + _sDisplayString + _sType;


					// FileName
					_sDialog.FileName = _sSelectedString.Remove(0, _sSelectedString.LastIndexOf("\\") + 1);
					System.Windows.Forms.DialogResult _dResult = _sDialog.ShowDialog();

					if(_dResult != System.Windows.Forms.DialogResult.OK) {
						return;
					}

					// get new path for path display
					string _sTempPath = _sDialog.FileName;
					// The chosen file's directory, without a trailing backslash, becomes the new
					// target path; the next click adds the backslash again.
					_sTempPath = _sTempPath.Remove(_sTempPath.LastIndexOf("\\"));
					TextboxConvertPath.Text = _sTempPath;

					iCurConvertIndex = listViewPhoto.Items.Count;
					// The full path chosen in the dialog, which may differ from the suggestion, is
					// handed to the conversion.
					ConvertCurrentFile(_sDialog.FileName);
				}
			}
		}

	}
}
