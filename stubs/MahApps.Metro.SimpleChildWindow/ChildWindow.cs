// Stand-in for MahApps.Metro.SimpleChildWindow (package not served): a plain WPF overlay window
// placed over its owner's content, with the members 009 calls.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace MahApps.Metro.SimpleChildWindow
{
    /// <summary>Shown while IsOpen; its template's PART_Overlay grid dims what lies beneath.</summary>
    public class ChildWindow : ContentControl
    {
        private const string TEMPLATE =
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'" +
            " xmlns:c='clr-namespace:MahApps.Metro.SimpleChildWindow;assembly=MahApps.Metro.SimpleChildWindow' TargetType='c:ChildWindow'>" +
            "<Grid x:Name='PART_Overlay' Background='#80000000'><Border Background='White' Padding='8' HorizontalAlignment='Center' VerticalAlignment='Center'>" +
            "<DockPanel><DockPanel DockPanel.Dock='Top'><Button x:Name='PART_CloseButton' DockPanel.Dock='Right' Content='X' Padding='6,0' />" +
            "<TextBlock Text='{TemplateBinding Title}' FontWeight='Bold' VerticalAlignment='Center' /></DockPanel>" +
            "<ContentPresenter Margin='0,8,0,0' /></DockPanel></Border></Grid></ControlTemplate>";

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(ChildWindow));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(ChildWindow),
            new PropertyMetadata(false, (d, e) => ((ChildWindow)d)._onIsOpenChanged((bool)e.NewValue)));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// This is a plain property read once in OnApplyTemplate, so setting it after the template
        /// is applied neither shows nor hides the button. In the library it is a dependency
        /// property the template follows.
        /// </summary>
        public bool ShowCloseButton { get; set; }

        public event RoutedEventHandler IsOpenChanged;

        public event CancelEventHandler Closing;

        public event RoutedEventHandler ClosingFinished;

        internal TaskCompletionSource<bool> InternalClosed { get; set; }

        public ChildWindow()
        {
            Template = (ControlTemplate)XamlReader.Parse(TEMPLATE);
            Visibility = Visibility.Collapsed;
            Grid.SetRowSpan(this, 100);
            Grid.SetColumnSpan(this, 100);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_CloseButton") is Button close)
            {
                close.Visibility = ShowCloseButton ? Visibility.Visible : Visibility.Collapsed;
                close.Click += (s, e) => Close();
            }
        }

        /// <summary>Closes unless a Closing handler cancels.</summary>
        public void Close()
        {
            var args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            if (!args.Cancel)
                IsOpen = false;
        }

        private void _onIsOpenChanged(bool open)
        {
            Visibility = open ? Visibility.Visible : Visibility.Collapsed;
            IsOpenChanged?.Invoke(this, new RoutedEventArgs());
            if (open)
                return;
            ClosingFinished?.Invoke(this, new RoutedEventArgs());
            InternalClosed?.TrySetResult(true);
        }
    }

    public static class ChildWindowManager
    {
        public enum OverlayFillBehavior
        {
            WindowContent,
            FullWindow
        }

        /// <summary>Adds the child window over the window's content (a panel) and completes when it closes.</summary>
        public static Task ShowChildWindowAsync(Window window, ChildWindow dialog, OverlayFillBehavior overlayFillBehavior = OverlayFillBehavior.WindowContent)
        {
            var host = window.Content as Panel;
            if (host == null)
            {
                host = new Grid();
                var content = window.Content as UIElement;
                window.Content = host;
                if (content != null)
                    host.Children.Add(content);
            }
            dialog.InternalClosed = new TaskCompletionSource<bool>();
            host.Children.Add(dialog);
            var closed = dialog.InternalClosed.Task;
            dialog.IsOpen = true;
            return closed.ContinueWith(t => host.Children.Remove(dialog), TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
