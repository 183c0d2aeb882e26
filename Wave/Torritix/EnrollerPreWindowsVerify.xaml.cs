/*
 * A wizard step that asks for the system password, or the admin password when enrollment requires
 * it, and verifies it on a worker thread while a wait popup covers the page. While the password
 * box has keyboard focus, a window message hook passes each key's scan code to
 * Passwords.Instance.ValidScanCode and drops keys it rejects, and the keyboard layout is switched
 * to US English; the layout captured at construction is restored when focus leaves. Load sets the
 * button state and raises InitializeEvent, which starts an input timeout that every password edit
 * restarts. Verification results, timeouts and too many failed attempts are reported to the wizard
 * through ThrowError, and OnNextButtonClick returns the bVerified flag.
 */
using System;
using System.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;


using Torritix.Library;
using Wave.Library;
using Wave.UI;

namespace Torritix
{
    /// <summary>
    /// Interaction logic for EnrollerPreWindowsVerify.xaml
    /// </summary>
    public partial class EnrollerPreWindowsVerify : UserControl, 
        IWaveEnrollmentWizardDialog,
        IWaveDataInputTimeoutWizardDialog,
        System.ComponentModel.INotifyPropertyChanged
    {
        //WPF fadeIn animation timeSpan
        private DoubleAnimation fadeIn = new DoubleAnimation(1.0, new Duration(TimeSpan.FromMilliseconds(350)));

        // initialize event
        private EventHandler InitializeEvent;

         // system password verify data input timeout
        Wave.Library.DataInputTimeout SysPwdVerifyDataInputTimeout;


        /// <summary>
        /// Counts failed verifications: HandleVerifyResult increments it on failure and resets it
        /// on success, and the Loaded handler sets its limit before any attempt.
        /// </summary>
        AuthenticationRetry SysPwdAuthRetry = new AuthenticationRetry();
        /// <summary>
        /// The UI thread shows this popup in StartPreWinVerifyTask, and the worker thread closes it
        /// with the verification return code.
        /// </summary>
        WaitModalPopupManager PreWinVerifyWaitPopupManager = new WaitModalPopupManager(WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_verify_identity_wait"));
        
        /// <summary>
        /// Cleared by Load, set only by a successful HandleVerifyResult, and read by
        /// OnNextButtonClick to decide whether the wizard may advance.
        /// </summary>
        bool bVerified = false;
        
        /// <summary>
        /// The UI thread copies the password here before starting the worker, because the worker
        /// must not touch the SysPassword control, which belongs to the UI thread.
        /// </summary>
        string TypedSystemPassword;
        /// <summary>
        /// Set in Load; it chooses the prompt and labels shown, and the default failure code used
        /// by the worker thread.
        /// </summary>
        bool bIsAdminRequiredForEnrollment = false;

        /// <summary>
        /// The layout name active when the control was constructed; LoadPreviousLayout reactivates
        /// it when the password box loses focus.
        /// </summary>
        string prevLayout;

        /// <summary>
        /// Kept as fields so that LostKeyboardFocus removes the same delegate from the same source
        /// that GotKeyboardFocus added.
        /// </summary>
        private HwndSourceHook HwndMsgHook;
        private HwndSource HwndSrc;

        // Define DLLImport for KeyboardLayout
        [DllImport("user32.dll")]
        static extern IntPtr LoadKeyboardLayout(string pwszKLID, 
            uint Flags);
        /// <summary>
        /// LoadPreviousLayout and LoadEnglishLayout combine all three flags: activate the layout,
        /// replace the one for its language, and apply it to the whole process rather than one
        /// thread.
        /// </summary>
        const uint KLF_ACTIVATE       = 0x00000001;
        const uint KLF_REPLACELANG    = 0x00000010;
        const uint KLF_SETFORPROCESS  = 0x00000100;
        /// <summary>
        /// Layout identifier string for US English; its low word 0x409 is the language id that
        /// isLayoutEnglish compares against.
        /// </summary>
        const string LANG_EN_US = "00000409";

        // Define DLLImport for GetKeyboardLayoutName()
        [DllImport("user32.dll")]
        static extern long GetKeyboardLayoutName
            (System.Text.StringBuilder pwszKLID);
        /// <summary>
        /// A layout name is eight hex digits, so the buffer holds eight characters plus the
        /// terminating null.
        /// </summary>
        const int KL_NAMELENGTH = 9; // size of buffer in characters

        /// <summary>
        /// Called with thread id 0, so it returns the layout handle of the calling thread;
        /// isLayoutEnglish keeps only the low 16 bits of the result.
        /// </summary>
        [DllImport("user32.dll")]
        static extern long GetKeyboardLayout(uint idThread);

        /// <summary>
        /// Win32 key press and key release message ids; WndProc filters only these two messages.
        /// </summary>
        const int WM_KEYDOWN = 0x0100;
        const int WM_KEYUP    = 0x0101;
        
 

        public EnrollerPreWindowsVerify()
        {
            // Wires handlers only; the page's Loaded logic runs when Load raises InitializeEvent,
            // not on the WPF Loaded event.
            InitializeComponent();

            InitializeEvent += new EventHandler(this.EnrollerPreWindowsVerify_Loaded);

            SysPassword.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.SysPassword_GotKeyboardFocus);

            SysPassword.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.SysPassword_LostKeyboardFocus);

            // Captured once, at construction, so every focus loss restores this same layout, even
            // if the user changed layouts afterwards.
            prevLayout = GetCurrentLayoutName();
        }
 
        void SysPassword_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Runs only after GotKeyboardFocus has set HwndSrc and HwndMsgHook, because focus must
            // be gained before it can be lost.
            LoadPreviousLayout();
            HwndSrc.RemoveHook(HwndMsgHook);
        }
 
        void SysPassword_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Finds the Win32 window hosting this control, so that WndProc sees raw key messages
            // before WPF turns them into text.
            HwndSrc = HwndSource.FromHwnd(new WindowInteropHelper(Window.GetWindow(this)).Handle);
            HwndMsgHook = new HwndSourceHook(WndProc);
            HwndSrc.AddHook(HwndMsgHook);
 
            if (false == isLayoutEnglish())
            {
                // If the English layout cannot be loaded, the user is told, and Next is swapped
                // for an enabled Finish so the wizard can end without a password being typed.
                if (false == LoadEnglishLayout())
                {
                    Wave.Library.GUI.MessageBoxEx.Show(WaveLocalizationHelper.GetLocalizedStringResource("password_modifier_eng_keyboard_load_error"), true);
                    this.NextVisibility = System.Windows.Visibility.Collapsed;
                    this.FinishVisibility = System.Windows.Visibility.Visible;
                    this.FinishIsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Handle when Load event triggered
        /// </summary>
        void EnrollerPreWindowsVerify_Loaded(object sender, EventArgs e)
        {
            WLogger.AMLogEnter("EnrollerPreWindowsVerify_Loaded()");
            // The retry limit is set here, before the timeout starts, so a fresh page always
            // begins with a full set of attempts.
            SysPwdAuthRetry.InitMaxRetry();

            // init system password verify data input timeout
            SysPwdVerifyDataInputTimeout = new Wave.Library.DataInputTimeout(this);
            // Runs from now until Next is clicked or the page unloads; every password edit
            // restarts it, and if it expires, OnDataInputTimeout sends the wizard back to the
            // first step.
            SysPwdVerifyDataInputTimeout.Start();
            // Load disabled Previous just before raising InitializeEvent, so after Load completes,
            // Previous ends up enabled.
            PreviousIsEnabled = true;

            //delay calling focus because IsVisible is true before the visual appears,
            //but we need Focus to occur after
            AnimationHelper.Delay(TimeSpan.FromMilliseconds(100),
                delegate
                {
                    //focus the password box
                    EnrollmentUtils.DelayedFocus(SysPassword);
                });

            WLogger.AMLogExit("EnrollerPreWindowsVerify_Loaded()");
        }      

        /// <summary>
        /// Trigger when system password changed
        /// </summary>
        protected virtual void SysPassword_Changed(object sender, RoutedEventArgs e)
        {
            WLogger.AMLogEnter("SysPassword_Changed()");
            // Each keystroke restarts the countdown, so the timeout only fires when the box sits
            // untouched.
            SysPwdVerifyDataInputTimeout.Restart();

            // Next follows whether the box is empty: typing one character enables it, and deleting
            // back to zero characters disables it again.
            NextIsEnabled = SysPassword.Password.Length > 0;
            // The prompt tooltip set in Load is removed on the first edit and is not restored.
            if (SysPassword.ToolTip != null)
            {
                SysPassword.ToolTip = null;
            }

            WLogger.AMLogExit("SysPassword_Changed()");
        }

        /// <summary>
        /// Trigger when system password focused
        /// </summary>
        protected virtual void SysPassword_Focused(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Process return code from modal popup after waiting for async task.
        /// </summary>
        public void ProcessTaskReturnCode(bool bIsTaskCompleted, int dReturnCode)
        {
            WLogger.AMLogEnter("ProcessTaskReturnCode()");

            // The return code is a WIZARD_ERROR_CODE value produced by DoSysPWDVerificationThread
            // and passed through the wait popup manager.
            this.HandleVerifyResult(dReturnCode);

            WLogger.AMLogExit("ProcessTaskReturnCode()");
        }

        public void OnDataInputTimeout()
        {
            // timeout, close the wizard.
            if (ThrowError != null)
            {
                // This error has no attempt counting; the wizard simply restarts from its first
                // step.
                ThrowError(this, new Torritix.Library.ErrorEventArgs()
                {
                    Message = WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_data_input_timeout"),
                    NextOperation = Library.ErrorEventArgs.OPERATION.BACK_TO_FIRST_STEP
                });
            }
        }

        #region EnrollmentWizard IWaveWizardDialog

        /// <summary>
        /// Event handler for errors raised by this step
        /// </summary>
        public event EventHandler<Torritix.Library.ErrorEventArgs> ThrowError;

        /// <summary>
        /// Event handler for moving to another step
        /// </summary>
        public event EventHandler<StepEventArgs> GoToStep;
        #endregion


        /// <summary>
        /// Initiated the verify password thread.
        /// </summary>
        private void DoSysPWDVerificationThread()
        {
            // The failure code is chosen before the attempt, so a false result or an exception
            // both report an invalid admin or system password, depending on the flag set in Load.
            uint uiReturnCode = (uint)(bIsAdminRequiredForEnrollment ?
                                LocalizationReferenceTable.WIZARD_ERROR_CODE.INVALID_ADMIN_PASSWORD :
                                LocalizationReferenceTable.WIZARD_ERROR_CODE.INVALID_SYSTEM_PASSWORD);

            WLogger.AMLogInfo("Set Default return code: {0}", uiReturnCode.ToString());

            // Any exception is logged and swallowed; the default failure code then reaches the
            // popup, and the wait always ends.
            try
            {
                Preboot preboot = new Preboot();
                // Only a true result replaces the default failure code with SUCCESS.
                if (preboot.VerifySystemPassword(TypedSystemPassword))
                {
                    WLogger.AMLogInfo("Successfully verify system/admin password. Set Return code to 0.");
                    uiReturnCode = (uint)LocalizationReferenceTable.WIZARD_ERROR_CODE.SUCCESS;
                }
            }
            catch (Exception ex)
            {
                WLogger.AMLogError("Catch exceptions: " + ex.Message + ex.StackTrace);
            }

            // stop wait
            PreWinVerifyWaitPopupManager.StopWaitPopup(true, (int)uiReturnCode);
        }

        /// <summary>
        /// Start the system password verification task in this class.
        /// </summary>
        private void StartPreWinVerifyTask()
        {  
            // Read on the UI thread, before the worker starts, because the worker uses this copy.
            TypedSystemPassword = SysPassword.Password;
            WLogger.AMLogInfo("Start Sys PWD Verification Thread");
            // Verification runs on its own thread so the UI thread stays free to display the wait
            // popup over LayoutGrid.
            Thread SysPWDVerificationThread = new Thread(this.DoSysPWDVerificationThread); 
            SysPWDVerificationThread.Start();

            // start wait
            PreWinVerifyWaitPopupManager.StartWaitPopup(this, LayoutGrid.Children);
        }

        /// <summary>
        /// On failure, increments the retry counter and raises ThrowError with either a final
        /// too-many-attempts error or a message built from the code; on success, marks the page
        /// verified and hands the password to CFramework for enrollment.
        /// </summary>
        private void HandleVerifyResult(int dRet) 
        {
            WLogger.AMLogEnter("HandleVerifyResult()");
            if (dRet != (int) LocalizationReferenceTable.WIZARD_ERROR_CODE.SUCCESS)
            {
                WLogger.AMLogError("Failed to verify system password with error: {0}", dRet.ToString());
                // The counter advances even when nothing is subscribed to ThrowError.
                SysPwdAuthRetry.IncreaseCounter();

                if (ThrowError != null)
                {
                    // The counter is checked after the increment, so the attempt that reaches the
                    // limit gets the final error rather than the ordinary one.
                    if (SysPwdAuthRetry.ReachMaxRetry())
                    {
                        // reach the max retry, should stop here
                        WLogger.AMLogError("Reach Maximun Retry.");
                        ThrowError(this, new Torritix.Library.ErrorEventArgs()
                        {
                            Message = EnrollmentReferenceTable.Instance.GetCombString("fingerprint_enroller_too_many_auth_attempts"),
                            NextOperation = Library.ErrorEventArgs.OPERATION.BACK_TO_FIRST_STEP
                        });
                    }
                    else 
                    {
                      // Without a NextOperation, this error leaves the user on this page to try
                      // again.
                      ThrowError(this, new Torritix.Library.ErrorEventArgs()
                      {
                          Message = EnrollmentUtils.ConvertVerifyErrorToString((uint)dRet)
                      });
                    }     
                } 
            }                          
            else
            {
                bVerified = true;
                
                // A success restores the full retry allowance for any later verification.
                SysPwdAuthRetry.Reset();

                // Set typed system password to framework, will be used for enroll.
                CFramework.Instance.sSystemPassword = SysPassword.Password;
            }

            WLogger.AMLogExit("HandleVerifyResult()");
        }

        #region INotifyPropertyChanged Members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every property setter below calls this, so bound wizard buttons update on each
        /// assignment, even when the value is unchanged.
        /// </summary>
        private void NotifyPropertyChange(string property)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }
        #endregion

        #region BaseViewModel Members
        private Visibility cancelVisibility;
        /// <summary>
        /// The Cancel, Finish, Previous and Next visibility, enabled state and caption properties
        /// are bound by the wizard frame; only their setters raise change notifications.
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

        private Visibility finishVisibility;
        public Visibility FinishVisibility
        {
            get { return finishVisibility; }
            set
            {
                finishVisibility = value;
                NotifyPropertyChange("FinishVisibility");
            }
        }

        private Visibility previousVisibility;
        public Visibility PreviousVisibility
        {
            get { return previousVisibility; }
            set
            {
                previousVisibility = value;
                NotifyPropertyChange("PreviousVisibility");
            }
        }

        private Visibility nextVisibility;
        public Visibility NextVisibility
        {
            get { return nextVisibility; }
            set
            {
                nextVisibility = value;
                NotifyPropertyChange("NextVisibility");
            }
        }

        private bool cancelIsEnabled;
        public bool CancelIsEnabled
        {
            get { return cancelIsEnabled; }
            set
            {
                cancelIsEnabled = value;
                NotifyPropertyChange("CancelIsEnabled");
            }
        }

        private bool finishIsEnabled;
        public bool FinishIsEnabled
        {
            get { return finishIsEnabled; }
            set
            {
                finishIsEnabled = value;
                NotifyPropertyChange("FinishIsEnabled");
            }
        }

        private bool previousIsEnabled;
        public bool PreviousIsEnabled
        {
            get { return previousIsEnabled; }
            set
            {
                previousIsEnabled = value;
                NotifyPropertyChange("PreviousIsEnabled");
            }
        }

        private bool nextIsEnabled;
        public bool NextIsEnabled
        {
            get { return nextIsEnabled; }
            set
            {
                nextIsEnabled = value;
                NotifyPropertyChange("NextIsEnabled");
            }
        }

        private string nextContent;
        public virtual string NextContent
        {
            get { return nextContent; }
            set
            {
                nextContent = value;
                NotifyPropertyChange("NextContent");
            }
        }

        private string cancelContent;
        public virtual string CancelContent
        {
            get { return cancelContent; }
            set
            {
                cancelContent = value;
                NotifyPropertyChange("CancelContent");
            }
        }
        #endregion
        
        #region IWaveWizardDialog Members
        /// <summary>
        /// Inherited from IWaveWizardDialog,Called when dialog is loaded into parent
        /// dialog for the first time.
        /// </summary>        
        public void Load()
        {
            WLogger.AMLogEnter("Load()");

            //setup the data display
            CancelVisibility = Visibility.Collapsed;
            // The initial state shows only Previous and Next, with both disabled until the Loaded
            // logic and a first keystroke enable them.
            FinishVisibility = Visibility.Collapsed;
            PreviousVisibility = Visibility.Visible; 
            NextVisibility = Visibility.Visible;

            CancelContent = WaveLocalizationHelper.GetLocalizedStringResource("wizard_cancel_button");
            NextContent = WaveLocalizationHelper.GetLocalizedStringResource("wizard_next_button");

            PreviousIsEnabled = false;
            NextIsEnabled = false;

            // Reset on every Load so that a success from an earlier visit to this page cannot let
            // Next through.
            bVerified = false;

            // check whether the admin password is required for enrollment
            bIsAdminRequiredForEnrollment = Passwords.Instance.IsAdminRequiredForEnrollment();
            // The admin case hides the subtitle and shows the BIOS password label; the other case
            // does the reverse. Both set a prompt tooltip that is removed on the first edit.
            if (bIsAdminRequiredForEnrollment)
            {
                WLogger.AMLogInfo("Admin password is required for Pre-boot enrollment.");
                this.SubTitleTxt.Visibility = Visibility.Hidden;
                this.SubTitleImg.Visibility = Visibility.Hidden;
                this.SysPassword.ToolTip = WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_enter_admin_password");

                this.BIOSPasswordTxt.Visibility = Visibility.Visible;
            }
            else
            {
                WLogger.AMLogInfo("Admin password is NOT required for Pre-boot enrollment.");
                this.SubTitleTxt.Visibility = Visibility.Visible;
                this.SubTitleImg.Visibility = Visibility.Visible;
                this.SysPassword.ToolTip = WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_verify_sys_password_enter");

                this.BIOSPasswordTxt.Visibility = Visibility.Hidden;
            }

            // Never null here, because the constructor subscribed the Loaded handler; this starts
            // the timeout, retry counter and delayed focus.
            InitializeEvent(this, System.EventArgs.Empty);

            WLogger.AMLogExit("Load()");
        }

        /// <summary>
        /// Inherited from IWaveWizardDialog,Called before the managing dialog causes the
        /// current multi dialog to be unloaded.
        /// </summary>        
        public void Unload()
        {
            WLogger.AMLogEnter("Unload()");

            // After this, no error or step event from this page reaches the wizard's former
            // handlers.
            if (ThrowError != null)
            {
                ThrowError = null;
            }
            if (GoToStep != null)
            {
                GoToStep = null;
            }
            // stop system password verify data input timeout
            SysPwdVerifyDataInputTimeout.Stop();

            //Clear the password box
            SysPassword.Clear();

            WLogger.AMLogExit("Unload()");
        }

        /// <summary>
        /// Inherited from wave multi dialog, indicate pre-window verify wizard page should
        /// be shown or not.
        /// </summary>
        public bool ShouldShow()
        {
            bool returnVal = false;
            WLogger.AMLogEnter("ShouldShow()");

            // The page appears only when a system password is set.
            returnVal = Wave.Library.Preboot.Instance.IsSystemPasswordSet();

            WLogger.AMLogExit("ShouldShow()");
            return returnVal;
        }

        /// <summary>
        /// Inherited from wave multi dialog, any pre-processing upon clicking on the next
        /// button.  
        /// </summary>
        public bool OnNextButtonClick()
        {
            WLogger.AMLogEnter("OnNextButtonClick()");
            //stop the data input timeout
            SysPwdVerifyDataInputTimeout.Stop();

            // start task
            WLogger.AMLogInfo("Start task - PreWindowsVerification");
            this.StartPreWinVerifyTask();

            // This is set whether or not the verification succeeds.
            CFramework.Instance.bCompletePBAEnrollment = true;          
            WLogger.AMLogExit("OnNextButtonClick()");

            // StartPreWinVerifyTask returns only after the wait popup has handed the result to
            // HandleVerifyResult, so bVerified holds the outcome of this click's verification.
            if (bVerified)
            {
                // True lets the wizard advance; false keeps the user on this page, where
                // HandleVerifyResult has already reported the failure.
                return true;
            }

            return false;
            
        }

        #endregion

        #region Event handler
       
        private string GetCurrentLayoutName()
        {
            StringBuilder LayoutNameWStringBuilder
            = new StringBuilder(KL_NAMELENGTH);
            // Fills the buffer with the active layout's identifier, for example "00000409" for US
            // English.
            GetKeyboardLayoutName(LayoutNameWStringBuilder);
            return LayoutNameWStringBuilder.ToString();
        }
 
        public bool LoadEnglishLayout()
        {
            // A non-zero layout handle counts as success; on zero, the caller shows the keyboard
            // load error.
            if (LoadKeyboardLayout(LANG_EN_US, KLF_ACTIVATE | KLF_REPLACELANG | KLF_SETFORPROCESS) != IntPtr.Zero)
            {
                return true;
            }
            return false;
        }
 
        public bool LoadPreviousLayout()
        {
            // Reactivates the layout captured in the constructor with the same flags; the return
            // value is ignored by the focus-loss handler.
            if (LoadKeyboardLayout(prevLayout, KLF_ACTIVATE | KLF_REPLACELANG | KLF_SETFORPROCESS) != IntPtr.Zero)
            {
                return true;
            }
            return false;
        }
 
        public bool isLayoutEnglish()
        {
            Trace.WriteLine("Enter isLayoutEnglish");
 
            Trace.WriteLine("GetCurrentLayoutName() = " + GetCurrentLayoutName());
 
            // Only the low word, the language id, is kept: for example, 0x04090409 gives 0x409 and
            // returns true, while 0x04070407 gives 0x407 and returns false.
            ulong hkl = (ulong) GetKeyboardLayout(0);
            // Leave out high word, some platforms add junk there,
            // e.g. c000.. for .Net SP0, or f001 for .Net SP1
            uint layoutLanguageId = ((uint)hkl & 0xffffu);
            Trace.WriteLine("GetKeyboardLayout hkl = " + hkl.ToString("X") + " lang = "
                + layoutLanguageId.ToString("X"));
 
            if (layoutLanguageId == 0x409)
            {
                return true;
            }
            return false;
        }
        
        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // lParam carries the scan code in bits 16 to 23 and the extended-key flag in bit 24.
            if ((msg == WM_KEYDOWN) || (msg == WM_KEYUP))
            {
                // Timing depends on OS
                // E.g. WM_KEYDOWN is yet to be processed by OS on XP  so the GetKeyboardState
                // API can only return the previous state for WM_KEYDOWN.  Using MapVirtualKey
                // with the value obtained from scancode also has this limitation on XP

                int flagValues = (int)(long)lParam;
                // Example: lParam 0x011C0001 masks to 0x001C0000, shifts to scan code 0x1C, and
                // bit 24 makes isExtended true.
                int scanCode    = flagValues & 0x00FF0000;
                scanCode >>= 16;
                bool isExtended = ((flagValues >> 24) & 1) == 1;

                // Passwords.Instance decides which physical keys may be typed in the password box.
                if (!Passwords.Instance.ValidScanCode(scanCode, isExtended))
                {
                    // Beeping only on key down gives one beep per rejected press, not two.
                    if (msg == WM_KEYDOWN)
                    {
                        System.Media.SystemSounds.Beep.Play();
                    }
                    // Marking the message handled stops WPF from processing it, so the rejected
                    // key never reaches the password box.
                    handled = true;
                }
            }

            // The return value is zero for every message; messages not marked handled continue to
            // WPF's normal processing.
            return IntPtr.Zero;
        }
        #endregion
    }
}
