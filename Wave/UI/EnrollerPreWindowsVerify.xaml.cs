/*
 * Runs a wizard step that asks for the system password, or the admin password when Passwords
 * reports one is needed, and checks it before pre-boot enrollment. Load resets the buttons and the
 * hint text, then raises InitializeEvent, which sets up the retry counter and the input timeout.
 * Next stops the timeout, copies the typed password and starts a worker thread that calls
 * Preboot.VerifySystemPassword while a wait popup is shown. The thread passes its result code to
 * StopWaitPopup, and ProcessTaskReturnCode sends a code to HandleVerifyResult, which sets
 * bVerified and keeps the password in CFramework. While the password box has keyboard focus, a
 * window hook filters key messages by scan code, and the layout is switched to US English if
 * needed.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Threading;

using Wave.Library;

namespace Wave.UI
{
    /// <summary>
    /// Interaction logic for EnrollerPreWindowsVerify.xaml
    /// </summary>
    public partial class EnrollerPreWindowsVerify : UserControl, IWaveEnrollmentWizardDialog, IWaveDataInputTimeoutWizardDialog, System.ComponentModel.INotifyPropertyChanged
    {
        DoubleAnimation fadeIn = new DoubleAnimation(1.0, new Duration(TimeSpan.FromMilliseconds(350)));
        /// <summary>
        /// Counts failed checks: InitMaxRetry runs on each load, HandleVerifyResult raises the
        /// count on a failure and resets it on success.
        /// </summary>
        AuthenticationRetry SysPwdAuthRetry = new AuthenticationRetry();
        /// <summary>
        /// Built once with the localized wait text; StartPreWinVerifyTask shows it on the UI thread
        /// and the worker thread closes it by passing its result code to StopWaitPopup.
        /// </summary>
        WaitModalPopupManager PreWinVerifyWaitPopupManager = new WaitModalPopupManager(WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_verify_identity_wait"));
        /// <summary>
        /// Holds EnrollerPreWindowsVerify_Loaded and is raised at the end of Load, so that setup
        /// runs each time the wizard loads this step, not on the WPF Loaded event.
        /// </summary>
        private EventHandler InitializeEvent;
        /// <summary>
        /// Created anew in each setup run; Unload and both Next handlers stop it, and each password
        /// edit restarts it.
        /// </summary>
        DataInputTimeout SysPwdVerifyDataInputTimeout;
        /// <summary>
        /// Set to false in Load and to true only by a successful HandleVerifyResult; the Next
        /// handlers return it.
        /// </summary>
        bool bVerified;
        /// <summary>
        /// Copy of the password box taken on the UI thread, so the worker thread reads this string
        /// instead of the WPF control.
        /// </summary>
        string TypedSystemPassword;
        /// <summary>
        /// Read in Load; it picks the tooltip and the hint controls shown, and the failure code the
        /// worker thread reports by default.
        /// </summary>
        bool bIsAdminRequiredForEnrollment;

        public EnrollerPreWindowsVerify()
        {
            InitializeComponent();
            InitializeEvent += new EventHandler(this.EnrollerPreWindowsVerify_Loaded);
            SysPassword.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(this.SysPassword_GotKeyboardFocus);
            SysPassword.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.SysPassword_LostKeyboardFocus);
            // Captured once here, so LoadPreviousLayout goes back to the layout that was active
            // when the control was built, not the one active when focus arrived.
            prevLayout = GetCurrentLayoutName();
        }

        /// <summary>
        /// Undoes GotKeyboardFocus: restores the saved layout and removes the key hook from the
        /// window.
        /// </summary>
        private void SysPassword_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            LoadPreviousLayout();
            HwndSrc.RemoveHook(HwndMsgHook);
        }

        private void SysPassword_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The window handle is looked up again on each focus, and a new hook delegate is kept
            // in HwndMsgHook so that LostKeyboardFocus removes this same delegate.
            HwndSrc = HwndSource.FromHwnd(new WindowInteropHelper(Window.GetWindow(this)).Handle);
            HwndMsgHook = new HwndSourceHook(WndProc);
            HwndSrc.AddHook(HwndMsgHook);

            // The layout is switched only when the active language is not 1033; if loading US
            // English fails, the step hides Next and shows an enabled Finish button.
            if (!isLayoutEnglish())
            {
                if (!LoadEnglishLayout())
                {
                    MessageBox.Show(WaveLocalizationHelper.GetLocalizedStringResource("password_modifier_eng_keyboard_load_error"));
                    NextVisibility = Visibility.Collapsed;
                    FinishVisibility = Visibility.Visible;
                    FinishIsEnabled = true;
                }
            }
        }

        private void EnrollerPreWindowsVerify_Loaded(object sender, EventArgs e)
        {
            WLogger.AMLogEnter("EnrollerPreWindowsVerify_Loaded()");
            // Order matters: the retry limit and a fresh timeout are set up before focus moves to
            // the box, and PreviousIsEnabled here overrides the false set earlier in Load.
            SysPwdAuthRetry.InitMaxRetry();
            SysPwdVerifyDataInputTimeout = new DataInputTimeout(this);
            SysPwdVerifyDataInputTimeout.Start();
            PreviousIsEnabled = true;
            EnrollmentUtils.DelayedFocus(SysPassword);
            WLogger.AMLogExit("EnrollerPreWindowsVerify_Loaded()");
        }

        protected virtual void SysPassword_Changed(object sender, RoutedEventArgs e)
        {
            WLogger.AMLogEnter("SysPassword_Changed()");
            // Any edit, including a deletion, restarts the input timeout.
            SysPwdVerifyDataInputTimeout.Restart(); // Restart Timer
            // Next is enabled only for a non-empty entry: typing "a" gives length 1 and enables
            // it, and deleting back to empty disables it again.
            NextIsEnabled = (SysPassword.Password.Length > 0);
			// The hint tooltip set by Load is dropped at the first edit and is not set again until
			// the next Load.
			if (SysPassword.ToolTip != null) {
				SysPassword.ToolTip = null;
			}
            WLogger.AMLogExit("SysPassword_Changed()");
        }

        protected virtual void SysPassword_Focused(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// bIsTaskCompleted is not read; only the return code decides the result.
        /// </summary>
        public void ProcessTaskReturnCode(bool bIsTaskCompleted, int dReturnCode)
        {
            WLogger.AMLogEnter("ProcessTaskReturnCode()");
            HandleVerifyResult(dReturnCode);
            WLogger.AMLogExit("ProcessTaskReturnCode()");
        }

        /// <summary>
        /// Only shows a message; the buttons and the password box are left as they are.
        /// </summary>
        public void OnDataInputTimeout()
        {
            MessageBox.Show(WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_data_input_timeout"));
        }
        #region Localization

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChange(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Each property below stores its value and raises PropertyChanged with its own name, so
        /// any binding on it is refreshed.
        /// </summary>
        Visibility cancelVisibility;
        public Visibility CancelVisibility
        {
            get
            {
                return cancelVisibility;
            }
            set
            {
                cancelVisibility = value;
                NotifyPropertyChange("CancelVisibility");
            }
        }

        Visibility finishVisibility;
        public Visibility FinishVisibility
        {
            get
            {
                return finishVisibility;
            }
            set
            {
                finishVisibility = value;
                NotifyPropertyChange("FinishVisibility");
            }
        }

        Visibility previousVisibility;
        public Visibility PreviousVisibility
        {
            get
            {
                return previousVisibility;
            }
            set
            {
                previousVisibility = value;
                NotifyPropertyChange("PreviousVisibility");
            }
        }

        Visibility nextVisibility;
        public Visibility NextVisibility
        {
            get
            {
                return nextVisibility;
            }
            set
            {
                nextVisibility = value;
                NotifyPropertyChange("NextVisibility");
            }
        }

        bool cancelIsEnabled;
        public bool CancelIsEnabled
        {
            get
            {
                return cancelIsEnabled;
            }
            set
            {
                cancelIsEnabled = value;
                NotifyPropertyChange("CancelIsEnabled");
            }
        }

        bool finishIsEnabled;
        public bool FinishIsEnabled
        {
            get
            {
                return finishIsEnabled;
            }
            set
            {
                finishIsEnabled = value;
                NotifyPropertyChange("FinishIsEnabled");
            }
        }

        bool previousIsEnabled;
        public bool PreviousIsEnabled
        {
            get
            {
                return previousIsEnabled;
            }
            set
            {
                previousIsEnabled = value;
                NotifyPropertyChange("PreviousIsEnabled");
            }
        }

        bool nextIsEnabled;
        public bool NextIsEnabled
        {
            get
            {
                return nextIsEnabled;
            }
            set
            {
                nextIsEnabled = value;
                NotifyPropertyChange("NextIsEnabled");
            }
        }

        string nextContent;
        public virtual string NextContent
        {
            get
            {
                return nextContent;
            }
            set
            {
                nextContent = value;
                NotifyPropertyChange("NextContent");
            }
        }
        string cancelContent;
        public virtual string CancelContent
        {
            get
            {
                return cancelContent;
            }
            set
            {
                cancelContent = value;
                NotifyPropertyChange("CancelContent");
            }
        }
        #endregion
        #endregion

        #region IWaveEnrollmentWizardDialog

        #region Methods
        /// <summary>
        /// Resets the step on every load: both wizard buttons start hidden or disabled, and
        /// verification is cleared before the setup handler runs.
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
            bVerified = false;
            bIsAdminRequiredForEnrollment = Passwords.Instance.IsAdminRequiredForEnrollment();
            // The admin case hides the subtitle text and image and shows the BIOS password text;
            // the other case does the reverse. Each case sets its own tooltip.
            if (bIsAdminRequiredForEnrollment == true)
            {
                WLogger.AMLogInfo("Admin password is required for Pre-boot enrollment.");
                SubTitleTxt.Visibility = Visibility.Collapsed;
                SubTitleImg.Visibility = Visibility.Collapsed;
				SysPassword.ToolTip = WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_enter_admin_password");
                BIOSPasswordTxt.Visibility = Visibility.Visible;
            }
            else
            {
                WLogger.AMLogInfo("Admin password is NOT required for Pre-boot enrollment.");
                SubTitleTxt.Visibility = Visibility.Visible;
                SubTitleImg.Visibility = Visibility.Visible;
				SysPassword.ToolTip = WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_verify_sys_password_enter");
                BIOSPasswordTxt.Visibility = Visibility.Collapsed;
            }

            // Raised last, so the setup handler sees the button state above and can override it.
            InitializeEvent(this, EventArgs.Empty);
            WLogger.AMLogExit("Load()");
        }

        public void Unload()
        {
            WLogger.AMLogEnter("Unload()");
            // Stops the timeout and empties the box; the copy already stored in
            // CFramework.Instance.sSystemPassword is not cleared here.
            SysPwdVerifyDataInputTimeout.Stop();
            SysPassword.Clear();
            WLogger.AMLogExit("Unload()");
        }

        /// <summary>
        /// The step is shown only when Preboot reports that a system password is set; otherwise the
        /// wizard can skip it.
        /// </summary>
        public bool ShouldShow()
        {
            bool bShow = false;

            WLogger.AMLogEnter("ShouldShow()");
            // Bypass this step if Preboot Authentication is not enrolled.
            // --> User doesn't have to provide System Password verification in PBA is not involved.
            bShow = Preboot.Instance.IsSystemPasswordSet();
            WLogger.AMLogExit("ShouldShow()");

            return bShow;
        }

        /// <summary>
        /// Returns bVerified as it stands when StartPreWinVerifyTask returns, and sets
        /// bCompletePBAEnrollment whether or not the check passed.
        /// </summary>
        public bool OnNextButtonClick()
        {
            WLogger.AMLogEnter("OnNextButtonClick()");

            SysPwdVerifyDataInputTimeout.Stop();
            WLogger.AMLogInfo("Start task - PreWindowsVerification");
            // Start PreWindows verification
            StartPreWinVerifyTask();

            CFramework.Instance.bCompletePBAEnrollment = true;
            WLogger.AMLogExit("OnNextButtonClick()");
            return bVerified;
        }

        /// <summary>
        /// Does the same as the overload above; wizardContent is neither read nor changed.
        /// </summary>
        public bool OnNextButtonClick(ref System.Windows.Controls.ContentControl wizardContent)
        {
            WLogger.AMLogEnter("OnNextButtonClick()");

            SysPwdVerifyDataInputTimeout.Stop();
            WLogger.AMLogInfo("Start task - PreWindowsVerification");
            // Start PreWindows verification
            StartPreWinVerifyTask();

            CFramework.Instance.bCompletePBAEnrollment = true;
            WLogger.AMLogExit("OnNextButtonClick()");
            return bVerified;
        }

        /// <summary>
        /// Runs on the worker thread. It starts from a failure code chosen by
        /// bIsAdminRequiredForEnrollment and switches to MAI_T_OK only when VerifySystemPassword
        /// returns true. For example, with the admin flag set and a false result, the admin failure
        /// code is reported.
        /// </summary>
        private void DoSysPWDVerificationThread()
        {
            uint dReturnCode = 0;

            if (bIsAdminRequiredForEnrollment)
            {
                dReturnCode = (uint)NpStatus.ENROLLER_RC_ADMIN_PASSWORD_VERIFICATION_FAIL;
            }
            else
            {
                dReturnCode = (uint)NpStatus.ENROLLER_RC_SYS_PASSWORD_VERIFICATION_FAIL;
            }

            WLogger.AMLogInfo("Set Default return code: {0}", dReturnCode.ToString());

            try
            {
                // Uses a new Preboot object here, while ShouldShow uses Preboot.Instance.
                Preboot prebootObj = new Preboot();
                if (prebootObj.VerifySystemPassword(TypedSystemPassword))
                {
                    WLogger.AMLogInfo("Successfully verify system/admin password. Set Return code to 0.");
                    dReturnCode = (uint)NpStatus.MAI_T_OK;
                }

            }
            catch (Exception ex)
            {
                WLogger.AMLogError("Catch exceptions: " + ex.Message + ex.StackTrace);
                // keep dReturnCode as the default failure code
            }

            // The uint code is cast to int, which is the type StopWaitPopup and HandleVerifyResult
            // take.
            PreWinVerifyWaitPopupManager.StopWaitPopup(true, (int)dReturnCode);
        }

        private void StartPreWinVerifyTask()
        {
            // The snapshot is taken before the thread starts, so the thread reads a fixed string
            // even if the box changes later.
            TypedSystemPassword = SysPassword.Password;
            WLogger.AMLogInfo("Start Sys PWD Verification Thread");
            Thread sysPWDVerificationThread = new Thread(DoSysPWDVerificationThread);
            sysPWDVerificationThread.Start();
            PreWinVerifyWaitPopupManager.StartWaitPopup(this, LayoutGrid.Children);
        }

        private void HandleVerifyResult(int dRet)
        {
            WLogger.AMLogEnter("HandleVerifyResult()");

            // On a failure, the retry count decides the message: the too-many-attempts text once
            // the limit is reached, otherwise the text EnrollmentUtils maps from the code.
            if (dRet != (int)NpStatus.MAI_T_OK)
            {
                WLogger.AMLogError("Failed to verify system password with error: {0}", dRet.ToString());
                SysPwdAuthRetry.IncreaseCounter();
                if (SysPwdAuthRetry.ReachMaxRetry())
                {
                    WLogger.AMLogError("Reach Maximun Retry.");
                    MessageBox.Show(EnrollmentReferenceTable.Instance.GetCombString("fingerprint_enroller_too_many_auth_attempts"));
                }
                else
                {
                    MessageBox.Show(EnrollmentUtils.ConvertVerifyErrorToString((uint)dRet));
                }
            }
            else
            {
                bVerified = true;
                SysPwdAuthRetry.Reset();
                // Stores the current contents of the password box, not the TypedSystemPassword
                // snapshot the thread checked.
                CFramework.Instance.sSystemPassword = SysPassword.Password;
            }

            WLogger.AMLogExit("HandleVerifyResult()");
        }

        #region ByPassing Korean Input
        /// <summary>
        /// Win32 keyboard-layout calls from user32.dll, used to force US English while the password
        /// is typed and to restore the previous layout afterwards.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        extern static IntPtr LoadKeyboardLayout(string pwszKLID, uint Flags);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern long GetKeyboardLayoutName(System.Text.StringBuilder pwszKLID);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern long GetKeyboardLayout(uint idThread);

        private const uint KLF_ACTIVATE = 1;  //activate the layout
        private const uint KLF_REPLACELANG = 0x00000010;//replace the current language with the language associated with the new keyboard layout.
        private const uint KLF_SETFORPROCESS = 0x00000100; //Changes the layout for the entire process

        /// <summary>
        /// Keyboard layout identifier string for US English, passed to LoadKeyboardLayout.
        /// </summary>
        private const string LANG_EN_US = "00000409";
        /// <summary>
        /// Eight hex digits plus the terminating null character.
        /// </summary>
        private const int KL_NAMELENGTH = 9; // length of language identifiers

        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;

        /// <summary>
        /// Returns the active layout's identifier string, such as "00000409" for US English.
        /// </summary>
        private string GetCurrentLayoutName()
        {
            StringBuilder LayoutName = new StringBuilder(KL_NAMELENGTH);

            GetKeyboardLayoutName(LayoutName);
            return LayoutName.ToString();
        }
        /// <summary>
        /// Reports success when LoadKeyboardLayout returns a non-zero layout handle.
        /// </summary>
        public bool LoadEnglishLayout()
        {
            // try to switch to English
            if (LoadKeyboardLayout(LANG_EN_US, KLF_ACTIVATE | KLF_SETFORPROCESS | KLF_REPLACELANG) != IntPtr.Zero)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Reloads the layout captured in the constructor, with the same flags as
        /// LoadEnglishLayout.
        /// </summary>
        public bool LoadPreviousLayout()
        {
            // switch back to previous layout
            if (LoadKeyboardLayout(prevLayout, KLF_ACTIVATE | KLF_SETFORPROCESS | KLF_REPLACELANG) != IntPtr.Zero)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Reads the current thread's layout handle and keeps its low 16 bits, the language id. For
        /// example, 0x04090409 gives 0x409, which is 1033, so the result is true; 0x04120412 gives
        /// 0x412, so it is false.
        /// </summary>
        public bool isLayoutEnglish()
        {
            Trace.WriteLine("Enter isLayoutEnglish");
            Trace.WriteLine("GetCurrentLayoutName() = " + GetCurrentLayoutName());
            ulong hkl = (ulong)GetKeyboardLayout(0);
            uint lang = ((uint)hkl & 0xffff);
            Trace.WriteLine("GetKeyboardLayout hkl = " + hkl.ToString("X") + " lang = " + lang.ToString("X"));
            if (lang == 1033) // English
                return true;
            else
                return false;
        }

        /// <summary>
        /// Hook added while the password box has focus; only key-down and key-up messages are
        /// checked, and all other messages pass through.
        /// </summary>
        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_KEYDOWN || msg == WM_KEYUP)
            {
                int val = (int)(long)lParam;  // keydown = 256, keyup = 257, left shift 42 & 170 , right shift 54 & 182)
                // For key messages, lParam holds the scan code in bits 16 to 23 and the
                // extended-key flag in bit 24. For example, 0x001E0001 gives scan code 0x1E (30)
                // and ext false.
                int sc = val & 0x00ff0000;  //get scan code from bits 16 to 23
                sc = sc >> 16;
                bool ext = (((val >> 24) & 1) == 1);      // bit 24 indicates extended key

                // A key that Passwords rejects is marked handled, so WPF does not process it. The
                // beep plays only on key-down, once per press.
                if (!Passwords.Instance.ValidScanCode(sc, ext))
                {
                    if (msg == WM_KEYDOWN)
                        System.Media.SystemSounds.Beep.Play();
                    handled = true;
                }
            }

            return IntPtr.Zero;
        }
        /// <summary>
        /// Set in the constructor and read by LoadPreviousLayout.
        /// </summary>
        private string prevLayout;
        /// <summary>
        /// Set on each focus gain and removed from HwndSrc on focus loss.
        /// </summary>
        private HwndSourceHook HwndMsgHook;
        private HwndSource HwndSrc;
        #endregion
        #endregion

        #endregion
    }
}
