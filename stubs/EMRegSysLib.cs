// Stand-in for the licence server component (EMRegSysLib). The real server cannot be had; this
// one always refuses: every product state it answers decodes as FREEDEMO_EXPIRED, every key as
// INVALID, all day counts are 0, all addresses empty and the feature flags 0. No key, date,
// setting or registry value changes that.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace EMRegSysLib
{
    public enum ERequestType
    {
        ST_SERVICE = 0,
        ST_UPGRADE = 1,
        ST_PLUGIN = 2
    }

    [ComVisible(true)]
    [Guid("5B0F6C2E-3A41-4E57-9D0B-7C1E2A9F4D61")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEMRegSys6
    {
        double GetProductStateEx(ref string sProductID, int nFreeDemoDays, int nRegisteredDemoDays);
        double GetRemainingUpdateDays(ref string sProductID);
        int GetMaxDemoDays(ref string sProductID, int nFreeDemoDays);
        int GetProductRemainigDemoDays(ref string sProductID, int nFreeDemoDays, int nRegisteredDemoDays);
        double RegisterProduct(ref string sSerial, ref string sProductID);
        string GetUpdateURL(ref string sProductID);
        string RequestService(ref string sProductID, ERequestType eRequestType);
        double GetFeatureFlags(ref string sProductID);
    }

    [ComVisible(true)]
    [Guid("8E2D4A17-6C3B-4F09-A5E8-2B7D9C1F0E34")]
    [ClassInterface(ClassInterfaceType.None)]
    [LicenseProvider(typeof(Stubs.StubLicenseProvider))]
    public class CoEMRegSysClass : IEMRegSys6
    {
        // 0 carries no date stamp, so the callers read it as FREEDEMO_EXPIRED or INVALID.
        public double GetProductStateEx(ref string sProductID, int nFreeDemoDays, int nRegisteredDemoDays)
        {
            return 0;
        }

        public double GetRemainingUpdateDays(ref string sProductID)
        {
            return 0;
        }

        public int GetMaxDemoDays(ref string sProductID, int nFreeDemoDays)
        {
            return 0;
        }

        public int GetProductRemainigDemoDays(ref string sProductID, int nFreeDemoDays, int nRegisteredDemoDays)
        {
            return 0;
        }

        public double RegisterProduct(ref string sSerial, ref string sProductID)
        {
            return 0;
        }

        public string GetUpdateURL(ref string sProductID)
        {
            return string.Empty;
        }

        public string RequestService(ref string sProductID, ERequestType eRequestType)
        {
            return string.Empty;
        }

        public double GetFeatureFlags(ref string sProductID)
        {
            return 0;
        }
    }
}
