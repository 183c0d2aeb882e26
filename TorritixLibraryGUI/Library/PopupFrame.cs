/*
 * Builds its visual tree in code. An outer grid with a half-transparent black background holds a
 * top-aligned two-row grid: row 0 carries the title and the Close button, and row 1 the inner
 * ContentControl. Content is hidden by a new property, so callers fill the inner box without
 * replacing the frame.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Torritix.Library
{
    /// <summary>
    /// A frame laid over a page: a shaded cover with a box holding a title, a Close button and the
    /// inner content, which is set through Content.
    /// </summary>
    public class PopupFrame : UserControl
    {
        private readonly TextBlock title = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(10) };
        private readonly ContentControl inner = new ContentControl { Margin = new Thickness(10) };

        public PopupFrame()
        {
            // No Click handler is attached here; the caller decides what Close does or hides it.
            Close = new Button { Content = "X", MinWidth = 24, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
            LayoutGrid = new Grid { Background = SystemColors.WindowBrush, VerticalAlignment = VerticalAlignment.Top };
            LayoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            LayoutGrid.RowDefinitions.Add(new RowDefinition());
            LayoutGrid.Children.Add(title);
            LayoutGrid.Children.Add(Close);
            Grid.SetRow(inner, 1);
            LayoutGrid.Children.Add(inner);
            // Alpha 0x80 gives about half opacity. base.Content is used because this class's own
            // Content property would route into the inner box.
            base.Content = new Grid { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)), Children = { LayoutGrid } };
        }

        public string Title
        {
            get { return title.Text; }
            set { title.Text = value; }
        }

        public Grid LayoutGrid { get; private set; }

        public Button Close { get; private set; }

        public new object Content
        {
            get { return inner.Content; }
            set { inner.Content = value; }
        }
    }
}
