using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using Wave.Library;
using Wave.UI;

namespace Wave
{
    /// <summary>
    /// The program's start: loads the strings, sets the enrollment mode and shows the wizard.
    /// "/pba" selects PBA enrollment; OS enrollment is the default.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main(string[] args)
        {
            bool bPBAEnrollmentMode = Array.Exists(args, arg => string.Equals(arg, "/pba", StringComparison.OrdinalIgnoreCase));
            App app = new App();

            // An empty neutral culture name loads en-US/WaveStrings.dll (or the UI culture's folder) beside the program.
            WaveLocalizationHelper.LoadStringResourcesForUICulture(Assembly.GetExecutingAssembly(), CultureInfo.CurrentUICulture, "", "");

            CFramework.Instance.eEnrollmentMode = bPBAEnrollmentMode ? EEnrollmentMode.E_PBA_MODE : EEnrollmentMode.E_OS_MODE;
            CFramework.Instance.bCompletePBAEnrollment = bPBAEnrollmentMode;

            app.Run(new EnrollmentWizard(bPBAEnrollmentMode));
        }
    }
}
