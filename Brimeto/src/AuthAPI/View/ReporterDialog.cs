/*
 * Runs a modal report window whose content steps from e-mail to message to thank-you as the
 * model's Status changes. The commands on the shared ReportFlowModel drive it: Continue needs a
 * valid e-mail address, and Send needs a non-blank message. Send then writes the zip off the UI
 * thread, puts it on the clipboard as a file and shows the thank-you step. WriteReport can also be
 * called on its own with any folders.
 */
using Brimeto.AuthAPI.Util;
using Microsoft.Win32;
using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Asks the user about an error and packs it with the logs into a zip for them to send; nothing is uploaded.
    /// </summary>
    public static class ReporterDialog
    {
        /// <summary>
        /// A per-user roaming folder: Brimeto\Reports under the application-data folder.
        /// </summary>
        public static string ReportsFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Brimeto", "Reports");

        /// <summary>
        /// Callable from any thread: the flow runs on the owner's or the application's UI thread, else on its own one.
        /// Returns when the flow is closed.
        /// </summary>
        public static void ReportException(Exception exception, Window owner)
        {
            // The owner's dispatcher is used first; with neither an owner nor an application there
            // is no UI thread to use.
            var dispatcher = owner?.Dispatcher ?? Application.Current?.Dispatcher;
            if (dispatcher != null)
            {
                // Invoke blocks until ShowFlow returns, and ShowFlow blocks in ShowDialog, so the
                // caller waits for the window to close.
                dispatcher.Invoke(() => ShowFlow(exception, owner));
                return;
            }
            Thread thread = new(() => ShowFlow(exception, null));
            // WPF windows need an STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join makes this path, too, return only after the flow closes.
            thread.Join();
        }

        private static void ShowFlow(Exception exception, Window owner)
        {
            ReportFlowModel model = new();
            Window window = new()
            {
                Title = "Report a problem",
                DataContext = model,
                Owner = owner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                Content = new ReporterFlowStep1Email()
            };
            // Each Status change builds a new step view; any value not listed, Step1Email
            // included, shows the e-mail step.
            model.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ReportFlowModel.Status))
                    window.Content = model.Status switch
                    {
                        ReportFlowState.Step2Message => new ReporterFlowStep2Message(),
                        ReportFlowState.Step3ThankYou => new ReporterFlowStep3ThankYou(),
                        ReportFlowState.Processing => new FlowProcessing(),
                        _ => new ReporterFlowStep1Email()
                    };
            };
            // This is the same check the e-mail validation rule uses, so an invalid address keeps
            // the flow on step one.
            model.ContinueCommand = new(o =>
            {
                if (ValidationChecks.IsEmailAddress(model.Email))
                    model.Status = ReportFlowState.Step2Message;
            });
            model.ScreenshotCommand = new(o =>
            {
                OpenFileDialog dialog = new() { Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif" };
                if (dialog.ShowDialog(window) == true)
                    model.ScreenshotPath = dialog.FileName;
            });
            model.SendCommand = new(async o =>
            {
                // A blank or whitespace-only message leaves the flow where it is.
                if (string.IsNullOrWhiteSpace(model.Message))
                    return;
                model.Status = ReportFlowState.Processing;
                // Zipping runs on the thread pool; the await resumes on the UI thread, which
                // Clipboard requires.
                string zip = await Task.Run(() => WriteReport(exception, model, NORRALINLoggerManager.LogFolder, ReportsFolder));
                // The zip is placed on the clipboard as a file drop, so it can be pasted as a
                // file.
                Clipboard.SetFileDropList(new StringCollection { zip });
                model.ReportFolder = Path.GetDirectoryName(zip);
                model.Status = ReportFlowState.Step3ThankYou;
            });
            model.CloseCommand = new(o => window.Close());
            // Modal: this returns when the window closes.
            window.ShowDialog();
        }

        /// <summary>
        /// Writes report.txt (contact and message), exception.txt, the screenshot and the log files
        /// into a new zip in reportsFolder and returns its path.
        /// </summary>
        public static string WriteReport(Exception exception, ReportFlowModel report, string logFolder, string reportsFolder)
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(reportsFolder);
            // The millisecond timestamp gives each report its own file name.
            string path = Path.Combine(reportsFolder, $"Report_{DateTime.Now:yyyyMMdd_HHmmss_fff}.zip");
            using ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create);
            // The report marks Follow-up or New issue from IsFollowUp alone.
            WriteText(zip, "report.txt", $"Name: {report.Name}\nE-mail: {report.Email}\n{(report.IsFollowUp ? "Follow-up" : "New issue")}\n\n{report.Message}");
            // A null exception gives an empty exception.txt.
            WriteText(zip, "exception.txt", exception?.ToString());
            // File.Exists is false for a null path, so a report without a screenshot skips this.
            if (File.Exists(report.ScreenshotPath))
                zip.CreateEntryFromFile(report.ScreenshotPath, "screenshot" + Path.GetExtension(report.ScreenshotPath));
            // Only files directly in the log folder are copied, under logs/ in the zip.
            if (Directory.Exists(logFolder))
                foreach (string log in Directory.GetFiles(logFolder))
                {
                    // The logger may hold the current file open for writing.
                    using FileStream source = new(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    using Stream target = zip.CreateEntry("logs/" + Path.GetFileName(log)).Open();
                    source.CopyTo(target);
                }
            // The using declaration disposes the archive as the method exits, so the zip is
            // complete before the caller uses the path.
            return path;
        }

        private static void WriteText(ZipArchive zip, string name, string text)
        {
            using StreamWriter writer = new(zip.CreateEntry(name).Open(), Encoding.UTF8);
            // Disposing the writer flushes and closes the entry; in Create mode a zip allows one
            // open entry at a time.
            writer.Write(text);
        }
    }
}
