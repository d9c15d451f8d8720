// Stand-in for the maker's update library (EMUpdateClass); its server cannot be had either. It
// does the check for real: it downloads the update list from the given address, an INI text in
// which each product has a section named by its product id:
//
//   [SimplyGoodPictures_1]
//   Version=1.1.0.0
//   URL=http://downloads.example/PhotoLiteSetup.exe
//
// and compares the offered Version with the installed one.
using System;
using System.Net;
using System.Reflection;

namespace EMUpdateClass
{
    public class CEMUpdate
    {
        public bool bNewVersionFound = false;
        public bool bOldVersionFound = false;
        public bool bCurVersionFound = false;
        public string sUpdateUrl = null;

        private string m_sListUrl;
        private string m_sProductID;
        private string m_sInstalledVersion;

        public void Init(string sCompany, string sTitle, string sListUrl, string sProductID, string sInstalledVersion)
        {
            m_sListUrl = sListUrl;
            m_sProductID = sProductID;
            m_sInstalledVersion = sInstalledVersion;
        }

        /// <summary>
        /// False when the list cannot be had. Otherwise true, with the flag that fits set, or none
        /// when the list offers no version for this product.
        /// </summary>
        public bool UpdateCheck()
        {
            bNewVersionFound = bOldVersionFound = bCurVersionFound = false;
            sUpdateUrl = null;

            string sList;
            try
            {
                using (WebClient oClient = new WebClient())
                {
                    sList = oClient.DownloadString(m_sListUrl);
                }
            }
            catch (WebException)
            {
                return false;
            }

            string sSection = null;
            string sVersion = null;
            string sUrl = null;
            foreach (string sRawLine in sList.Split('\n'))
            {
                string sLine = sRawLine.Trim();
                if (sLine.StartsWith("[") && sLine.EndsWith("]"))
                {
                    sSection = sLine.Substring(1, sLine.Length - 2).Trim();
                    continue;
                }
                int iPos = sLine.IndexOf('=');
                if (iPos < 0 || !string.Equals(sSection, m_sProductID, StringComparison.OrdinalIgnoreCase))
                    continue;
                string sKey = sLine.Substring(0, iPos).Trim();
                if (sKey.Equals("Version", StringComparison.OrdinalIgnoreCase)) sVersion = sLine.Substring(iPos + 1).Trim();
                if (sKey.Equals("URL", StringComparison.OrdinalIgnoreCase)) sUrl = sLine.Substring(iPos + 1).Trim();
            }

            Version oOffered;
            if (sVersion == null || !Version.TryParse(sVersion, out oOffered))
                return true;

            Version oInstalled;
            if (m_sInstalledVersion == null || !Version.TryParse(m_sInstalledVersion, out oInstalled))
                oInstalled = Assembly.GetEntryAssembly().GetName().Version;

            int iCompare = oOffered.CompareTo(oInstalled);
            bNewVersionFound = iCompare > 0;
            bCurVersionFound = iCompare == 0;
            bOldVersionFound = iCompare < 0;
            sUpdateUrl = sUrl;
            return true;
        }
    }
}
