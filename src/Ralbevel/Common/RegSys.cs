/*
 * Wraps a licensed COM registration component to report the product's trial and registration
 * state, remaining update days, service links and feature flags, and to register serial numbers.
 * The constructor takes the product ID from the assembly description and gets the component
 * through its class factory, using a key built from a fixed salt and the factory's runtime key. It
 * then queries the product state once. State and registration replies carry today's date in their
 * digits and are accepted only when that date matches the local clock.
 */
using System;
using System.Reflection;
using EMRegSysLib;

namespace Ralbevel.Common
{
    class RegSys: ComObject, System.IDisposable
    {
        #region IDisposable

        /// <summary>
        /// Neither branch has any work, so Dispose only suppresses finalization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
            }
        }

        // ------------------------------------------------------------
        // Anweisung für da von Microsoft generierte Code 
        // Diese Implementierung des Dispose-Patterns bietet die Möglichkeit, eine
        // deterministische Freigabe von verwalteten Ressourcen zu erzwingen
        // und verwaltete und nicht verwaltete Ressourcen gemeinsam zu bereinigen.
        public void Dispose()
        {
            // Nicht ändern. Fügen Sie Bereinigungscode in Dispose(bool disposing) oben ein.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion 

        /// <summary>
        /// Stays null if the licensed creation returns null, and then every property that calls
        /// into the component throws NullReferenceException.
        /// </summary>
        EMRegSysLib.IEMRegSys6 _RegSys = null;
        /// <summary>
        /// These defaults are replaced by the constructor arguments and are passed to the component
        /// on state and demo-day queries.
        /// </summary>
        int MAX_FREEDEMODAYS = 3;
        int MAX_REGISTEREDDEMODAYS = 7;
        int iMAX_TRIALDAYS = 14;
        /// <summary>
        /// Last state computed by getProductState; it is reset to FREEDEMO_EXPIRED at the start of
        /// each call.
        /// </summary>
        RegStates regState;

        /// <summary>
        /// Passed by ref to every component call, so the component could replace it.
        /// </summary>
        private string _ProductID;

        public RegSys(int nFreeDemoDays, int nRegisteredDemoDays)
        {
            this.MAX_FREEDEMODAYS = nFreeDemoDays;
            this.MAX_REGISTEREDDEMODAYS = nRegisteredDemoDays;

            // If the executing assembly has no AssemblyDescription attribute, this yields null and
            // the next line throws NullReferenceException.
            AssemblyDescriptionAttribute aDescription = (AssemblyDescriptionAttribute)AssemblyDescriptionAttribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute));
            string strDescription = aDescription.Description;
            _ProductID = strDescription;

            ComObject.IClassFactory2 cf2 = null;

            // The factory is requested as IClassFactory2 so the instance can be created with a
            // runtime license key; if the factory lacks that interface, the as-cast gives null and
            // RequestLicKey throws.
            cf2 = ComObject.CoGetClassObject(typeof(EMRegSysLib.CoEMRegSysClass).GUID,
                ComObject.CLSCTX.CLSCTX_INPROC_SERVER,
                IntPtr.Zero,
                typeof(ComObject.IClassFactory2).GUID) as ComObject.IClassFactory2;


            String RTKey = null;
            String ivkey = "{00000000-0000-0000-0000-000000000000}_LICENSE_SALT_PLACEHOLDER_";
            int lstrlen_ivkey = 0, lstrlen_RTKey = 0;
            String key = "";
            int i;
            int j = 0;

            RTKey = cf2.RequestLicKey(0);
            
            lstrlen_ivkey = ivkey.Length;
            lstrlen_RTKey = RTKey.Length;
            key = "";
            // Takes one character of the salt, then one of the runtime key, wrapping the runtime
            // key when it is shorter. For salt "abcd" and key "XY" the result is "aXbYcXdY", twice
            // the salt's length. An empty runtime key makes Substring throw.
            for (i=0; i < lstrlen_ivkey; i++)
            {
                key = key + ivkey.Substring(i, 1);
                if (j >= lstrlen_RTKey)
                    j = 0;
                key = key + RTKey.Substring(j, 1);
                j++;
            }

            _RegSys = (IEMRegSys6)cf2.CreateInstanceLic(null, null,
                typeof(EMRegSysLib.IEMRegSys6).GUID, key);
            // The state query runs here only to set regState; its return value is dropped.
            if (_RegSys != null)
            {
                getProductState();
            }
        }

        /// <summary>
        /// A reply is accepted only if it carries today's date. Its integer part modulo 100 must
        /// equal the day, and its integer part divided by 1000, modulo 100, must equal the month.
        /// Its first four fractional digits less 456 must equal the year. Otherwise the state stays
        /// FREEDEMO_EXPIRED.
        /// </summary>
        private RegStates getProductState()
        {
            DateTime dtDate = DateTime.Now;
            regState = RegStates.FREEDEMO_EXPIRED;

            double nDemoDays = _RegSys.GetProductStateEx(ref _ProductID, MAX_FREEDEMODAYS, MAX_REGISTEREDDEMODAYS);

            if ((((int)(nDemoDays) % 100) == dtDate.Day) &&
                ((((int)((nDemoDays)) / 1000) % 100) == dtDate.Month) &&
                ((((int)((nDemoDays % 1) * 10000)) % 10000 - 456) == dtDate.Year))
            {
                // The hundreds digit selects the state: 3 gives REGISTEREDDEMO, and any digit from
                // 4 to 9 gives REGISTERED. These digits are not the RegStates enum values.
                int iProductState = (int)(nDemoDays / 100) % 10;
                if (iProductState >= 4)
                {
                    regState = RegStates.REGISTERED;
                }
                else if (iProductState >= 3)
                {
                    regState = RegStates.REGISTEREDDEMO;
                }
                else if (iProductState >= 2)
                {
                    regState = RegStates.REGISTEREDDEMO_EXPIRED;
                }
                else if (iProductState >= 1)
                {
                    regState = RegStates.FREEDEMO;
                }
                else
                {
                    regState = RegStates.FREEDEMO_EXPIRED;
                }
            }
            return regState;
        }

        /// <summary>
        /// Returns -1 unless the product is registered, and reading RegState costs a fresh state
        /// query. A reply counts only when its integer part divided by 1000 equals month times day;
        /// otherwise the result is 0.
        /// </summary>
        private int getRemainigUpdateDays()
        {
            int iRemainingUpdateDays = 0;
            DateTime dtDate = DateTime.Now;
            if (RegState == RegStates.REGISTERED)
            {
                double nRemainingUpdateD = _RegSys.GetRemainingUpdateDays(ref _ProductID);
                if (((((int)(nRemainingUpdateD)) / 1000) == (dtDate.Month * dtDate.Day)))
                {
                    // Keeps the remainder below 1000, truncated; on 3 March month times day is 9,
                    // so a reply of 9042 yields 42.
                    iRemainingUpdateDays = (int)(nRemainingUpdateD % 1000);
                }
                else
                    iRemainingUpdateDays = 0;
                return iRemainingUpdateDays;
            }
            else
            {
                return -1;
            }
        }

        private int getMaxRemainigDemoDays()
        {
            // Passes only the free demo limit, while the remaining-days query also passes the
            // registered demo limit.
            return _RegSys.GetMaxDemoDays(ref _ProductID, MAX_FREEDEMODAYS);
        }

        private int getRemainigDemoDays()
        {
            return _RegSys.GetProductRemainigDemoDays(ref _ProductID, MAX_FREEDEMODAYS, MAX_REGISTEREDDEMODAYS);
        }

        /// <summary>
        /// A serial that is not exactly 34 characters is rejected before it reaches the component,
        /// and a null serial throws. The reply goes through the same date check as getProductState.
        /// </summary>
        public KeyType registerSerial(string sSerial)
        {
            if (sSerial.Length != 34)
                return KeyType.INVALID;

            double nRegKeyType = _RegSys.RegisterProduct(ref sSerial, ref _ProductID);

            DateTime dtDate = DateTime.Now;
            if ((((int)(nRegKeyType) % 100) == dtDate.Day) &&
                ((((int)((nRegKeyType)) / 1000) % 100) == dtDate.Month) &&
                ((((int)((nRegKeyType % 1) * 10000)) % 10000 - 456) == dtDate.Year))
            {
                // Only hundreds digits 5, 7, 3 and 1 map to a key type; any other digit, like a
                // failed date check, gives INVALID.
                if ((((int)(nRegKeyType / 100)) % 10) == 5)
                {
                    return KeyType.FULLKEY;
                }
                if ((((int)(nRegKeyType / 100)) % 10) == 7)
                {
                    return KeyType.PLUGINKEY;
                }
                if ((((int)(nRegKeyType / 100)) % 10) == 3)
                {
                    return KeyType.ALREADYDEMO;
                }
                if ((((int)(nRegKeyType / 100)) % 10) == 1)
                {
                    return KeyType.DEMOKEY;
                }
            }
            return KeyType.INVALID;
        }

        private string getUpdateUrl()
        {
            string strSetName = _RegSys.GetUpdateURL(ref _ProductID);
            return strSetName;
        }
 
        private string getServiceNotifier()
        {
            string sValue = _RegSys.RequestService(ref _ProductID, EMRegSysLib.ERequestType.ST_SERVICE);

            return sValue;
        }

        private string getUpgradeNotifier()
        {
            string sValue = _RegSys.RequestService(ref _ProductID, EMRegSysLib.ERequestType.ST_UPGRADE);
            return sValue;
        }

        private string getPluginNotifier()
        {
            string sValue = _RegSys.RequestService(ref _ProductID, EMRegSysLib.ERequestType.ST_PLUGIN);
            return sValue;
        }

        private double getFeatureFlags()
        {
            double iValue = _RegSys.GetFeatureFlags(ref _ProductID);
            return iValue;
        }

        #region oeffentliche Enums

        public enum KeyType
        {
            DEMOKEY = 0,
            FULLKEY = 1,
            INVALID = 2,
            ALREADYDEMO = 3,
            PLUGINKEY = 4
        };

        public enum NotifierType
        {
            SERVICE = 0,
            UPGRADE = 1,
            PLUGIN = 2
        };

        /// <summary>
        /// Numbered independently of the hundreds digits that getProductState reads.
        /// </summary>
        public enum RegStates
        {
            REGISTERED = 0,
            REGISTEREDDEMO = 1,
            FREEDEMO = 2,
            FREEDEMO_EXPIRED = 3,
            REGISTEREDDEMO_EXPIRED = 4
        };

        #endregion

        #region öffentliche Properties
        /// <summary>
        /// Every getter here except the two demo limits calls the component anew on each read, with
        /// no caching.
        /// </summary>
        public int RemainingUpdateDays 
        {
            get
            {
                return (this.getRemainigUpdateDays());
            }
        }

        public int MaxFreeDemoDays 
        {
            get
            {
                return (MAX_FREEDEMODAYS);
            }
        }

        public int MaxRegisteredDemoDays
        {
            get
            {
                return (MAX_REGISTEREDDEMODAYS);
            }
        }

        public RegStates RegState 
        { 
            get
            {
                return (this.getProductState());
            }
        }

        public int OverallDemoDays 
        {
            get 
            {
                return (this.getMaxRemainigDemoDays());
            }
        }

        public int RemainingDemoDays 
        {
            get 
            {
                return (this.getRemainigDemoDays());
            }
        }

        public string UpdateUrl 
        {
            get 
            { 
                return (this.getUpdateUrl());
            }
        }

        public string ServiceNotifierUrl 
        {
            get 
            { 
                return (this.getServiceNotifier());
            }
        }

        public string UpgradeNotifierUrl 
        {
            get 
            {
                return (this.getUpgradeNotifier());

            }
        }

        public string PluginNotifierUrl 
        {
            get 
            {
                return (this.getPluginNotifier());
            }
        }

        public double FeatureFlags 
        { 
            get 
            {
                return (this.getFeatureFlags());
            }
        }

        #endregion 
    }
}
