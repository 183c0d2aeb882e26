/*
 * Runs a wizard page that creates a Windows password for a user who has none, shown only when
 * local security policy limits blank-password use. The constructor builds the XAML, subscribes the
 * loaded handler and calls Load, which sets the wizard button properties and raises the init
 * event; that clears both password boxes, focuses the first and starts an input timeout. Each edit
 * in either box restarts the timeout and enables Save only when both boxes hold the same non-empty
 * text. Next stops the timeout and creates the password through WindowsController, storing it in
 * CFramework on success. Unload stops the timeout.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Wave.Library;
using Microsoft.Win32;

namespace Wave.UI {

    public partial class EnrollerWindowsCreate : UserControl, IWaveEnrollmentWizardDialog, IWaveDataInputTimeoutWizardDialog, IWaveWizardDialog, INotifyPropertyChanged {
        /// <summary>
        /// Raised once, at the end of Load. The constructor subscribes EnrollerWindowsCreate_Loaded
        /// before calling Load, so the handler runs synchronously during construction; without the
        /// subscription, invoking the delegate in Load would throw a NullReferenceException.
        /// </summary>
        private EventHandler InitializeEvent;

        private DoubleAnimation fadeIn = new DoubleAnimation(
                                       1, new Duration(TimeSpan.FromMilliseconds(350.0)));
        /// <summary>
        /// Stays null until EnrollerWindowsCreate_Loaded creates it, which is why Unload and both
        /// OnNextButtonClick overloads check it for null before stopping it.
        /// </summary>
        private DataInputTimeout WindowsPwdCreateDataInputTimeout;

        public EnrollerWindowsCreate() {
            // Must run first so the password boxes exist before Load's init handler clears and
            // focuses them.
            this.InitializeComponent();
            this.InitializeEvent += new EventHandler(EnrollerWindowsCreate_Loaded);
            this.Load();
        }

        #region IWaveEnrollmentWizardDialog Members

        public void ProcessTaskReturnCode(bool bIsTaskCompleted, int dReturnCode) {
            // nothing to do
        }
        #endregion IWaveEnrollmentWizardDialog Members

        #region IWaveDataInputTimeoutWizardDialog Members

        /// <summary>
        /// Interface callback for the data-input timeout; it only shows a localized message and
        /// leaves the boxes and button state unchanged.
        /// </summary>
        public void OnDataInputTimeout() {
            MessageBox.Show(WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_data_input_timeout"));
        }
        #endregion IWaveDataInputTimeoutWizardDialog Members

        #region private helpers

        /// <summary>
        /// Returns true only when CreateWindowsPassword reports 0. On failure it logs, shows a
        /// localized error and returns false.
        /// </summary>
        private bool DoCreateWindowsPassword() {
            WLogger.AMLogEnter("DoCreateWindowsPassword()");
            bool bIsCompleted = false;

            uint dRetCode = this.CreateWindowsPassword();
            if (dRetCode == 0) {
                bIsCompleted = true;
                // Reading the second box is enough, since Save is enabled only while both boxes
                // match.
                CFramework.Instance.sWindowsPassword = this.EnterWinPassword2.Password;
                // Policies 0, 2 and 5 only keep the stored password; any other value, for example
                // 3, also passes it to XUEWCode.OnCreatePasswordDoneSuccess.
                switch (Policy.Instance.GetLoginPolicy()) {
                    case 0:
                    case 2:
                    case 5:
                        break;
                    default:
                        WLogger.AMLogInfo("BIO is sufficent to login or a contactless card is enrolled for the user.");
                        XUEWCode.OnCreatePasswordDoneSuccess(CFramework.Instance.sWindowsPassword);
                        break;
                }
            } else {
                WLogger.AMLogError("Failed to create windows password.");
                MessageBox.Show(EnrollmentReferenceTable.Instance.GetCombString("fingerprint_enroller_create_Windows_password_error"));
            }

            WLogger.AMLogExit("DoCreateWindowsPassword()");
            return bIsCompleted;
        }

        /// <summary>
        /// Turns the boolean from WindowsController into a status code, 0 on success and 1
        /// otherwise, which DoCreateWindowsPassword compares with 0.
        /// </summary>
        public uint CreateWindowsPassword() {
            WLogger.AMLogEnter("CreateWinPassword()");
            uint dRet = 1;
            if (WindowsController.CreateWindowsPassword(this.EnterWinPassword2.Password)) {
                WLogger.AMLogInfo("Successfully create windows password");
                dRet = 0;
            }
            WLogger.AMLogExit("CreateWinPassword()");
            return dRet;
        }
        #endregion private helpers

        # region UI

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name so bindings to the wizard button properties
        /// refresh; with no subscribers it does nothing.
        /// </summary>
        private void NotifyPropertyChange(string property) {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Backing fields and properties for the wizard buttons; each setter stores the value, then
        /// notifies under the property's exact name, so a mismatched string would leave its binding
        /// stale.
        /// </summary>
        private Visibility cancelVisibility;
        public Visibility CancelVisibility {
            get { return this.cancelVisibility; }
            set {
                this.cancelVisibility = value;
                NotifyPropertyChange("CancelVisibility");
            }
        }

        private Visibility finishVisibility;
        public Visibility FinishVisibility {
            get { return this.finishVisibility; }
            set {
                this.finishVisibility = value;
                NotifyPropertyChange("FinishVisibility");
            }
        }

        private Visibility previousVisibility;
        public Visibility PreviousVisibility {
            get { return this.previousVisibility; }
            set {
                this.previousVisibility = value;
                NotifyPropertyChange("PreviousVisibility");
            }
        }

        private Visibility nextVisibility;
        public Visibility NextVisibility {
            get { return this.nextVisibility; }
            set {
                this.nextVisibility = value;
                NotifyPropertyChange("NextVisibility");
            }
        }

        private bool cancelIsEnabled;
        public bool CancelIsEnabled {
            get { return this.cancelIsEnabled; }
            set {
                this.cancelIsEnabled = value;
                NotifyPropertyChange("CancelIsEnabled");
            }
        }

        private bool finishIsEnabled;
        public bool FinishIsEnabled {
            get { return this.finishIsEnabled; }
            set {
                this.finishIsEnabled = value;
                NotifyPropertyChange("FinishIsEnabled");
            }
        }

        private bool previousIsEnabled;
        public bool PreviousIsEnabled {
            get { return this.previousIsEnabled; }
            set {
                this.previousIsEnabled = value;
                NotifyPropertyChange("PreviousIsEnabled");
            }
        }

        private bool nextIsEnabled;
        public bool NextIsEnabled {
            get { return this.nextIsEnabled; }
            set {
                this.nextIsEnabled = value;
                NotifyPropertyChange("NextIsEnabled");
            }
        }

        /// <summary>
        /// Both state helpers set this to the same localized Save label, so only NextIsEnabled
        /// distinguishes the two states.
        /// </summary>
        private string nextContent;
        public virtual string NextContent {
            get { return this.nextContent; }
            set {
                this.nextContent = value;
                NotifyPropertyChange("NextContent");
            }
        }

        private string cancelContent;
        public virtual string CancelContent {
            get { return this.cancelContent; }
            set {
                this.cancelContent = value;
                NotifyPropertyChange("CancelContent");
            }
        }

        # endregion UI

        # region initialization

        public void Load() {
            WLogger.AMLogEnter("Load()");

            // Cancel and Finish start hidden, while Previous and Next start visible, with Previous
            // enabled.
            this.CancelVisibility = Visibility.Collapsed;
            this.FinishVisibility = Visibility.Collapsed;
            this.PreviousVisibility = Visibility.Visible;
            this.NextVisibility = Visibility.Visible;
            // The Cancel label is set even though the button starts collapsed, so it is ready if
            // the visibility changes.
            this.CancelContent = WaveLocalizationHelper.GetLocalizedStringResource("wizard_cancel_button");

            this.PreviousIsEnabled = true;
            // Save starts disabled because both boxes are empty until the user types.
            this.SetStateForInitCreateWinPWD();

            // Runs the init handler synchronously, so the boxes are reset and the timeout is
            // running when Load returns.
            this.InitializeEvent(this, EventArgs.Empty);
            WLogger.AMLogExit("Load()");
        }

        /// <summary>
        /// Clears the boxes before starting the timeout, so no earlier text counts as input.
        /// </summary>
        private void EnrollerWindowsCreate_Loaded(object sender, EventArgs e) {
            WLogger.AMLogEnter("EnrollerWindowsCreate_Loaded()");
            this.ResetPasswordEntries();
            EnrollmentUtils.DelayedFocus(this.EnterWinPassword);
            this.WindowsPwdCreateDataInputTimeout = new DataInputTimeout(this);
            this.WindowsPwdCreateDataInputTimeout.Start();
            WLogger.AMLogExit("EnrollerWindowsCreate_Loaded()");
        }

        /// <summary>
        /// Clears both boxes and sets localized hint tooltips; each change handler removes its
        /// box's tooltip on the first edit.
        /// </summary>
        private void ResetPasswordEntries() {
            this.EnterWinPassword.Clear();
            this.EnterWinPassword.ToolTip = WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_enter_new_Windows_password");
            this.EnterWinPassword2.Clear();
            this.EnterWinPassword2.ToolTip = WaveLocalizationHelper.GetLocalizedStringResource("owner_password_renter");
        }

        private void SetStateForInitCreateWinPWD() {
            this.NextIsEnabled = false;
            this.NextContent = WaveLocalizationHelper.GetLocalizedStringResource("global_button_save");
        }

        private void SetStateForReadyCreateWindowsPWD() {
            this.NextIsEnabled = true;
            this.NextContent = WaveLocalizationHelper.GetLocalizedStringResource("global_button_save");
        }

        /// <summary>
        /// Enables or disables both password boxes together.
        /// </summary>
        private void SetPasswordFieldState(bool bEnabled) {
            this.EnterWinPassword.IsEnabled = bEnabled;
            this.EnterWinPassword2.IsEnabled = bEnabled;
        }

        /// <summary>
        /// Stops the timeout so it cannot raise OnDataInputTimeout after the page is left; this
        /// also works if the timeout was never created.
        /// </summary>
        public void Unload() {
            WLogger.AMLogEnter("Unload()");
            if (this.WindowsPwdCreateDataInputTimeout != null)
            {
                this.WindowsPwdCreateDataInputTimeout.Stop();
            }
            WLogger.AMLogExit("Unload()");
        }

        /// <summary>
        /// Reads LimitBlankPasswordUse from HKLM\SYSTEM\CurrentControlSet\Control\Lsa and returns
        /// true only when it converts to exactly 1. A missing key, a missing value, a non-numeric
        /// value or an access error all leave the default 0, giving false. Example: 1 gives true; 0
        /// or 2 gives false.
        /// </summary>
        private bool IsLimitBlankPasswordUseEnabled() {
            int dLimitBlankPasswordUse = 0;
            try {
                RegistryKey key = Registry.LocalMachine;
                key = key.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Lsa");
                object valueObject = key.GetValue("LimitBlankPasswordUse");
                key.Close();
                if (valueObject != null) {
                    dLimitBlankPasswordUse = Convert.ToInt32(valueObject);
                    WLogger.AMLogInfo("dLimitBlankPasswordUse {0}", dLimitBlankPasswordUse);
                }
            } catch {
                // swallow exceptions and return default value
            }
            return 1 == dLimitBlankPasswordUse;
        }
        #endregion initialization

        #region private state machine helpers

        /// <summary>
        /// True only when blank-password use is limited and no Windows password is set yet. For
        /// example, LimitBlankPasswordUse 1 with no password shows the page, while a value of 0
        /// hides it.
        /// </summary>
        public bool ShouldShow() {
            WLogger.AMLogInfo("ShouldShow()");
            bool bShow = this.IsLimitBlankPasswordUseEnabled()
                         && !WindowsController.IsWindowsPasswordSet();
            return bShow;
        }

        /// <summary>
        /// Stops the timeout first so its message cannot appear while the password is being
        /// created; returns DoCreateWindowsPassword's result, false when creation failed.
        /// </summary>
        public bool OnNextButtonClick() {
            WLogger.AMLogEnter("OnNextButtonClick()");
            if (this.WindowsPwdCreateDataInputTimeout != null) {
                this.WindowsPwdCreateDataInputTimeout.Stop();
            }
            bool bRst = true;
            bRst = this.DoCreateWindowsPassword();

            WLogger.AMLogExit("OnNextButtonClick()");
            return bRst;
        }

        /// <summary>
        /// Behaves the same as the parameterless overload; wizardContent is neither read nor
        /// changed.
        /// </summary>
        public bool OnNextButtonClick(ref ContentControl wizardContent) {
            WLogger.AMLogEnter("OnNextButtonClick()");
            if (this.WindowsPwdCreateDataInputTimeout != null) {
                this.WindowsPwdCreateDataInputTimeout.Stop();
            }
            bool bRst = true;
            bRst = this.DoCreateWindowsPassword();

            WLogger.AMLogExit("OnNextButtonClick()");
            return bRst;
        }

        #endregion private state machine helpers

        # region private state machine methods

        /// <summary>
        /// Re-enables both boxes and enables Save only when the first box is non-empty and equals
        /// the second, using a case-sensitive ordinal comparison. Example: "abc"/"abc" enables;
        /// ""/"" or "abc"/"abC" disables.
        /// </summary>
        private void SetStateOfCreatingWinPWD() {
            this.SetPasswordFieldState(true);
            if (EnterWinPassword.Password.Length > 0
                && EnterWinPassword.Password.Equals(this.EnterWinPassword2.Password)) {
                this.SetStateForReadyCreateWindowsPWD();
            } else {
                this.SetStateForInitCreateWinPWD();
            }
        }

        # endregion private state machine methods

        #region private event handlers

        /// <summary>
        /// Each edit restarts the timeout, drops the hint tooltip and re-evaluates the Save state.
        /// </summary>
        private void EnterWindowsPassword_Changed(object sender, RoutedEventArgs e) {
            this.WindowsPwdCreateDataInputTimeout.Restart();
            if (EnterWinPassword.ToolTip != null) {
                EnterWinPassword.ToolTip = null;
            }
            this.SetStateOfCreatingWinPWD();
        }

        /// <summary>
        /// Mirrors the first box's handler, so an edit in either box triggers the same match check.
        /// </summary>
        private void EnterWindowsPassword2_Changed(object sender, RoutedEventArgs e) {
            this.WindowsPwdCreateDataInputTimeout.Restart();
            if (EnterWinPassword2.ToolTip != null)
            {
                EnterWinPassword2.ToolTip = null;
            }
            this.SetStateOfCreatingWinPWD();
        }

        /// <summary>
        /// Only restarts the timeout, keeping it from firing while the user is active in whichever
        /// control raises this.
        /// </summary>
        private void RestartTimeout(object sender, RoutedEventArgs e) {
            this.WindowsPwdCreateDataInputTimeout.Restart();
        }
        #endregion private event handlers
    }
}
