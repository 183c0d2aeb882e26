using System;
using System.Windows.Threading;

namespace Wave.Library
{
    /// <summary>
    /// Calls the step's OnDataInputTimeout once, on the UI thread, after a fixed time without
    /// input. One timeout runs at a time: starting one stops the one that ran before, so a step
    /// that is left or passed over keeps none running.
    /// </summary>
    public class DataInputTimeout
    {
        private static readonly TimeSpan IdleTime = TimeSpan.FromMinutes(5);
        private static DataInputTimeout running;
        private readonly DispatcherTimer timer;

        public DataInputTimeout(IWaveDataInputTimeoutWizardDialog dialog)
        {
            timer = new DispatcherTimer { Interval = IdleTime };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                dialog.OnDataInputTimeout();
            };
        }

        public void Start()
        {
            if (running != null && running != this)
            {
                running.Stop();
            }
            running = this;
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }

        public void Restart()
        {
            timer.Stop();
            Start();
        }
    }
}
