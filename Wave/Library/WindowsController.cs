using System;
using System.Runtime.InteropServices;

namespace Wave.Library
{
    /// <summary>
    /// The current user's Windows password, through Windows' account API.
    /// </summary>
    public static class WindowsController
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int ERROR_ACCOUNT_RESTRICTION = 1327;
        private const uint NERR_Success = 0;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern uint NetUserChangePassword(string domainName, string userName, string oldPassword, string newPassword);

        /// <summary>
        /// A logon with an empty password succeeds, or is refused only because blank passwords are
        /// restricted, when the user has no password.
        /// </summary>
        public static bool IsWindowsPasswordSet()
        {
            IntPtr token;
            if (LogonUser(Environment.UserName, Environment.UserDomainName, "", LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
            {
                CloseHandle(token);
                return false;
            }
            return Marshal.GetLastWin32Error() != ERROR_ACCOUNT_RESTRICTION;
        }

        /// <summary>
        /// Sets the password of a user who has none yet.
        /// </summary>
        public static bool CreateWindowsPassword(string password)
        {
            return NetUserChangePassword(null, Environment.UserName, "", password) == NERR_Success;
        }
    }
}
