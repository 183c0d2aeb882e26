/*
 * Runs a wizard step that asks the current Windows user for their password and checks it through
 * XUEWCode before enrollment goes on. Load sets the wizard button state and raises
 * InitializeEvent, whose handler stores the user and domain names on CFramework.Instance, calls
 * InitVerify, starts the input timeout and arms the wait message. OnNextButtonClick stops the
 * timeout, shows the wait message, then VerifyIdentify runs Verify, counts failures in
 * AuthenticationRetry and reports them through ThrowError. Unload drops the host's handlers, stops
 * the timeout and resets the password box, so Load must run before Next, the password handlers or
 * Unload.
 */
using System;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using Torritix.Library;
using Wave.Library;
using Wave.UI;

namespace Torritix
{
    /// <summary>
    /// Interaction logic for EnrollerWindowsVerifyWithPWD.xaml
    /// </summary>
    public partial class EnrollerWindowsVerifyWithPWD : UserControl, IWaveEnrollmentWizardDialog, IWaveDataInputTimeoutWizardDialog
    {
        #region members
        /// <summary>
        /// Load invokes this directly without a null check, so the subscription made in the
        /// constructor must stay in place.
        /// </summary>
        private event EventHandler InitializeEvent;
        /// <summary>
        /// Created in the initialize handler, not the constructor, so the password handlers,
        /// OnNextButtonClick and Unload all depend on Load having run first.
        /// </summary>
        private DataInputTimeout WinVerifyDataInputTimeout;
        /// <summary>
        /// Counts failed verifications; InitMaxRetry runs on each Load and Reset runs after a
        /// success, so the limit applies per visit to this step.
        /// </summary>
        private AuthenticationRetry WinPwdAuthRetry = new AuthenticationRetry();
        /// <summary>
        /// Fades the wait message to full opacity over 350 ms, starting from its current opacity.
        /// </summary>
        private DoubleAnimation fadeIn = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(350)));
        /// <summary>
        /// Passed as the second argument to XUEWCode.VerifyIdentity.
        /// </summary>
        private bool bIsFPEnrollment;

        /// <summary>
        /// Backing fields for the wizard button properties below; the host reads them through the
        /// setters' PropertyChanged notifications.
        /// </summary>
        private Visibility cancelVisibility;
        private Visibility finishVisibility;
        private Visibility previousVisibility;
        private Visibility nextVisibility;
        private bool cancelIsEnabled;
        private bool finishIsEnabled;
        private bool previousIsEnabled;
        private bool nextIsEnabled;
        private string nextContent;
        private string cancelContent;
        #endregion

        #region constructor & destructor
        public EnrollerWindowsVerifyWithPWD(bool bIsFPEnrollment)
        {
            InitializeComponent();
            this.bIsFPEnrollment = bIsFPEnrollment;
            // The handler runs when Load raises InitializeEvent, not on the WPF Loaded event, so
            // it repeats on every Load.
            InitializeEvent += new EventHandler(EnrollerWindowsVerifyWithPWD_Loaded);
        }
        #endregion

        #region eventHandlers
        private void EnrollerWindowsVerifyWithPWD_Loaded(object sender, EventArgs e)
        {
            long dPolicy = 0;

            uint result = XUEWCode.RetrieveCurrentUserPolicy(ref dPolicy);
            CFramework.Instance.sUserName = Environment.UserName;
            CFramework.Instance.sDomainName = Environment.UserDomainName;

            // Call InitVerify()
            result = XUEWCode.InitVerify(CFramework.Instance.sUserName, CFramework.Instance.sDomainName);
            // A failed InitVerify is only logged; the step still shows and verification is
            // attempted on Next anyway.
            if (result != (uint)VerifyError.VerifyError_Okay)
            {
                WLogger.AMLogInfo("InitVerify failed");
            }

            // Stays true only while this step is active; Unload sets it back to false.
            CFramework.Instance.bDetachClientOnPrev = true;

            // The control itself is the timeout's callback target, through OnDataInputTimeout.
            this.WinVerifyDataInputTimeout = new DataInputTimeout(this);
            this.WinVerifyDataInputTimeout.Start();

            // Subscribed on each Load and removed in OnNextButtonClick after it is raised, so the
            // wait message appears on the first Next click of each visit.
            DisplayVerifyMsgEvent += new EventHandler(DisplayVerifyMsg);
            WinPwdAuthRetry.InitMaxRetry();
            // Load disabled Previous just before raising InitializeEvent; this re-enables it,
            // while Next stays disabled until the password box gets focus.
            PreviousIsEnabled = true;
        }

        protected virtual void WinPassword_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each keystroke restarts the timeout, so only an idle period closes the wizard.
            WinVerifyDataInputTimeout.Restart();

            // Removes the entry prompt that Unload places on the box once the user starts typing.
            if (WinPassword.ToolTip != null)
            {
                WinPassword.ToolTip = null;
            }

        }

        protected virtual void WinPassword_Focused(object sender, System.Windows.RoutedEventArgs e)
        {
            // Focus also restarts the timeout, so clicking back into the box after a failed
            // attempt rearms it.
            WinVerifyDataInputTimeout.Restart();

            // By default, Wizard forbids user to move to next step unless finger is captured.
            // This would block user from entering other contents in current step.
            // Instead, Wizard should guide user to next step when needed.
            NextIsEnabled = true;
        }

        /// <summary>
        /// Raised from OnNextButtonClick before the blocking verification call, so the message is
        /// set up first.
        /// </summary>
        private void DisplayVerifyMsg(object sender, EventArgs e)
        {
            VerifyWaitMsg.Visibility = Visibility.Visible;
            VerifyWaitMsg.Text = WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_verify_identity_wait");

            VerifyWaitMsg.BeginAnimation(UserControl.OpacityProperty, fadeIn);
        }
#endregion

        #region public methods

        public event EventHandler DisplayVerifyMsgEvent;
        #endregion

        #region IWaveEnrollmentWizardDialog members

        /// <summary>
        /// This step has no task result to react to, so the return code is ignored.
        /// </summary>
        public void ProcessTaskReturnCode(bool bIsTaskCompleted, int dReturnCode)
        {
            // do nothing
        }
        #endregion

        #region IWaveDataInputTimeoutWizardDialog members

        public event EventHandler<ErrorEventArgs> ThrowError;

        /// <summary>
        /// Called by DataInputTimeout when input stalls; the error asks the host to close, and
        /// nothing happens if no one handles ThrowError.
        /// </summary>
        public void OnDataInputTimeout()
        {
            if (ThrowError != null)
            {
                ErrorEventArgs args = new ErrorEventArgs();
                args.Message = WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_data_input_timeout");
                args.NextOperation = ErrorEventArgs.OPERATION.CLOSE;
                ThrowError(this, args);
            }
        }
        #endregion


        #region general methods
        /// <summary>
        /// Returns true only when Verify yields VerifyError_Okay. On failure the counter rises
        /// first; once ReachMaxRetry is true the host is told to close, otherwise it gets the
        /// converted error text with no NextOperation set. The counter rises even when ThrowError
        /// has no handler.
        /// </summary>
        private bool VerifyIdentify()
        {
            WLogger.AMLogEnter("VerifyIdentify()");
            bool bIsFinishingTask = false;

            uint ret = Verify();
            if (ret != (uint)VerifyError.VerifyError_Okay)
            {
                WinPwdAuthRetry.IncreaseCounter();
                if (ThrowError != null)
                {
                    if (WinPwdAuthRetry.ReachMaxRetry())
                    {
                        ErrorEventArgs args = new ErrorEventArgs();
                        args.Message = EnrollmentReferenceTable.Instance.GetCombString("fingerprint_enroller_too_many_auth_attempts");
                        args.NextOperation = ErrorEventArgs.OPERATION.CLOSE;
                        ThrowError(this, args);
                    }
                    else
                    {
                        ErrorEventArgs errorArgs = new ErrorEventArgs();
                        errorArgs.Message = EnrollmentUtils.ConvertVerifyErrorToString(ret);
                        ThrowError(this, errorArgs);
                    }
                }
            }
            else
            {
                bIsFinishingTask = true;
                // Clears earlier failures so a later visit starts counting from zero.
                WinPwdAuthRetry.Reset();

                // set windows password only when verification succeeds
                CFramework.Instance.sWindowsPassword = WinPassword.Password;
            }

            WLogger.AMLogExit("VerifyIdentify()");
            return bIsFinishingTask;
        }

        /// <summary>
        /// Sends the password, then asks for identity verification and returns that result; the
        /// SendCredential code is only used to show a message box and is then overwritten.
        /// </summary>
        public uint Verify()
        {
            WLogger.AMLogEnter("Verify()");
            uint ret = 0;

            ret = XUEWCode.SendCredential(WinPassword.Password, 0);
            if (ret != (uint)VerifyError.VerifyError_Okay)
            {
                System.Windows.MessageBox.Show("SendPassword failed");
            }

            // Call VerifyIdentity
            ret = XUEWCode.VerifyIdentity(false, bIsFPEnrollment);

            // empty windows password can still pass verification
            // need to prompt for error in this case
            if (ret == 0 && WinPassword.Password == String.Empty)
            {
                // An empty password therefore counts as a failed attempt in VerifyIdentify and
                // raises the retry counter.
                ret = (uint)VerifyError.VerifyError_WrongWindowsPassword;
            }

            WLogger.AMLogExit("Verify()");
            return ret;
        }

        #endregion

        #region IWaveWizardDialog members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Lets the host's bindings follow the wizard button properties.
        /// </summary>
        private void NotifyPropertyChange(string property)
	    {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
	    }

        /// <summary>
        /// Every setter notifies, even when the value does not change.
        /// </summary>
        public Visibility CancelVisibility
        {
            get { return cancelVisibility; }
            set
            {
                cancelVisibility = value;
                NotifyPropertyChange("CancelVisibility");
            }
        }

        public Visibility FinishVisibility
        {
            get { return finishVisibility; }
            set
            {
                finishVisibility = value;
                NotifyPropertyChange("FinishVisibility");
            }
        }

        public Visibility PreviousVisibility
        {
            get { return previousVisibility; }
            set
            {
                previousVisibility = value;
                NotifyPropertyChange("PreviousVisibility");
            }
        }

        public Visibility NextVisibility
        {
            get { return nextVisibility; }
            set
            {
                nextVisibility = value;
                NotifyPropertyChange("NextVisibility");
            }
        }

        public Boolean CancelIsEnabled
        {
            get { return cancelIsEnabled; }
            set
            {
                cancelIsEnabled = value;
                NotifyPropertyChange("CancelIsEnabled");
            }
        }

        public Boolean FinishIsEnabled
        {
            get { return finishIsEnabled; }
            set
            {
                finishIsEnabled = value;
                NotifyPropertyChange("FinishIsEnabled");
            }
        }

        public Boolean PreviousIsEnabled
        {
            get { return previousIsEnabled; }
            set
            {
                previousIsEnabled = value;
                NotifyPropertyChange("PreviousIsEnabled");
            }
        }

        public Boolean NextIsEnabled
        {
            get { return nextIsEnabled; }
            set
            {
                nextIsEnabled = value;
                NotifyPropertyChange("NextIsEnabled");
            }
        }

        public virtual string NextContent
        {
            get { return nextContent; }
            set
            {
                nextContent = value;
                NotifyPropertyChange("NextContent");
            }
        }

        public virtual string CancelContent
        {
            get { return cancelContent; }
            set
            {
                cancelContent = value;
                NotifyPropertyChange("CancelContent");
            }
        }

        /// <summary>
        /// Not raised within this class; Unload clears its subscribers.
        /// </summary>
        public event EventHandler<StepEventArgs> GoToStep;

        /// <summary>
        /// The order matters: both buttons are disabled first, then the initialize handler
        /// re-enables Previous, leaving Next off until the password box gets focus.
        /// </summary>
        public void Load()
        {
            WLogger.AMLogEnter("Load()");
            CancelVisibility = Visibility.Collapsed;
            FinishVisibility = Visibility.Collapsed;
            PreviousVisibility = Visibility.Visible;
            NextVisibility = Visibility.Visible;

            CancelContent = WaveLocalizationHelper.GetLocalizedStringResource("wizard_cancel_button");
            NextContent = WaveLocalizationHelper.GetLocalizedStringResource("wizard_next_button");

            PreviousIsEnabled = false;
            NextIsEnabled = false;

            InitializeEvent(this, EventArgs.Empty);
            WLogger.AMLogExit("Load()");
        }

        /// <summary>
        /// Clearing ThrowError and GoToStep drops the host's handlers, so the host has to subscribe
        /// again before the next Load.
        /// </summary>
        public void Unload()
        {
            WLogger.AMLogEnter("Unload()");
            ThrowError = null;
            GoToStep = null;

            WinVerifyDataInputTimeout.Stop();
            CFramework.Instance.bDetachClientOnPrev = false;

            this.WinPassword.Clear();
            // Restores the entry prompt that WinPassword_Changed removes on the first keystroke.
            this.WinPassword.ToolTip = WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_verify_password_enter");

            this.VerifyWaitMsg.Visibility = Visibility.Hidden;
            WLogger.AMLogExit("Unload()");
        }

        /// <summary>
        /// This step is always included in the wizard.
        /// </summary>
        public bool ShouldShow()
        {
            return true;
        }

        /// <summary>
        /// Stops the timeout first so it cannot fire during the blocking verification; the return
        /// value tells the wizard whether the step finished.
        /// </summary>
        public bool OnNextButtonClick()
        {
            WLogger.AMLogEnter("OnNextButtonClick()");
            WinVerifyDataInputTimeout.Stop();
            bool bIsFinishingTask = false;

            if (DisplayVerifyMsgEvent != null)
            {
                DisplayVerifyMsgEvent(this, EventArgs.Empty);
                // Unsubscribing means later Next clicks in the same visit skip the message, since
                // the event is then null.
                DisplayVerifyMsgEvent -= new EventHandler(DisplayVerifyMsg);
            }

            bIsFinishingTask = VerifyIdentify();
            WLogger.AMLogExit("OnNextButtonClick()");
            return bIsFinishingTask;
        }

        #endregion
    }
}
