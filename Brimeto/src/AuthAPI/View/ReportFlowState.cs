namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Internal flow state for Report (Send Logs) dialog. Keeps UI state explicit.
    /// </summary>
    public enum ReportFlowState
    {
        /// <summary>Step 1: email or name and email; radio for new issue / follow up; Send button</summary>
        Step1Email,
        /// <summary>Step 2: message field (required), optional screenshot, when done Send</summary>
        Step2Message,
        /// <summary>Step 3: thank you, zip saved to clipboard, folder path</summary>
        Step3ThankYou,
        /// <summary>Sending/processing (optional visual state)</summary>
        Processing
    }
}
