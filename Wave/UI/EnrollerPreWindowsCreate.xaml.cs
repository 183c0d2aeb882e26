/*
 * A wizard page on which the user creates a preboot system password, after proving the admin
 * password when one is set, or chooses to skip that step. The wizard host calls ShouldShow and
 * then Load. Load sets the button states and raises InitializeEvent, whose handler clears the
 * fields, picks the title strings, sets focus and starts the input timeout. Each edit restarts
 * that timeout and re-checks whether the two new passwords match, which decides whether Next is
 * enabled. While any password box has focus, the process keyboard layout is switched to US English
 * and a window hook drops keys whose scan codes Passwords rejects; losing focus restores the saved
 * layout and removes the hook.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wave.Library;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System;
using System.Windows.Interop;
using System.Text;
using System.Diagnostics;

namespace Wave.UI
{
    /// <summary>
    /// Interaction logic for EnrollerPreWindowsCreate.xaml
    /// </summary>
    public partial class EnrollerPreWindowsCreate : UserControl, IWaveEnrollmentWizardDialog, IWaveDataInputTimeoutWizardDialog, INotifyPropertyChanged
    {
        #region definitions
        /// <summary>
        /// These three flags are always combined in both LoadKeyboardLayout calls: activate the
        /// layout, replace the existing layout for that language, and apply the change to the whole
        /// process rather than one thread.
        /// </summary>
        private const uint KLF_ACTIVATE = 0x00000001;
        private const uint KLF_REPLACELANG = 0x00000010;
        private const uint KLF_SETFORPROCESS = 0x00000100;
        /// <summary>
        /// Layout identifier string passed to LoadKeyboardLayout; it corresponds to the language ID
        /// 0x0409 that isLayoutEnglish tests for.
        /// </summary>
        private const string LANG_EN_US = "00000409";
        /// <summary>
        /// Buffer capacity for GetKeyboardLayoutName: an eight-character hexadecimal layout name
        /// plus its terminator.
        /// </summary>
        private const int KL_NAMELENGTH = 9;
        /// <summary>
        /// WndProc inspects only these two messages; every other message passes through untouched.
        /// </summary>
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        #endregion


        #region imports
        [DllImport(@"user32.dll")]
        static extern IntPtr LoadKeyboardLayout(string pwszKLID,uint Flags);

        /// <summary>
        /// Fills the buffer with the active layout's name string, which is later handed back to
        /// LoadKeyboardLayout to restore that layout.
        /// </summary>
        [DllImport(@"user32.dll")]
        static extern long GetKeyboardLayoutName(StringBuilder pwszKLID);

        /// <summary>
        /// Thread id 0 asks for the calling thread's layout; the low 16 bits of the returned handle
        /// are the language ID.
        /// </summary>
        [DllImport(@"user32.dll")]
        static extern long GetKeyboardLayout(uint idThread);
        #endregion

        #region data
        private DoubleAnimation fadeIn = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(350)));
        /// <summary>
        /// Raised at the end of Load. The constructor subscribes the setup handler, so field reset,
        /// focus and timer start run on every Load rather than once.
        /// </summary>
        private EventHandler InitializeEvent;
        /// <summary>
        /// Created only by the setup handler. The change and checkbox handlers call Restart on it
        /// without a null check, so they rely on Load having run first.
        /// </summary>
        private DataInputTimeout SysPwdCreateDataInputTimeout;

        /// <summary>
        /// When true, the skip checkbox is hidden, so the user must create the password.
        /// </summary>
        private bool bPBAEnrollmentMode;
        /// <summary>
        /// Chooses between the fingerprint and the smartcard title and tooltip strings.
        /// </summary>
        private bool bIsFPEnrollment;
        /// <summary>
        /// Captured once, in the constructor, and reloaded on every focus loss of a password box.
        /// </summary>
        private string prevLayout;
        /// <summary>
        /// Reassigned on each focus gain; the focus-loss handler removes exactly the delegate
        /// stored here.
        /// </summary>
        HwndSourceHook HwndMsgHook;
        HwndSource HwndSrc;
        #endregion

        #region Constructor
        /// <summary>
        /// All three password boxes share one pair of focus handlers. When focus moves from one box
        /// to another, the lost-focus handler restores the layout and removes the hook, and then
        /// the got-focus handler installs them again.
        /// </summary>
        public EnrollerPreWindowsCreate(bool bPBAEnrollmentMode, bool bIsFPEnrollment)
        {
            InitializeComponent();
            this.bPBAEnrollmentMode = bPBAEnrollmentMode;
            this.bIsFPEnrollment = bIsFPEnrollment;
            this.InitializeEvent += new EventHandler(EnrollerPreWindowsCreate_Loaded);
            this.EnterAdminPassword.GotKeyboardFocus += EnterPassword_GotKeyboardFocus;
            this.EnterSysPassword.GotKeyboardFocus += EnterPassword_GotKeyboardFocus;
            this.EnterSysPassword2.GotKeyboardFocus += EnterPassword_GotKeyboardFocus;
            this.EnterAdminPassword.LostKeyboardFocus += EnterPassword_LostKeyboardFocus;
            this.EnterSysPassword.LostKeyboardFocus += EnterPassword_LostKeyboardFocus;
            this.EnterSysPassword2.LostKeyboardFocus += EnterPassword_LostKeyboardFocus;
            // Read before any box has focus, so it records the layout that was active when the
            // page was built.
            prevLayout = GetCurrentLayoutName();
        }

        /// <summary>
        /// The result of LoadPreviousLayout is ignored, so a failed restore leaves the English
        /// layout in place while the hook is still removed.
        /// </summary>
        void EnterPassword_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            LoadPreviousLayout();
            HwndSrc.RemoveHook(HwndMsgHook);
        }

        void EnterPassword_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The hook is attached to the window hosting this control, not to the box, so it
            // filters every key message of that window while a box has focus.
            HwndSrc = HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(Window.GetWindow(this)).Handle);
            HwndMsgHook = new HwndSourceHook(WndProc);
            HwndSrc.AddHook(HwndMsgHook);

            // The hook is installed before this check, so scan-code filtering applies even when no
            // layout switch is needed.
            if (isLayoutEnglish())
            {
                return;
            }
            // If the switch fails, the page shows an error and swaps Next for an enabled Finish
            // button; the hook stays installed until focus leaves the box.
            if (!this.LoadEnglishLayout())
            {
                MessageBox.Show(WaveLocalizationHelper.GetLocalizedStringResource("password_modifier_eng_keyboard_load_error"));
                NextVisibility = Visibility.Collapsed;
                FinishVisibility = Visibility.Visible;
                FinishIsEnabled = true;
                return;
            }
        }

        /// <summary>
        /// Runs from InitializeEvent inside Load, not from the WPF Loaded event. Each run empties
        /// the boxes and replaces the timeout object.
        /// </summary>
        private void EnrollerPreWindowsCreate_Loaded(object sender, EventArgs e)
        {
            WLogger.AMLogEnter(@"EnrollerPreWindowsCreate_Loaded()");

            ResetPasswordEntries();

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

            // The admin box is shown only when an admin password exists, which matches
            // CreateSysPassword checking it only in that case.
            bool bIsAdminPasswordSet = Preboot.Instance.IsAdminPasswordSet();
            this.EnterAdminPassword.Visibility = (bIsAdminPasswordSet ? Visibility.Visible : Visibility.Collapsed);
            this.SkipCreateSysPWD.Visibility = bPBAEnrollmentMode ? Visibility.Collapsed : Visibility.Visible;

            // Initial focus goes to the first visible box: the admin box when it is shown,
            // otherwise the first new-password box.
            if (bIsAdminPasswordSet)
            {
                EnrollmentUtils.DelayedFocus(EnterAdminPassword);
            }
            else
            {
                EnrollmentUtils.DelayedFocus(EnterSysPassword);
            }

            // A new timer is started on each load; the previous one was stopped by Unload or by a
            // Next click.
            SysPwdCreateDataInputTimeout = new DataInputTimeout(this);
            SysPwdCreateDataInputTimeout.Start();

            WLogger.AMLogExit(@"EnrollerPreWindowsCreate_Loaded()");
        }

        /// <summary>
        /// Restores the hint tooltips as well as the text, because the change handlers clear a
        /// box's tooltip on its first edit.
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

                
        public void ProcessTaskReturnCode(bool bIsTaskCompleted, int dReturnCode)
        {
            // in this class, we don't need to do anything for this interface
        }

        // this is called by DataInputTimeout
        public void OnDataInputTimeout()
        {
            // Only informs the user; the entered values and the button states are left unchanged.
            MessageBox.Show(WaveLocalizationHelper.GetLocalizedStringResource("fingerprint_enroller_data_input_timeout"));
        }

        #endregion

        /// <summary>
        /// Returns true only when CreateSysPassword returns 0. On success the confirmation box's
        /// text is stored on CFramework for the next page; on failure a message is shown and false
        /// goes back to the Next handler.
        /// </summary>
        private bool DoCreateSysPassword()
        {
            WLogger.AMLogEnter(@"DoCreateSysPassword()");
            bool succeeded = false;
            uint dReturnCode = CreateSysPassword();
            if (dReturnCode == 0)
            {
                succeeded = true;

                //We need to record the password for the next page.
                CFramework.Instance.sSystemPassword = EnterSysPassword2.Password;
            }
            else
            {
                MessageBox.Show(EnrollmentReferenceTable.Instance.GetCombString(@"fingerprint_enroller_create_sys_password_error"));//actually we don't expect this and it will be blocked at calling set password
            }
            WLogger.AMLogExit(@"DoCreateSysPassword()");

            return succeeded;
        }
        
        #region property change notification functions (represent observable data)
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter below calls this unconditionally, so assigning an unchanged value still
        /// raises PropertyChanged.
        /// </summary>
        private void NotifyPropertyChange(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion




        #region CancelVisibility property implementation
        /// <summary>
        /// The button properties below each store their value and raise PropertyChanged under their
        /// own name, so anything bound to them refreshes.
        /// </summary>
        private Visibility cancelVisibility;

        //Visibility of the 'Cancel' button of the wizard
        public Visibility CancelVisibility
        {
            get { return cancelVisibility; }
            set
            {
                cancelVisibility = value;
                NotifyPropertyChange("CancelVisibility");
            }
        }
        #endregion

        #region FinishVisibility property implementation
        private Visibility finishVisibility;

        //Visibility of the 'Finish' button of the wizard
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
        #endregion

        #region PreviousVisibility property implementation
        private Visibility previousVisibility;
        //Visibility of the 'Previous' button of the wizard
        public Visibility PreviousVisibility
        {
            get { return previousVisibility; }
            set
            {
                previousVisibility = value;
                NotifyPropertyChange("PreviousVisibility");
            }
        }
        #endregion

        #region NextVisibility property implementation
        private Visibility nextVisibility;

        //Visibility of the 'Next' button of the wizard
        public Visibility NextVisibility
        {
            get { return nextVisibility; }
            set
            {
                nextVisibility = value;
                NotifyPropertyChange("NextVisibility");
            }
        }
        #endregion

        #region CancelIsEnabled property implementation
        private bool cancelIsEnabled;

        //Enable status of the 'Cancel' button of the wizard
        public bool CancelIsEnabled
        {
            get { return cancelIsEnabled; }
            set
            {
                cancelIsEnabled = value;
                NotifyPropertyChange("CancelIsEnabled");
            }
        }
        #endregion

        #region FinishIsEnabled property implementation
        private bool finishIsEnabled;
        //Enable status of the 'Finish' button of the wizard
        public bool FinishIsEnabled
        {
            get { return finishIsEnabled; }
            set
            {
                finishIsEnabled = value;
                NotifyPropertyChange("FinishIsEnabled");
            }
        }
        #endregion

        #region PreviousIsEnabled property implementation
        private bool previousIsEnabled;
        //Enable status of the 'Previous' button of the wizard
        public bool PreviousIsEnabled
        {
            get { return previousIsEnabled; }
            set
            {
                previousIsEnabled = value;
                NotifyPropertyChange("PreviousIsEnabled");
            }
        }
        #endregion

        #region NextIsEnabled property implementation
        private bool nextIsEnabled;
        //Enable status of the 'Next' button of the wizard
        public bool NextIsEnabled
        {
            get { return nextIsEnabled; }
            set
            {
                nextIsEnabled = value;
                NotifyPropertyChange("NextIsEnabled");
            }
        }
        #endregion

        #region NextContent property implementation
        /// <summary>
        /// Also acts as the page's mode flag: OnNextButtonClick compares it with the localized save
        /// label to decide between creating the password and skipping.
        /// </summary>
        private string nextContent;
        //Set the text for the next button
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
        #endregion

        #region CancelContent property implementation
        private string cancelContent;
        //Set the text for the cancel button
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
        

        #region IWaveEnrollmentWizardDialog implementation
        /// <summary>
        /// Hides Cancel and Finish and shows Previous and Next. The skip checkbox keeps its state
        /// across visits and decides the initial Next state. InitializeEvent then runs the setup
        /// handler, so the fields are emptied after the button state is chosen.
        /// </summary>
        public void Load()
        {
            WLogger.AMLogEnter(@"Load()");
            CancelVisibility = Visibility.Collapsed;
            FinishVisibility = Visibility.Collapsed;
            PreviousVisibility = Visibility.Visible;
            NextVisibility = Visibility.Visible;
            CancelContent = WaveLocalizationHelper.GetLocalizedStringResource(@"wizard_cancel_button");
            PreviousIsEnabled = true;
            if (SkipCreateSysPWD.IsChecked == true)
            {
                SetStateOfSkipCreatingSysPWD();
            }
            else
            {
                SetStateForInitCreateSysPWD();
            }

            //raise custom Initialize Event
            InitializeEvent(this, EventArgs.Empty);
            WLogger.AMLogExit(@"Load()");
        }

        /// <summary>
        /// Next shows the save label but stays disabled; used while the two new-password boxes are
        /// empty or differ.
        /// </summary>
        private void SetStateForInitCreateSysPWD()
        {
            NextIsEnabled = false;
            NextContent = WaveLocalizationHelper.GetLocalizedStringResource(@"global_button_save");
        }

        /// <summary>
        /// Same label as the initial state, now enabled because the two boxes match.
        /// </summary>
        private void SetStateForReadyCreateSysPWD()
        {
            NextIsEnabled = true;
            NextContent = WaveLocalizationHelper.GetLocalizedStringResource(@"global_button_save");
        }

        private void SetPasswordFieldState(bool bEnabled)
        {
            EnterAdminPassword.IsEnabled = bEnabled;
            EnterSysPassword.IsEnabled = bEnabled;
            EnterSysPassword2.IsEnabled = bEnabled;
        }

        /// <summary>
        /// Relabels Next as skip, so OnNextButtonClick's label comparison fails and takes the skip
        /// branch; the password boxes are disabled so they cannot be edited meanwhile.
        /// </summary>
        private void SetStateOfSkipCreatingSysPWD()
        {
            NextIsEnabled = true;
            NextContent = WaveLocalizationHelper.GetLocalizedStringResource(@"skip_button");
            SetPasswordFieldState(false);
        }

        /// <summary>
        /// The null check covers Unload being called before any Load created the timer.
        /// </summary>
        public void Unload()
        {
            WLogger.AMLogEnter(@"Unload()");
            if (SysPwdCreateDataInputTimeout != null)
            {
                SysPwdCreateDataInputTimeout.Stop();
            }
            WLogger.AMLogExit(@"Unload()");
        }

        /// <summary>
        /// Returns true only when PBA enrollment is pending, no system password exists, the mode is
        /// not E_OS_MODE and the user is a local admin. In the OS-mode and non-admin cases it also
        /// clears bCompletePBAEnrollment; when a system password already exists, the flag is left
        /// as it was.
        /// </summary>
        public bool ShouldShow()
        {
            WLogger.AMLogEnter(@"ShouldShow()");
            bool should = false;

            if(CFramework.Instance.bCompletePBAEnrollment && !Preboot.Instance.IsSystemPasswordSet())
            {
                WLogger.AMLogInfo(@"Preboot is enabled and system password is not set");

                if (CFramework.Instance.eEnrollmentMode == EEnrollmentMode.E_OS_MODE)
                {
                    WLogger.AMLogInfo(@"In OS MODE, so won't show creating sys pwd page");
                    CFramework.Instance.bCompletePBAEnrollment = false;
                }
                else if (!Policy.Instance.IsLocalAdmin())
                {
                    WLogger.AMLogInfo(@"Not an admin account, so won't show creating sys pwd page");
                    CFramework.Instance.bCompletePBAEnrollment = false;
                }
                else
                {
                    WLogger.AMLogInfo(@"All conditions to show creating sys pwd page are met.");
                    should = true;
                }
            }
            WLogger.AMLogExit(@"ShouldShow()? {0}", should.ToString());
            return should;
        }

        /// <summary>
        /// The timer is stopped before the preboot calls run. With the save label, the result of
        /// DoCreateSysPassword is returned. With the skip label, bCompletePBAEnrollment is cleared
        /// and true is returned; for example, with the skip box checked Next reads the skip text,
        /// the comparison fails, and the page reports success.
        /// </summary>
        public bool OnNextButtonClick()
        {
            WLogger.AMLogEnter(@"OnNextButtonClick()");
            if (SysPwdCreateDataInputTimeout != null)
            {
                SysPwdCreateDataInputTimeout.Stop();
            }

            bool success = true;

            if (this.NextContent == WaveLocalizationHelper.GetLocalizedStringResource(@"global_button_save"))
            {
            success = DoCreateSysPassword();
            }
            else
            {
                CFramework.Instance.bCompletePBAEnrollment = false;
            }
            WLogger.AMLogExit(@"OnNextButtonClick()");
            return success;
        }

        /// <summary>
        /// Identical to the parameterless overload; wizardContent is neither read nor replaced.
        /// </summary>
        public bool OnNextButtonClick(ref ContentControl wizardContent)
        {
            WLogger.AMLogEnter(@"OnNextButtonClick()");
            if (SysPwdCreateDataInputTimeout != null)
            {
                SysPwdCreateDataInputTimeout.Stop();
            }

            bool success = true;

            if (this.NextContent == WaveLocalizationHelper.GetLocalizedStringResource(@"global_button_save"))
            {
                success = DoCreateSysPassword();
            }
            else
            {
                CFramework.Instance.bCompletePBAEnrollment = false;
            }
            WLogger.AMLogExit(@"OnNextButtonClick()");
            return success;
        }
        #endregion

        /// <summary>
        /// Returns 0 on success and 1 otherwise. Because of short-circuit evaluation, creation is
        /// not attempted when the admin check fails. Only the confirmation box is passed, which is
        /// enough because Next is enabled only when both boxes match.
        /// </summary>
        public uint CreateSysPassword()
        {
            WLogger.AMLogEnter(@"CreateSysPassword()");
            uint dReturnCode = 1;

            // When an admin password is set, the one typed in its box must verify first.
            if ((!Preboot.Instance.IsAdminPasswordSet() || Preboot.Instance.VerifySystemPassword(EnterAdminPassword.Password))
                && Preboot.Instance.CreateSystemPassword(EnterSysPassword2.Password))
                dReturnCode = 0;

            WLogger.AMLogExit(@"CreateSysPassword()");
            return dReturnCode;
        }

        #region event handlers
        /// <summary>
        /// Re-enables the boxes, then enables Next only for a non-empty, exact, case-sensitive
        /// match: "abc" and "abc" enables it, while "abc" and "Abc" or two empty boxes disable it.
        /// </summary>
        private void SetStateOfCreatingSysPWD()
        {
            SetPasswordFieldState(true);
            if (EnterSysPassword.Password.Length > 0 && EnterSysPassword.Password.Equals(EnterSysPassword2.Password))
            {
                SetStateForReadyCreateSysPWD();
            }
            else
            {
                SetStateForInitCreateSysPWD();
            }
        }
        /// <summary>
        /// Every edit counts as activity for the timeout. The tooltip stays cleared until
        /// ResetPasswordEntries restores it. While skip is checked, edits do not change the Next
        /// state; the comparison with false also excludes an indeterminate checkbox.
        /// </summary>
        private void EnterSysPassword_Changed(object sender, RoutedEventArgs e)
        {
            SysPwdCreateDataInputTimeout.Restart();
            if (EnterSysPassword.ToolTip != null)
            {
                EnterSysPassword.ToolTip = null;
            }
            if (SkipCreateSysPWD.IsChecked == false)
            {
                SetStateOfCreatingSysPWD();
            }
        }

        /// <summary>
        /// Mirrors the first box's handler, so a match is detected whichever box is edited last.
        /// </summary>
        private void EnterSysPassword2_Changed(object sender, RoutedEventArgs e)
        {
            SysPwdCreateDataInputTimeout.Restart();
            if (EnterSysPassword2.ToolTip != null)
            {
                EnterSysPassword2.ToolTip = null;
            }
            if (SkipCreateSysPWD.IsChecked == false)
            {
                SetStateOfCreatingSysPWD();
            }
        }

        /// <summary>
        /// Only restarts the timer, treating the triggering event as user activity.
        /// </summary>
        private void RestartTimeout(object sender, RoutedEventArgs e)
        {
            SysPwdCreateDataInputTimeout.Restart();
        }

        /// <summary>
        /// Switches to skip mode at once, whatever the boxes contain.
        /// </summary>
        private void SkipCreateSysPWD_Checked(object sender, RoutedEventArgs e)
        {
            SysPwdCreateDataInputTimeout.Restart();
            SetStateOfSkipCreatingSysPWD();
        }

        /// <summary>
        /// Re-enables the boxes and re-evaluates the match, so Next comes back enabled if the
        /// passwords already agree.
        /// </summary>
        private void SkipCreateSysPWD_Unchecked(object sender, RoutedEventArgs e)
        {
            SysPwdCreateDataInputTimeout.Restart();
            SetStateOfCreatingSysPWD();
        }
        #endregion

        #region keyboard layout
        /// <summary>
        /// Returns the active layout as its hexadecimal name string, for example "00000409" for the
        /// US English layout.
        /// </summary>
        string GetCurrentLayoutName()
        {
            StringBuilder builder = new StringBuilder(KL_NAMELENGTH);
            GetKeyboardLayoutName(builder);
            return builder.ToString();
        }

        /// <summary>
        /// A null handle from LoadKeyboardLayout means failure; any other handle means success.
        /// </summary>
        public bool LoadEnglishLayout()
        {
            IntPtr loadKeyboardLayoutResult;
            loadKeyboardLayoutResult = LoadKeyboardLayout(LANG_EN_US, KLF_ACTIVATE | KLF_REPLACELANG | KLF_SETFORPROCESS);
            if (loadKeyboardLayoutResult == IntPtr.Zero)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Reloads the layout recorded in the constructor, with the same flags and the same success
        /// test as the English switch.
        /// </summary>
        public bool LoadPreviousLayout()
        {
            IntPtr loadKeyboardLayoutResult;
            loadKeyboardLayoutResult = LoadKeyboardLayout(prevLayout, KLF_ACTIVATE | KLF_REPLACELANG | KLF_SETFORPROCESS);
            if (loadKeyboardLayoutResult == IntPtr.Zero)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Compares only the language ID, not the full layout handle: a handle of 0x04090409 gives
        /// 0x0409 and returns true, while 0x04070407 gives 0x0407 and returns false. Any keyboard
        /// variant whose language is 0x0409 counts as English. The trace lines are diagnostic
        /// output only.
        /// </summary>
        public bool isLayoutEnglish()
        {
            Trace.WriteLine("Enter isLayoutEnglish");
            Trace.WriteLine("GetCurrentLayoutName() = " + GetCurrentLayoutName());
            ulong hkl;
            ushort lang;
            hkl = (ulong)GetKeyboardLayout(0);
            lang = (ushort)(hkl & 0xffff); // this is language ID
            Trace.WriteLine("GetKeyboardLayout hkl = " + hkl.ToString("X") + " lang = " + lang.ToString("X"));
            if (lang == 0x0409)
            {
                Trace.WriteLine("GetKeyboardLayout returned LANG_EN_US");
                return true;
            }
            else
                return false;
        }
        #endregion keyboard layout

        /// <summary>
        /// Active only while a password box has focus. For key-down and key-up messages it reads
        /// the scan code from bits 16–23 of lParam and the extended-key flag from bit 24; for
        /// example, lParam 0x011C0001 gives scan code 0x1C with the extended flag set. Keys that
        /// Passwords rejects are marked handled so WPF never sees them, and the beep plays only on
        /// key-down, so each rejected press beeps once. The return value is always zero.
        /// </summary>
        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {

            if( msg == WM_KEYDOWN || msg ==WM_KEYUP )
            {
                int iLParam = (int)(long)lParam;
                int scanCode = iLParam & 0xFF0000;
                scanCode >>= 16;
                bool isExtended = ((iLParam >> 24) & 1) == 1;
                if (!Passwords.Instance.ValidScanCode(scanCode, isExtended))
                {
                    if (msg == WM_KEYDOWN)
                        System.Media.SystemSounds.Beep.Play();
                    handled = true;
                }
            }
            return IntPtr.Zero;
        }
    }
}
