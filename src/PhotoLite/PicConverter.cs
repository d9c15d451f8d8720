/*
 * Converts one image file into JPEG, BMP or PNG on a BackgroundWorker using the
 * LibPPImageProcessor objects, optionally rotating, inverting, enhancing and resizing it on the
 * way. The constructor only stores the settings and wires the worker; convertFile then rewrites
 * m_sTargetPath to the final free name, reports it to the dialog and starts the worker, whose
 * DoWork reads that same field. DoWork loads the source, edits its EXIF data and applies rotation
 * and inversion. It then either saves the working image as it is or resizes it into a second image
 * and saves that. Failures are shown in message boxes from the worker rather than passed on, and
 * the completion handler hands control back to the dialog on its dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.IO;
using LibPPImageProcessor;

namespace PhotoLite
{
    /// <summary>
    /// Converts one file per instance. convertFile picks a free target name, reports the starting
    /// progress with it and starts the worker, and the dialog gets OnConvertStop at the end whether
    /// or not a file was written.
    /// </summary>
    class PicConverter
    {

        /// <summary>
        /// Dialog that receives the starting progress and the final OnConvertStop; its dispatcher
        /// is used to reach its thread from worker callbacks.
        /// </summary>
        private ctrlConvertPhoto m_convertDialog;
        /// <summary>
        /// Created in the constructor, one per instance; convertFile starts it, and
        /// BackgroundWorker throws InvalidOperationException if it is started again while still
        /// busy.
        /// </summary>
        private BackgroundWorker bgPicConverter = null;

        private string m_sSourcePath;
        /// <summary>
        /// Set from the constructor argument, then replaced in convertFile by the name actually
        /// written, which may carry the custom suffix and a counter.
        /// </summary>
        private string m_sTargetPath;
        private string m_sTargetDirectory;
        private int m_nWidth;
        private int m_nHeight;
        /// <summary>
        /// Cast straight to EVPLResizeMethod in DoWork, so it must hold one of that enum's values.
        /// </summary>
        private int m_nResizeMethod;
        /// <summary>
        /// Cast to uint and passed to SaveToFile for every output format.
        /// </summary>
        private int m_nJpegQuality;
        /// <summary>
        /// Only text containing JPG, BMP or PNG is recognized; anything else ends the job without
        /// output.
        /// </summary>
        private string m_format;
        private string m_sFileExtension;
        /// <summary>
        /// Sent to the dialog together with the final target name when convertFile starts the
        /// worker.
        /// </summary>
        private int m_nPseudoProgress;
        private bool m_bFill;
        private bool m_bCut;
        private bool m_bStretch;
        /// <summary>
        /// When true, the image keeps its own size and the resizer is not called.
        /// </summary>
        private bool m_bKeepSize;
        private bool m_bEnhance;
        private int m_iEnhanceValue;
        private bool m_bAutoColor;
        /// <summary>
        /// Only 0, 90, 180 and 270 are acted on; any other value leaves the image unrotated.
        /// </summary>
        private int m_iAngle;
        private bool m_bInvert;
        private bool m_bUseWhiteBorder;
        /// <summary>
        /// When true, an existing file with the resolved name is written over instead of a numbered
        /// name being chosen.
        /// </summary>
        private bool m_bOverwrite;
        /// <summary>
        /// Appended to the target file name before its extension; null adds nothing.
        /// </summary>
        private string m_sCustom;
        private string m_sSoftware;

        [DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Unicode,
     PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject(
         [In][MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
         CLSCTX dwClsContext,
         IntPtr pServerInfo,
         [In][MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        [Flags]
        private enum CLSCTX : uint
        {
            CLSCTX_INPROC_SERVER = 0x1,
            CLSCTX_INPROC_HANDLER = 0x2,
            CLSCTX_LOCAL_SERVER = 0x4,
            CLSCTX_INPROC_SERVER16 = 0x8,
            CLSCTX_REMOTE_SERVER = 0x10,
            CLSCTX_INPROC_HANDLER16 = 0x20,
            CLSCTX_RESERVED1 = 0x40,
            CLSCTX_RESERVED2 = 0x80,
            CLSCTX_RESERVED3 = 0x100,
            CLSCTX_RESERVED4 = 0x200,
            CLSCTX_NO_CODE_DOWNLOAD = 0x400,
            CLSCTX_RESERVED5 = 0x800,
            CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
            CLSCTX_NO_FAILURE_LOG = 0x4000,
            CLSCTX_DISABLE_AAA = 0x8000,
            CLSCTX_ENABLE_AAA = 0x10000,
            CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
            CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
            CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
            CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
        }

        [ComImport]
        [Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object
            CreateInstance([In][MarshalAs(UnmanagedType.Interface)] object unused,
                [In][MarshalAs(UnmanagedType.LPStruct)] Guid iid);

            void
            LockServer(int fLock);

            IntPtr
            GetLicInfo();

            [return: MarshalAs(UnmanagedType.BStr)]
            string
            RequestLicKey([In][MarshalAs(UnmanagedType.U4)] int reserved);

            [return: MarshalAs(UnmanagedType.Interface)]
            object
            CreateInstanceLic([In][MarshalAs(UnmanagedType.Interface)] object pUnkOuter,
                [In][MarshalAs(UnmanagedType.Interface)] object pUnkReserved,
                [In][MarshalAs(UnmanagedType.LPStruct)] Guid iid,
                [In][MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }

        /// <summary>
        /// Stores the settings for one conversion and prepares the worker; nothing is read from
        /// disk here. sTargetPath must contain a backslash, otherwise Remove receives -1 and throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public PicConverter(ctrlConvertPhoto convertDialog, 
                            string sSourcePath,
                            string sTargetPath, 
                            bool bEnhance, 
                            int iEnhanceValue, 
                            bool bAutoColor, 
                            int nWidth, 
                            int nHeight, 
                            int nResizeMethod, 
                            int nJpegQuality, 
                            string format, 
                            int nPseudoProgress, 
                            bool bKeepSize,
                            bool bFill,
                            bool bCut,
                            bool bStretch,
                            int iAngle,
                            bool bInvert,
                            bool bUseWhiteBorder,
                            bool bOverwrite,
                            string sCustom,
                            string sSoftware)
        {
            m_sSourcePath = sSourcePath;
            // Everything before the last backslash, e.g. C:\Out\a.jpg gives C:\Out.
            m_sTargetDirectory = sTargetPath.Remove(sTargetPath.LastIndexOf('\\'));
            m_sTargetPath = sTargetPath;
            m_nWidth = nWidth;
            m_nHeight = nHeight;
            m_format = format;
            // Text after the last dot, e.g. jpg for C:\Out\a.jpg; with no dot the start index is 0
            // and the whole path remains.
            m_sFileExtension = sTargetPath.Remove(0, sTargetPath.LastIndexOf('.') + 1);
            m_convertDialog = convertDialog;
            m_nPseudoProgress = nPseudoProgress;
            m_bKeepSize = bKeepSize;
            m_bFill = bFill;
            m_bCut = bCut;
            m_bStretch = bStretch;
            m_nResizeMethod = nResizeMethod;
            m_nJpegQuality = nJpegQuality;
            m_bEnhance = bEnhance;
            m_iEnhanceValue = iEnhanceValue;
            m_bAutoColor = bAutoColor;
            m_iAngle = iAngle;
            m_bInvert = bInvert;
            m_bUseWhiteBorder = bUseWhiteBorder;
            m_bOverwrite = bOverwrite;
            m_sCustom = sCustom;
            m_sSoftware = sSoftware;
            // Handlers are attached once here, so each instance's worker runs DoWork and the
            // completion handler with that instance's own settings.
            bgPicConverter = new BackgroundWorker();
            bgPicConverter.DoWork += new DoWorkEventHandler(bgPicConverter_DoWork);
            bgPicConverter.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgPicConverter_RunWorkerCompleted);

        }

        /// <summary>
        /// Called on the dialog's thread, so OnConvertProgress runs directly; BackgroundWorker
        /// raises RunWorkerCompleted through the synchronization context current when
        /// RunWorkerAsync is called.
        /// </summary>
        public void convertFile()
        {
            FileInfo pInfoSource = new FileInfo(m_sSourcePath);
            FileInfo pInfoTarget = new FileInfo(m_sTargetPath);

            string sDirectory = pInfoTarget.DirectoryName;
            // Takes the last character of the directory; DirectoryName ends with a backslash only
            // for a drive root, so one is added in all other cases.
            string sLast = sDirectory.Remove(0, sDirectory.Length - 1);
            if (sLast != "\\")
            {
                sDirectory += "\\";
            }
            string sName = pInfoTarget.Name.Remove(pInfoTarget.Name.LastIndexOf(".")); //Schneidet vom letzten Punkt weg

            // The suffix goes before the extension, e.g. a.jpg with _small gives a_small.jpg.
            if(m_sCustom != null)
                sName += m_sCustom;

            string sNewName = sDirectory + sName + pInfoTarget.Extension;
            FileInfo pInfoNew = new FileInfo(sNewName);

            // The counter starts at 0 and is raised before each try, so a taken a_small.jpg leads
            // to a_small_0001.jpg, then a_small_0002.jpg, until a name does not exist; past 9999
            // the number simply grows to more digits.
            if (m_bOverwrite == false)
            {
                for (int i = 0; pInfoNew.Exists; )
                {
                    sNewName = sDirectory + sName + string.Format("_{0:0000}", ++i) + pInfoTarget.Extension;
                    pInfoNew = new FileInfo(sNewName);
                }
            }
            // The worker, the completion callback and the dialog use this final name from here on.
            m_sTargetPath = sNewName;
            // Reported synchronously before the worker starts, so the dialog has the final name
            // even if the job later fails.
            m_convertDialog.OnConvertProgress(m_nPseudoProgress, m_sTargetPath);
            bgPicConverter.RunWorkerAsync();
        }


        /// <summary>
        /// Runs on the worker thread and reads only fields set before RunWorkerAsync, including the
        /// final m_sTargetPath; all imaging objects are created before any processing starts.
        /// </summary>
        private void bgPicConverter_DoWork(object sender, DoWorkEventArgs e)
        {
            // Any failure while creating the COM objects ends the job with no file and shows the
            // message; RunWorkerCompleted still runs.
            HDX4ImageProcessorLoader pHDX4Loader = null;
            CPPImageProcessor pHDX4ImageProcessor = null;
            IPPImageNaturalEnhancer pHDX4NaturalEnhancer = null;
            IPPResizerFilter pResizer = null;
            IPPImageRotation pRotator = null;
            IPPImage2 pTempImage = null;
            IPPImage2 pTempImageResult = null;
            IPPImage2 pTempImageEffect = null;

            try
            {
                // loader handle all required interops 
                pHDX4Loader = new HDX4ImageProcessorLoader(true);

                pHDX4NaturalEnhancer = pHDX4Loader.GetImageEnhancer();

                // HD-X4 image processor instance
                pHDX4ImageProcessor = pHDX4Loader.GetHDX4ImageProcessorObject();

                // We will work with resize methods
                pResizer = pHDX4Loader.GetResizer();

                // We will work with Image Rotation
                pRotator = pHDX4Loader.GetImageRotator();

                // we will work with 3 image objects during in HD-X4 image processing class, create them
                pTempImage = pHDX4Loader.GetImage2(pHDX4ImageProcessor);
                // Three images are needed because each transform writes into an image other than
                // its input: pTempImageEffect is the rotation target and pTempImageResult the
                // invert and resize target.
                pTempImageResult = pHDX4Loader.GetImage2(pHDX4ImageProcessor);
                pTempImageEffect = pHDX4Loader.GetImage2(pHDX4ImageProcessor);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return;
            }

            // Process part
            try
            {
                EVPLImageFileFormat pPPImageFileFormat = EVPLImageFileFormat.VPL_IFILE_FORMAT_JPEG;
                // Substring tests after ToUpper accept values such as jpg or *.Png; JPEG does not
                // contain JPG and falls to the else branch. JPG is tested first, so it wins if
                // several appear.
                m_format = m_format.ToUpper();
                if (m_format.Contains("JPG") == true)
                {
                    pPPImageFileFormat = EVPLImageFileFormat.VPL_IFILE_FORMAT_JPEG;
                }
                else if (m_format.Contains("BMP") == true)
                {
                    pPPImageFileFormat = EVPLImageFileFormat.VPL_IFILE_FORMAT_BMP;
                }
                else if (m_format.Contains("PNG") == true)
                {
                    pPPImageFileFormat = EVPLImageFileFormat.VPL_IFILE_FORMAT_PNG;
                }
                else
                {
                    // An unrecognized format returns without output or message; RunWorkerCompleted
                    // still fires.
                    return;
                }

                try
                {
                    EVPLImageFileFormat ePPLoadedFormat;
                    // The detected format is not used; the output format comes from m_format
                    // alone.
                    pTempImage.LoadFromFile(m_sSourcePath, out ePPLoadedFormat);
                }
                catch
                {
                    // A source that cannot be loaded ends the job without a message.
                    return;
                }

                IPPEXIF22Info pExif = null;
                try
                {
                    // If reading EXIF throws, pExif stays null and the image is still converted.
                    pTempImage.GetEXIF(out pExif);
                }
                catch
                {
                };

                try
                {
                    // With pExif null these calls throw and the empty catch skips the whole block,
                    // so EXIF edits are best effort; the stored width and height are the requested
                    // ones.
                    pExif.SetTag(EVPLEXIF22Tag.VPL_EXIF22TAG_RELATEDIMAGEWIDTH, m_nWidth);
                    pExif.SetTag(EVPLEXIF22Tag.VPL_EXIF22TAG_RELATEDIMAGELENGTH, m_nHeight);
                    pExif.SetTag(EVPLEXIF22Tag.VPL_EXIF22TAG_PIXELXDIMENSIONS, m_nWidth);
                    pExif.SetTag(EVPLEXIF22Tag.VPL_EXIF22TAG_PIXELYDIMENSIONS, m_nHeight);
                    pExif.SetTag(EVPLEXIF22Tag.VPL_EXIF22TAG_SOFTWARE, m_sSoftware);
                    pExif.RemoveThumbnail();
                }
                catch
                { }

                // Each rotation writes into pTempImageEffect, which then becomes the working image
                // for the steps below.
                switch (m_iAngle)
                {
                    case 0:
                        break;
                    case 90:
                        pRotator.SetWorkMode(EVPImageRotationMode.VPL_IROTATION_MODE_90_DEGREE);
                        pRotator.Process(pTempImage, pTempImageEffect);
                        pTempImage = pTempImageEffect;
                        break;
                    case 180:
                        pRotator.SetWorkMode(EVPImageRotationMode.VPL_IROTATION_MODE_180_DEGREE);
                        pRotator.Process(pTempImage, pTempImageEffect);
                        pTempImage = pTempImageEffect;
                        break;
                    case 270:
                        pRotator.SetWorkMode(EVPImageRotationMode.VPL_IROTATION_MODE_270_DEGREE);
                        pRotator.Process(pTempImage, pTempImageEffect);
                        pTempImage = pTempImageEffect;
                        break;
                }


                // The inverted image becomes the working image and the former one takes the place
                // of pTempImageResult, so the resize below reads and writes different images;
                // errors are rethrown to the outer catch, which ends the job and shows the message.
                if (m_bInvert == true)
                {
                    try
                    {
                        HDX4ImageEffectClass pInvert = new HDX4ImageEffectClass();
                        pInvert.Process(EVPEffectType.VPL_IEFFECT_INVERT, pTempImage, pTempImageResult);
                        IPPImage2 pInverted = pTempImageResult;
                        pTempImageResult = pTempImage;
                        pTempImage = pInverted;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                // Fill color for the resizer modes: opaque black unless a white border is
                // requested.
                VPLImageRGBPixel pFillColor = new VPLImageRGBPixel();
                pFillColor.a = 255;
                pFillColor.b = 0;
                pFillColor.g = 0;
                pFillColor.r = 0;
                if (m_bUseWhiteBorder == true)
                {
                    pFillColor.a = 255;
                    pFillColor.b = 255;
                    pFillColor.g = 255;
                    pFillColor.r = 255;
                }

                //groesse einstellung nur ueber die resize method moeglich
                pResizer.SetSize(m_nWidth, m_nHeight);
                pResizer.SetMethod((EVPLResizeMethod)m_nResizeMethod);
                // Stretch takes precedence over Fill and Cut. If both Fill and Cut are set, the
                // crop mode is set last and is the one used; if none is set, SetMode is not called
                // and the resizer keeps the mode it starts with.
                if (m_bStretch == true)
                {
                    pResizer.SetMode(EVPLResizeMode.VPL_RESIZE_MODE_ZOOM_NORMAL, pFillColor, 0);
                }
                else
                {
                    if (m_bFill == true)
                    {
                        pResizer.SetMode(EVPLResizeMode.VPL_RESIZE_MODE_ZOOM_TO_FILL, pFillColor, 0);
                    }
                    if (m_bCut == true)
                    {
                        pResizer.SetMode(EVPLResizeMode.VPL_RESIZE_MODE_ZOOM_CROP, pFillColor, 0);
                    }
                }

                // Keep-size path: the resizer configured above is not called, and the working
                // image is saved at its own size.
                if (m_bKeepSize == true)
                {
                    uint dwJpegQuality = (uint)m_nJpegQuality;
                    if (m_bEnhance == true)
                    {
                        try
                        {
                            // The 0x10 flag is always passed; the 0x20 flag is dropped when
                            // m_bAutoColor is false, giving 0x10 instead of 0x30.
                            uint dwAutoColor = 0x00000010;
                            uint dwAutoBrightness = 0x00000020;
                            if (m_bAutoColor == false) dwAutoBrightness = 0;
                            // Clamped to 0..200 before the uint cast, e.g. -5 becomes 0 and 250
                            // becomes 200.
                            int iAuto = m_iEnhanceValue; if (iAuto < 0) iAuto = 0; if (iAuto > 200) iAuto = 200;
                            pHDX4NaturalEnhancer.SetParams((uint)iAuto, dwAutoColor | dwAutoBrightness, 0, 0, 0, 0);
                            // The enhanced pixels are taken from pTempImage itself, which is the
                            // image saved next.
                            pHDX4NaturalEnhancer.Process(pTempImage);
                            if (pExif != null)
                            {
                                // EXIF is set on the image that is saved, so the tag changes above
                                // are written with it.
                                pTempImage.SetEXIF(pExif);
                            }
                            pTempImage.SaveToFile(m_sTargetPath, pPPImageFileFormat, dwJpegQuality);
                        }
                       catch (Exception ex)
                        {
                            // Enhancement errors are shown in a message box from the worker
                            // thread, here and in the resize branch below.
                            System.Windows.Forms.MessageBox.Show(ex.Message);
                        }
                    }
                    else
                    {
                        
                        // No inner try here, so a failing save reaches the outer catch and its
                        // message box.
                        if (pExif != null) pTempImage.SetEXIF(pExif);
                        pTempImage.SaveToFile(m_sTargetPath, pPPImageFileFormat, dwJpegQuality); // Einfach umwandeln ohne etwas zu tun
                       
                    }
                }
                else
                {
                    // Resize path: the working image stays the input and pTempImageResult receives
                    // the resized copy, which is what gets saved.
                    uint dwJpegQuality = (uint)m_nJpegQuality;
                    if (m_bEnhance == true)
                    {
                        try
                        {   // saturation value must pois-tive number betwwen 0 and 200
                            uint dwAutoColor = 0x00000010;
                            uint dwAutoBrightness = 0x00000020;
                            if (m_bAutoColor == false) dwAutoBrightness = 0;
                            int iAuto = m_iEnhanceValue; if (iAuto < 0) iAuto = 0; if (iAuto > 200) iAuto = 200;
                            pHDX4NaturalEnhancer.SetParams((uint)iAuto, dwAutoColor | dwAutoBrightness, 0, 0, 0, 0);
                            pHDX4NaturalEnhancer.Process(pTempImage);
                            // Enhancement runs before resizing, so the resizer sees the enhanced
                            // pixels.
                            pResizer.Resize(pTempImage, pTempImageResult, 0); // resize method
                            if (pExif != null)
                            {
                                pTempImageResult.SetEXIF(pExif);
                            }
                            pTempImageResult.SaveToFile(m_sTargetPath, pPPImageFileFormat, dwJpegQuality);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.Message);
                        }
                    }
                    else
                    {
                        // Failures here go to the outer catch, whereas the enhancement branch
                        // catches its own.
                        pResizer.Resize(pTempImage, pTempImageResult, 0); // resize method

                        if (pExif != null) pTempImageResult.SetEXIF(pExif);

                        pTempImageResult.SaveToFile(m_sTargetPath, pPPImageFileFormat, dwJpegQuality);
                    }
                }
            }
            catch (Exception ex)
            {
                
                // Any failure in processing ends the job without output and shows the message;
                // because it is caught here, e.Error in RunWorkerCompleted is null.
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return;
            }
        }

        private void bgPicConverter_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // update your UI
            if (m_convertDialog.CheckAccess())
            {
                m_convertDialog.OnConvertProgress(e.ProgressPercentage, m_sTargetPath);
            }
            else
            {
                m_convertDialog.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ProgressChangedEventHandler(bgPicConverter_ProgressChanged), sender, new object[] { e });
            }
        }

        /// <summary>
        /// Called when DoWork returns, whatever happened inside; e is not examined and the dialog
        /// gets OnConvertStop in every case.
        /// </summary>
        private void bgPicConverter_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // update your UI
            if (m_convertDialog.CheckAccess())
            {
                m_convertDialog.OnConvertStop();
            }
            else
            {
                // Off the dialog's thread, the same handler is queued on the dialog's dispatcher
                // with the same arguments and runs again there, where CheckAccess succeeds;
                // BeginInvoke returns without waiting.
                m_convertDialog.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new RunWorkerCompletedEventHandler(bgPicConverter_RunWorkerCompleted), sender, new object[] { e });
            }
        }

    }
}
