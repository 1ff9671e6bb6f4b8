// Stand-in for MaterialDesignThemes.Wpf (not served by any registry): Snackbar with its message queue, DialogHost and the PackIconKind names the project uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public class SnackbarMessageQueue
    {
        private readonly List<(object Content, object ActionContent, Action Action)> _pending = new();
        internal Snackbar Snackbar;

        public void Enqueue(object content, object actionContent, Action actionHandler) =>
            Add((content, actionContent, actionHandler), false);

        /// <summary>
        /// The durationOverride and neverConsiderToBeDuplicate arguments are ignored here. In the
        /// library, the first sets how long the message shows and the second keeps it from being
        /// discarded as a duplicate.
        /// </summary>
        public void Enqueue(object content, object actionContent, Action<object> actionHandler, object actionArgument, bool promote, bool neverConsiderToBeDuplicate, TimeSpan? durationOverride = null) =>
            Add((content, actionContent, () => actionHandler?.Invoke(actionArgument)), promote);

        private void Add((object, object, Action) message, bool promote)
        {
            lock (_pending) _pending.Insert(promote ? 0 : _pending.Count, message);
            var snackbar = Snackbar;
            snackbar?.Dispatcher.BeginInvoke(snackbar.ShowNext);
        }

        internal (object Content, object ActionContent, Action Action)? Take()
        {
            lock (_pending)
            {
                if (_pending.Count == 0) return null;
                var message = _pending[0];
                _pending.RemoveAt(0);
                return message;
            }
        }
    }

    public class MessageQueueExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider) => new SnackbarMessageQueue();
    }

    public class Snackbar : ContentControl
    {
        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
            new PropertyMetadata(null, (d, e) =>
            {
                if (e.OldValue is SnackbarMessageQueue old) old.Snackbar = null;
                if (e.NewValue is SnackbarMessageQueue queue) { queue.Snackbar = (Snackbar)d; ((Snackbar)d).ShowNext(); }
            }));

        public SnackbarMessageQueue MessageQueue
        {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        public Snackbar()
        {
            VerticalAlignment = VerticalAlignment.Bottom;
            HorizontalAlignment = HorizontalAlignment.Center;
        }

        internal void ShowNext()
        {
            if (Content != null || MessageQueue?.Take() is not { } message) return;
            var button = new Button { Content = message.ActionContent, Margin = new Thickness(16, 0, 0, 0) };
            // A message stays until its action button is clicked, where the library's snackbar
            // also dismisses it after a timeout.
            button.Click += (_, _) => { Content = null; message.Action?.Invoke(); ShowNext(); };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new TextBlock { Text = message.Content?.ToString(), Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(button);
            Content = new Border { Background = new SolidColorBrush(Color.FromRgb(50, 50, 50)), Padding = new Thickness(16, 8, 8, 8), Child = panel };
        }
    }

    public class DialogHost : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DialogHost),
            new PropertyMetadata(false, (d, e) => { if (!(bool)e.NewValue) ((DialogHost)d).Closed?.TrySetResult(null); }));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(nameof(DialogContent), typeof(object), typeof(DialogHost));

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        internal TaskCompletionSource<object> Closed;

        public DialogHost()
        {
            // Own content, with the dialog content centred over it on a dimmed layer while IsOpen.
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var overlay = new FrameworkElementFactory(typeof(Border));
            overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)));
            overlay.SetBinding(VisibilityProperty, new Binding(nameof(IsOpen)) { RelativeSource = RelativeSource.TemplatedParent, Converter = new BooleanToVisibilityConverter() });
            var dialog = new FrameworkElementFactory(typeof(ContentPresenter));
            dialog.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            dialog.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            dialog.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(DialogContent)) { RelativeSource = RelativeSource.TemplatedParent });
            overlay.AppendChild(dialog);
            grid.AppendChild(overlay);
            Template = new ControlTemplate(typeof(DialogHost)) { VisualTree = grid };
        }
    }

    public static class DialogHostEx
    {
        public static Task<object> ShowDialog(this DependencyObject host, object content)
        {
            var current = host;
            while (current is not null and not DialogHost)
                current = (current is Visual ? VisualTreeHelper.GetParent(current) : null) ?? LogicalTreeHelper.GetParent(current);
            if (current is not DialogHost dialogHost) throw new InvalidOperationException("No DialogHost found.");
            // A call made while the host is already open replaces the pending task, so the earlier
            // caller's task never completes. The library throws in that case.
            dialogHost.Closed = new TaskCompletionSource<object>();
            dialogHost.DialogContent = content;
            dialogHost.IsOpen = true;
            return dialogHost.Closed.Task;
        }
    }

    public enum PackIconKind
    {
        Exclamation, NumberBox, TagOff, Help, Infinity, Circle, CircleOutline,
        Number0Circle, Number1Circle, Number2Circle, Number3Circle, Number4Circle, Number5Circle, Number6Circle, Number7Circle, Number8Circle, Number9Circle,
        CircleSlice1, CircleSlice2, CircleSlice3, CircleSlice4, CircleSlice5, CircleSlice6, CircleSlice7
    }
}
