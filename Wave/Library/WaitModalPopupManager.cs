using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Torritix.Library;

namespace Wave.Library
{
    /// <summary>
    /// Shows a wait message over a step while a worker thread runs its task, and hands the task's
    /// result to the step once the worker calls StopWaitPopup.
    /// </summary>
    public class WaitModalPopupManager
    {
        private readonly string message;
        private readonly AutoResetEvent stopEvent = new AutoResetEvent(false);
        private bool bIsTaskCompleted;
        private int dReturnCode;

        public WaitModalPopupManager(string message)
        {
            this.message = message;
        }

        /// <summary>
        /// Blocks the UI thread, pumping its dispatcher, until StopWaitPopup has been called (it may
        /// have been already); then removes the popup and calls the step's ProcessTaskReturnCode.
        /// </summary>
        public void StartWaitPopup(IWaveEnrollmentWizardDialog iDlg, UIElementCollection parent)
        {
            var popup = new PopupFrame { Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap } };
            popup.Close.Visibility = Visibility.Collapsed;
            // Spans are cut to the page grid's own rows and columns, so the popup covers all of it.
            Grid.SetRowSpan(popup, 99);
            Grid.SetColumnSpan(popup, 99);
            parent.Add(popup);

            // The wizard's buttons are off while the task runs, so Next cannot start it twice.
            bool[] enabled = { iDlg.PreviousIsEnabled, iDlg.CancelIsEnabled, iDlg.NextIsEnabled, iDlg.FinishIsEnabled };
            iDlg.PreviousIsEnabled = iDlg.CancelIsEnabled = iDlg.NextIsEnabled = iDlg.FinishIsEnabled = false;

            while (!stopEvent.WaitOne(20))
            {
                if (popup.Dispatcher.HasShutdownStarted || popup.Dispatcher.HasShutdownFinished)
                {
                    return;
                }
                popup.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
            }

            parent.Remove(popup);
            iDlg.PreviousIsEnabled = enabled[0];
            iDlg.CancelIsEnabled = enabled[1];
            iDlg.NextIsEnabled = enabled[2];
            iDlg.FinishIsEnabled = enabled[3];
            iDlg.ProcessTaskReturnCode(bIsTaskCompleted, dReturnCode);
        }

        /// <summary>
        /// Called from the worker thread with the task's result.
        /// </summary>
        public void StopWaitPopup(bool bIsTaskCompleted, int dReturnCode)
        {
            this.bIsTaskCompleted = bIsTaskCompleted;
            this.dReturnCode = dReturnCode;
            stopEvent.Set();
        }
    }
}
