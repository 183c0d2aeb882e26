/*
 * Declares the native entry points of XUEWCode.dll for P/Invoke. Every import sets
 * CharSet.Unicode, so strings cross as UTF-16. Most imports return a uint status, four return a
 * bool answer, GetLoginPolicy returns an int and set_cb returns nothing. The native side fills in
 * the ref parameters.
 */
using System.Runtime.InteropServices;

namespace Wave.Library
{
    /// <summary>
    /// Entry points of the native enrollment engine, a Windows host that is called, not rebuilt.
    /// A result of 0 is success.
    /// </summary>
    public static class XUEWCode
    {
        /// <summary>
        /// All imports name this one constant, so they load the same library. The loader resolves
        /// it at the first call, so a missing DLL surfaces there as a DllNotFoundException, not at
        /// startup.
        /// </summary>
        private const string EngineDll = "XUEWCode.dll";

        /// <summary>
        /// The engine writes the policy value through the ref, and C# needs the caller's variable
        /// assigned first. The uint is only the status.
        /// </summary>
        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern uint RetrieveCurrentUserPolicy(ref long policyUsage);

        /// <summary>
        /// Native code receives a function pointer for the delegate, but the runtime does not keep
        /// the delegate alive. The caller must hold a reference to the EnrollmentCallBack for as
        /// long as the engine may call it, or the garbage collector may free it.
        /// </summary>
        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern void set_cb(EnrollmentCallBack callback);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern uint InitVerify(string userName, string domainName);

        /// <summary>
        /// Each credential string travels with an int type code. The bools marshal as 4-byte Win32
        /// BOOLs by default, as in the other imports.
        /// </summary>
        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern uint VerifyAndGetCredentials(ref ulong credentialsHandle, string credential1, int credentialType1, string credential2, int credentialType2, bool bIsWindowsVerify, bool bIsFPEnrollment);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern uint GetSensorType(ref bool bIsSwipeSensor);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern uint GetEnrolledCLSCCount(ref int count);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern uint OnCreatePasswordDoneSuccess(string windowsPassword);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern uint SendCredential(string credential, int credentialType);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern uint VerifyIdentity(bool bIsPreboot, bool bIsFPEnrollment);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern bool IsAdminPasswordSet();

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern bool IsSystemPasswordSet();

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern uint CreateSystemPassword(string systemPassword);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern uint VerifySystemPassword(string password);

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern bool IsAdminRequiredForEnrollment();

        /// <summary>
        /// The result is the policy value itself, not a status code.
        /// </summary>
        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern int GetLoginPolicy();

        [DllImport(EngineDll, CharSet = CharSet.Unicode)]
        public static extern bool IsAnyFingerPrintsEnrolled(bool bCurrentUser);
    }
}
