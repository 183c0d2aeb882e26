/*
 * Carries whether one credential control currently wants Next enabled.
 */
using System;

namespace Wave.Library.AuthCollect
{
    public class ChangeNextButtonEventArgs : EventArgs
    {
        public bool Enable { get; set; }
    }
}
