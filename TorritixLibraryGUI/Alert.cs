/*
 * A text control whose colour follows its level. The constructor puts one wrapping TextBlock in as
 * the content and sets the level to None. The AlertLevel setter recolours that block, and Title
 * reads and writes its text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Torritix
{
    public enum AlertLevel
    {
        None,
        Success,
        Warning
    }

    /// <summary>
    /// A one-line status message, coloured by its level.
    /// </summary>
    public class Alert : UserControl
    {
        private readonly TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap };
        private AlertLevel alertLevel;

        public Alert()
        {
            Content = text;
            // Setting the property, not the field, runs the setter, so a new alert starts in the
            // system text colour instead of the TextBlock's default.
            AlertLevel = AlertLevel.None;
        }

        public string Title
        {
            get { return text.Text; }
            set { text.Text = value; }
        }

        public AlertLevel AlertLevel
        {
            get { return alertLevel; }
            set
            {
                alertLevel = value;
                switch (value)
                {
                    case AlertLevel.Success:
                        text.Foreground = Brushes.Green;
                        break;
                    case AlertLevel.Warning:
                        text.Foreground = Brushes.DarkOrange;
                        break;
                    // None, and any value outside the enum such as a cast integer, falls back to
                    // the system control text colour.
                    default:
                        text.Foreground = SystemColors.ControlTextBrush;
                        break;
                }
            }
        }
    }
}
