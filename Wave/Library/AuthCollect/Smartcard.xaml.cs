/*
 * Code-behind for a WPF control that collects a contact or contactless smartcard PIN during
 * authentication. The host forwards card handler updates to OnState, which records which card path
 * is ready in two flags and switches between the ErrorMsg alert and the PinBox. CollectInput later
 * reads those flags to report the handler type and the typed PIN. The EnableNextButton and
 * ResetTimeoutTimer events report readiness and user activity back to the host. SetFocus only has
 * to be called once, because later ready states repeat it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Torritix;
using Torritix.Library;
using Wave.UI;

namespace Wave.Library.AuthCollect
{
	/// <summary>
	///     Smartcard.xaml 的交互逻辑
	/// </summary>
	public partial class Smartcard : UserControl, IAuthCollectUIElement
	{
		#region fields
		/// <summary>
		/// fadeIn takes opacity to 1 over 350 ms and is applied to PinBox when a contactless card
		/// needs a PIN; fadeOut takes opacity to 0 over 200 ms and is applied to ErrorMsg on that
		/// same path.
		/// </summary>
		private DoubleAnimation fadeIn = new DoubleAnimation( 1, new Duration( TimeSpan.FromMilliseconds( 350 ) ) );
		private DoubleAnimation fadeOut = new DoubleAnimation( 0, new Duration( TimeSpan.FromMilliseconds( 200 ) ) );
		/// <summary>
		/// Set to true on either contactless data-ready state; once true, OnState ignores every
		/// later contactless update.
		/// </summary>
		private bool bCLSCCompleted = false;
		/// <summary>
		/// True only while the last contact card state was ES_SCardReady; it decides whether
		/// CollectInput reports a contact card.
		/// </summary>
		private bool bSCDetected = false;
		/// <summary>
		/// Stays true after the first SetFocus call, so each later ready state moves focus to the
		/// newly shown PIN box.
		/// </summary>
		private bool bAttemptSetFocus = false;
		#endregion

		#region ctor
		public Smartcard()
		{
			this.InitializeComponent();
		}
		#endregion

		#region IAuthCollectUI

		/// <summary>
		/// instructs the interface to place focus if appropriate
		/// </summary>
		public void SetFocus()
		{
			// Recorded before the delayed focus so OnState can repeat the focus request when the
			// PIN box appears later.
			bAttemptSetFocus = true;
			//Delay the focus
			AnimationHelper.Delay( TimeSpan.FromMilliseconds( 100 ), () => EnrollmentUtils.DelayedFocus( PinBox ) );
		}

		public event EventHandler<ChangeNextButtonEventArgs> EnableNextButton;

		public event EventHandler ResetTimeoutTimer;

		public void ResetEvent()
		{
			// Setting an event to null from inside the class drops every subscriber, so a host can
			// attach again without getting duplicate notifications.
			EnableNextButton = null;
			ResetTimeoutTimer = null;
		}

		/// <summary>
		/// A contact card takes precedence over a contactless one; when neither case applies, the
		/// method returns false and leaves type and input unchanged.
		/// </summary>
		public bool CollectInput( ref EHandlerType type, ref string input )
		{
			if ( bSCDetected )
			{
				//if SC is used
				WLogger.AMLogInfo( "CollectInput: Contacted Smartcard verification" );
				type = EHandlerType.ET_SmartCard;
				input = PinBox.Password;
				return true;
			}
			else if ( bCLSCCompleted && PinBox.Visibility == Visibility.Visible )
			{
				//if CLSC is used
				WLogger.AMLogInfo( "CollectInput: Contactlesss Smartcard verification with PIN" );
				type = EHandlerType.ET_ContactlessCard;
				input = PinBox.Password;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Falls back to a localized generic failure string for any state not listed below; all
		/// listed cases except ES_SCardInserted go through GetCombString, which can append a
		/// reference number.
		/// </summary>
		private string ConvertEStateToMessageForSC( EState eStateCode )
		{
			string message = WaveLocalizationHelper.GetLocalizedStringResource( "fingerprint_enroller_verify_sensor_failure" );
			switch ( eStateCode )
			{
				case EState.ES_SCardServiceNotRunning:
					message = EnrollmentReferenceTable.Instance.GetCombString( "smartcard_enroller_service_not_running_short" );
					break;
				case EState.ES_SCFailure:
					message = EnrollmentReferenceTable.Instance.GetCombString( "smartcard_enroller_no_driver_installed" );
					break;
				case EState.ES_NoSCardReaders:
					message = EnrollmentReferenceTable.Instance.GetCombString( "smartcard_enroller_cannot_detect_reader" );
					break;
				case EState.ES_NoSCardsInserted:
					{
						message = EnrollmentReferenceTable.Instance.GetCombString( "smartcard_enroller_scan_title_sc" );
					}
					break;
				case EState.ES_SCardInserted:
					message = WaveLocalizationHelper.GetLocalizedStringResource("smartcard_enroller_card_inserted");
					break;
				case EState.ES_SCardNoValidCertificatesFound:
					message = EnrollmentReferenceTable.Instance.GetCombString( "smartcard_enroller_no_valid_certificates_found" );
					break;
				case EState.ES_TooManySCards:
					message = EnrollmentReferenceTable.Instance.GetCombString( "smartcard_enroller_more_than_one_smartcard" );
					break;
				case EState.ES_NoContactlessCardReaders:
					message = EnrollmentReferenceTable.Instance.GetCombString( "smartcard_enroller_cannot_detect_reader" );
					break;
				case EState.ES_NoContactlessCardsInserted:
					{
						message = EnrollmentReferenceTable.Instance.GetCombString( "smartcard_enroller_scan_title_clsc" );
					}
					break;
				case EState.ES_ContactlessCardReady:
					message = EnrollmentReferenceTable.Instance.GetCombString( "smartcard_enroller_scan_read" );
					break;
				case EState.ES_ContactlessCardDataReadyNoPINNeeded:
					message = EnrollmentReferenceTable.Instance.GetCombString( "smartcard_enroller_scan_complete" );
					break;
				case EState.ES_TooManyContactlessCards:
					message = EnrollmentReferenceTable.Instance.GetCombString( "smartcard_enroller_more_than_one_smartcard" );
					break;
				default:
					break;
			}
			return message;
		}

		/// <summary>
		/// Contact card states either show the PIN box or show a warning; contactless states are
		/// handled only when an enrolled contactless count is available; TPM states are only
		/// logged.
		/// </summary>
		public void OnState( EHandlerType eHandlerType, EState eStateCode, EReason eReason )
		{
			// Runs before the early return below, so even ignored updates count as activity for
			// the host's timeout.
			if ( ResetTimeoutTimer != null )
				ResetTimeoutTimer( this, EventArgs.Empty );

			// Keeps a later update, such as the card being taken away, from overwriting the
			// success or PIN UI already shown.
			if ( EHandlerType.ET_ContactlessCard == eHandlerType && bCLSCCompleted )
			{ //CLSC is completed no state needs to be handled
				return;
			}

			if ( EHandlerType.ET_SmartCard == eHandlerType )
			{
				// Only ES_SCardReady marks the contact card as detected. Any other state hides the
				// PIN box and clears bSCDetected, so a removed card is no longer collected.
				if ( EState.ES_SCardReady == eStateCode )
				{
					// need PIN, stay.
					bSCDetected = true;
					ErrorMsg.Visibility = Visibility.Hidden;
					PinBox.Visibility = Visibility.Visible;
					if ( bAttemptSetFocus )
					{
						SetFocus();
					}
				}
				else // any error, display it.
				{
					bSCDetected = false;
					// For example, ES_NoSCardReaders shows the "cannot detect reader" text with
					// its reference number as a warning.
					ErrorMsg.Title = ConvertEStateToMessageForSC( eStateCode );
					ErrorMsg.AlertLevel = AlertLevel.Warning;
					ErrorMsg.Visibility = Visibility.Visible;
					// Drops a fade-out left by the contactless PIN state, so the warning is opaque.
					ErrorMsg.BeginAnimation( OpacityProperty, null );
					PinBox.Visibility = Visibility.Hidden;
					PinBoxTxt.Visibility = Visibility.Hidden;
				}
				return;
			}
			else if ( EHandlerType.ET_ContactlessCard == eHandlerType )
			{
				int iNumAttempts = 0;
				// Contactless states are acted on only when this call returns 0 and reports a
				// count above 0; otherwise the update is dropped after the timeout reset.
				uint iRet = XUEWCode.GetEnrolledCLSCCount( ref iNumAttempts );
				if ( 0 == iRet && iNumAttempts > 0 ) // CLSC also available
				{
					// Both the state and ER_Success must match; a data-ready state with any other
					// reason falls through to the warning branch.
					if ( EState.ES_ContactlessCardDataReadyNoPINNeeded == eStateCode && EReason.ER_Success == eReason )
					{
						// PIN NOT needed.
						bCLSCCompleted = true;
						// ErrorMsg visibility is not changed here, so the success text appears
						// only if the alert is already visible.
						ErrorMsg.AlertLevel = AlertLevel.Success;
						ErrorMsg.Title = WaveLocalizationHelper.GetLocalizedStringResource( "smartcard_enroller_scan_complete" );

						// we are done here, either exit the wizard or go to the next network Auth
						if ( EnableNextButton != null )
						{
							// No PIN is needed on this path, so Next is enabled right away instead
							// of waiting for PasswordChanged.
							EnableNextButton( this, new ChangeNextButtonEventArgs { Enable = true } );
						}

						return;
					}
					else if ( EState.ES_ContactlessCardDataReadyButPINIsNeeded == eStateCode && EReason.ER_Success == eReason )
					{
						// PIN needed.
						bCLSCCompleted = true;

						ErrorMsg.Visibility = Visibility.Hidden;
						// The alert is hidden and its opacity is animated to 0. A contact card
						// warning shown after this drops the animation again.
						ErrorMsg.BeginAnimation( OpacityProperty, fadeOut );
						PinBox.Visibility = Visibility.Visible;
						PinBox.BeginAnimation( OpacityProperty, fadeIn );

						if ( bAttemptSetFocus )
						{
							SetFocus();
						}
					}
					else // any error, display it.
					{
						// This branch leaves bCLSCCompleted false, so a later ready state from the
						// same card is still handled.
						ErrorMsg.Title = ConvertEStateToMessageForSC( eStateCode );
						ErrorMsg.AlertLevel = AlertLevel.Warning;
						ErrorMsg.Visibility = Visibility.Visible;
						PinBox.Visibility = Visibility.Hidden;
						PinBoxTxt.Visibility = Visibility.Hidden;
					}
				}
			}
			else if ( EHandlerType.ET_Tpm == eHandlerType )
			{
				// TPM updates change no UI and no flags.
				WLogger.AMLogEnter( "Not support TPM PKI yet." );
			}
		}

		/// <summary>
		/// Each keystroke counts as activity and enables Next only while the PIN is non-empty;
		/// clearing the box disables it again.
		/// </summary>
		private void PinBox_PasswordChanged( object sender, RoutedEventArgs e )
		{
			if ( ResetTimeoutTimer != null )
				ResetTimeoutTimer( this, EventArgs.Empty );

			//When user inputs something, the pin box will not be empty and the tooltip should be empty
			if ( PinBox.ToolTip != null )
				PinBox.ToolTip = null;

			if ( EnableNextButton != null )
			{
				if ( PinBox.Password.Length > 0 )
				{
					EnableNextButton( this, new ChangeNextButtonEventArgs { Enable = true } );
				}
				else
				{
					EnableNextButton( this, new ChangeNextButtonEventArgs { Enable = false } );
				}
			}
		}

		/// <summary>
		/// PinBoxTxt is shown only while the PIN box has focus; LostFocus hides it again.
		/// </summary>
		private void PinBox_GotFocus( object sender, RoutedEventArgs e )
		{
			if ( ResetTimeoutTimer != null )
				ResetTimeoutTimer( this, EventArgs.Empty );

			PinBoxTxt.Visibility = Visibility.Visible;
		}

		private void PinBox_LostFocus( object sender, RoutedEventArgs e )
		{
			PinBoxTxt.Visibility = Visibility.Hidden;
		}
		#endregion
	}
}
