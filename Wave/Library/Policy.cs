using System.Security.Principal;

namespace Wave.Library
{
    public class Policy
    {
        public static Policy Instance { get { return _instance; } }

        /// <summary>
        /// Whether the current Windows user is in the Administrators role.
        /// </summary>
        public bool IsLocalAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// The engine's login policy number for the current user.
        /// </summary>
        public int GetLoginPolicy()
        {
            return XUEWCode.GetLoginPolicy();
        }

        private static readonly Policy _instance = new Policy();
    }
}
