/*
 * Fingerprint control that turns device state events into status text, shows the swipe or touch
 * sensor picture, and enables Next after a successful verification scan. It supplies no value at
 * collection time; AuthCollect's OnState decides whether a scan alone advances the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Wave.UI;

namespace Wave.Library.AuthCollect
{
    public partial class BIO : UserControl, IAuthCollectUIElement
    {
        public event EventHandler<ChangeNextButtonEventArgs> EnableNextButton;
        public event EventHandler ResetTimeoutTimer;
        System.Windows.Media.Animation.DoubleAnimation fadeIn = new System.Windows.Media.Animation.DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(350)));
        System.Windows.Media.Animation.DoubleAnimation fadeOut = new System.Windows.Media.Animation.DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(200)));
        /// <summary>
        /// Starts as true until UpdateSensorImage queries the device, and picks between swipe and
        /// scan wording in the status messages.
        /// </summary>
        private bool bIsSwipeSensor = true;
        /// <summary>
        /// Latched on the first successful verification scan; after that, state events only reset
        /// the timeout timer.
        /// </summary>
        private bool bBIOCompleted;
        public BIO()
        {
            InitializeComponent();
            bBIOCompleted = false;
        }
        public void ResetEvent()
        {
            EnableNextButton = null;
            ResetTimeoutTimer = null;
        }
        public bool SendCredential()
        {
            return true;
        }
        /// <summary>
        /// A fingerprint contributes no value here, so AuthCollect leaves this control's slot null
        /// with type ET_Invalid.
        /// </summary>
        public bool CollectInput(ref EHandlerType type, ref string input)
        {
            return false;
        }
        /// <summary>
        /// Queries the sensor type on each call and shows exactly one of the two sensor pictures;
        /// it is called only for the init and capture states.
        /// </summary>
        private void UpdateSensorImage()
        {
            XUEWCode.GetSensorType(ref bIsSwipeSensor);
            WLogger.AMLogInfo("Is Swipe Sensor? {0}", bIsSwipeSensor.ToString());
            if (bIsSwipeSensor)
            {
                ScanSensorGrid.Visibility = Visibility.Collapsed;
                SwipeSensorGrid.Visibility = Visibility.Visible;
            }
            else
            {
                ScanSensorGrid.Visibility = Visibility.Visible;
                SwipeSensorGrid.Visibility = Visibility.Collapsed;
            }
        }
        
        /// <summary>
        /// Any state not listed keeps the "sensor not connected" default. ES_VerificationScan is
        /// handled in OnState before this is reached, so its case also keeps the default.
        /// </summary>
        private string ConvertEStateToMessageForBIO(EState eStateCode)
        {
            WLogger.AMLogInfo("EState is {0}", eStateCode.ToString());
            string msg = WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_sensor_not_connected");
            switch (eStateCode)
            {
                case EState.ES_DeviceDetected:
                case EState.ES_InitForVerification:
                    msg = WaveLocalizationHelper.GetLocalizedStringResource("smartcard_enroller_fingerprint_sensor_init");
                    break;
                case EState.ES_CaptureForVerification:
                    msg = (bIsSwipeSensor) ? WaveLocalizationHelper.GetLocalizedStringResource("finger_print_enroller_start_step3_swipe") : WaveLocalizationHelper.GetLocalizedStringResource("finger_print_enroller_start_step3_scan");
                    break;
                case EState.ES_Suspend:
                    msg = WaveLocalizationHelper.GetLocalizedStringResource("smartcard_enroller_fingerprint_suspend");
                    break;
                case EState.ES_Failure:
                    msg = WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_verify_sensor_failure");
                    break;
                case EState.ES_Down:
                    msg = WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_sensor_not_connected");
                    break;
                case EState.ES_VerificationScan:
                    break;
            }
            return msg;
        }
        /// <summary>
        /// The timeout timer is reset before the completion check, so any device activity keeps the
        /// page's input timer alive even after success.
        /// </summary>
        public void OnState(EHandlerType eHandlerType, EState eStateCode, EReason eReason)
        {
            WLogger.AMLogInfo("Type: {0}, State: {1}, Reason: {2}", eHandlerType.ToString(), eStateCode.ToString(), eReason.ToString());
            if (ResetTimeoutTimer != null)
            {
                ResetTimeoutTimer(this, new EventArgs());
            }
            if (bBIOCompleted) 
            { 
                WLogger.AMLogInfo("BIO Completed is set. Return");
                return; 
            }

            // Events from other handler types are ignored by this control.
            if (EHandlerType.ET_Bio == eHandlerType)
            {
                // The title is set from the reason on every verification scan, so failed scans
                // show why they failed; only ER_Success latches completion and enables Next.
                if (EState.ES_VerificationScan == eStateCode)
                {
                    if (EReason.ER_Success == eReason)
                    {
                        bBIOCompleted = true;
                        ErrorMsg.AlertLevel = Torritix.AlertLevel.None;
                        if (EnableNextButton != null)
                        {
                            EnableNextButton(this, new ChangeNextButtonEventArgs() { Enable = true }); 
                        }
                    }
                    ErrorMsg.Title = EnrollmentUtils.CovertScanReasonToString(eReason, bIsSwipeSensor);
                }
                else
                {
                    // Other states update the message after an 800 ms delay. The delayed action
                    // checks bBIOCompleted again because a success may arrive during the delay and
                    // must not be overwritten.
                    Torritix.Library.AnimationHelper.Delay(TimeSpan.FromMilliseconds(800), () =>
                    {
                        if (ErrorMsg.Visibility == Visibility.Collapsed)
                        {
                            ErrorMsg.Visibility = Visibility.Visible;
                        }
                        if (!bBIOCompleted)
                        {
                            ErrorMsg.Title = ConvertEStateToMessageForBIO(eStateCode);
                            if (EState.ES_InitForVerification == eStateCode || EState.ES_CaptureForVerification == eStateCode)
                            {
                                UpdateSensorImage();
                            }
                        }
                    });
                }
            }
        }

    }//BIO
}//WL.AC
