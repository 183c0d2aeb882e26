using System;

namespace Torritix.Library
{
    /// <summary>
    /// An error a wizard step raises: the message to show and what the wizard does next.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public enum OPERATION
        {
            /// <summary>Stay on this step.</summary>
            NONE,
            OP_CANCEL,
            BACK_TO_FIRST_STEP,
            FINISH,
            CLOSE
        }

        public string Message { get; set; }

        public OPERATION NextOperation { get; set; }
    }

    /// <summary>
    /// Asks the wizard to move by Delta steps.
    /// </summary>
    public class StepEventArgs : EventArgs
    {
        public int Delta { get; set; }
    }

    public static class LocalizationReferenceTable
    {
        public enum WIZARD_ERROR_CODE
        {
            SUCCESS = 0,
            INVALID_ADMIN_PASSWORD = 0x1001,
            INVALID_SYSTEM_PASSWORD = 0x1002
        }
    }
}
