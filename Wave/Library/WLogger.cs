using System.Diagnostics;

namespace Wave.Library
{
    /// <summary>
    /// Writes the wizard's log lines to System.Diagnostics.Trace.
    /// </summary>
    public static class WLogger
    {
        public static void AMLogEnter(string format, params object[] args)
        {
            Write("Enter", format, args);
        }

        public static void AMLogExit(string format, params object[] args)
        {
            Write("Exit", format, args);
        }

        public static void AMLogInfo(string format, params object[] args)
        {
            Write("Info", format, args);
        }

        public static void AMLogError(string format, params object[] args)
        {
            Write("Error", format, args);
        }

        private static void Write(string kind, string format, object[] args)
        {
            // A message passed without arguments is written as it is, braces and all.
            Trace.WriteLine(kind + ": " + (args.Length == 0 ? format : string.Format(format, args)));
        }
    }
}
