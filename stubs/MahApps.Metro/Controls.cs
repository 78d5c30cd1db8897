// Stand-in for MahApps.Metro's controls (package not served): plain WPF classes with the members
// 009's windows use, under the same XAML namespace.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>A Window that also shows its flyouts and right-hand commands over its content.</summary>
    public class MetroWindow : Window
    {
        public FlyoutsControl Flyouts { get; set; }

        public WindowCommands RightWindowCommands { get; set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (Flyouts == null && RightWindowCommands == null)
                return;
            var content = Content as UIElement;
            var host = new Grid();
            Content = host;
            if (content != null)
                host.Children.Add(content);
            if (RightWindowCommands != null)
            {
                RightWindowCommands.HorizontalAlignment = HorizontalAlignment.Right;
                RightWindowCommands.VerticalAlignment = VerticalAlignment.Top;
                host.Children.Add(RightWindowCommands);
            }
            if (Flyouts != null)
                host.Children.Add(Flyouts);
        }
    }

    public class FlyoutsControl : ItemsControl
    {
        public FlyoutsControl()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
        }
    }

    public enum Position
    {
        Left,
        Right
    }

    /// <summary>A side panel shown only while IsOpen is true.</summary>
    public class Flyout : HeaderedContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(Flyout),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((Flyout)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public Position Position
        {
            get { return HorizontalAlignment == HorizontalAlignment.Left ? Position.Left : Position.Right; }
            set { HorizontalAlignment = value == Position.Left ? HorizontalAlignment.Left : HorizontalAlignment.Right; }
        }

        public Flyout()
        {
            Visibility = Visibility.Collapsed;
            Background = System.Windows.Media.Brushes.White;
        }
    }

    public class WindowCommands : ItemsControl
    {
        public WindowCommands()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }

    /// <summary>A busy indicator: an indeterminate progress bar while IsActive.</summary>
    public class ProgressRing : ProgressBar
    {
        public bool IsActive
        {
            get { return IsIndeterminate; }
            set { IsIndeterminate = value; }
        }

        public ProgressRing()
        {
            IsIndeterminate = true;
            MinHeight = 10;
        }
    }

    public static class TextBoxHelper
    {
        /// <summary>The hint of an empty box; shown here as its tool tip.</summary>
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(TextBoxHelper),
            new PropertyMetadata(null, (d, e) => ((FrameworkElement)d).ToolTip = e.NewValue));

        public static string GetWatermark(DependencyObject obj) => (string)obj.GetValue(WatermarkProperty);

        public static void SetWatermark(DependencyObject obj, string value) => obj.SetValue(WatermarkProperty, value);
    }
}
