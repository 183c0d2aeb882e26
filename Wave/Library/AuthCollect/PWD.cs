/*
 * Password control that enables Next once it gets focus, resets the input timer on each change,
 * and hands its password to AuthCollect at collection time.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Wave.Library.AuthCollect
{
    public partial class PWD : UserControl, IAuthCollectUIElement
    {
        public event EventHandler<ChangeNextButtonEventArgs> EnableNextButton;
        public event EventHandler ResetTimeoutTimer;

        public PWD()
        {
            InitializeComponent();
        }
        public void SetFocus()
        {
            EnrollmentUtils.DelayedFocus(WinPassword);
        }
        public void ResetEvent()
        {
            EnableNextButton = null;
            ResetTimeoutTimer = null;
        }

        /// <summary>
        /// Each change resets the page's input timer and removes any tooltip set on the password
        /// box.
        /// </summary>
        protected virtual void WinPassword_Changed(object sender, RoutedEventArgs e)
        {
            if (ResetTimeoutTimer != null)
            {
                ResetTimeoutTimer(this, new EventArgs());
            }

            if (WinPassword.ToolTip != null)
            {
                WinPassword.ToolTip = null;
            }
        }

        /// <summary>
        /// Next is enabled as soon as the box gets focus, whatever its content; this control never
        /// sends Enable = false.
        /// </summary>
        protected virtual void WinPassword_Focused(object sender, RoutedEventArgs e)
        {
            if (EnableNextButton != null)
            {
                EnableNextButton(this, new ChangeNextButtonEventArgs() { Enable = true });
            }
            WinPasswordTxt.Visibility = Visibility.Visible;
        }

        protected virtual void WinPassword_unFocused(object sender, RoutedEventArgs e)
        {
            WinPasswordTxt.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Always returns true, so a password slot is always filled, even with an empty string. The
        /// password is also copied to CFramework.Instance.sWindowsPassword, which
        /// AuthCollect.OnState clears on an automatic Next.
        /// </summary>
        public bool CollectInput(ref EHandlerType type, ref string input)
        {
            type = EHandlerType.ET_Password;
            input = WinPassword.Password;
            CFramework.Instance.sWindowsPassword = WinPassword.Password;
            return true;
        }

        /// <summary>
        /// Device state events do not affect password entry.
        /// </summary>
        public void OnState(EHandlerType eHandlerType, EState eStateCode, EReason eReason)
        {
        }
    }
}
