namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Internal flow state for TrialStartWindow. Keeps UI state explicit and prevents turning it into a wizard.
    /// </summary>
    public enum TrialFlowState
    {
        /// <summary>In progress (e.g. GetTrialInfo, StartTrial)</summary>
        Processing,
        /// <summary>Trial available: show start trial prompt</summary>
        Available,
        /// <summary>Trial ongoing: show remaining days</summary>
        Active,
        /// <summary>Trial not available/expired: show message and close</summary>
        NotAvailable
    }
}
