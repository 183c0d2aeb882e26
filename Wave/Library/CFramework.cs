using System.Security.Cryptography;
using System.Windows.Controls;
using System.Xml.Serialization;
using Torritix;
using Torritix.Library;

namespace Wave.Library
{
	/// <summary>
	/// Shared state for the whole wizard. Use Instance; the constructor is public, but a new object
	/// does not share this state.
	/// </summary>
	public class CFramework
	{
		/// <summary>
		///		Singleton
		/// </summary>
		public static CFramework Instance { get { return _instance; } }

		/// <summary>
		///		a copy of enrollmentMode, MUST be set
		/// </summary>
		public EEnrollmentMode eEnrollmentMode
		{
			// Starts as E_UNDEFINED_MODE until a page sets it.
			get { return enrollmentMode; }
			set { enrollmentMode = value; }
		}

		/// <summary>
		///		Keep a record of officer credentials entered in the prebootPBA GUI stage, MUST be cleared once verified
		/// </summary>
		public string sUserName { get; set; }

		/// <summary>
		///		Keep a record of officer credentials entered in the prebootPBA GUI stage, MUST be cleared once verified
		/// </summary>
		public string sDomainName { get; set; }

		/// <summary>
		///		Keep a record of officer credentials entered in the prebootPBA GUI stage, MUST be cleared once verified
		/// </summary>
		public string sSystemPassword
		{
			get
			{
				// Empty by default rather than null. Setting it to null is allowed and will be
				// returned unchanged.
				return systemPassword;
			}
			set
			{
				systemPassword = value;
			}
		}

		/// <summary>
		///		Keep a record of officer credentials entered in the prebootPBA GUI stage, MUST be cleared once verified
		/// </summary>
		public string sWindowsPassword
		{
			get
			{
				return windowsPassword;
			}
			set
			{
				windowsPassword = value;
			}
		}

		/// <summary>
		///		Keep a record of officer credentials entered in the prebootPBA GUI stage, MUST be cleared once verified
		/// </summary>
		public string sAuthPin
		{
			get
			{
				return authPin;
			}
			set
			{
				authPin = value;
			}
		}

		/// <summary>
		///		keep track of the current selected finger index.
		/// </summary>
		public int iFPIndex { get; set; }

		/// <summary>
		///		The sensor to use
		/// </summary>
		public PBMEnrollSupport.PBMSensorID iSelectedSensor
		{
			// Starts as INVALIDSensor until a sensor is chosen.
			get
			{
				return selectedSensor;
			}
			set
			{
				selectedSensor = value;
			}
		}

		/// <summary>
		///		keep track of the selected smartcard mode.
		/// </summary>
		public SmartcardType SCType { get; set; }

		/// <summary>
		///		The finger print delete confirmation message
		/// </summary>
		public string FPDeleteConfirmationMessage2 { get; set; }

		/// <summary>
		///		keep track of the PBA credential enroll status
		/// </summary>
		public bool bCompletePBAEnrollment
		{
			get { return completePBAEnrollment; }
			set { completePBAEnrollment = value; }
		}

		/// <summary>
		///		keep track of the finger scan page's behavior
		/// </summary>
		public bool bIsFPScanCompleted
		{
			get { return isFPScanCompleted; }
			set { isFPScanCompleted = value; }
		}

		/// <summary>
		///		flag indicating the fingerprint deletion operation has been done
		/// </summary>
		public bool bIsFPDeleteCompleted
		{
			get { return isFPDeleteCompleted; }
			set { isFPDeleteCompleted = value; }
		}

		/// <summary>
		///		flag indicating lesmlient active, 
		///		rely on other sensor/card has been removed, and Hide ui and navigation buttons
		/// </summary>
		public bool bDetachClientOnPrev
		{
			get { return detachClientOnPrev; }
			set { detachClientOnPrev = value; }
		}

		/// <summary>
		///		flag indicating the current selected sensor can swipe scan or not
		/// </summary>
		public bool bIsSwipeSensor
		{
			get
			{
				// Defaults to true, so a swipe sensor is assumed until a page says otherwise.
				return isSwipeSensor;
			}
			set
			{
				isSwipeSensor = value;
			}
		}

		/// <summary>
		///		For PCKit
		/// </summary>
		public PBACredType PBAType
		{
			get
			{
				return pbaType;
			}
			set
			{
				pbaType = value;
			}
		}

		/// <summary>
		///		Save the fingerprint mask
		/// </summary>
		public int dFPMask { get; set; }

		public int TPMState
		{
			get
			{
				// Defaults to -1 until a page stores a TPM state.
				return dTPMState;
			}
			set
			{
				dTPMState = value;
			}
		}

		#region fields
		/// <summary>
		/// These defaults hold only until the first assignment, because the shared instance is
		/// never reset.
		/// </summary>
		private EEnrollmentMode enrollmentMode = EEnrollmentMode.E_UNDEFINED_MODE;
		private string systemPassword = "";
		private string windowsPassword = "";
		private string authPin = "";
		private PBMEnrollSupport.PBMSensorID selectedSensor = PBMEnrollSupport.PBMSensorID.INVALIDSensor;
		private bool completePBAEnrollment = false;
		private bool isFPScanCompleted = false;
		private bool isFPDeleteCompleted = false;
		private bool detachClientOnPrev = false;
		private bool isSwipeSensor = true;
		private PBACredType pbaType = PBACredType.INVALID;
		private int dTPMState = -1;
		#endregion

		/// <summary>
		///		Singleton pattern
		/// </summary>
		public CFramework()
		{

		}
		
		// singleton design pattern
		private static readonly CFramework _instance = new CFramework();
	}
}
