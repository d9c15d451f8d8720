/*
 * Wraps a licensed in-process COM registration component to report the product's registration or
 * demo state and its remaining demo and update days, and to register serial numbers. A constructor
 * gets the component's class factory and builds a license key from the factory's runtime key. It
 * then creates the IEMRegSys6 instance kept in oRegSys, which every later call uses. Each public
 * property or method queries the component afresh. Results come back as doubles that also carry
 * today's date, or for update days month times day. A result counts only when that matches the
 * current date; otherwise an expired, invalid or zero answer is returned.
 */
using System;
using System.Reflection;		//Required for GetCustomAttribute
using System.Runtime.InteropServices;
using System.Windows;

namespace PhotoLite
{
	public class RegSys
	{
		const string c_sFirstTrialKeySegment = "<TRIAL_KEY_SEGMENT_1>";
		const string c_sSecondTrialKeySegment = "<TRIAL_KEY_SEGMENT_2>";


		/// <summary>
		/// Mirrors COM's CLSCTX flag values; only CLSCTX_INPROC_SERVER is passed, which asks for
		/// the component's in-process server.
		/// </summary>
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

		/// <summary>
		/// With PreserveSig = false, a failing HRESULT from CoGetClassObject is thrown as an
		/// exception instead of returned.
		/// </summary>
		[DllImport("ole32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
		[return: MarshalAs(UnmanagedType.Interface)]
		private static extern object CoGetClassObject(
			[In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
			CLSCTX dwClsContext,
			IntPtr pServerInfo,
			[In, MarshalAs(UnmanagedType.LPStruct)] Guid riid
			);

		/// <summary>
		/// A ComImport interface maps its methods to the COM vtable in declaration order, so these
		/// five methods must stay in this order for calls to reach the right entries.
		/// </summary>
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
		private interface IClassFactory2
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			object CreateInstance(
				[In, MarshalAs(UnmanagedType.Interface)] Object unused,
				[In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);

			void LockServer(int fLock);

			IntPtr GetLicInfo();   // not used, so struct LICINFO is not defined

			[return: MarshalAs(UnmanagedType.BStr)]
			string RequestLicKey(
				[In, MarshalAs(UnmanagedType.U4)] int reserved);

			[return: MarshalAs(UnmanagedType.Interface)]
			object CreateInstanceLic(
				[In, MarshalAs(UnmanagedType.Interface)] Object /* IUnknown */ pUnkOuter,
				[In, MarshalAs(UnmanagedType.Interface)] Object /* IUnknown */ pUnkReserved,
				[In, MarshalAs(UnmanagedType.LPStruct)] Guid iid,
				[In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
		}



		//Interface to EMReg
		EMRegSysLib.IEMRegSys6 oRegSys;

		/// <summary>
		/// These demo and trial limits are passed to the component; the parameterless constructor
		/// keeps these defaults and the two-argument one overrides them.
		/// </summary>
		int iMAX_DEMODAYS = 7;
		int iMAX_TRIALDAYS = 14;

		int m_nMaxDemoDays = 0;
		int iREM_DEMODAYS = 0;
		int iREM_TRIALDAYS = 0;
		int nRemainingDemoDays = 0;

		/// <summary>
		/// Holds the last result of getProductState and is rewritten on every RegState read.
		/// </summary>
		RegStates regState;


		//Possible product states
		public enum RegStates
		{
			REGISTERED            =0,
			REGISTEREDDEMO        =1,
			FREEDEMO              =2,
			FREEDEMO_EXPIRED      =3,
			REGISTEREDDEMO_EXPIRED=4

		}

		//Possible serial types
		public enum KeyType
		{
			DEMOKEY=0,
			FULLKEY=1,
			INVALID=2,
			ALREADYDEMO=3,
			PLUGINKEY=4
		}

		string _ProductID;


		#region Properties
		public int MaxTrialDays
		{
			get { return iMAX_TRIALDAYS; }
		}

		/// <summary>
		/// Not cached: each read calls the component again and shows a message box if that call
		/// fails.
		/// </summary>
		public RegStates RegState
		{
			get 
			{
				return getProductState(); 
			}
		}

		public int RemainingDemoDays
		{
			get
			{
				return getRemainigDemoDays(); 
			}
		}

		public int OverallDemoDays
		{
			get 
			{
				return getMaxRemainigDemoDays(); 
			}
		}

		#endregion

		#region SharedProductInterface
		/// <summary>
		/// Unlike the other constructor, this keeps the limits at 7 and 14 days and does not read
		/// _ProductID from the assembly.
		/// </summary>
		public RegSys()
		{
			//Get Interface Instanz
			EMRegSysLib.IEMRegSys6 oRegSysInstance = null;

			IClassFactory2 xICF = CoGetClassObject(typeof(EMRegSysLib.CoEMRegSysClass).GUID, CLSCTX.CLSCTX_INPROC_SERVER, IntPtr.Zero, typeof(IClassFactory2).GUID) as IClassFactory2;	

			// Asks the factory for its runtime license key, which is then mixed into the key
			// passed to CreateInstanceLic.
			string strKey = xICF.RequestLicKey(0);
			
			string ADLibGuidText = "<LICENSE_GUID_TEXT>";
			int ii = ADLibGuidText.Length;
			int key_length = strKey.Length;

			string newLicKey = "";
			int j = 0;
			// Each character of ADLibGuidText is followed by the next character of strKey,
			// wrapping to the start of strKey when it runs out, so the result is twice
			// ADLibGuidText's length. For example, text "ab" with key "XYZ" gives "aXbY", and with
			// key "X" gives "aXbX". strKey must be non-empty, since Substring(0,1) on an empty
			// string throws.
			for (int i = 0; i < ii; i++)
			{
				newLicKey=newLicKey + ADLibGuidText.Substring(i,1);
				if (j >= key_length) j = 0;
				newLicKey=newLicKey + strKey.Substring(j,1);
				j++;
			}


			// Null outer and reserved objects make a non-aggregated instance, requested directly
			// as IEMRegSys6.
			oRegSysInstance = (EMRegSysLib.IEMRegSys6)xICF.CreateInstanceLic(null, null, typeof(EMRegSysLib.IEMRegSys6).GUID, newLicKey); ;

			oRegSys = oRegSysInstance;
		}

		public RegSys(int demodays, int trialdays)
		{
			//Get Interface Instanz
			EMRegSysLib.IEMRegSys6 oRegSysInstance = null;

			iMAX_DEMODAYS = demodays;
			iMAX_TRIALDAYS = trialdays;

			//Get Productname from AssemblyInfo:
			AssemblyDescriptionAttribute descr = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(),typeof(AssemblyDescriptionAttribute));
			// The product ID is the executing assembly's AssemblyDescription text; if that
			// attribute is missing, descr is null and reading Description throws.
			string prodName = descr.Description;
			_ProductID = prodName;

			IClassFactory2 xICF = CoGetClassObject(typeof(EMRegSysLib.CoEMRegSysClass).GUID, CLSCTX.CLSCTX_INPROC_SERVER, IntPtr.Zero, typeof(IClassFactory2).GUID) as IClassFactory2;	

			string strKey = xICF.RequestLicKey(0);
			


			string ADLibGuidText = "<LICENSE_GUID_TEXT>";
			int ii = ADLibGuidText.Length;
			int key_length = strKey.Length;

			string newLicKey = "";
			int j = 0;
			for (int i = 0; i < ii; i++)
			{
				newLicKey=newLicKey + ADLibGuidText.Substring(i,1);
				if (j >= key_length) j = 0;
				newLicKey=newLicKey + strKey.Substring(j,1);
				j++;
			}
			oRegSysInstance = (EMRegSysLib.IEMRegSys6)xICF.CreateInstanceLic(null, null, typeof(EMRegSysLib.IEMRegSys6).GUID, newLicKey);

			oRegSys = oRegSysInstance;
		}

		private RegStates getProductState()
		{
			//IMPORTANT:
			//Encoding of the state is / 100 % 10
			DateTime d= DateTime.Now;  //Current Date

			// Default answer, kept whenever the component call fails or the date carried in the
			// result does not match today.
			regState=RegStates.FREEDEMO_EXPIRED;
			double dRetVal = 0;
			
			try{
				// The result encodes more than the state: the last two integer digits are the day,
				// the hundreds digit is the state, and the thousands and up modulo 100 are the
				// month. The first four decimal places, less 456, are the year. If this call
				// throws, dRetVal stays 0, whose day 0 never matches, so FREEDEMO_EXPIRED is
				// returned.
				dRetVal = oRegSys.GetProductStateEx(ref _ProductID, iMAX_DEMODAYS, iMAX_TRIALDAYS);
			}
				
			catch(Exception ex)
			{
				MessageBox.Show( ex.Message );
			}

			// True only when day, month and year all match today. For day 15 of month 3, an
			// integer part of 3415 passes both checks (3415 % 100 = 15, 3415 / 1000 % 100 = 3) and
			// carries state digit 4.
			if (!(((int)dRetVal % 100 != d.Day) || (((int)(dRetVal / 1000) % 100) != d.Month) || ((int)((dRetVal % 1) * 10000) % 10000 - 456 != d.Year)))
			{

				// The state digit maps by threshold: 4 and above gives REGISTERED, 3
				// REGISTEREDDEMO, 2 REGISTEREDDEMO_EXPIRED, 1 FREEDEMO and 0 FREEDEMO_EXPIRED, so
				// 3415 gives REGISTERED.
				if (((int)(dRetVal/100) % 10) >= 4) 
				{
					//Registered
					regState= RegStates.REGISTERED;
				}
				else
				{
					if (((int)(dRetVal/100) % 10) >=3) 
					{	
						//Registered Demo
						regState= RegStates.REGISTEREDDEMO;
					}
					else
					{
						if (((int)(dRetVal/100) % 10) >=2) 
						{
							//Registered Demo but demo period has expired...
							regState= RegStates.REGISTEREDDEMO_EXPIRED;
						}
						else
						{
							//Not registered demo
							if (((int)(dRetVal/100) % 10) >=1) 
							{
								//Not registered demo and demo period NOT expired
								regState=RegStates.FREEDEMO;
							}
							else
							{
								//Not registered demo and demo period has expired
								regState=RegStates.FREEDEMO_EXPIRED;
							}
						}
					}
				}
			}

			return regState;

		}

		private int getMaxRemainigDemoDays()
		{
			return oRegSys.GetMaxDemoDays(ref _ProductID, iMAX_DEMODAYS);
		}

		private int getRemainigDemoDays()
		{
			return oRegSys.GetProductRemainigDemoDays(ref _ProductID, iMAX_DEMODAYS, iMAX_TRIALDAYS);
		}

		public KeyType registerSerial(string sSerial)
		{
			// Only 34-character serials reach the component; any other length returns INVALID
			// without calling it, and a null serial throws here.
			if (sSerial.Length!=34) 
				return KeyType.INVALID;

			double dRetVal;
			// Unlike getProductState, no exception is caught here, so a failing component call
			// reaches the caller.
			dRetVal = oRegSys.RegisterProduct(ref sSerial, ref _ProductID);

			DateTime d= DateTime.Now;
			if (!(((int)dRetVal % 100 != d.Day) || (((int)(dRetVal / 1000) % 100) != d.Month) || ((int)((dRetVal % 1) * 10000) % 10000 - 456 != d.Year)))
			{
				// Uses the same date check as getProductState but needs exact digits: 5 gives
				// FULLKEY, 7 PLUGINKEY, 3 ALREADYDEMO and 1 DEMOKEY. Any other digit, or a date
				// mismatch, gives INVALID.
				if (((int)(dRetVal/100) % 10) ==5) 
					return KeyType.FULLKEY;
				else
				{
					if (((int)(dRetVal/100) % 10) ==7) 
						return KeyType.PLUGINKEY;
					else
					{
						if (((int)(dRetVal/100) % 10) ==3) 
							return KeyType.ALREADYDEMO;
						else
						{
							if (((int)(dRetVal/100) % 10) ==1) 
								return KeyType.DEMOKEY;
							else
								return KeyType.INVALID;
						}
					}
				}
			}
			else
				return KeyType.INVALID;
		}


		/// GetRemainingUpdateDays
		/// 
		/// input = none
		/// output = no of remaining days
		/// 
		/// error when <0
		/// 
		public int GetRemainingUpdateDays()
		{
			DateTime d= DateTime.Now;  //Current Date

			//Get Productname from AssemblyInfo:
			AssemblyDescriptionAttribute descr = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(),typeof(AssemblyDescriptionAttribute));
			string prodName = descr.Description;

			// Reading RegState runs a full state query, so this method calls the component twice;
			// any state other than REGISTERED returns -1.
			if (RegState!=RegStates.REGISTERED) return -1; //error

			string productName=prodName;
			// The integer part divided by 1000 must equal month times day, and the days are the
			// last three digits. For day 15 of month 3 the check value is 45, so 45120 returns
			// 120, while any other thousands value returns 0.
			double dReturnValue = oRegSys.GetRemainingUpdateDays(ref productName);

			//encoding: month * day
			if ( ((int)dReturnValue / 1000) == d.Month * d.Day ) 
			{	
				return (int)(dReturnValue % 1000);	//updatedays valid
			}
			else
			{
				return 0;
			}
		}
		#endregion
	}
}
