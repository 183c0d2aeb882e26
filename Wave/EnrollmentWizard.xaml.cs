using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Torritix;
using Torritix.Library;
using Wave.Library;
using Wave.UI;

namespace Wave
{
    /// <summary>
    /// The enrollment wizard: shows its steps in order, passing over a step whose page says it
    /// should not be shown, and moves as the page's buttons and events ask.
    /// </summary>
    public partial class EnrollmentWizard : Window
    {
        private readonly Func<IWaveWizardDialog>[] steps;
        // Each page is built when its step is first reached, and kept for a return to it.
        private readonly IWaveWizardDialog[] pages;
        private readonly List<int> shownSteps = new List<int>();
        private IWaveWizardDialog page;

        public EnrollmentWizard(bool bPBAEnrollmentMode)
        {
            InitializeComponent();
            steps = new Func<IWaveWizardDialog>[]
            {
                () => new EnrollerWindowsCreate(),
                () => new EnrollerWindowsVerify(),
                () => new Torritix.EnrollerPreWindowsVerify(),
                () => new Torritix.EnrollerPreWindowsCreate(bPBAEnrollmentMode, false),
            };
            pages = new IWaveWizardDialog[steps.Length];
            Loaded += (sender, e) => ShowNextStep();
        }

        /// <summary>
        /// Shows the first step after the current one whose page should be shown; closes after the
        /// last step.
        /// </summary>
        private void ShowNextStep()
        {
            for (int step = shownSteps.Count == 0 ? 0 : shownSteps[shownSteps.Count - 1] + 1; step < steps.Length; step++)
            {
                if (pages[step] == null)
                {
                    pages[step] = steps[step]();
                }
                if (pages[step].ShouldShow())
                {
                    shownSteps.Add(step);
                    Show(pages[step]);
                    return;
                }
            }
            Close();
        }

        private void Show(IWaveWizardDialog next)
        {
            page = next;
            Buttons.DataContext = page;
            PageHost.Content = page;
            page.Load();
            // Unload drops these handlers, so they are added at every show.
            Subscribe("ThrowError", new EventHandler<ErrorEventArgs>(Page_ThrowError));
            Subscribe("GoToStep", new EventHandler<StepEventArgs>(Page_GoToStep));
        }

        private void Subscribe(string eventName, Delegate handler)
        {
            EventInfo pageEvent = page.GetType().GetEvent(eventName);
            if (pageEvent != null)
            {
                pageEvent.AddEventHandler(page, handler);
            }
        }

        private void GoNext()
        {
            if (page.OnNextButtonClick())
            {
                page.Unload();
                ShowNextStep();
            }
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            GoNext();
        }

        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            if (shownSteps.Count < 2)
            {
                return;
            }
            page.Unload();
            shownSteps.RemoveAt(shownSteps.Count - 1);
            Show(pages[shownSteps[shownSteps.Count - 1]]);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Page_ThrowError(object sender, ErrorEventArgs e)
        {
            MessageBox.Show(this, e.Message, Title);
            switch (e.NextOperation)
            {
                case ErrorEventArgs.OPERATION.OP_CANCEL:
                case ErrorEventArgs.OPERATION.FINISH:
                case ErrorEventArgs.OPERATION.CLOSE:
                    Close();
                    break;
                case ErrorEventArgs.OPERATION.BACK_TO_FIRST_STEP:
                    page.Unload();
                    shownSteps.RemoveRange(1, shownSteps.Count - 1);
                    Show(pages[shownSteps[0]]);
                    break;
            }
        }

        private void Page_GoToStep(object sender, StepEventArgs e)
        {
            if (e.Delta == 1)
            {
                GoNext();
            }
        }
    }
}
