using System.ComponentModel;
using System.Windows;

namespace Wave.Library
{
    /// <summary>
    /// A wizard step: the state of the wizard's buttons, raised through PropertyChanged, and what
    /// the wizard calls as it shows the step and leaves it.
    /// </summary>
    public interface IWaveWizardDialog : INotifyPropertyChanged
    {
        Visibility CancelVisibility { get; set; }
        Visibility FinishVisibility { get; set; }
        Visibility PreviousVisibility { get; set; }
        Visibility NextVisibility { get; set; }
        bool CancelIsEnabled { get; set; }
        bool FinishIsEnabled { get; set; }
        bool PreviousIsEnabled { get; set; }
        bool NextIsEnabled { get; set; }
        string NextContent { get; set; }
        string CancelContent { get; set; }

        void Load();
        void Unload();
        bool ShouldShow();
        /// <summary>
        /// True when the wizard may go on to the next step.
        /// </summary>
        bool OnNextButtonClick();
    }

    /// <summary>
    /// A step that runs a task behind a wait popup and gets its result back.
    /// </summary>
    public interface IWaveEnrollmentWizardDialog : IWaveWizardDialog
    {
        void ProcessTaskReturnCode(bool bIsTaskCompleted, int dReturnCode);
    }

    /// <summary>
    /// A step that ends its input after a time without activity.
    /// </summary>
    public interface IWaveDataInputTimeoutWizardDialog
    {
        void OnDataInputTimeout();
    }
}
