/*
 * Maps localization resource keys to reference codes that are shown next to error text. A single
 * instance is built in a static initializer, and its private constructor fills the table once.
 * GetCombString looks up the localized text for a key and, when the key is in the table, appends
 * the key's code in the form "(RN: code)". Keys that are not in the table get the localized text
 * alone.
 */
using System.Collections.Generic;
using Torritix;
using Torritix.Library;
using Wave.UI;
namespace Wave.Library
{

	/// <summary>
	/// A singleton Dictionary class. Contains default string and its reference number pairs.
	/// </summary>
	public class EnrollmentReferenceTable
	{
		/// <summary>
		/// Keys are localization resource keys and values are the codes displayed to users; the
		/// table is not changed after construction.
		/// </summary>
		private Dictionary<string, string> referenceTable;

		/// <summary>
		/// Get the singleton
		/// </summary>
		public static EnrollmentReferenceTable Instance { get { return _instance; } }

		/// <summary>
		/// Constructor.
		/// </summary>
		private EnrollmentReferenceTable()
		{
			// Dictionary.Add throws on a duplicate key, so adding an existing key here would make
			// the static initializer fail the first time Instance is used.
			referenceTable = new Dictionary<string, string>();

			//General
			referenceTable.Add( "finger_print_need_to_reboot", "02000000" );
			referenceTable.Add("enrollment_framework_init_failure", "02000001");

			//DataAccess
			referenceTable.Add( "finger_print_failed_retrieve_data", "02000020" );
			referenceTable.Add( "finger_print_failed_save_data", "02000021" );
			referenceTable.Add( "finger_print_failed_delete_data", "02000022" );
			referenceTable.Add("smartcard_enroller_user_retrieve_CLSCData_failure", "02000023");
			referenceTable.Add( "smartcard_enroller_user_delete_CLSC_error", "02000024" );
			referenceTable.Add("smartcard_enroller_failed_save_data_short", "02000025");
			referenceTable.Add( "UCS_inaccessible_as_TPM_reset", "02000026" );
			referenceTable.Add( "UCS_inaccessible_as_TPM_disabled_admin", "02000027" );
			referenceTable.Add( "UCS_inaccessible_as_TPM_disabled_nonadmin", "02000028" );

			//Authentication
			referenceTable.Add( "fingerprint_enroller_password_cannot_empty", "02000040" );
			referenceTable.Add( "fingerprint_enroller_password_expired", "02000041" );
			referenceTable.Add( "fingerprint_enroller_too_many_auth_attempts", "02000042" );

			//Hardware
			referenceTable.Add("fingerprint_enroller_sensor_not_connected", "02000050");
			referenceTable.Add("fingerprint_enroller_sensor_not_connected_try_again", "02000051");

			//Fingerprint
			referenceTable.Add( "finger_print_insufficient_good_swipes", "02000060" );
			referenceTable.Add( "finger_print_need_reset_sensor", "02000061" );
			referenceTable.Add( "finger_print_reader_configuration_error", "02000062" );
			referenceTable.Add( "finger_print_CV_sensor_not_enabled", "02000063" );
			referenceTable.Add( "finger_print_CV_sensor_not_calibrated", "02000064" );
			referenceTable.Add( "finger_print_CV_sensor_error", "02000065" );
			referenceTable.Add( "finger_print_CV_firmware_issue", "02000066" );
			referenceTable.Add( "fingerprint_enroller_sensor_failure", "02000067" );
			referenceTable.Add( "finger_print_already_enrolled", "02000068" );
			referenceTable.Add( "fingerprint_enroller_delete_last_fingerprint_admin", "02000070" );
			referenceTable.Add( "fingerprint_enroller_delete_last_fingerprint_user", "02000071" );

			//Smartcard
			referenceTable.Add( "smartcard_enroller_service_not_running_short", "02000080" );
			referenceTable.Add( "smartcard_enroller_cannot_detect_reader", "02000081" );
			referenceTable.Add( "smartcard_enroller_no_driver_installed", "02000082" );
			referenceTable.Add( "smartcard_enroller_require_CSP", "02000083" );
			referenceTable.Add( "smartcard_enroller_more_than_one_smartcard", "020000A0" );
			referenceTable.Add( "smartcard_enroller_insert_smartcard", "020000A1" );
			referenceTable.Add( "smartcard_enroller_no_valid_certificates_found", "020000A2" );
			referenceTable.Add( "smartcard_enroller_sensor_failure_short", "020000C0" );
			referenceTable.Add( "smartcard_enroller_upn_mismatch", "020000C1" );
			referenceTable.Add( "smartcard_enroller_invalid_date", "020000C2" );
			referenceTable.Add( "smartcard_enroller_card_verification_failed", "020000C3" );
			referenceTable.Add( "smartcard_enroller_unknown_card_type", "020000C4" );
			// Preboot
			referenceTable.Add( "fingerprint_enroller_create_sys_password_error", "020000E0" );
			referenceTable.Add( "finger_print_failed_enroll_Preboot", "020000E1" );
			referenceTable.Add( "finger_print_failed_delete_Preboot", "020000E2" );
			referenceTable.Add( "smartcard_enroller_card_already_enrolled", "020000E3" );
			referenceTable.Add( "enroller_user_storage_is_full", "020000E4" );
		}

		/// <summary>
		/// Get the default string of the resource key
		/// </summary>
		/// <param name="resourceKey"></param>
		/// <returns></returns>
		public string GetCombString( string resourceKey )
		{
			// The localized text is always fetched first, so a key with no reference code still
			// returns usable text, for example "smartcard_enroller_scan_title_sc".
			string defaultString = WaveLocalizationHelper.GetLocalizedStringResource( resourceKey );

			// Example: "smartcard_enroller_cannot_detect_reader" is in the table, so its localized
			// text is joined with "(RN: 02000081)".
			if ( referenceTable.ContainsKey( resourceKey ) )
			{
				string referenceString = string.Format( "(RN: {0})", referenceTable[resourceKey] );
				defaultString = EnrollmentUtils.Concate2Strings( defaultString, referenceString );
			}

			return defaultString;
		}
		/// <summary>
		/// Created by the static initializer before Instance first returns it, so callers never see
		/// a table that is only partly filled.
		/// </summary>
		private static readonly EnrollmentReferenceTable _instance = new EnrollmentReferenceTable();
	}
}
