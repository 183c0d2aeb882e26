/*
 * Counts failures. IncreaseCounter adds one, ReachMaxRetry is true from the third failure on, and
 * InitMaxRetry or Reset sets the count back to zero.
 */
namespace Wave.Library
{
    /// <summary>
    /// Counts failed attempts against a fixed maximum.
    /// </summary>
    public class AuthenticationRetry
    {
        private const int MaxRetry = 3;
        private int failures;

        public void InitMaxRetry()
        {
            failures = 0;
        }

        public void IncreaseCounter()
        {
            failures++;
        }

        public bool ReachMaxRetry()
        {
            return failures >= MaxRetry;
        }

        public void Reset()
        {
            failures = 0;
        }
    }
}
