/*
 * A single shared instance that forwards the fingerprint-enrolled check to XUEWCode and stores the
 * handle given to SetCredentialsHandle.
 */
namespace Wave.Library
{
    public class Common
    {
        public static Common Instance { get { return _instance; } }

        /// <summary>
        /// The credentials handle the last verification returned.
        /// </summary>
        public ulong CredentialsHandle { get; private set; }

        public bool IsAnyFingerPrintsEnrolled(bool bCurrentUser)
        {
            return XUEWCode.IsAnyFingerPrintsEnrolled(bCurrentUser);
        }

        public void SetCredentialsHandle(ulong credentialsHandle)
        {
            CredentialsHandle = credentialsHandle;
        }

        /// <summary>
        /// Created once when the type is first used, so Instance returns this same object on each
        /// read.
        /// </summary>
        private static readonly Common _instance = new Common();
    }
}
