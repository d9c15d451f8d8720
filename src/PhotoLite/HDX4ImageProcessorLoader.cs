using System;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;
using LibPPImageProcessor;

namespace PhotoLite
{
    class HDX4ImageProcessorLoader
    {
        /// <summary>
        /// HDX4ImageProcessorLoader class destructor.
        /// </summary>
        ~HDX4ImageProcessorLoader()
        {
            m_oHDX4ImageProcessorObj = null;
            if (m_bCallGC)
                Collect();
        }

        /// <summary>
        /// HDX4ImageProcessorLoader class constructor
        /// </summary>
        public HDX4ImageProcessorLoader(bool bCallGC)
        {
            // With bCallGC, a full collection runs before any component object is created.
            // Unreferenced runtime callable wrappers from earlier use then get the chance to
            // release their COM references.
            m_bCallGC = bCallGC;
            if (m_bCallGC)
                Collect();
        }

        //////////////////////////////////////////////////////////////////////
        // Garbage collection methods
        /// <summary>
        /// Performs a GC Collect().
        /// </summary>
        public void Collect()
        {
            GC.Collect();
            // Collect only queues unreachable objects that have finalizers. Waiting lets those
            // finalizers, including COM wrapper cleanup, finish before this method returns.
            GC.WaitForPendingFinalizers();
        }

        #region Native methods

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into an exception, so a class that is not
        /// registered throws here rather than returning null.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject(
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
            CLSCTX dwClsContext,
            IntPtr pServerInfo,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        #endregion

        #region Private class definitions.

        /// <summary>
        /// CLSCTX enumeration.
        /// </summary>
        [FlagsAttribute()]
        enum CLSCTX : uint
        {
            /// <summary>
            /// These values follow the COM CLSCTX flags. Only CLSCTX_INPROC_SERVER is used, so the
            /// component must be registered as an in-process server.
            /// </summary>
            CLSCTX_INPROC_SERVER = 0x00000001,
            CLSCTX_INPROC_HANDLER = 0x00000002,
            CLSCTX_LOCAL_SERVER = 0x00000004,
            CLSCTX_INPROC_SERVER16 = 0x00000008,
            CLSCTX_REMOTE_SERVER = 0x00000010,
            CLSCTX_INPROC_HANDLER16 = 0x00000020,
            CLSCTX_RESERVED1 = 0x00000040,
            CLSCTX_RESERVED2 = 0x00000080,
            CLSCTX_RESERVED3 = 0x00000100,
            CLSCTX_RESERVED4 = 0x00000200,
            CLSCTX_NO_CODE_DOWNLOAD = 0x00000400,
            CLSCTX_RESERVED5 = 0x00000800,
            CLSCTX_NO_CUSTOM_MARSHAL = 0x00001000,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 0x00002000,
            CLSCTX_NO_FAILURE_LOG = 0x00004000,
            CLSCTX_DISABLE_AAA = 0x00008000,
            CLSCTX_ENABLE_AAA = 0x00010000,
            CLSCTX_FROM_DEFAULT_CONTEXT = 0x00020000,

            CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
            CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
            CLSCTX_ALL = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER | CLSCTX_LOCAL_SERVER | 
                         CLSCTX_REMOTE_SERVER
        }

        /// <summary>
        /// IClassFactory2 interface.
        /// </summary>
        [ComImport(),
         InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
         Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        interface IClassFactory2
        {

            /// <summary>
            /// Specifies the base interface that an (activatable) object exposes per IClassFactory::CreateInstance.
            /// This method retrieves the interface pointer.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance
                  ([In, MarshalAs(UnmanagedType.Interface)] object unused,
                   [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);

            /// <summary>
            /// Specifies whether to keep the associated object loaded in memory indefinitely.
            /// </summary>
            /// <param name="fLock">True if lock is desired.</param>
            void LockServer(int fLock);

            /// <summary>
            /// Returns the extended license information about the object.
            /// </summary>
            /// <returns>pointer to LICINFO structure.</returns>
            IntPtr GetLicInfo();

            /// <summary>
            /// Attempts to retrieve a run-time license key that can be used by other machines and user accounts
            /// to create an instance of the license object.
            /// </summary>
            /// <param name="reserved">
            /// Unused. You must pass 0 or a NULL pointer (in C++), or Nothing (in Visual Basic). 
            /// If you pass a nonzero value or a non-null pointer, 
            /// RequestLicKey function will fail (in a license-enabled object, 
            /// RequestLicKey will fail with CLASS_E_NOTLICENSED).
            /// </param>
            /// <returns>license key</returns>
            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In, MarshalAs(UnmanagedType.U4)] int reserved);

            /// <summary>
            /// Obtains an instance of a given class and simultaneously applies a run-time license to the class.
            /// </summary>
            /// <param name="pUnkOuter">
            /// [in] Pointer to the controlling IUnknown interface of the aggregate. 
            /// This parameter is NULL if the object being created is not part of an aggregation.
            /// </param>
            /// <param name="pUnkReserved">
            /// [in] Reserved. Do not use. You must pass NULL.
            /// </param>
            /// <param name="iid">
            /// [in] Reference to the identifier of the interface to be used to communicate with the license object.
            /// </param>
            /// <param name="bstrKey">
            /// [in] Run-time license key of a class obtained by calling IClassFactory2::RequestLicKey method.
            /// </param>
            /// <returns>
            /// [out, iid_is(riid)] Address of pointer variable that receives the interface pointer 
            /// requested in riid.
            /// </returns>
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic(
                [In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter,
                [In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved,
                [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid,
                [In, MarshalAs(UnmanagedType.BStr)] String bstrKey);
        }

        #endregion

        #region Private class members

        /// <summary>
        /// Created once by GetHDX4ImageProcessorObject and shared by every filter this loader
        /// returns.
        /// </summary>
        private CPPImageProcessor m_oHDX4ImageProcessorObj = null;
        private Boolean m_bCallGC = true;

        #endregion

        /// <summary>
        /// Returns a CPPImageProcessor object with proper runtime license key.
        /// </summary>
        /// <returns>CPPImageProcessor object.</returns>
        public CPPImageProcessor GetHDX4ImageProcessorObject()
        {
            String RTKey = null;
            String ivkey = "{00000000-0000-0000-0000-000000000000}_LICENSE_SALT_PLACEHOLDER_";
            int lstrlen_ivkey = 0, lstrlen_RTKey = 0;
            String key = "";

            // Later calls reuse the licensed instance, so the license key is requested and built
            // only once per loader.
            if (m_oHDX4ImageProcessorObj != null)
                return m_oHDX4ImageProcessorObj;

            IClassFactory2 cf2 = null;
            int i;
            int j = 0;

            // The as cast leaves cf2 null when the class object does not expose IClassFactory2,
            // and the next call then throws NullReferenceException.
            cf2 = CoGetClassObject(typeof(CPPImageProcessorClass).GUID, CLSCTX.CLSCTX_INPROC_SERVER, 
                IntPtr.Zero, typeof(IClassFactory2).GUID) as IClassFactory2;

            // RequestLicKey must return a non-empty key. With length zero, the loop below resets j
            // to 0 and Substring(0, 1) throws.
            RTKey = cf2.RequestLicKey(0);

            lstrlen_ivkey = ivkey.Length;
            lstrlen_RTKey = RTKey.Length;
            key = "";
            // Alternates one character of ivkey with one of RTKey, wrapping RTKey when it is
            // shorter. The result is twice ivkey's length: for ivkey "abc" and RTKey "XY" the key
            // is "aXbYcX".
            for (i=0; i < lstrlen_ivkey; i++)
            {
                key = key + ivkey.Substring(i, 1);
                if (j >= lstrlen_RTKey)
                    j = 0;
                key = key + RTKey.Substring(j, 1);
                j++;
            }

            // The built key is passed as the run-time license, and the cast requires the created
            // object to be a CPPImageProcessor.
            m_oHDX4ImageProcessorObj = (CPPImageProcessor)cf2.CreateInstanceLic(null, null,
                typeof(IPPImageProcessor).GUID, key);
            return m_oHDX4ImageProcessorObj;
        }

        /// <summary>
        /// Returns an IPPImageNaturalEnhancer filter.
        /// </summary>
        /// <returns>IPPImageNaturalEnhancer filter.</returns>
        public IPPImageNaturalEnhancer GetImageEnhancer()
        {
            IntPtr ptrToImageEnhancer;

            // The processor is created lazily, so a filter can be requested first. Each call
            // creates a new filter from the shared processor.
            if (m_oHDX4ImageProcessorObj == null)
            {
                m_oHDX4ImageProcessorObj = GetHDX4ImageProcessorObject();
                if (m_oHDX4ImageProcessorObj == null)
                    return null;
            }
            m_oHDX4ImageProcessorObj.CreateFilter(typeof(IPPImageNaturalEnhancer).GUID, out ptrToImageEnhancer);
            IPPImageNaturalEnhancer oImageEnhancer =
                (IPPImageNaturalEnhancer)Marshal.GetObjectForIUnknown(ptrToImageEnhancer);
            // CreateFilter hands back a referenced pointer and the wrapper adds its own reference.
            // This release leaves the returned wrapper as the only owner.
            Marshal.Release(ptrToImageEnhancer);

            return oImageEnhancer;
        }


        /// <summary>
        /// Returns an IPPResizerFilter filter.
        /// </summary>
        /// <returns>IPPResizerFilter filter.</returns>
        public IPPResizerFilter GetResizer()
        {
            IntPtr result;

            if (m_oHDX4ImageProcessorObj == null)
            {
                m_oHDX4ImageProcessorObj = GetHDX4ImageProcessorObject();
                if (m_oHDX4ImageProcessorObj == null)
                    return null;
            }
            m_oHDX4ImageProcessorObj.CreateFilter(typeof(IPPResizerFilter).GUID, out result);
            IPPResizerFilter oResizer = (IPPResizerFilter)Marshal.GetObjectForIUnknown(result);
            // Same reference balancing as in GetImageEnhancer.
            Marshal.Release(result);

            return oResizer;
        }


        /// <summary>
        /// Returns an IPPImageRotation filter.
        /// </summary>
        /// <returns>IPPImageRotation filter.</returns>
        public IPPImageRotation GetImageRotator()
        {
            IntPtr result;

            if (m_oHDX4ImageProcessorObj == null)
            {
                m_oHDX4ImageProcessorObj = GetHDX4ImageProcessorObject();
                if (m_oHDX4ImageProcessorObj == null)
                    return null;
            }
            m_oHDX4ImageProcessorObj.CreateFilter(typeof(IPPImageRotation).GUID, out result);
            IPPImageRotation oRotator = (IPPImageRotation)Marshal.GetObjectForIUnknown(result);
            // Same reference balancing as in GetImageEnhancer.
            Marshal.Release(result);

            return oRotator;
        }

        /// <summary>
        /// Returns an IPPEXIF22Info filter.
        /// </summary>
        /// <returns>IPPEXIF22Info filter.</returns>
        public IPPEXIF22Info GetEXIFInfoObject()
        {
            IntPtr result;

            if (m_oHDX4ImageProcessorObj == null)
            {
                m_oHDX4ImageProcessorObj = GetHDX4ImageProcessorObject();
                if (m_oHDX4ImageProcessorObj == null)
                    return null;
            }
            m_oHDX4ImageProcessorObj.CreateFilter(typeof(IPPEXIF22Info).GUID, out result);
            IPPEXIF22Info oEXIFInfo = (IPPEXIF22Info)Marshal.GetObjectForIUnknown(result);
            // Same reference balancing as in GetImageEnhancer.
            Marshal.Release(result);

            return oEXIFInfo;
        }

        /// <summary>
        /// Returns an IPPImage2 COM object.
        /// </summary>
        /// <param name="oImageProcessor">An IPPImageProcessor object.</param>
        /// <returns>IPPImage2 image.</returns>
        public IPPImage2 GetImage2(IPPImageProcessor oImageProcessor)
        {
            if (oImageProcessor == null)
                return null;
            IPPImage objImage = null;
            try
            {
                // Any failure while creating the image yields null instead of an exception.
                oImageProcessor.CreateImage(out objImage);
            }
            catch
            {
                return null;
            }
            // This cast queries the COM object for IPPImage2 outside the try, so an image without
            // that interface throws InvalidCastException to the caller.
            return (IPPImage2)(objImage);
        }

        /// <summary>
        /// Returns an IPPImage2 COM object.
        /// </summary>
        /// <param name="oImageProcessor">An CPPImageProcessor object.</param>
        /// <returns>IPPImage2 image.</returns>
        public IPPImage2 GetImage2(CPPImageProcessor oImageProcessor)
        {
            if (oImageProcessor == null)
                return null;
            IPPImage objImage = null;
            try
            {
                oImageProcessor.CreateImage(out objImage);
            }
            catch
            {
                return null;
            }
            // As above, the IPPImage2 query happens outside the try.
            return (IPPImage2)(objImage);
        }

        /// <summary>
        /// Returns an IPPImage COM object.
        /// </summary>
        /// <param name="oImageProcessor">An IPPImageProcessor object.</param>
        /// <returns>IPPImage image.</returns>
        public IPPImage GetImage(IPPImageProcessor oImageProcessor)
        {
            if (oImageProcessor == null)
                return null;
            IPPImage objImage = null;
            try
            {
                oImageProcessor.CreateImage(out objImage);
            }
            catch
            {
                return null;
            }
            return objImage;
        }
    }
}
