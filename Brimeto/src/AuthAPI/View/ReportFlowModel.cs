/*
 * Holds what the report-a-problem flow collects and the step the flow is on. It starts at the
 * e-mail step, marked as a new issue.
 */
using System.ComponentModel;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// What the reporter flow collects; the commands are set by ReporterDialog.
    /// </summary>
    public class ReportFlowModel : INotifyPropertyChanged
    {
        public ReportFlowState Status { get; set; } = ReportFlowState.Step1Email;
        public string Name { get; set; }
        public string Email { get; set; }
        public bool IsNewIssue { get; set; } = true;
        public bool IsFollowUp { get; set; }
        public string Message { get; set; }
        public string ScreenshotPath { get; set; }
        /// <summary>
        /// Set to the folder of the written zip once the report is done.
        /// </summary>
        public string ReportFolder { get; set; }
        /// <summary>
        /// All four commands are assigned by ReporterDialog.ShowFlow before its window is shown.
        /// </summary>
        public SimpleRelayCommand ContinueCommand { get; set; }
        public SimpleRelayCommand ScreenshotCommand { get; set; }
        public SimpleRelayCommand SendCommand { get; set; }
        public SimpleRelayCommand CloseCommand { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
