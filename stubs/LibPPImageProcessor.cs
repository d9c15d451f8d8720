// Stand-in for the image processor COM component (LibPPImageProcessor). The real component cannot
// be had; this one holds the members that PhotoLite calls and does the work with GDI+
// (System.Drawing): images are kept as 32-bit BGRA rows, loaded from and saved to the formats GDI+
// reads and writes, with their EXIF property items carried along.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;

namespace LibPPImageProcessor
{
    #region Enums

    public enum EVPLImageFileFormat
    {
        VPL_IFILE_FORMAT_UNKNOWN = 0,
        VPL_IFILE_FORMAT_JPEG = 1,
        VPL_IFILE_FORMAT_BMP = 2,
        VPL_IFILE_FORMAT_PNG = 3,
        VPL_IFILE_FORMAT_TIFF = 4,
        VPL_IFILE_FORMAT_GIF = 5
    }

    public enum EVPLImagePixelFormat
    {
        _e_ifPF_RGB24Bit = 24,
        _e_ifPF_RGB32Bit = 32
    }

    /// <summary>
    /// Each mode turns clockwise by its value in degrees; both names of a mode mean the same.
    /// </summary>
    public enum EVPImageRotationMode
    {
        VPL_IROTATION_MODE_90_DEGREE = 90,
        VPL_IROTATION_MODE_180_DEGREE = 180,
        VPL_IROTATION_MODE_270_DEGREE = 270,
        _e_irm_ClockWise90 = 90,
        _e_irm_ClockWise180 = 180,
        _e_irm_ClockWise270 = 270
    }

    /// <summary>
    /// Starts at 1 in the order of the scaling list, which passes its index + 1.
    /// </summary>
    public enum EVPLResizeMethod
    {
        RESIZE_LINEAR = 1,
        RESIZE_BICUBIC = 2,
        RESIZE_NEAREST = 3,
        RESIZE_SPLINE16 = 4,
        RESIZE_SPLINE32 = 5,
        RESIZE_LANCZOS3 = 6,
        RESIZE_LANCZOS4 = 7,
        RESIZE_GAUSSIAN = 8,
        RESIZE_FAST_ODU = 9
    }

    public enum EVPLResizeMode
    {
        VPL_RESIZE_MODE_ZOOM_NORMAL = 0,
        VPL_RESIZE_MODE_ZOOM_TO_FILL = 1,
        VPL_RESIZE_MODE_ZOOM_CROP = 2
    }

    public enum EVPEffectType
    {
        VPL_IEFFECT_INVERT = 1
    }

    /// <summary>
    /// EXIF tag numbers.
    /// </summary>
    public enum EVPLEXIF22Tag
    {
        VPL_EXIF22TAG_SOFTWARE = 0x0131,
        VPL_EXIF22TAG_RELATEDIMAGEWIDTH = 0x1001,
        VPL_EXIF22TAG_RELATEDIMAGELENGTH = 0x1002,
        VPL_EXIF22TAG_PIXELXDIMENSIONS = 0xA002,
        VPL_EXIF22TAG_PIXELYDIMENSIONS = 0xA003
    }

    public struct VPLImageRGBPixel
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;
    }

    #endregion

    #region Interfaces

    public interface IPPImage
    {
        void LoadFromFile(string sPath, out EVPLImageFileFormat eFormat);
        void GetPixelFormat(out EVPLImagePixelFormat ePixelFormat);
        void GetSize(out int iWidth, out int iHeight);
        void GetDataLineProperties(out int iPitch, out int iDataSize);
        void GetDataLine(int iLine, IntPtr pBuffer, int iBufferSize, int iDataSize, int iFlags);
    }

    public interface IPPImage2 : IPPImage
    {
        void GetEXIF(out IPPEXIF22Info pExif);
        void SetEXIF(IPPEXIF22Info pExif);
        void SaveToFile(string sPath, EVPLImageFileFormat eFormat, uint uiJpegQuality);
    }

    public interface IPPEXIF22Info
    {
        void SetTag(EVPLEXIF22Tag eTag, int iValue);
        void SetTag(EVPLEXIF22Tag eTag, string sValue);
        void RemoveThumbnail();
    }

    public interface IPPImageRotation
    {
        void SetWorkMode(EVPImageRotationMode eMode);
        void Process(IPPImage pSource, IPPImage pTarget);
    }

    public interface IPPImageNaturalEnhancer
    {
        void SetParams(uint uiStrength, uint uiFlags, uint uiTuneRed, uint uiTuneGreen, uint uiTuneBlue, uint uiReserved);
        void Process(IPPImage pImage);
    }

    public interface IPPResizerFilter
    {
        void SetSize(int iWidth, int iHeight);
        void SetMethod(EVPLResizeMethod eMethod);
        void SetMode(EVPLResizeMode eMode, VPLImageRGBPixel oFillColor, int iReserved);
        void Resize(IPPImage pSource, IPPImage pTarget, int iReserved);
    }

    [ComVisible(true)]
    [Guid("0C7A3E52-91D4-4B6F-8A20-5E3F1D7C9B48")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPPImageProcessor
    {
        void CreateImage(out IPPImage pImage);
    }

    [ComVisible(true)]
    [Guid("A4D19F63-2E8B-47C5-B07A-6F2C8E1D3A95")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface CPPImageProcessor : IPPImageProcessor
    {
        /// <summary>
        /// Hands back a referenced IUnknown pointer of the filter that riid names.
        /// </summary>
        void CreateFilter(Guid riid, out IntPtr pFilter);
    }

    #endregion

    #region Classes

    [ComVisible(true)]
    [Guid("E61B7C28-4F93-4D0A-9C5E-18A7B3F2D6C0")]
    [ClassInterface(ClassInterfaceType.None)]
    [LicenseProvider(typeof(Stubs.StubLicenseProvider))]
    public class CPPImageProcessorClass : CPPImageProcessor
    {
        public void CreateImage(out IPPImage pImage)
        {
            pImage = new PPImage();
        }

        public void CreateFilter(Guid riid, out IntPtr pFilter)
        {
            object oFilter;
            if (riid == typeof(IPPImageNaturalEnhancer).GUID)
                oFilter = new PPImageNaturalEnhancer();
            else if (riid == typeof(IPPResizerFilter).GUID)
                oFilter = new PPResizerFilter();
            else if (riid == typeof(IPPImageRotation).GUID)
                oFilter = new PPImageRotation();
            else if (riid == typeof(IPPEXIF22Info).GUID)
                oFilter = new PPEXIF22Info(new PropertyItem[0]);
            else
                throw new COMException("No filter for " + riid, unchecked((int)0x80004002));
            pFilter = Marshal.GetIUnknownForObject(oFilter);
        }
    }

    public class HDX4ImageEffectClass
    {
        public void Process(EVPEffectType eEffect, IPPImage pSource, IPPImage pTarget)
        {
            PPImage oSource = (PPImage)pSource;
            byte[] aPixels = (byte[])oSource.m_aPixels.Clone();
            if (eEffect == EVPEffectType.VPL_IEFFECT_INVERT)
            {
                for (int i = 0; i < aPixels.Length; i += 4)
                {
                    aPixels[i] = (byte)(255 - aPixels[i]);
                    aPixels[i + 1] = (byte)(255 - aPixels[i + 1]);
                    aPixels[i + 2] = (byte)(255 - aPixels[i + 2]);
                }
            }
            ((PPImage)pTarget).SetPixels(oSource.m_iWidth, oSource.m_iHeight, aPixels);
        }
    }

    /// <summary>
    /// An image of m_iHeight rows of m_iWidth BGRA pixels.
    /// </summary>
    internal class PPImage : IPPImage2
    {
        internal int m_iWidth = 0;
        internal int m_iHeight = 0;
        internal byte[] m_aPixels = new byte[0];
        private PPEXIF22Info m_oExif = new PPEXIF22Info(new PropertyItem[0]);

        public void LoadFromFile(string sPath, out EVPLImageFileFormat eFormat)
        {
            using (Bitmap oSource = new Bitmap(sPath))
            {
                eFormat = EVPLImageFileFormat.VPL_IFILE_FORMAT_UNKNOWN;
                if (oSource.RawFormat.Guid == ImageFormat.Jpeg.Guid) eFormat = EVPLImageFileFormat.VPL_IFILE_FORMAT_JPEG;
                if (oSource.RawFormat.Guid == ImageFormat.Bmp.Guid) eFormat = EVPLImageFileFormat.VPL_IFILE_FORMAT_BMP;
                if (oSource.RawFormat.Guid == ImageFormat.Png.Guid) eFormat = EVPLImageFileFormat.VPL_IFILE_FORMAT_PNG;
                if (oSource.RawFormat.Guid == ImageFormat.Tiff.Guid) eFormat = EVPLImageFileFormat.VPL_IFILE_FORMAT_TIFF;
                if (oSource.RawFormat.Guid == ImageFormat.Gif.Guid) eFormat = EVPLImageFileFormat.VPL_IFILE_FORMAT_GIF;
                m_oExif = new PPEXIF22Info(oSource.PropertyItems);
                SetBitmap(oSource);
            }
        }

        public void GetPixelFormat(out EVPLImagePixelFormat ePixelFormat)
        {
            ePixelFormat = EVPLImagePixelFormat._e_ifPF_RGB32Bit;
        }

        public void GetSize(out int iWidth, out int iHeight)
        {
            iWidth = m_iWidth;
            iHeight = m_iHeight;
        }

        public void GetDataLineProperties(out int iPitch, out int iDataSize)
        {
            iPitch = m_iWidth * 4;
            iDataSize = m_iWidth * 4;
        }

        public void GetDataLine(int iLine, IntPtr pBuffer, int iBufferSize, int iDataSize, int iFlags)
        {
            if (iLine < 0 || iLine >= m_iHeight)
                throw new ArgumentOutOfRangeException("iLine");
            Marshal.Copy(m_aPixels, iLine * m_iWidth * 4, pBuffer, Math.Min(Math.Min(iBufferSize, iDataSize), m_iWidth * 4));
        }

        public void GetEXIF(out IPPEXIF22Info pExif)
        {
            pExif = m_oExif;
        }

        public void SetEXIF(IPPEXIF22Info pExif)
        {
            m_oExif = (PPEXIF22Info)pExif;
        }

        public void SaveToFile(string sPath, EVPLImageFileFormat eFormat, uint uiJpegQuality)
        {
            using (Bitmap oBitmap = ToBitmap())
            {
                m_oExif.ApplyTo(oBitmap);
                if (eFormat == EVPLImageFileFormat.VPL_IFILE_FORMAT_JPEG)
                {
                    ImageCodecInfo oJpegCodec = Array.Find(ImageCodecInfo.GetImageEncoders(), o => o.FormatID == ImageFormat.Jpeg.Guid);
                    using (EncoderParameters oParameters = new EncoderParameters(1))
                    {
                        oParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)uiJpegQuality);
                        oBitmap.Save(sPath, oJpegCodec, oParameters);
                    }
                }
                else if (eFormat == EVPLImageFileFormat.VPL_IFILE_FORMAT_BMP)
                    oBitmap.Save(sPath, ImageFormat.Bmp);
                else if (eFormat == EVPLImageFileFormat.VPL_IFILE_FORMAT_PNG)
                    oBitmap.Save(sPath, ImageFormat.Png);
                else
                    throw new NotSupportedException("Cannot save as " + eFormat);
            }
        }

        internal void SetPixels(int iWidth, int iHeight, byte[] aPixels)
        {
            m_iWidth = iWidth;
            m_iHeight = iHeight;
            m_aPixels = aPixels;
        }

        internal void SetBitmap(Bitmap oBitmap)
        {
            byte[] aPixels = new byte[oBitmap.Width * oBitmap.Height * 4];
            BitmapData oData = oBitmap.LockBits(new Rectangle(0, 0, oBitmap.Width, oBitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < oBitmap.Height; y++)
                    Marshal.Copy(oData.Scan0 + y * oData.Stride, aPixels, y * oBitmap.Width * 4, oBitmap.Width * 4);
            }
            finally
            {
                oBitmap.UnlockBits(oData);
            }
            SetPixels(oBitmap.Width, oBitmap.Height, aPixels);
        }

        internal Bitmap ToBitmap()
        {
            Bitmap oBitmap = new Bitmap(m_iWidth, m_iHeight, PixelFormat.Format32bppArgb);
            BitmapData oData = oBitmap.LockBits(new Rectangle(0, 0, m_iWidth, m_iHeight), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < m_iHeight; y++)
                    Marshal.Copy(m_aPixels, y * m_iWidth * 4, oData.Scan0 + y * oData.Stride, m_iWidth * 4);
            }
            finally
            {
                oBitmap.UnlockBits(oData);
            }
            return oBitmap;
        }
    }

    /// <summary>
    /// The EXIF property items of an image, written into the file when it is saved.
    /// </summary>
    internal class PPEXIF22Info : IPPEXIF22Info
    {
        private readonly List<PropertyItem> m_lstItems = new List<PropertyItem>();

        public PPEXIF22Info(PropertyItem[] aItems)
        {
            m_lstItems.AddRange(aItems);
        }

        public void SetTag(EVPLEXIF22Tag eTag, int iValue)
        {
            SetItem((int)eTag, 4, BitConverter.GetBytes(iValue));      // LONG
        }

        public void SetTag(EVPLEXIF22Tag eTag, string sValue)
        {
            SetItem((int)eTag, 2, Encoding.ASCII.GetBytes(sValue + "\0"));      // ASCII
        }

        /// <summary>
        /// Drops the embedded thumbnail: the GDI+ thumbnail tags 0x5000 to 0x5FFF and the JPEG
        /// interchange offset and length.
        /// </summary>
        public void RemoveThumbnail()
        {
            m_lstItems.RemoveAll(o => (o.Id >= 0x5000 && o.Id <= 0x5FFF) || o.Id == 0x0201 || o.Id == 0x0202);
        }

        internal void ApplyTo(Image oImage)
        {
            foreach (PropertyItem oItem in m_lstItems)
                oImage.SetPropertyItem(oItem);
        }

        private void SetItem(int iId, short iType, byte[] aValue)
        {
            m_lstItems.RemoveAll(o => o.Id == iId);
            // PropertyItem has no public constructor.
            PropertyItem oItem = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
            oItem.Id = iId;
            oItem.Type = iType;
            oItem.Len = aValue.Length;
            oItem.Value = aValue;
            m_lstItems.Add(oItem);
        }
    }

    internal class PPImageRotation : IPPImageRotation
    {
        private EVPImageRotationMode m_eMode = EVPImageRotationMode.VPL_IROTATION_MODE_90_DEGREE;

        public void SetWorkMode(EVPImageRotationMode eMode)
        {
            m_eMode = eMode;
        }

        public void Process(IPPImage pSource, IPPImage pTarget)
        {
            RotateFlipType eRotation = RotateFlipType.Rotate90FlipNone;
            if (m_eMode == EVPImageRotationMode.VPL_IROTATION_MODE_180_DEGREE) eRotation = RotateFlipType.Rotate180FlipNone;
            if (m_eMode == EVPImageRotationMode.VPL_IROTATION_MODE_270_DEGREE) eRotation = RotateFlipType.Rotate270FlipNone;
            using (Bitmap oBitmap = ((PPImage)pSource).ToBitmap())
            {
                oBitmap.RotateFlip(eRotation);
                ((PPImage)pTarget).SetBitmap(oBitmap);
            }
        }
    }

    /// <summary>
    /// Automatic tone correction: stretches the levels between the darkest and the brightest 0.5 %
    /// to the full range, blended in by strength / 100 (0 leaves the image as it is). Flag 0x20
    /// balances the colours by stretching each channel on its own; without it one stretch serves
    /// all channels.
    /// </summary>
    internal class PPImageNaturalEnhancer : IPPImageNaturalEnhancer
    {
        private uint m_uiStrength = 0;
        private uint m_uiFlags = 0;

        public void SetParams(uint uiStrength, uint uiFlags, uint uiTuneRed, uint uiTuneGreen, uint uiTuneBlue, uint uiReserved)
        {
            m_uiStrength = uiStrength;
            m_uiFlags = uiFlags;
        }

        public void Process(IPPImage pImage)
        {
            PPImage oImage = (PPImage)pImage;
            byte[] aPixels = oImage.m_aPixels;
            if (m_uiStrength == 0 || aPixels.Length == 0) return;

            int[,] aHistogram = new int[3, 256];
            for (int i = 0; i < aPixels.Length; i += 4)
                for (int c = 0; c < 3; c++)
                    aHistogram[c, aPixels[i + c]]++;

            int iClip = aPixels.Length / 4 / 200;
            int[] aLow = new int[3];
            int[] aHigh = new int[3];
            for (int c = 0; c < 3; c++)
            {
                int iSum = 0;
                for (aLow[c] = 0; aLow[c] < 255 && (iSum += aHistogram[c, aLow[c]]) <= iClip; aLow[c]++) ;
                iSum = 0;
                for (aHigh[c] = 255; aHigh[c] > 0 && (iSum += aHistogram[c, aHigh[c]]) <= iClip; aHigh[c]--) ;
            }
            if ((m_uiFlags & 0x20) == 0)
            {
                int iLow = Math.Min(aLow[0], Math.Min(aLow[1], aLow[2]));
                int iHigh = Math.Max(aHigh[0], Math.Max(aHigh[1], aHigh[2]));
                aLow = new int[] { iLow, iLow, iLow };
                aHigh = new int[] { iHigh, iHigh, iHigh };
            }

            double dStrength = m_uiStrength / 100.0;
            byte[,] aTable = new byte[3, 256];
            for (int c = 0; c < 3; c++)
            {
                for (int v = 0; v < 256; v++)
                {
                    double dStretched = aHigh[c] > aLow[c] ? (v - aLow[c]) * 255.0 / (aHigh[c] - aLow[c]) : v;
                    aTable[c, v] = (byte)Math.Max(0, Math.Min(255, Math.Round(v + dStrength * (dStretched - v))));
                }
            }
            for (int i = 0; i < aPixels.Length; i += 4)
                for (int c = 0; c < 3; c++)
                    aPixels[i + c] = aTable[c, aPixels[i + c]];
        }
    }

    /// <summary>
    /// ZOOM_NORMAL stretches the image to the size, ZOOM_TO_FILL fits it inside and pads with the
    /// fill colour, ZOOM_CROP fills the size and cuts what overflows.
    /// </summary>
    internal class PPResizerFilter : IPPResizerFilter
    {
        private int m_iWidth = 0;
        private int m_iHeight = 0;
        private EVPLResizeMethod m_eMethod = EVPLResizeMethod.RESIZE_LINEAR;
        private EVPLResizeMode m_eMode = EVPLResizeMode.VPL_RESIZE_MODE_ZOOM_NORMAL;
        private VPLImageRGBPixel m_oFillColor;

        public void SetSize(int iWidth, int iHeight)
        {
            m_iWidth = iWidth;
            m_iHeight = iHeight;
        }

        public void SetMethod(EVPLResizeMethod eMethod)
        {
            m_eMethod = eMethod;
        }

        public void SetMode(EVPLResizeMode eMode, VPLImageRGBPixel oFillColor, int iReserved)
        {
            m_eMode = eMode;
            m_oFillColor = oFillColor;
        }

        public void Resize(IPPImage pSource, IPPImage pTarget, int iReserved)
        {
            using (Bitmap oInput = ((PPImage)pSource).ToBitmap())
            using (Bitmap oOutput = new Bitmap(m_iWidth, m_iHeight, PixelFormat.Format32bppArgb))
            using (Graphics oGraphics = Graphics.FromImage(oOutput))
            using (ImageAttributes oAttributes = new ImageAttributes())
            {
                double dScaleX = (double)m_iWidth / oInput.Width;
                double dScaleY = (double)m_iHeight / oInput.Height;
                if (m_eMode == EVPLResizeMode.VPL_RESIZE_MODE_ZOOM_TO_FILL)
                    dScaleX = dScaleY = Math.Min(dScaleX, dScaleY);
                if (m_eMode == EVPLResizeMode.VPL_RESIZE_MODE_ZOOM_CROP)
                    dScaleX = dScaleY = Math.Max(dScaleX, dScaleY);
                int iDrawWidth = (int)Math.Round(oInput.Width * dScaleX);
                int iDrawHeight = (int)Math.Round(oInput.Height * dScaleY);

                oGraphics.Clear(Color.FromArgb(m_oFillColor.a, m_oFillColor.r, m_oFillColor.g, m_oFillColor.b));
                oGraphics.InterpolationMode = GetInterpolationMode(m_eMethod);
                oGraphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                // Mirrored edges keep the border pixels from blending with transparency.
                oAttributes.SetWrapMode(WrapMode.TileFlipXY);
                oGraphics.DrawImage(oInput, new Rectangle((m_iWidth - iDrawWidth) / 2, (m_iHeight - iDrawHeight) / 2, iDrawWidth, iDrawHeight),
                    0, 0, oInput.Width, oInput.Height, GraphicsUnit.Pixel, oAttributes);
                ((PPImage)pTarget).SetBitmap(oOutput);
            }
        }

        /// <summary>
        /// GDI+ has no spline, Lanczos or Gaussian filter: those take its best, high-quality
        /// bicubic.
        /// </summary>
        private static InterpolationMode GetInterpolationMode(EVPLResizeMethod eMethod)
        {
            switch (eMethod)
            {
                case EVPLResizeMethod.RESIZE_LINEAR:
                    return InterpolationMode.HighQualityBilinear;
                case EVPLResizeMethod.RESIZE_NEAREST:
                    return InterpolationMode.NearestNeighbor;
                case EVPLResizeMethod.RESIZE_FAST_ODU:
                    return InterpolationMode.Bilinear;
                default:
                    return InterpolationMode.HighQualityBicubic;
            }
        }
    }

    #endregion
}
