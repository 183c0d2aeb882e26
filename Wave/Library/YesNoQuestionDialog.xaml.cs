/*
 * Shows a yes/no question as a popup added to a caller-supplied element collection, in one of two
 * ways. The event-based constructor wraps itself in a PopupFrame, wires Yes, No and Close to fade
 * the popup out and call the matching handler, and returns without waiting. ShowModalDialog
 * instead blocks its caller. It disables the wizard's navigation buttons and pumps the dispatcher
 * until a button signals an AutoResetEvent. It then restores the buttons and returns whether Yes
 * was chosen.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Torritix;
using Torritix.Library;
using Wave.UI;

namespace Wave.Library
{
    public partial class YesNoQuestionDialog : UserControl
    {
        public YesNoQuestionDialog()
        {
            InitializeComponent();
        }

        public YesNoQuestionDialog(EventHandler event_yes, EventHandler event_no, string message, UIElementCollection parent)
        {
            InitializeComponent();

            var popup = new PopupFrame { Title = WaveLocalizationHelper.GetLocalizedStringResource("fde_encryption_adduser_remove") };
            popup.LayoutGrid.Height = 280;
            popup.LayoutGrid.Margin = new Thickness(0, 35, 0, 0);

            Action closePopup = () =>
            {
                popup.IsHitTestVisible = false;
                AnimationHelper.FadeOut(popup);
                // Removal waits 400 ms after the fade starts, so the popup stays in the tree while
                // it fades.
                AnimationHelper.Delay(TimeSpan.FromMilliseconds(400), () => parent.Remove(popup));
            };

            // Closing through the frame's own close button is reported as No.
            popup.Close.Click += (e, x) => { closePopup(); event_no(this, System.EventArgs.Empty); };
            popup.Content = this;
            Grid.SetRowSpan(popup, 2);

            content.Text = message;
            YesButton.Click += (e, x) => { closePopup(); event_yes(this, System.EventArgs.Empty); };
            NoButton.Click += (e, x) => { closePopup(); event_no(this, System.EventArgs.Empty); };
            parent.Add(popup);
        }

        public bool ShowModalDialog(string message, IWaveEnrollmentWizardDialog iDlg, UIElementCollection parent)
        {
            bool bSelectYESReturn = false;
            bool bNormalExit      = true;

            var popup = new PopupFrame { Title = WaveLocalizationHelper.GetLocalizedStringResource("fde_encryption_adduser_remove") };
            popup.LayoutGrid.Height = 280;
            popup.LayoutGrid.Margin = new Thickness(0, 35, 0, 0);

            // These saved states are put back by closePopup, but only on a normal exit.
            bool IsPrevEnabled   = iDlg.PreviousIsEnabled;
            bool IsCancelEnabled = iDlg.CancelIsEnabled;
            bool IsNextEnabled   = iDlg.NextIsEnabled;
            bool IsFinishEnabled = iDlg.FinishIsEnabled;
            string CancelButtonContent = iDlg.CancelContent;
            iDlg.CancelIsEnabled = iDlg.FinishIsEnabled = iDlg.PreviousIsEnabled = iDlg.NextIsEnabled = false;
            // Cancel stays disabled but shows the localized yes text until closePopup restores the
            // saved label.
            iDlg.CancelContent = WaveLocalizationHelper.GetLocalizedStringResource("global_button_yes");

            // Any of the three buttons signals this event, and Yes sets its flag first, so the
            // result is ready when the wait loop ends.
            var StopQuestionDialogEvent = new AutoResetEvent(false);
            Action closePopup = () =>
            {
                popup.IsHitTestVisible = false;
                AnimationHelper.FadeOut(popup);
                AnimationHelper.Delay(TimeSpan.FromMilliseconds(400), () => parent.Remove(popup));

                if (bNormalExit)
                {
                    iDlg.PreviousIsEnabled   = IsPrevEnabled;
                    iDlg.CancelIsEnabled     = IsCancelEnabled;
                    iDlg.NextIsEnabled       = IsNextEnabled;
                    iDlg.FinishIsEnabled     = IsFinishEnabled;
                    iDlg.CancelContent       = CancelButtonContent;
                }
            };

            popup.Close.Click += (e, x) => { StopQuestionDialogEvent.Set(); };
            popup.Content = this;
            Grid.SetRowSpan(popup, 2);

            content.Text = message;
            YesButton.Click += (e, x) => { bSelectYESReturn = true; StopQuestionDialogEvent.Set(); };
            NoButton.Click += (e, x) => { StopQuestionDialogEvent.Set(); };
            parent.Add(popup);

            // Each round waits 20 ms and then does an empty Background-priority Invoke. This lets
            // the dispatcher run queued higher-priority work, such as the button clicks that set
            // the event, without returning from this method.
            while (!(StopQuestionDialogEvent.WaitOne(20)))
            {
                // If the dispatcher is shutting down, the loop stops with bNormalExit false, so
                // the wizard buttons are left as they are.
                if (popup.Dispatcher.HasShutdownStarted || popup.Dispatcher.HasShutdownFinished)
                {
                    bNormalExit = false;
                    break;
                }

                popup.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
            }
            closePopup();

            return bSelectYESReturn;
        }
    }
}
