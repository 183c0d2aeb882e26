/*
 * Runs a wizard page that creates a system password, first checking any existing admin password,
 * or lets the user skip creating one. Load sets the button states and then raises InitializeEvent,
 * which runs the setup handler: it clears the boxes, picks a fingerprint or smartcard title,
 * focuses a box and starts a data-input timeout. Each edit restarts that timeout, and Save is
 * enabled only while both new-password boxes match and are not empty. While a password box has
 * keyboard focus, the page switches to the US English layout and hooks the window's messages to
 * swallow keys whose scan codes the password library rejects. OnNextButtonClick reads the Next
 * button's text to decide whether to create the password or clear the PBA-completion flag.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Text;
using System.Media;

using Wave.Library;
using Wave.Library.GUI;
using Torritix.Library;
using Wave.UI;

namespace Torritix
{
    /// <summary>
    /// Interaction logic for EnrollerPreWindowsCreate.xaml
    /// </summary>
    public partial class EnrollerPreWindowsCreate : System.Windows.Controls.UserControl,
                                        Wave.Library.IWaveEnrollmentWizardDialog,
                                        Wave.Library.IWaveDataInputTimeoutWizardDialog
    {
        public EnrollerPreWindowsCreate(bool bPBAEnrollmentMode, bool bIsFPEnrollment)
        {
            InitializeComponent();

            this.bPBAEnrollmentMode = bPBAEnrollmentMode;
            this.bIsFPEnrollment = bIsFPEnrollment;
            // Load raises InitializeEvent after it sets the button states, so this setup handler
            // runs again on every Load.
            this.InitializeEvent += new EventHandler(this.EnrollerPreWindowsCreate_Loaded);
            this.EnterAdminPassword.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(this.EnterPassword_GotKeyboardFocus);
            this.EnterSysPassword.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(this.EnterPassword_GotKeyboardFocus);
            this.EnterSysPassword2.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(this.EnterPassword_GotKeyboardFocus);
            this.EnterAdminPassword.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.EnterPassword_LostKeyboardFocus);
            this.EnterSysPassword.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.EnterPassword_LostKeyboardFocus);
            this.EnterSysPassword2.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.EnterPassword_LostKeyboardFocus);
            // The layout active when the page is built is the one restored each time a password
            // box loses focus. It is not the layout active when focus arrived.
            this.prevLayout = GetCurrentLayoutName();
        }

        private void EnterPassword_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Moving focus between two password boxes raises Lost before Got. The hook removed
            // here is the delegate stored by the previous focus, so each add is matched by one
            // remove.
            LoadPreviousLayout();
            HwndSrc.RemoveHook(this.HwndMsgHook);
        }

        private void EnterPassword_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A fresh hook delegate is kept in HwndMsgHook so that RemoveHook later gets the same
            // instance. Otherwise the hook would stay attached to the window.
            HwndSrc = HwndSource.FromHwnd(new WindowInteropHelper(Window.GetWindow(this)).Handle);
            this.HwndMsgHook = new HwndSourceHook(this.WndProc);
            HwndSrc.AddHook(this.HwndMsgHook);
            // If the US layout cannot be loaded, the user is told, Next is swapped for an enabled
            // Finish button, and the hook added above stays attached until focus leaves.
            if (!isLayoutEnglish())
            {
                if (!LoadEnglishLayout())
                {
                    MessageBoxEx.Show(WaveLocalizationHelper.GetLocalizedStringResource("password_modifier_eng_keyboard_load_error"), true);
                    this.NextVisibility = Visibility.Collapsed;
                    this.FinishVisibility = Visibility.Visible;
                    this.FinishIsEnabled = true;
                    return;
                }
            }
        }

        #region load and unload
        private void EnrollerPreWindowsCreate_Loaded(object sender, EventArgs e)
        {
            WLogger.AMLogEnter("EnrollerPreWindowsCreate_Loaded()");

            this.ResetPasswordEntries();

            if (this.bIsFPEnrollment)
            {
                Title.Text = WaveLocalizationHelper.GetLocalizedStringResource("finger_print_enroller_title");
                Info_icon.ToolTip = WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_create_sys_password_tt");
            }
            else
            {
                Title.Text = WaveLocalizationHelper.GetLocalizedStringResource("smartcard_enroller_title");
                Info_icon.ToolTip = WaveLocalizationHelper.GetLocalizedStringResource("smartcard_enroller_create_sys_password_tt");
            }

            // Whether an admin password exists decides two things: whether its box is shown and
            // which box gets first focus.
            bool bIsAdminPasswordSet = Preboot.Instance.IsAdminPasswordSet();

            this.EnterAdminPassword.Visibility = bIsAdminPasswordSet ? Visibility.Visible : Visibility.Collapsed;
            // In PBA enrollment mode the skip checkbox is hidden, so the user can only move on by
            // creating a password.
            this.SkipCreateSysPWD.Visibility = this.bPBAEnrollmentMode ? Visibility.Collapsed : Visibility.Visible;


            AnimationHelper.Delay(TimeSpan.FromMilliseconds(100), () =>
            {
                if (bIsAdminPasswordSet)
                {
                    EnrollmentUtils.DelayedFocus(this.EnterAdminPassword);
                }
                else
                {
                    EnrollmentUtils.DelayedFocus(this.EnterSysPassword);
                }
            });

            // A new timeout is built on each load with this page as its dialog. OnDataInputTimeout
            // is the page's handler for it. Every edit and checkbox change below restarts it.
            SysPwdCreateDataInputTimeout = new DataInputTimeout(this);
            SysPwdCreateDataInputTimeout.Start();

            WLogger.AMLogExit("EnrollerPreWindowsCreate_Loaded()");
        }

        /// <summary>
        /// The tooltips set here serve as hints. The two system-password boxes drop their tooltip
        /// on their first edit.
        /// </summary>
        private void ResetPasswordEntries()
        {
            EnterAdminPassword.Clear();
            EnterAdminPassword.ToolTip = WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_enter_admin_password");

            EnterSysPassword.Clear();
            EnterSysPassword.ToolTip = WaveLocalizationHelper.GetLocalizedStringResource("owner_password_create");

            EnterSysPassword2.Clear();
            EnterSysPassword2.ToolTip = WaveLocalizationHelper.GetLocalizedStringResource("owner_password_renter");
        }
        #endregion

        #region process biometric return
        /// <summary>
        /// This page runs no biometric task, so there is no return code to act on.
        /// </summary>
        public void ProcessTaskReturnCode(bool bIsTaskCompleted, int dReturnCode)
        { }

        public void OnDataInputTimeout()
        {
            // With no subscriber, a timeout does nothing. Otherwise the wizard is asked to cancel,
            // with a localized message.
            if (this.ThrowError != null)
            {
                this.ThrowError(this, new ErrorEventArgs
                {
                    Message = WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_data_input_timeout"),
                    NextOperation = ErrorEventArgs.OPERATION.OP_CANCEL
                });
            }
        }
        #endregion

        // create system password
        private bool DoCreateSysPassword()
        {
            WLogger.AMLogEnter("DoCreateSysPassword()");

            bool bRet = false;

            // A result of 0 means created. The confirmed password is then kept in CFramework for
            // later steps. Any other result raises ThrowError without a NextOperation and returns
            // false.
            uint nReturnCode = CreateSysPassword();
            if (nReturnCode == 0)
            {
                bRet = true;
                CFramework.Instance.sSystemPassword = EnterSysPassword2.Password;
            }
            else
            {
                if (this.ThrowError != null)
                {
                    this.ThrowError(this, new ErrorEventArgs
                    {
                        Message = EnrollmentReferenceTable.Instance.GetCombString("fingerprint_enroller_create_sys_password_error")
                    });
                }
            }

            WLogger.AMLogExit("DoCreateSysPassword()");
            return bRet;
        }

        //Create SysPassword
        public uint CreateSysPassword()
        {
            WLogger.AMLogEnter("CreateSysPassword()");

            // The result starts at 1 and becomes 0 only if both checks below pass. Because &&
            // short-circuits, CreateSystemPassword is never called when admin verification fails.
            uint nRet = 1;

            // The confirmation box is used here. Next is only enabled when it equals the first
            // box, so either value would do. When an admin password is set, the one typed in its
            // box must verify first.
            if ((!Preboot.Instance.IsAdminPasswordSet() || Preboot.Instance.VerifySystemPassword(this.EnterAdminPassword.Password))
                && Preboot.Instance.CreateSystemPassword(this.EnterSysPassword2.Password))
            {
                nRet = 0;
            }

            WLogger.AMLogExit("CreateSysPassword()");
            return nRet;
        }

        #region IWaveWizardDialog
        /// <summary>
        /// Both wizard events are set to null in Unload, and ThrowError again after a Next click,
        /// so the wizard stops hearing from this page.
        /// </summary>
        public event EventHandler<ErrorEventArgs> ThrowError;
        public event EventHandler<StepEventArgs> GoToStep;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each setter below calls this so that bound wizard buttons refresh their state, text and
        /// visibility.
        /// </summary>
        private void NotifyPropertyChange(string property)
        {
            if (this.PropertyChanged != null)
            { this.PropertyChanged(this, new PropertyChangedEventArgs(property)); }
        }

        private Visibility cancelVisibility;
        public Visibility CancelVisibility
        {
            get { return cancelVisibility; }
            set { cancelVisibility = value; NotifyPropertyChange("CancelVisibility"); }
        }
        private Visibility finishVisibility;
        public Visibility FinishVisibility
        {
            get { return finishVisibility; }
            set { finishVisibility = value; NotifyPropertyChange("FinishVisibility"); }
        }
        private Visibility previousVisibility;
        public Visibility PreviousVisibility
        {
            get { return previousVisibility; }
            set { previousVisibility = value; NotifyPropertyChange("PreviousVisibility"); }
        }
        private Visibility nextVisibility;
        public Visibility NextVisibility
        {
            get { return nextVisibility; }
            set { nextVisibility = value; NotifyPropertyChange("NextVisibility"); }
        }

        private bool cancelIsEnabled;
        public bool CancelIsEnabled
        {
            get { return cancelIsEnabled; }
            set { cancelIsEnabled = value; NotifyPropertyChange("CancelIsEnabled"); }
        }
        private bool finishIsEnabled;
        public bool FinishIsEnabled
        {
            get { return finishIsEnabled; }
            set { finishIsEnabled = value; NotifyPropertyChange("FinishIsEnabled"); }
        }
        private bool previousIsEnabled;
        public bool PreviousIsEnabled
        {
            get { return previousIsEnabled; }
            set { this.previousIsEnabled = value; this.NotifyPropertyChange("PreviousIsEnabled"); }
        }
        private bool nextIsEnabled;
        public bool NextIsEnabled
        {
            get { return this.nextIsEnabled; }
            set { this.nextIsEnabled = value; this.NotifyPropertyChange("NextIsEnabled"); }
        }
        private string nextContent;
        public virtual string NextContent
        {
            get { return this.nextContent; }
            set { this.nextContent = value; this.NotifyPropertyChange("NextContent"); }
        }
        private string cancelContent;
        public virtual string CancelContent
        {
            get { return this.cancelContent; }
            set { this.cancelContent = value; this.NotifyPropertyChange("CancelContent"); }
        }

        public void Load()
        {
            WLogger.AMLogEnter("Load()");

            // Cancel and Finish are hidden and Previous and Next are shown. Cancel's text is set
            // even though the button is hidden.
            this.CancelVisibility = Visibility.Collapsed;
            this.FinishVisibility = Visibility.Collapsed;
            this.PreviousVisibility = Visibility.Visible;
            this.NextVisibility = Visibility.Visible;

            this.CancelContent = WaveLocalizationHelper.GetLocalizedStringResource("wizard_cancel_button");
            this.PreviousIsEnabled = true;

            // IsChecked is a nullable bool. Comparing it with true treats null as unchecked, which
            // leads to the create state with Save disabled.
            if (true == SkipCreateSysPWD.IsChecked)
            {
                SetStateOfSkipCreatingSysPWD();
            }
            else
            {
                SetStateForInitCreateSysPWD();
            }

            // The handler is attached in the constructor, so this direct call has a target. It
            // runs the setup after the button states above are set.
            InitializeEvent(this, EventArgs.Empty);

            WLogger.AMLogExit("Load()");
        }

        private void SetStateForInitCreateSysPWD()
        {
            // Save stays disabled until SetStateOfCreatingSysPWD sees two matching, non-empty
            // entries.
            NextIsEnabled = false;
            NextContent = WaveLocalizationHelper.GetLocalizedStringResource("global_button_save");
        }

        private void SetStateForReadyCreateSysPWD()
        {
            NextIsEnabled = true;
            NextContent = WaveLocalizationHelper.GetLocalizedStringResource("global_button_save");
        }

        /// <summary>
        /// The skip state disables all three boxes, and unchecking skip enables them again, so no
        /// password can be typed while Next would skip.
        /// </summary>
        private void SetPasswordFieldState(bool bEnabled)
        {
            EnterAdminPassword.IsEnabled = bEnabled;
            EnterSysPassword.IsEnabled = bEnabled;
            EnterSysPassword2.IsEnabled = bEnabled;
        }

        private void SetStateOfSkipCreatingSysPWD()
        {
            NextIsEnabled = true;
            NextContent = WaveLocalizationHelper.GetLocalizedStringResource("skip_button");
            SetPasswordFieldState(false);
        }

        public void Unload()
        {
            WLogger.AMLogEnter("Unload()");

            // Stopping the timeout here keeps it from calling OnDataInputTimeout after the page
            // has left.
            if (null != this.SysPwdCreateDataInputTimeout)
            {
                this.SysPwdCreateDataInputTimeout.Stop();
            }

            if (ThrowError != null)
            { ThrowError = null; }
            if (GoToStep != null)
            { GoToStep = null; }

            WLogger.AMLogExit("Unload()");
        }

        public bool ShouldShow()
        {
            WLogger.AMLogEnter("ShouldShow()");

            bool ret = false;
            // Create sys password page should be displayed while finishing PBA enrollment
            // for a local admin when there is no sys pwd; in OS mode it is not displayed.
            if (CFramework.Instance.bCompletePBAEnrollment
                && Policy.Instance.IsLocalAdmin()
                && !Preboot.Instance.IsSystemPasswordSet())
            {
                WLogger.AMLogInfo("This is a local admin and system password is not set");
                if (EEnrollmentMode.E_OS_MODE == CFramework.Instance.eEnrollmentMode)
                {
                    // In OS mode 
                    // For local user, do not set bCompletePBAEnrollment to true and no sys pwd create page
                    WLogger.AMLogInfo("In OS MODE, so won't show creating sys pwd page");
                    CFramework.Instance.bCompletePBAEnrollment = false;
                    ret = false;
                }
                else
                {
                    // PBA MODE  
                    ret = true;
                }
            }

            WLogger.AMLogExit("ShouldShow()? {0}", ret.ToString());
            return ret;
        }

        public bool OnNextButtonClick()
        {
            WLogger.AMLogEnter("OnNextButtonClick()");
            // The timeout is stopped before password creation so that it cannot fire while the
            // creation runs.
            if (null != this.SysPwdCreateDataInputTimeout)
            {
                this.SysPwdCreateDataInputTimeout.Stop();
            }

            bool bEnd = true;
            // The Next text chooses the action. The localized Save string means create the
            // password and return its success. Any other text, here the Skip string, clears the
            // PBA-completion flag and returns true.
            if (NextContent == WaveLocalizationHelper.GetLocalizedStringResource("global_button_save"))
            {
                bEnd = DoCreateSysPassword();
            }
            else
            {
                CFramework.Instance.bCompletePBAEnrollment = false;
            }

            if (null != this.ThrowError)
            {
                this.ThrowError = null;
            }

            WLogger.AMLogExit("OnNextButtonClick()");
            return bEnd;
        }
        #endregion




        private void SetStateOfCreatingSysPWD()
        {
            SetPasswordFieldState(true);

            // Example: "abc" and "abc" enable Save, while "abc" and "ab" disable it. The length
            // check stops two empty boxes from counting as a match.
            if ((EnterSysPassword.Password.Length > 0)
                && EnterSysPassword.Password.Equals(EnterSysPassword2.Password))
            {
                SetStateForReadyCreateSysPWD();
            }
            else
            {
                SetStateForInitCreateSysPWD();
            }
        }

        private void EnterSysPassword_Changed(object sender, RoutedEventArgs e)
        {
            this.SysPwdCreateDataInputTimeout.Restart();

            // Clearing the tooltip on the first change hides the hint once the user starts typing.
            if (null != this.EnterSysPassword.ToolTip)
            {
                this.EnterSysPassword.ToolTip = null;
            }

            // Comparing with false means that a null IsChecked also leaves the button state
            // unchanged.
            if (false == SkipCreateSysPWD.IsChecked)
            {
                SetStateOfCreatingSysPWD();
            }
        }

        private void EnterSysPassword2_Changed(object sender, RoutedEventArgs e)
        {
            SysPwdCreateDataInputTimeout.Restart();

            if (null != this.EnterSysPassword2.ToolTip)
            {
                this.EnterSysPassword2.ToolTip = null;
            }

            if (false == SkipCreateSysPWD.IsChecked)
            {
                SetStateOfCreatingSysPWD();
            }
        }

        /// <summary>
        /// This handler only restarts the timeout. Button state is left unchanged.
        /// </summary>
        private void RestartTimeout(object sender, RoutedEventArgs e)
        {
            this.SysPwdCreateDataInputTimeout.Restart();
        }

        private void SkipCreateSysPWD_Checked(object sender, RoutedEventArgs e)
        {
            // Checking skip restarts the timeout too, so the user's choice counts as input
            // activity.
            this.SysPwdCreateDataInputTimeout.Restart();
            SetStateOfSkipCreatingSysPWD();
        }

        private void SkipCreateSysPWD_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking enables the boxes again and recomputes Save from what they already hold.
            this.SysPwdCreateDataInputTimeout.Restart();
            SetStateOfCreatingSysPWD();
        }

        private EventHandler InitializeEvent;
        private DataInputTimeout SysPwdCreateDataInputTimeout = null;
        private bool bPBAEnrollmentMode;
		private bool bIsFPEnrollment;

		string prevLayout = null;
		HwndSourceHook HwndMsgHook = null;
        HwndSource HwndSrc = null;
        /// <summary>
        /// ORed together these give 0x111. That makes the loaded layout active, replaces the one
        /// for its language, and applies it to the whole process.
        /// </summary>
        private const uint KLF_ACTIVATE = 1;
        private const uint KLF_REPLACELANG = 16;
        private const uint KLF_SETFORPROCESS = 256;
        private const string LANG_EN_US = "00000409"; // English - United States
        /// <summary>
        /// KLID names are eight hex digits, for example "00000409", plus a terminator, so the
        /// buffer holds 9 characters.
        /// </summary>
        private const int KL_NAMELENGTH = 9;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;

        [DllImport("user32.dll", EntryPoint = "LoadKeyboardLayout")]
        static extern IntPtr LoadKeyboardLayout(string pwszKLID, uint Flags);
        [DllImport("user32.dll", EntryPoint = "GetKeyboardLayoutName")]
        static extern long GetKeyboardLayoutName(StringBuilder pwszKLID);
        [DllImport("user32.dll", EntryPoint = "GetKeyboardLayout")]
        static extern long GetKeyboardLayout(uint idThread);

        DoubleAnimation fadeIn = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(350)));

        string GetCurrentLayoutName()
        {
            // The buffer receives the active layout's KLID. That string is what LoadPreviousLayout
            // later passes back to LoadKeyboardLayout.
            StringBuilder wsb = new StringBuilder(KL_NAMELENGTH);
            GetKeyboardLayoutName(wsb);
            return wsb.ToString();
        }

        public bool LoadEnglishLayout()
        {
            // A zero handle from LoadKeyboardLayout means the layout could not be loaded, and that
            // is reported as false.
            if (LoadKeyboardLayout(LANG_EN_US, KLF_ACTIVATE | KLF_REPLACELANG | KLF_SETFORPROCESS) != IntPtr.Zero)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool LoadPreviousLayout()
        {
            // This reloads the name captured in the constructor, with the same flags used for the
            // English switch.
            if(LoadKeyboardLayout(prevLayout, KLF_ACTIVATE | KLF_REPLACELANG | KLF_SETFORPROCESS) != IntPtr.Zero)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool isLayoutEnglish()
        {
            Trace.WriteLine("Enter isLayoutEnglish");
            Trace.WriteLine("GetCurrentLayoutName() = " + GetCurrentLayoutName());
            // Thread 0 means the calling thread. The low 16 bits of the HKL are its language id.
            // Example: an HKL of 0x04090409 gives 0x0409, so the result is true, while 0x04070407
            // gives 0x0407, so the result is false.
            ulong hkl = (ulong)GetKeyboardLayout(0);
            uint lang = ((uint)hkl) & 0xFFFF;
            Trace.WriteLine("GetKeyboardLayout hkl = " + hkl.ToString("X") + " lang = " + lang.ToString("X"));
            if (lang == 0x0409)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_KEYDOWN:
                case WM_KEYUP:
                    {
                        int lParamInt = (int)(long)lParam;
                        // In key messages, lParam bits 16 to 23 hold the scan code and bit 24
                        // holds the extended-key flag. Example: 0x011C0001 gives scan code 0x1C
                        // with the extended flag set.
                        int scanCode = lParamInt & 0xFF0000;
                        scanCode = scanCode >> 16;
                        bool isExtendedKey = (((lParamInt >> 24) & 1) == 1);
                        if (!Wave.Library.Passwords.Instance.ValidScanCode(scanCode, isExtendedKey))
                        {
                            // Only key-down beeps, so a rejected key sounds once per press. Both
                            // the down and up messages are marked handled so that neither reaches
                            // the password box.
                            if (msg == WM_KEYDOWN)
                            {
                                System.Media.SystemSounds.Beep.Play();
                            }
                            handled = true;
                        }
                        break;
                    }
                default:
                    break;
            }
            // The return value is zero in all cases. Whether the message goes on to other handlers
            // depends only on handled.
            return IntPtr.Zero;
        }
    }
}
