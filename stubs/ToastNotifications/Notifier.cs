// Stand-in for the ToastNotifications and ToastNotifications.Messages packages (not served): the
// members 009 calls, showing each message as a small borderless WPF window at the bottom right of
// the parent window, closed after its lifetime, by count or on request.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Lifetime.Clear;
using ToastNotifications.Position;

namespace ToastNotifications
{
    public class Notifier : IDisposable
    {
        private readonly NotifierConfiguration _cfg = new NotifierConfiguration();
        private readonly List<NotificationBase> _shown = new List<NotificationBase>();

        public Notifier(Action<NotifierConfiguration> configureAction)
        {
            configureAction?.Invoke(_cfg);
        }

        internal void InternalShow(string message, MessageOptions options, Brush background)
        {
            (_cfg.Dispatcher ?? Dispatcher.CurrentDispatcher).BeginInvoke(new Action(() =>
            {
                var window = new Window
                {
                    Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White, Margin = new Thickness(10), FontSize = options?.FontSize ?? 12 },
                    Background = background,
                    Width = _cfg.DisplayOptions.Width,
                    SizeToContent = SizeToContent.Height,
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    Topmost = true
                };
                var note = new NotificationBase(window, n => _shown.Remove(n));
                var timer = new DispatcherTimer { Interval = _cfg.LifetimeSupervisor?.NotificationLifetime ?? TimeSpan.FromSeconds(5) };
                timer.Tick += (s, e) => note.Close();
                window.Closed += (s, e) => timer.Stop();
                window.MouseLeftButtonUp += (s, e) =>
                {
                    if (options?.NotificationClickAction != null) options.NotificationClickAction(note);
                    else note.Close();
                };
                if (options?.FreezeOnMouseEnter == true)
                    window.MouseEnter += (s, e) => timer.Stop();
                if (options?.UnfreezeOnMouseLeave == true)
                    window.MouseLeave += (s, e) => timer.Start();

                _shown.Add(note);
                int max = _cfg.LifetimeSupervisor?.MaximumNotificationCount.Count ?? int.MaxValue;
                while (_shown.Count > max)
                    _shown[0].Close();
                window.Show();
                Point corner = _cfg.PositionProvider?.InternalGetCorner() ?? new Point(SystemParameters.WorkArea.Right, SystemParameters.WorkArea.Bottom);
                window.Left = corner.X - window.ActualWidth;
                window.Top = corner.Y - window.ActualHeight * _shown.Count;
                timer.Start();
            }));
        }

        /// <summary>
        /// The clearStrategy argument is never read: every message still on screen is closed. That
        /// matches what ClearAll does in the library, and ClearAll is the only strategy this stub
        /// defines.
        /// </summary>
        public void ClearMessages(ClearAll clearStrategy)
        {
            foreach (var note in _shown.ToArray())
                note.Close();
        }

        public void Dispose()
        {
            ClearMessages(new ClearAll());
        }
    }
}

namespace ToastNotifications.Core
{
    public class NotifierConfiguration
    {
        public WindowPositionProvider PositionProvider { get; set; }

        public TimeAndCountBasedLifetimeSupervisor LifetimeSupervisor { get; set; }

        public Dispatcher Dispatcher { get; set; }

        public DisplayOptions DisplayOptions { get; } = new DisplayOptions();
    }

    public class DisplayOptions
    {
        public double Width { get; set; } = 250;
    }

    public class MessageOptions
    {
        public double? FontSize { get; set; }

        public bool FreezeOnMouseEnter { get; set; }

        public bool UnfreezeOnMouseLeave { get; set; }

        public Action<NotificationBase> NotificationClickAction { get; set; }
    }

    /// <summary>One shown message; Close removes it from the screen and from its notifier.</summary>
    public class NotificationBase
    {
        private readonly Window _window;
        private readonly Action<NotificationBase> _closed;

        internal NotificationBase(Window window, Action<NotificationBase> closed)
        {
            _window = window;
            _closed = closed;
        }

        public void Close()
        {
            _closed(this);
            _window.Close();
        }
    }
}

namespace ToastNotifications.Position
{
    public enum Corner
    {
        BottomRight
    }

    public class WindowPositionProvider
    {
        private readonly Window _parent;
        private readonly double _offsetX;
        private readonly double _offsetY;

        /// <summary>
        /// The corner argument is ignored, so messages always go to the parent's bottom right. The
        /// library places them at whichever corner of its Corner enum is passed, and that enum has
        /// more members than BottomRight.
        /// </summary>
        public WindowPositionProvider(Window parentWindow, Corner corner, double offsetX, double offsetY)
        {
            _parent = parentWindow;
            _offsetX = offsetX;
            _offsetY = offsetY;
        }

        /// <summary>The parent's bottom-right corner moved in by the offsets, in screen units.</summary>
        internal Point InternalGetCorner()
        {
            return new Point(_parent.Left + _parent.ActualWidth - _offsetX, _parent.Top + _parent.ActualHeight + _offsetY);
        }
    }
}

namespace ToastNotifications.Lifetime
{
    public class MaximumNotificationCount
    {
        public int Count { get; private set; }

        public static MaximumNotificationCount FromCount(int count) => new MaximumNotificationCount { Count = count };
    }

    public class TimeAndCountBasedLifetimeSupervisor
    {
        public TimeSpan NotificationLifetime { get; }

        public MaximumNotificationCount MaximumNotificationCount { get; }

        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
        {
            NotificationLifetime = notificationLifetime;
            MaximumNotificationCount = maximumNotificationCount;
        }
    }
}

namespace ToastNotifications.Lifetime.Clear
{
    public class ClearAll
    {
    }
}

namespace ToastNotifications.Messages
{
    public static class NotifierMessages
    {
        public static void ShowError(this Notifier notifier, string message, MessageOptions options = null) => notifier.InternalShow(message, options, Brushes.Firebrick);

        public static void ShowWarning(this Notifier notifier, string message, MessageOptions options = null) => notifier.InternalShow(message, options, Brushes.DarkOrange);

        public static void ShowSuccess(this Notifier notifier, string message, MessageOptions options = null) => notifier.InternalShow(message, options, Brushes.SeaGreen);

        public static void ShowInformation(this Notifier notifier, string message, MessageOptions options = null) => notifier.InternalShow(message, options, Brushes.SteelBlue);
    }
}
