/*
 * A single shared instance that forwards preboot password calls to XUEWCode. Create and verify
 * return true only when the engine's integer result is 0.
 */
namespace Wave.Library
{
    /// <summary>
    /// The preboot passwords, through the enrollment engine.
    /// </summary>
    public class Preboot
    {
        public static Preboot Instance { get { return _instance; } }

        public bool IsAdminPasswordSet()
        {
            return XUEWCode.IsAdminPasswordSet();
        }

        public bool IsSystemPasswordSet()
        {
            return XUEWCode.IsSystemPasswordSet();
        }

        public bool CreateSystemPassword(string systemPassword)
        {
            // Any nonzero result becomes false, so the caller does not receive the engine's code.
            return XUEWCode.CreateSystemPassword(systemPassword) == 0;
        }

        public bool VerifySystemPassword(string password)
        {
            return XUEWCode.VerifySystemPassword(password) == 0;
        }

        private static readonly Preboot _instance = new Preboot();
    }
}
