using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Torritix.Library;
using Wave.UI;

namespace Wave.Library
{
    public static class EnrollmentUtils
    {
        /// <summary>
        /// Focuses the control once it can take focus: now if it is shown, else when it is shown.
        /// </summary>
        public static void DelayedFocus(Control control)
        {
            if (control.IsVisible)
            {
                control.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => control.Focus()));
                return;
            }
            DependencyPropertyChangedEventHandler onVisible = null;
            onVisible = (sender, e) =>
            {
                if (control.IsVisible)
                {
                    control.IsVisibleChanged -= onVisible;
                    DelayedFocus(control);
                }
            };
            control.IsVisibleChanged += onVisible;
        }

        /// <summary>
        /// The message for a verification result: the engine's VerifyError codes, and the preboot
        /// password codes of both preboot verify pages.
        /// </summary>
        public static string ConvertVerifyErrorToString(uint errorCode)
        {
            string key;
            switch (errorCode)
            {
                case (uint)VerifyError.VerifyError_WrongWindowsPassword:
                    key = "fingerprint_enroller_wrong_windows_password";
                    break;
                case (uint)VerifyError.VerifyError_PasswordExpired:
                    key = "fingerprint_enroller_password_expired";
                    break;
                case (uint)VerifyError.VerifyError_EmptyPassword:
                    key = "fingerprint_enroller_password_cannot_empty";
                    break;
                case (uint)VerifyError.VerifyError_SmartCardVerificationFailed:
                    key = "smartcard_enroller_card_verification_failed";
                    break;
                case (uint)NpStatus.ENROLLER_RC_ADMIN_PASSWORD_VERIFICATION_FAIL:
                case (uint)LocalizationReferenceTable.WIZARD_ERROR_CODE.INVALID_ADMIN_PASSWORD:
                    key = "fingerprint_enroller_invalid_admin_password";
                    break;
                case (uint)NpStatus.ENROLLER_RC_SYS_PASSWORD_VERIFICATION_FAIL:
                case (uint)LocalizationReferenceTable.WIZARD_ERROR_CODE.INVALID_SYSTEM_PASSWORD:
                    key = "fingerprint_enroller_invalid_sys_password";
                    break;
                default:
                    key = "fingerprint_enroller_verify_failed";
                    break;
            }
            return EnrollmentReferenceTable.Instance.GetCombString(key);
        }

        /// <summary>
        /// The text for a fingerprint scan's result; a failed scan asks for another swipe or
        /// touch, as the sensor takes it.
        /// </summary>
        public static string CovertScanReasonToString(EReason eReason, bool isSwipe)
        {
            if (eReason == EReason.ER_Success)
            {
                return WaveLocalizationHelper.GetLocalizedStringResource("finger_print_verify_success");
            }
            return WaveLocalizationHelper.GetLocalizedStringResource(isSwipe ? "finger_print_verify_failed_swipe" : "finger_print_verify_failed_scan");
        }

        /// <summary>
        /// A message joined with its reference, such as "(RN: 02000081)".
        /// </summary>
        public static string Concate2Strings(string message, string reference)
        {
            return message + " " + reference;
        }
    }
}
