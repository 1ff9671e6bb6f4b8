/*
 * Moves a window's existing content into a grid beneath the licence decorator, puts that grid into
 * a DialogHost, and wires the decorator's login, trial, update and help buttons to dialogs shown
 * in that host. Each dialog gets its close button hooked to closing the host. A finished login, or
 * a trial request, triggers LeaseManager.CheckLicense, so the decorator, which is bound to the
 * LeaseManager, reflects the new lease. The outdated-app dialog opens at construction when the app
 * already needs an update, and again whenever AppNeedsUpdate turns true.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Lays the LicenseWindowDecorator and a DialogHost over a window's content and opens the
    /// login, trial and outdated-app flows from the decorator.
    /// </summary>
    public class LeaseManagerGUIHelper
    {
        private readonly LeaseManager leaseManager;
        private readonly NORRALINDialogHost dialogHost = new();

        public LeaseManagerGUIHelper(LeaseManager leaseManager, Window window)
        {
            this.leaseManager = leaseManager;
            LicenseWindowDecorator decorator = new() { DataContext = leaseManager };
            object content = window.Content;
            // The content is detached first because a WPF element can have only one parent; the
            // grid takes it next.
            window.Content = null;
            Grid grid = new();
            // Content that is not a UIElement, such as a plain string, is left out of the new
            // tree.
            if (content is UIElement element)
                grid.Children.Add(element);
            // The decorator is added after the content, so it is drawn above it in the grid.
            grid.Children.Add(decorator);
            dialogHost.DialogHost = new DialogHost { Content = grid };
            window.Content = dialogHost.DialogHost;

            decorator.LoginButton.Click += (s, e) => ShowLogin();
            decorator.TrialButton.Click += (s, e) => ShowTrial();
            decorator.UpdateButton.Click += (s, e) => ShowOutdated();
            // The help menu's items are the LeaseManager's AppHelpEntries.
            ((ContextMenu)decorator.HelpButton.FindResource("HelpMenuResource")).AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(
                (s, e) => ((e.OriginalSource as FrameworkElement)?.DataContext as AppHelpEntry)?.Action?.Invoke()));
            // The dialog is queued on the window's dispatcher rather than shown inside the
            // property-change notification.
            leaseManager.Application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(NORRALINApplication.AppNeedsUpdate) && leaseManager.Application.AppNeedsUpdate)
                    window.Dispatcher.BeginInvoke(ShowOutdated);
            };
            // This covers a flag that was already set before the handler above was attached.
            if (leaseManager.Application.AppNeedsUpdate)
                ShowOutdated();
        }

        /// <summary>
        /// Fits the window into the work area of a screen smaller than the window.
        /// </summary>
        public void LowResolutionScreensFix(Window window)
        {
            // WorkArea is the primary screen minus the taskbar.
            Rect area = SystemParameters.WorkArea;
            if (window.ActualWidth <= area.Width && window.ActualHeight <= area.Height)
                return;
            // A maximised window ignores Left, Top, Width and Height, so it is made normal first.
            // Example: a 1400×900 window on a 1366×728 work area becomes 1366×728 at the area's
            // top-left corner.
            window.WindowState = WindowState.Normal;
            window.Left = area.Left;
            window.Top = area.Top;
            window.Width = Math.Min(window.ActualWidth, area.Width);
            window.Height = Math.Min(window.ActualHeight, area.Height);
        }

        private void Show(UserControl dialog, Button closeButton)
        {
            // Every dialog is a new instance, so each close button gets exactly one handler.
            closeButton.Click += (s, e) => dialogHost.IsOpen = false;
            _ = dialogHost.ShowDialog(dialog);
        }

        private void ShowLogin()
        {
            LoginFlowDialog login = new();
            // A finished login may have brought a licence.
            ((LoginFlowModel)login.DataContext).PropertyChanged += (s, e) =>
            {
                // Only the change to Finished triggers a licence check; its task is not awaited.
                if (e.PropertyName == nameof(LoginFlowModel.Status) && ((LoginFlowModel)s).Status == LoginFlowState.Finished)
                    _ = leaseManager.CheckLicense();
            };
            Show(login, login.CloseButton);
        }

        private void ShowTrial()
        {
            TrialFlowAvailable trial = new() { DataContext = leaseManager };
            trial.StartTrialButton.Click += async (s, e) =>
            {
                // The dialog is disabled while the request runs, so the trial cannot be started
                // twice at once.
                trial.IsEnabled = false;
                bool started = await StartTrial(leaseManager.Application.Uuid);
                // The licence is read again even on refusal, so the decorator shows the host's
                // current state.
                await leaseManager.CheckLicense();
                trial.IsEnabled = true;
                if (started)
                    dialogHost.IsOpen = false;
                else
                    trial.TrialRefusedText.Visibility = Visibility.Visible;
            };
            Show(trial, trial.CloseButton);
        }

        private void ShowOutdated()
        {
            AppIsOutdatedDialog outdated = new() { DataContext = leaseManager };
            // Hyperlinks in the dialog open through the shell, so the default browser handles
            // them.
            outdated.AddHandler(Hyperlink.RequestNavigateEvent, new RequestNavigateEventHandler(
                (s, e) => Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true })));
            Show(outdated, outdated.CloseButton);
        }

        /// <summary>
        /// Asks the licensing host to start a trial; false when it refuses or cannot be reached.
        /// </summary>
        public static async Task<bool> StartTrial(string uuid)
        {
            try
            {
                using WebClient client = new();
                // This is an empty POST whose reply body is ignored; only the absence of an error
                // counts.
                await client.UploadStringTaskAsync(UserStatus.Status.FormURL($"/trial/{uuid}", true), "POST", "");
                return true;
            }
            catch (WebException)
            {
                // Only WebException counts as a refusal (a non-success HTTP status or a network
                // failure); any other exception propagates to the caller.
                return false;
            }
        }
    }
}
