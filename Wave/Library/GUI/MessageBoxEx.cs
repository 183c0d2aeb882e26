using System.Windows;
using Wave.UI;

namespace Wave.Library.GUI
{
    public static class MessageBoxEx
    {
        /// <summary>
        /// Shows the message under the program's title, with the error icon when bIsError is set.
        /// </summary>
        public static void Show(string message, bool bIsError)
        {
            MessageBox.Show(message, WaveLocalizationHelper.GetLocalizedStringResource("AppTitle"), MessageBoxButton.OK,
                            bIsError ? MessageBoxImage.Error : MessageBoxImage.Information);
        }
    }
}
