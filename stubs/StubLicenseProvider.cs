// Stand-in support: the licence provider that lets the .NET class factory answer
// IClassFactory2.RequestLicKey for the COM stand-ins of this folder. It only issues the
// run-time key of the component class; it does not decide whether PhotoLite is licensed.
using System;
using System.ComponentModel;

namespace Stubs
{
    internal class StubLicenseProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            return new StubLicense(type.GUID.ToString("N"));
        }

        private class StubLicense : License
        {
            private readonly string m_sKey;

            public StubLicense(string sKey)
            {
                m_sKey = sKey;
            }

            public override string LicenseKey
            {
                get { return m_sKey; }
            }

            public override void Dispose()
            {
            }
        }
    }
}
