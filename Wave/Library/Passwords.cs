namespace Wave.Library
{
    public class Passwords
    {
        public static Passwords Instance { get { return _instance; } }

        /// <summary>
        /// Whether a key may be typed into a preboot password. The preboot has a US layout only, so
        /// only the main-block keys of that layout, Shift, Backspace, Tab and Enter are allowed;
        /// no extended key is.
        /// </summary>
        public bool ValidScanCode(int scanCode, bool isExtended)
        {
            if (isExtended)
            {
                return false;
            }
            return (scanCode >= 0x02 && scanCode <= 0x0D)      // 1 to =
                || (scanCode >= 0x10 && scanCode <= 0x1B)      // Q to ]
                || (scanCode >= 0x1E && scanCode <= 0x29)      // A to `
                || (scanCode >= 0x2B && scanCode <= 0x35)      // \ to /
                || scanCode == 0x39                            // space
                || scanCode == 0x2A || scanCode == 0x36        // Shift
                || scanCode == 0x0E || scanCode == 0x0F        // Backspace, Tab
                || scanCode == 0x1C;                           // Enter
        }

        public bool IsAdminRequiredForEnrollment()
        {
            return XUEWCode.IsAdminRequiredForEnrollment();
        }

        private static readonly Passwords _instance = new Passwords();
    }
}
